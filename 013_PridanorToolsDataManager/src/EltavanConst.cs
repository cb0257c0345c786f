namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Constants the Data Manager's calculations share.
    /// </summary>
    internal static class EltavanConst
    {
        public const int NumberOfDaysPerWeek = 7;
    }
}
