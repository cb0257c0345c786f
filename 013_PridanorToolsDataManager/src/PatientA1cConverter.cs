using System;
using System.Windows.Data;
using System.Globalization;

namespace Pridanor.Tools.DataManager
{
  /// <summary>
  /// Data conversion responsible for getting the a1c value from the binding and displaying it as well as converting it back when saved.
  /// </summary>
  public class PatientA1cConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      object result = Binding.DoNothing;

      if (value != null && value is double)
      {
        // Formats with the current thread culture, so 6.5 shows as "6.5" or "6,5".
        result = ((double)value).ToString();
      }

      return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      object result = Binding.DoNothing;

      if (value != null && value is string)
      {
        
          // Accepts only digits and a decimal point in the current thread culture. A sign, spaces
          // or thousands separators throw FormatException.
          double a1c = double.Parse((string)value, NumberStyles.AllowDecimalPoint);
            result = a1c;
       
      }

      return result;
      

    }

    #endregion
  }
}
