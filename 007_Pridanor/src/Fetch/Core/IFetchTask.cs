/*
 * Contract for an object that runs one fetch asynchronously.
 */
using System.Threading.Tasks;

namespace Pridanor.Fetch.Core
{
    public interface IFetchTask
    {
        Task DoFetch();
    }
}
