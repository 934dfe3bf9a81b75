/*
 * Reads the type's own, non-inherited GuidAttribute and parses it into a Guid. If several are
 * present the last one wins, and Guid.Empty is returned when there is none.
 */
using System.Runtime.InteropServices;

namespace System
{
    public static class GuidExtensions
    {
        public static Guid GetGUID(this Type t)
        {
            Guid result = Guid.Empty;
            object[] attributes = t.GetCustomAttributes(false);
            foreach (object item in attributes)
            {
                if (item is GuidAttribute)
                {
                    var guidAttribute = (GuidAttribute)item;
                    result = new Guid(guidAttribute.Value);
                }
            }
            return result;
        }
    }
}
