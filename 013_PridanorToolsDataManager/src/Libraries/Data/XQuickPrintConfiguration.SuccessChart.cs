/*
 * Adds the success chart period to a Quick Print preset, kept in attribute
 * SuccessChartPeriodOption and read back as the program's enum.
 */
using Pridanor.Tools.DataManager;

namespace Pridanor.Common.Data
{
    public partial class XQuickPrintConfiguration
    {
        internal Program.SuccessChartPeriodOptions SuccessChartPeriodOption
        {
            get { return GetAttributeAsEnum<Program.SuccessChartPeriodOptions>("SuccessChartPeriodOption"); }
            set { SetAttribute("SuccessChartPeriodOption", value); }
        }
    }
}
