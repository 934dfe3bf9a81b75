  /*
   * Reads a type's names and values by reflection over its public static fields, which for an enum
   * are its members, in the order GetFields returns them.
   */
  using System.Linq;
  using System.Reflection;

  namespace System
  {
    public class MobileEnum
    {
      public static string[] GetNames(Type enumType)
      {
        FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

        return fields.Select(f => f.Name).ToArray();
      }

      public String GetName(Type enumType, object value)
      {
        FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

        foreach (var field in fields)
        {
          // GetValue ignores its object argument for a static field. object.Equals on boxed values
          // needs value to be of the enum type itself, so a plain int with the same number does
          // not match.
          if(object.Equals(field.GetValue(enumType), value))
          {
            return field.Name;
          }
        }

        // With no match the caller gets an empty string rather than null or an exception.
        return string.Empty;
      }

      public Array GetValues(Type enumType)
      {
        FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

        return fields.Select(fieldInfo => fieldInfo.GetValue(enumType)).ToArray();
      }
    }
}
