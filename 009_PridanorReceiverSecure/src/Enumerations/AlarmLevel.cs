/*
 * Byte-sized alarm levels, from first alert through re-alerts to silenced and hidden; any use
 * triggers an obsolete compiler warning.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum AlarmLevel : byte
    {
        FirstAlert = 0,
        Realert1 = 1,
        Realert2 = 2,
        Realert3 = 3,
        Realert4 = 4,
        Realert5Plus = 5,
        Silence = 6,
        DoNotShow = 7
    }
}
