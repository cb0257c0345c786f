/*
 * One-way WPF converter that shows a stored gender string as its localized name by parsing it to
 * GenderType and passing it to Program.GetLocalizedEnumString.
 */
using System;
using System.Windows.Data;
using Pridanor.Common;


namespace Pridanor.Tools.DataManager
{
  public class PatientGenderConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      object result = Binding.DoNothing;

      if (value != null && value is string)
      {
        string stringValue = value as string;
        // IsDefined with a string matches member names only and is case-sensitive, so a
        // differently cased name or a numeric string leaves the binding unchanged.
        if (Enum.IsDefined(typeof(GenderType), stringValue))
        {
          GenderType gender = (GenderType) Enum.Parse(typeof(GenderType), stringValue);
          result = Program.GetLocalizedEnumString(gender);
        }
      }

      return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      object result = Binding.DoNothing;

      // Nothing to do here

      return result;
    }
    #endregion
  }
}
