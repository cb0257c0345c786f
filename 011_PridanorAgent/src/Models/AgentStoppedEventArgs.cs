/*
 * EventArgs subclass that carries no data beyond its base type.
 */
using System;

namespace Pridanor.Agent.Models
{
    public class AgentStoppedEventArgs : EventArgs
    {
        public AgentStoppedEventArgs()
        {            
        }
    }
}
