/*
 * Calls a Func's underlying method by reflection on its captured target, passing the given
 * arguments or none, and casts the returned object to T.
 */
using System.Reflection;

namespace System
{
    public static class FuncExtensions
    {
        public static T DynamicInvoke<T>(this Func<T> func, params object[] args)
        {
            return (T)func.Method.Invoke(func.Target, BindingFlags.Default, null, args, null);
        }

        public static T DynamicInvoke<T>(this Func<T> func)
        {
            return (T)func.Method.Invoke(func.Target, BindingFlags.Default, null, null, null);
        }
    }
}
