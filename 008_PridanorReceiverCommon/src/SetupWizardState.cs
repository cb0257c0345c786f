namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Defines the current state of the Setup Wizard
    /// </summary>
    public enum SetUpWizardState
    {
        /// <summary>
        /// State not set
        /// </summary>
        NoState = 0,
        /// <summary>
        /// Implicitly numbered: this state is 1, ChargerConnected is 4 and SetUpWizardDisabled is
        /// 5, so inserting a state renumbers those after it.
        /// </summary>
        DeviceResetOrUpdateDetected,
        USBConnectedChargerDetect,
        USBConnectedNoChargerDetect,
        ChargerConnected,
        /// <summary>
        /// Setup Wizard is Disabled
        /// </summary>
        SetUpWizardDisabled
    }

}
