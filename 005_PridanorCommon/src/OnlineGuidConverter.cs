/*
 * Extends the standard Guid type converter so that converting to a string goes through
 * CommonTools.ConvertToString, while other destination types use the base conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Pridanor.Common
{
  public class OnlineGuidConverter : GuidConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == null)
      {
        throw new ArgumentNullException("destinationType");
      }

      if (destinationType == typeof(string))
      {
        // The unboxing cast needs value to be a boxed Guid; null or another type throws here
        // rather than reaching the base converter.
        return CommonTools.ConvertToString((Guid)value);
      }

      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
