using JetBrains.Annotations;

namespace System.Threading.Tasks
{
    /// <summary>
    /// Extend the functionality of <see cref="TaskCreationOptions"/>.
    /// </summary>
    public static class TaskCreationOptionsExtensions
    {
        /// <summary>
        /// Determines whether a <see cref="TaskCreationOptions"/> has the specified flags.
        /// </summary>
        [PublicAPI]
        public static bool HasFlags(this TaskCreationOptions options, TaskCreationOptions flags)
        {
            return (options & flags) == flags;
        }
    }
}
