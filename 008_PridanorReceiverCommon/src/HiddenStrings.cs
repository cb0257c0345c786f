// Plain stand-in for the hidden-string helper rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0 and the
// obfuscated namespaces TransmitterPrivateDataRecord imports: it decodes nothing and returns its
// argument (a number) unchanged, as text. Paths that need the hidden text do not work with it.
namespace d42o_1b0x7m8717vup5h2pvpdhbtl9n
{
    internal static class rmA1YwidQkKtKvsHW4z8
    {
        internal static string JOM8sWI2UQMTh085UdO0(int id)
        {
            return id.ToString();
        }
    }
}

namespace mijnnz5ik9arlux5bntuijkg79g80
{
}

namespace nk7yip4s72chrag2qj14j41m7ehsk0
{
}

namespace k3p6qfrx9wzmnmypdkrq3hotk526sn
{
}
