/*
 * Carries the timestamp and the prior and current states of a long-running operation's state
 * change; the constructor sets all three values, and the private setters keep outside code from
 * changing them.
 */
using System;

namespace Pridanor.Common
{
  public class OperationStateChangedEventArgs : EventArgs
  {
    public DateTime TimeStamp { get; private set; }
    public LongRunningOperationState PriorState { get; private set; }
    public LongRunningOperationState CurrentState { get; private set; }

    public OperationStateChangedEventArgs(DateTime timeStamp, LongRunningOperationState priorState, LongRunningOperationState currentState)
    {
      this.TimeStamp = timeStamp;
      this.PriorState = priorState;
      this.CurrentState = currentState;
    }
  }
}
