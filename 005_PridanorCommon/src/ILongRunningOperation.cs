/*
 * Defines the lifecycle contract for an operation that runs in the foreground or background and
 * can be paused, resumed, exited or aborted. Request methods start a transition, while
 * CurrentState, the Is flags and StateChangedEvent report where the operation stands. The Exit and
 * Pause overloads that take a TimeSpan accept a time limit, and the parameterless ones take none.
 */
using System;

namespace Pridanor.Common
{
    /// <summary>
    /// Most settled states have a transitional one before them: Starting before Running, Pausing
    /// before Paused, Exiting before Exited, Aborting before Aborted, and Resuming leading out of
    /// Paused.
    /// </summary>
    public enum LongRunningOperationState
    {
        Unknown,
        Ready,
        Starting,
        Running,
        Pausing,
        Paused,
        Resuming,
        Exiting,
        Exited,
        Aborting,
        Aborted
    }

    public interface ILongRunningOperation
    {
        #region Properties
        bool IsReady                                    { get; }
        /// <summary>
        /// True for either of two states, so callers need not test Ready and Starting separately.
        /// </summary>
        bool IsReadyOrStarting                          { get; }
        bool IsRunning                                  { get; }
        bool IsExited                                   { get; }
        bool IsExiting                                  { get; }
        bool IsAborted                                  { get; }
        bool IsPaused                                   { get; }
        bool IsPausing                                  { get; }

        LongRunningOperationState CurrentState          { get; }

        /// <summary>
        /// Exception tied to an abort; the Abort(Exception) overload is the member that accepts
        /// one.
        /// </summary>
        Exception AbortedException                      { get; }

        /// <summary>
        /// Raised with OperationStateChangedEventArgs so subscribers can follow transitions without
        /// polling CurrentState.
        /// </summary>
        event EventHandler<OperationStateChangedEventArgs> StateChangedEvent;

        #endregion

        #region Public Functions

        void Abort();
        void Abort(Exception exception);

        void Run();
        void RunInBackground();

        void Reset();

        bool RequestExit();                                 // Returns true if exit initiated, false if already exited
        void Exit();
        void Exit(TimeSpan timeout);

        bool RequestPause();                                // Returns true if pause initiated, false if already paused
        void Pause();
        void Pause(TimeSpan timeout);
        void RequestResume();
        #endregion
    }
}
