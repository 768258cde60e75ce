/*
 * Carries one attachment over the WCF boundary as a data contract: the file name shown to
 * recipients and its raw bytes, set by constructor or properties.
 */
using System.Runtime.Serialization;

namespace Email
{
    [DataContract]
    public class SerializableFileAttachment
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public byte[] Content { get; set; }

        public SerializableFileAttachment() { }

        public SerializableFileAttachment(string name, byte[] content)
        {
            Name = name;
            Content = content;
        }
    }
}
