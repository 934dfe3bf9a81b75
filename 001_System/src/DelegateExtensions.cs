/*
 * Adds DynamicInvoke extension methods that call a delegate's method by reflection on its Target,
 * either with the given arguments or with none.
 */
using System.Reflection;

namespace System
{
    public static class DelegateExtensions
    {
        public static Object DynamicInvoke(this Delegate dlg, params Object[] args)
        {
            return dlg.Method.Invoke(dlg.Target, BindingFlags.Default, null, args, null);
        }

        public static Object DynamicInvoke(this Delegate dlg)
        {
            return dlg.Method.Invoke(dlg.Target, BindingFlags.Default, null, null, null);
        }
    }
}
