// Stand-in for the hidden-string helper that the code calls: it returns its argument unchanged.
// Nothing is decoded here and no plain text takes the place of the hidden strings.
namespace CSUACSelfElevation
{
    internal static class sfxa
    {
        internal static string d_9e4ao(string text, string key, int a, int b)
        {
            return text;
        }
    }
}
