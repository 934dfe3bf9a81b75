/*
 * Picks a public constructor by the runtime types of the given arguments and invokes it, and
 * throws MissingMethodException when GetConstructor finds none. The generic form only casts the
 * result to T.
 */
using System;
using System.Reflection;

namespace System
{
    /// <summary>
    /// A drop-in replacement for the .NET Framework <see cref="System.Activator"/> class which
    /// supports the Compact Framework.
    /// </summary>
    public static class Activator2
    {
        /// <summary>
        /// Creates an instance of the specified type.
        /// </summary>
        /// <param name="t">The type to create.</param>
        /// <param name="args">Arguments to be passed into the constructor.</param>
        /// <returns>The created instance.</returns>
        public static object CreateInstance ( Type t, params object[] args )
        {
            // An explicit null array, instead of an argument list, fails here with
            // NullReferenceException when Length is read.
            Type[] types = new Type[args.Length];

            for (int i = 0; i < args.Length; i++)
            {
                // A null argument has no runtime type, so its slot in the type array is left null.
                types[i] = args[i] == null ? null : args[i].GetType ();
            }

            ConstructorInfo ci = Array.IndexOf ( types, null ) < 0 ? t.GetConstructor ( types ) : FindConstructor ( t, args );

            if (ci == null)
                throw new MissingMethodException ();

            return ci.Invoke ( args );
        }

        /// <summary>
        /// Creates an instance of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to create.</typeparam>
        /// <param name="args">Arguments to be passed into the constructor.</param>
        /// <returns>The created instance.</returns>
        public static T CreateInstance<T> ( params object[] args )
        {
            return (T)Activator2.CreateInstance ( typeof ( T ), args );
        }

        private static ConstructorInfo FindConstructor ( Type t, object[] args )
        {
            foreach (ConstructorInfo c in t.GetConstructors ())
            {
                ParameterInfo[] ps = c.GetParameters ();
                if (ps.Length != args.Length)
                    continue;
                bool fits = true;
                for (int i = 0; i < ps.Length && fits; i++)
                {
                    Type pt = ps[i].ParameterType;
                    fits = args[i] == null
                        ? !pt.IsValueType || Nullable.GetUnderlyingType ( pt ) != null
                        : pt.IsInstanceOfType ( args[i] );
                }
                if (fits)
                    return c;
            }
            return null;
        }
    }
}
