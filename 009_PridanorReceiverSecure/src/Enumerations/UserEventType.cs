/*
 * Names user event types in one byte, None at 0 and 1 to 6 for meals, insulin, health, exercise,
 * glucose entry and calibration.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
         
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum UserEventType : byte
    {
        None = 0,
        Meals = 1,
        Insulin = 2,
        Health = 3,
        Exercise = 4,
        GlucoseEntry = 5,
        Calibration = 6
    }

    #endregion
}

#pragma warning restore 1591
