/*
 * Account kinds, with Unknown as the zero default beside Any, Publisher and Subscriber.
 */
namespace Pridanor.Common.Data
{
    public enum AccountType
    {
        Unknown,
        Any,
        Publisher,
        Subscriber,
    }
}
