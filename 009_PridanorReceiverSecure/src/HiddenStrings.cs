// Plain stand-in for the code's hidden-string helpers (StringDecoder.Decode, ko5yef0.of3bdshiv):
// it decodes nothing and returns its first argument unchanged, so the calls compile. Paths that
// need the hidden text do not work with it.
namespace Pridanor.Receiver.Secure
{
    internal static class StringDecoder
    {
        internal static string Decode(string text, string key, int a, int b)
        {
            return text;
        }
    }

    internal static class ko5yef0
    {
        internal static string of3bdshiv(string text, string key, int a, int b)
        {
            return text;
        }
    }
}
