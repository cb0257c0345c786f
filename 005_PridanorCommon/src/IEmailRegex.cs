/*
 * Contract for checking whether a string is a valid e-mail address.
 */
namespace Pridanor.Common
{
    public interface IEmailRegex
    {
        bool IsValidEmail(string email);
    }
}
