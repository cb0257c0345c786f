using System;
using System.Collections.Generic;
using Pridanor.Common;
using Pridanor.ReceiverApi;

namespace Pridanor.Tools.DataManager
{
  /// <summary>
  /// Holds the receivers attached at one time: any number of G4 receivers and at most one R2
  /// receiver.
  /// </summary>
  class AttachedReceiversContext
  {
    #region Properties

    public Guid ContextId { get; set; }
    public List<DeviceRegistryInfo> AttachedG4Receivers { get; set; }
    public XObject AttachedR2Receiver { get; set; }

    /// <summary>
    /// For example, two G4 entries plus an R2 receiver gives 3.
    /// </summary>
    public int Count
    {
      get
      {
        int count = 0;
        if (AttachedG4Receivers != null)
          count += AttachedG4Receivers.Count;
        if (AttachedR2Receiver != null)
          count++;
        return count;
      }
    }

    /// <summary>
    /// Empty unless exactly one receiver is attached. It is also empty when that G4 entry's Tag is
    /// not an XObject.
    /// </summary>
    public string SerialNumber
    {
      get
      {
        string result = string.Empty;

        // If there is only one receiver then we will return the serial number
        if (Count == 1)
        {
          // Check R2
          if (AttachedR2Receiver != null)
            result = AttachedR2Receiver.GetAttribute<string>("SerialNumber");

          // Check G4
          if (AttachedG4Receivers != null && AttachedG4Receivers.Count == 1)
          {
            XObject receiverInformation = AttachedG4Receivers[0].Tag as XObject;
            if (receiverInformation != null)
              result = receiverInformation.GetAttribute<string>("SerialNumber");
          }
        }

        return result;
      }
    }

    /// <summary>
    /// False unless exactly one receiver is attached. R2 reads "DisplayMode" while G4 reads
    /// "BlindMode". Blinded means the value equals the name of BlindedModeType.Blinded.
    /// </summary>
    public bool IsBlinded
    {
      get
      {
        bool result = false;

        // If there is only one receiver then we will return the blind mode state
        if (Count == 1)
        {
          // Check R2
          if (AttachedR2Receiver != null)
            result = AttachedR2Receiver.GetAttribute<string>("DisplayMode") == BlindedModeType.Blinded.ToString();

          // Check G4
          if (AttachedG4Receivers != null && AttachedG4Receivers.Count == 1)
          {
            XObject receiverInformation = AttachedG4Receivers[0].Tag as XObject;
            if (receiverInformation != null)
              result = receiverInformation.GetAttribute<string>("BlindMode") == BlindedModeType.Blinded.ToString();
          }
        }

        return result;
      }
    }

    #endregion Properties

    #region Construction/Disposal

        #region AttachedReceiversContext()

    /// <summary>
    /// Each instance gets a fresh ContextId. The G4 list starts empty and the R2 receiver starts
    /// null.
    /// </summary>
    public AttachedReceiversContext()
    {
      ContextId = Guid.NewGuid();
      AttachedG4Receivers = new List<DeviceRegistryInfo>();
    }

    #endregion AttachedReceiversContext()

    #endregion Construction/Disposal
  }
}
