/*
 * Command with no parameters that any role may run, since SkipDomainAuth bypasses the role check;
 * it only completes, with null data.
 */
namespace Pridanor.Agent.Core.Commands
{
    [Pridanor.Agent.Core.Models.Command("echo", SkipDomainAuth = true)]
    public class Echo : CommandBase, ICommand
    {
        public override void OnInitialized()
        {
            // Any parameter at all makes initialization throw.
            Params.ValidateExpectedCount(0);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            return CommandResult.CreateAsCompleteWithResult(null);
        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
