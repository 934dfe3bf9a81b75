using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System
{
    /// <summary>
    /// Static class containing extensions methods for the System.Enum type.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Extends the enum to return all the types of the enumerated value.
        /// </summary>
        /// <typeparam name="T">The enumerated type to return.</typeparam>
        /// <param name="enumValue">Represents the enum to smack.</param>
        /// <returns>Returns each value of the enum in the specified enum type.</returns>
        public static IEnumerable<T> GetValues<T>(this Enum enumValue)
        {
            IEnumerable<Enum> values = enumValue.GetValues();
            return values.Select(item => (T)(object) item).ToList();
        }

        /// <summary>
        /// Extends the enum to return all values of the type.
        /// </summary>
        /// <typeparam name="T">The enumerated type to return.</typeparam>
        /// <returns>Returns the values of the enumerated type.</returns>
        public static IEnumerable<T> GetValues<T>() where T : struct, IConvertible
        {
            return GetValues<T>((Enum)(object)default(T));
        }

        /// <summary>
        /// Gets the values for the specified enum.
        /// </summary>
        /// <param name="enumeration">The enum value.</param>
        /// <returns>
        /// Returns a <see cref="IEnumerable{T}"/> of <see cref="Enum"/>.  To access the 
        /// specific type, use one of the overloaded methods.
        /// </returns>
        public static IEnumerable<Enum> GetValues(this Enum enumeration)
        {
            var values = new List<Enum>();
            FieldInfo[] fields =
                enumeration.GetType().GetFields(BindingFlags.Static | BindingFlags.Public);

            foreach (FieldInfo fieldInfo in fields)
            {
                values.Add((Enum)fieldInfo.GetValue(enumeration));
            }

            return values;
        }
    }
}
