/*
 * Maps a command name to a command object. It scans the executing assembly for a type whose
 * CommandAttribute name matches, resolves that type from the Unity container so its constructor
 * dependencies are injected, and then checks the caller's role; the returned command is not yet
 * initialized.
 */
using System;
using System.Reflection;
using Pridanor.Agent.Core.Models;
using Unity;

namespace Pridanor.Agent.Core.Commands
{
    public class CommandFactory
    {
        IUnityContainer container;
        public CommandFactory(IUnityContainer container)
        {
            this.container = container;
        }
        public ICommand Create(string commandName, in ISessionContext context, out ResponseErrorCode errorCode)
        {
            ICommand command = null;
            errorCode = ResponseErrorCode.None;

            // Find the element of the command helper classes that has a matching command name attribute 
            Type commandType = null;
            // The loop does not stop at a match, so if two types share a name, the last one
            // enumerated is used.
            foreach (Type p in Assembly.GetExecutingAssembly().GetTypes())
            {
                object[] attributes = p.GetCustomAttributes(typeof(CommandAttribute), true);
                if (attributes.Length > 0 && (attributes[0] as CommandAttribute)?.Name == commandName)
                {
                    commandType = p;
                }
            }

            if (commandType != null)
            {
                command = commandType != null ? container.Resolve(commandType) as ICommand : null;
            }

            // The result is null with NotFound when no type matched or the resolved object is not
            // an ICommand, and null with Unauthorized when the role check fails.
            if (command == null)
            {
                errorCode = ResponseErrorCode.NotFound;
            }
            else if (!command.IsAuthorized(in context))
            {
                errorCode = ResponseErrorCode.Unauthorized;
                command = null;
            }

            return command;
        }
    }
}
