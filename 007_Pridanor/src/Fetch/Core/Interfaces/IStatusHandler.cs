/*
 * Receives progress feedback: status and title text, and progress with or without a maximum.
 */
namespace Pridanor.Fetch.Core.Interfaces
{
    public interface IStatusHandler
    {
        void SetStatusText(string text);
        void SetTitleText(string text);
        void SetProgress(uint progress, uint max);
        void SetProgress(uint progress);
    }
}
