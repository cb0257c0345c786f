/*
 * Int-backed button actions, where 2 stands for a press followed by a release.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum ButtonPressState
    {
        Press = 0,
        Release = 1,
        SinglePressThenRelease = 2
    }
}
