/*
 * One-way WPF converter that turns an XPatientInformation into the name
 * Program.CalculatePatientSystemDisplayName gives; any other value, including null, yields
 * Binding.DoNothing, so the target keeps its current value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
  public class PatientDisplayConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      object result = Binding.DoNothing;

      if (value != null && value is XPatientInformation)
      {
        result = Program.CalculatePatientSystemDisplayName(value as XPatientInformation);
      }

      return result;
    }

    /// <summary>
    /// Edits to the displayed name never reach the source, because ConvertBack always returns
    /// Binding.DoNothing.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      object result = Binding.DoNothing;

      // Nothing to do here

      return result;
    }
    #endregion
  }
}
