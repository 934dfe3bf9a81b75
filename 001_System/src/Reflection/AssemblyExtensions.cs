/*
 * Extension methods that read an assembly's location, directory, custom attribute text and
 * extended version, each a thin wrapper over reflection, Path or VersionEx.
 */
namespace System.Reflection
{
    using System.IO;

    public static class AssemblyExtensions
    {
        public static string GetFullPath(this Assembly assembly)
        {
            return Path.GetFullPath(assembly.Location);
        }

        public static string GetDirectory(this Assembly assembly)
        {
            // Builds on GetFullPath, so the directory comes from the normalized absolute location
            // rather than the raw Location string.
            return Path.GetDirectoryName(assembly.GetFullPath());
        }

        public static string GetCustomAttribute<TAttribute>(this Assembly assembly, Func<TAttribute, string> selector)
            where TAttribute : Attribute
        {
            var attributes = assembly.GetCustomAttributes(typeof(TAttribute), false);
            // Only the first matching attribute reaches the selector; with none, null is returned
            // and the selector is never called.
            return attributes.Length == 0 ? null : selector((TAttribute)attributes[0]);
        }

        public static VersionEx GetVersionEx(this Assembly assembly)
        {
            return VersionEx.FromAssembly(assembly);
        }
    }
}
