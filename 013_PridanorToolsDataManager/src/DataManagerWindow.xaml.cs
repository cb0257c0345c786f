/*
 * Holds part of the main window's state: a culture property stored as a dependency property whose
 * key is registered on Program, plus fields for a culture-change timer, the current patient, a
 * background worker, agreement and dirty flags, and the R2 receiver's port and state.
 */
namespace Pridanor.Tools.DataManager
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data.SqlClient;
  using System.Diagnostics;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Documents;
  using System.Windows.Forms.Integration;
  using System.Windows.Threading;

  using Pridanor.Common;
  using Pridanor.Common.Data;
  using Pridanor.R2Receiver;
  using Pridanor.Client.Common;
  using Pridanor.FileTransfer;

  /// <summary>
  ///   Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    // Private fields.
    private event Action<string, object> PostMessage;

    private const string TraceTitle = "Trace:MainWindow";

    private bool m_isLoaded;

    public CultureInfo CurrentCulture
    {
      // The value lives in the window's dependency-property store rather than a backing field, so
      // the cast assumes only CultureInfo values (or null) are ever set.
      get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
      set { SetValue(Program.CurrentCultureProperty, value); }
    }

    private DispatcherTimer m_cultureChangeTimer;
    private Guid m_currentPatientId;
    private System.ComponentModel.BackgroundWorker m_backgroundWorker;

    // this is used by the daily stats control that supports multiple day selection
    private bool m_isCurrentDaysOfTheWeekMultipleSelect;

    // used for the clinical features
    private bool m_didAcceptLicenseAgreement;
    private bool m_didAcceptSupportAgreement;
    private bool m_isReadyToScanDeviceList;
    private bool m_isSuccessA1cDirty;

    /// <summary>
    /// The port object and the int port number below are kept as separate fields.
    /// </summary>
    private Pridanor.R2Receiver.UsbComPort m_virtualR2Port;
    private int m_lastKnownR2ReceiverPort;
    private R2ReceiverState m_r2ReceiverState;
    private List<string> DoctorNames { get; set; }
  }
}
