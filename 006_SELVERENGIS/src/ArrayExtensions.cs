/*
 * Copies a part of an array.
 */
using System;

namespace SELVEREN.GIS
{
    public static class ArrayExtensions
    {
        public static T[] SubArray<T>(this T[] array, int start, int length)
        {
            var result = new T[length];
            // Throws if start plus length passes the source's end; a length of 0 gives an empty
            // array.
            Array.Copy(array, start, result, 0, length);
            return result;
        }
    }
}
