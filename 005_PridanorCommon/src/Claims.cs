/*
 * Holds the claim type URI under which a user name travels.
 */
namespace Pridanor.Common
{
    public static class Claims
    {
        public static class User
        {
            public const string UserName = "urn:Pridanor/UserName";
        }
    }
}
