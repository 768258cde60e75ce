/*
 * Resolves the Email namespace index for variable type identifiers; it declares none.
 */
namespace Email
{
    public static class VariableTypes
    {
        private static readonly int namespaceIndex = UAManagedCore.NamespaceMapProvider.GetNamespaceIndex("Email");
    }
}
