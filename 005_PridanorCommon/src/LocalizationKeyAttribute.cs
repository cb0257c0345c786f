using System;
using System.Reflection;

namespace Pridanor.Common
{
  [AttributeUsage( AttributeTargets.Field, AllowMultiple = false )]
  public class LocalizationKeyAttribute : Attribute
  {
    public LocalizationKeyAttribute( string key )
    {
      ResourceKey = key;
    }

    public string ResourceKey { get; private set; }

    /// <summary>
    /// Gets the Attribute that defines the resource key for localization given an enum value.
    /// </summary>
    /// <param name="en">Enum value to get resource key for.</param>
    /// <returns>Resource key used to localize the given enum value.  This will be null if no key is defined on the given enum value.</returns>
    public static string GetResourceKey( Enum en )
    {
      String name = en.ToString();

      FieldInfo fi = en.GetType().GetField( name );
      LocalizationKeyAttribute[] arr
          = (LocalizationKeyAttribute[])fi.GetCustomAttributes(typeof(LocalizationKeyAttribute),
                                                                     false);
      String result = null;

      if ((arr != null) && (arr.Length > 0))
      {
        result = arr[0].ResourceKey;
      }

      if (String.IsNullOrEmpty(result))
      {
        result = null;
      }

      return result;
    }
  }
}
