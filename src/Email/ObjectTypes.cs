/*
 * Holds the node identifier of the MainWindow object type, resolved within the Email namespace.
 */
namespace Email
{
    public static class ObjectTypes
    {
        private static readonly int namespaceIndex = UAManagedCore.NamespaceMapProvider.GetNamespaceIndex("Email");
        public static readonly UAManagedCore.NodeId MainWindow = new UAManagedCore.NodeId(namespaceIndex, new System.Guid("01a7e8933afd7c95fe894b0859308138"));
    }
}
