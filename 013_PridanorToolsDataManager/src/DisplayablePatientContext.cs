/*
 * Wraps a patient context with a SystemDisplayName computed by
 * Program.CalculatePatientSystemDisplayName from the inherited PatientInformation; each
 * constructor passes its argument to the matching base constructor, then fills the name.
 */
using System.Xml;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
  public class DisplayablePatientContext : XPatientContext
  {
    #region Properties

    public string SystemDisplayName { get; set; }

    #endregion Properties

    #region Construction/Disposal

    public DisplayablePatientContext()
    {
            SystemDisplayName = Program.CalculatePatientSystemDisplayName(PatientInformation); 
    }
    
    public DisplayablePatientContext(XmlDocument ownerDocument) : base(ownerDocument)
    {
        SystemDisplayName = Program.CalculatePatientSystemDisplayName(PatientInformation);
    }
    
    public DisplayablePatientContext(XmlElement element) : base(element)
    {
        SystemDisplayName = Program.CalculatePatientSystemDisplayName(PatientInformation); 
    }

    /// <summary>
    /// Builds on the other context's Element, and the name is set only here, so later edits to
    /// PatientInformation do not update SystemDisplayName.
    /// </summary>
    public DisplayablePatientContext(XPatientContext xPatientContext) : base(xPatientContext.Element)
    {
        SystemDisplayName = Program.CalculatePatientSystemDisplayName(PatientInformation); 
    }

    #endregion Construction/Disposal
  } 

}
