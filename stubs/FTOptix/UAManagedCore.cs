// Stand-in for the FT Optix runtime's UAManagedCore, which can't be had here: only the members
// that the NetLogic project's files use. Log writes to the console.
using System;
using System.Collections.Generic;

namespace UAManagedCore
{
    public class NodeId
    {
        public NodeId(int namespaceIndex, Guid id)
        {
            NamespaceIndex = namespaceIndex;
            Id = id;
        }

        public int NamespaceIndex { get; private set; }
        public Guid Id { get; private set; }
    }

    public static class NamespaceMapProvider
    {
        private static readonly List<string> _uris = new List<string>();

        /// <summary>Each namespace URI gets the next free index the first time it is asked for.</summary>
        public static int GetNamespaceIndex(string uri)
        {
            lock (_uris)
            {
                if (!_uris.Contains(uri))
                    _uris.Add(uri);
                return _uris.IndexOf(uri) + 1;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MapTypeAttribute : Attribute
    {
        public string NamespaceUri { get; set; }
        public string Guid { get; set; }
    }

    /// <summary>A variable's value; the explicit cast to string throws unless it holds a string.</summary>
    public class UAValue
    {
        public UAValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public static explicit operator string(UAValue value)
        {
            return (string)value.Value;
        }
    }

    public class IUAVariable
    {
        public UAValue Value { get; set; }
    }

    public static class Log
    {
        public static void Info(string message)
        {
            Console.WriteLine("Info: " + message);
        }

        public static void Error(string message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void Error(string category, string message)
        {
            Console.WriteLine("Error: " + category + ": " + message);
        }
    }
}

namespace UAManagedCore.OpcUa
{
}
