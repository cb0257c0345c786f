/*
 * Internal callback reporting progress as a task number out of a total task count.
 */
namespace Pridanor.Receiver.Secure
{
    internal delegate void ReportProgressDelegate(int task, int totalTasks);
}
