using System;
using System.Diagnostics;
using System.Threading;
namespace Pridanor.Common
{
	/// <summary>
	/// Abstract base class for "long running" operations.
	/// </summary>
	/// <remarks>
	/// <para>This class implements <see cref="Pridanor.Common.ILongRunningOperation"/>, see that 
	/// interface for a complete description of long running operations and how to use derived 
	/// classes.</para>
	/// <para>Member naming conventions:</para>
	/// <list type="bullet">
	///	 <item>
	///		<term>IsXxx</term> 
	///		<description>Refers to whether or not the object is in the state Xxx.</description>
	///	 </item>
	///	 <item>
	///		<term>RequestXxx</term> 
	///		<description>The state object is being asked to begin the transition to the Xxx state, 
	///		but not wait for a response.  This is a non-blocking function call.</description>
	///	 </item>
	///	 <item>
	///		<term>Xxx [when phrase in infinitive mode -- Exit()]</term> 
	///		<description>This function will block until the object reaches the Xxx state or a timeout occurs.
	///		This includes all forms of the word in infinitive mode--Pause, Resume, etc.</description>
	///	 </item>
	/// </list>
	/// <para><strong>Thread Safety</strong></para>
	/// <para>All operation control methods (<see cref="RequestExit" />, <see cref="Exit()" />,
	/// <see cref="Abort()" />, <see cref="RequestPause" />, <see cref="Pause()" />,
	/// <see cref="RequestResume" />, <see cref="M:Exit(System.TimeSpan)" />, and <see cref="M:Abort(System.Exception)" />)
	/// are intended to be called by a controller thread.  It is completely safe for the controller 
	/// thread to call any of these methods while any number of operation threads are calling protected derived member methods.</para>
	/// </remarks>
	/// <seealso cref="Pridanor.Common.ILongRunningOperation"/>
	/// <example>
	/// <para>The following code demonstrates creating and using a worker thread to take hashes 
	/// of the last write time for every directory in a folder.</para>
	/// <list type="number">
	///	 <item>
	///		<description>Definition of TimeStampWriter class.</description>
	/// <code>
	///class TimeStampWriter : Pridanor.Common.LongRunningOperation
	///{
	///	public readonly FileInfo File;
	///	
	///	public TimeStampWriter(string pstrFile)
	///	{
	///		File = new FileInfo(pstrFile);
	///	}
	///	
	///	public override void Run()
	///	{
	///		bool booExitRequested = false;
	///		ChangeOperationState(LongRunningOperationState.Running);
	///		while(!booExitRequested)
	///		{
	///			int intEvent = WaitOperation(new TimeSpan(0, 0, 5));
	///			switch(intEvent)
	///			{
	///			case (int)EventIndexes.ExitRequested:
	///				ChangeOperationState(LongRunningOperationState.Exiting);
	///				booExitRequested = true;
	///				break;
	///			case (int)EventIndexes.NoEvent:
	///				using (StreamWriter sw = File.AppendText())
	///				{
	///					sw.WriteLine(DateTime.Now.ToString());
	///				}
	///				break;
	///			}
	///		}
	///		m_operationEndedEvent.Set();
	///	}
	///	
	///	public override void RunInBackground()
	///	{
	///		ThreadPool.QueueUserWorkItem(new WaitCallback(BackgroundRunHelper));
	///	}
	///}
	/// </code>
	///		</item>
	///		<item>
	///		<description>Client code which creates an object and runs it in the background.</description>
	///		<code>
	///public Window1()
	///{
	///	InitializeComponent();
	///	m_twdTimeStampWriter = new TimeStampWriter(@"C:\TimeStamps.txt");
	///	m_twdTimeStampWriter.RunInBackground();
	///}
	///		</code>
	///		</item>
	///		<item>
	///			<description>
	///			Client code that exits a long running operation and cleans up the system resources that it was using,
	///			including the worker thread that it was running on.
	///			</description>
	///		<code>
	///if (twdAdvDetect != null)
	///{
	///	twdAdvDetect.Exit();
	///}
	///twdAdvDetect.Dispose();
	///		</code>
	///		</item>
	/// </list>
	/// </example>
	public abstract class LongRunningOperation : ILongRunningOperation, IDisposable
	{
		protected LongRunningOperationState m_currentState;

		protected ManualResetEvent m_exitRequestedEvent;

		protected ManualResetEvent m_operationEndedEvent;

		protected ManualResetEvent m_pauseRequestedEvent;

		protected ManualResetEvent m_operationPausedEvent;

		protected ManualResetEvent m_resumeRequestedEvent;

		protected Exception m_abortedException;

		protected object m_operationLock;

		public readonly TimeSpan InfiniteTimeSpan;

		private EventHandler<OperationStateChangedEventArgs> m_stateChangedEvent;

		private bool m_isDisposed;

		public event EventHandler<OperationStateChangedEventArgs> StateChangedEvent
		{
			add
			{
				EventHandler<OperationStateChangedEventArgs> eventHandler = m_stateChangedEvent;
				EventHandler<OperationStateChangedEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<OperationStateChangedEventArgs> value2 = (EventHandler<OperationStateChangedEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<OperationStateChangedEventArgs>>(ref m_stateChangedEvent, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler<OperationStateChangedEventArgs> eventHandler = m_stateChangedEvent;
				EventHandler<OperationStateChangedEventArgs> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<OperationStateChangedEventArgs> value2 = (EventHandler<OperationStateChangedEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<OperationStateChangedEventArgs>>(ref m_stateChangedEvent, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
		}

		public bool IsReady => m_currentState == LongRunningOperationState.Ready;

		public bool IsStarting => m_currentState == LongRunningOperationState.Starting;

		public bool IsReadyOrStarting
		{
			get
			{
				LongRunningOperationState currentState = m_currentState;
				if (currentState != LongRunningOperationState.Ready)
				{
					return currentState == LongRunningOperationState.Starting;
				}
				return true;
			}
		}

		public bool IsRunning
		{
			get
			{
				LongRunningOperationState currentState = m_currentState;
				if (currentState == LongRunningOperationState.Running || currentState == LongRunningOperationState.Exiting)
				{
					return true;
				}
				return currentState == LongRunningOperationState.Resuming;
			}
		}

		public bool IsExited => m_currentState == LongRunningOperationState.Exited;

		public bool IsExiting => m_currentState == LongRunningOperationState.Exiting;

		public bool IsAborted
		{
			get
			{
				LongRunningOperationState currentState = m_currentState;
				if (currentState != LongRunningOperationState.Aborting)
				{
					return currentState == LongRunningOperationState.Aborted;
				}
				return true;
			}
		}

		public bool IsPaused => m_currentState == LongRunningOperationState.Paused;

		public bool IsPausing => m_currentState == LongRunningOperationState.Pausing;

		public bool IsResuming => m_currentState == LongRunningOperationState.Resuming;

		public LongRunningOperationState CurrentState => m_currentState;

		public Exception AbortedException
		{
			get
			{
				return m_abortedException;
			}
			protected set
			{
				m_abortedException = value;
			}
		}

		protected bool IsDisposed
		{
			get
			{
				lock (this)
				{
					return m_isDisposed;
				}
			}
		}

		private void FireStateChangedEvent(DateTime timeStamp, LongRunningOperationState priorState, LongRunningOperationState currentState)
		{
			EventHandler<OperationStateChangedEventArgs> obj = m_stateChangedEvent;
			EventUtils.FireEventAsync(obj, new object[] { this, new OperationStateChangedEventArgs(timeStamp, priorState, currentState) });
		}

		public virtual void ClearAllEventsBeforeExit()
		{
			m_stateChangedEvent = null;
		}

		protected void ChangeOperationState(LongRunningOperationState newState)
		{
			DateTime dateTimeNow = TimeManager.DateTimeNow;
			LongRunningOperationState currentState = m_currentState;
			m_currentState = newState;
			FireStateChangedEvent(dateTimeNow, currentState, newState);
		}

		protected int WaitOperation(TimeSpan timeout)
		{
			ManualResetEvent[] waitHandles = new ManualResetEvent[] { m_exitRequestedEvent, m_operationEndedEvent, m_pauseRequestedEvent, m_resumeRequestedEvent };
			return WaitHandle.WaitAny(waitHandles, timeout, exitContext: false);
		}

		protected int WaitOperation(TimeSpan timeout, ManualResetEvent privateEvent)
		{
			ManualResetEvent[] waitHandles = new ManualResetEvent[5] { privateEvent, m_exitRequestedEvent, m_operationEndedEvent, m_pauseRequestedEvent, m_resumeRequestedEvent };
			return WaitHandle.WaitAny(waitHandles, timeout, exitContext: false);
		}

		public abstract void Run();

		public abstract void RunInBackground();

		public virtual void Abort()
		{
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (!IsReady && !IsAborted)
				{
					ChangeOperationState(LongRunningOperationState.Aborting);
					m_exitRequestedEvent.Set();
				}
			}
		}

		public virtual void Abort(Exception exception)
		{
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (!IsReady && !IsAborted)
				{
					AbortedException = exception;
					ChangeOperationState(LongRunningOperationState.Aborting);
					m_exitRequestedEvent.Set();
				}
			}
		}

		public virtual void Reset()
		{
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				bool flag = false;
				if (IsRunning)
				{
					flag = true;
				}
				m_exitRequestedEvent.Reset();
				m_operationEndedEvent.Set();
				m_pauseRequestedEvent.Reset();
				m_operationPausedEvent.Reset();
				m_resumeRequestedEvent.Reset();
				m_abortedException = null;
				ChangeOperationState(LongRunningOperationState.Ready);
				if (flag)
				{
					throw new ApplicationException(CSUACSelfElevation.sfxa.d_9e4ao("此㬄蓡篓蹬Ʃ촱㎷缘촻", "腪훱껼ࣟ윌덝뇷Ț", 8, 58));
				}
			}
		}

		public virtual bool RequestExit()
		{
			bool result = false;
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (m_currentState == LongRunningOperationState.Running)
				{
					ChangeOperationState(LongRunningOperationState.Exiting);
					m_exitRequestedEvent.Set();
					m_resumeRequestedEvent.Set();
					result = true;
				}
			}
			return result;
		}

		public virtual void Exit()
		{
			Exit(TimeSpan.FromSeconds(20.0));
		}

		public virtual void Exit(TimeSpan timeout)
		{
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (m_currentState == LongRunningOperationState.Running)
				{
					ChangeOperationState(LongRunningOperationState.Exiting);
					m_exitRequestedEvent.Set();
					m_resumeRequestedEvent.Set();
				}
			}
			m_operationEndedEvent.WaitOne(timeout, exitContext: false);
		}

		public virtual bool RequestPause()
		{
			bool result = false;
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (m_currentState == LongRunningOperationState.Running)
				{
					ChangeOperationState(LongRunningOperationState.Pausing);
					m_pauseRequestedEvent.Set();
					result = true;
				}
			}
			return result;
		}

		public virtual void Pause()
		{
			Pause(TimeSpan.FromSeconds(20.0));
		}

		public virtual void Pause(TimeSpan timeout)
		{
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (m_currentState == LongRunningOperationState.Running)
				{
					ChangeOperationState(LongRunningOperationState.Pausing);
					m_pauseRequestedEvent.Set();
				}
			}
			ManualResetEvent[] waitHandles = new ManualResetEvent[] { m_exitRequestedEvent, m_operationEndedEvent, m_operationPausedEvent };
			WaitHandle.WaitAny(waitHandles, timeout, exitContext: false);
		}

		protected virtual void Paused()
		{
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (m_currentState == LongRunningOperationState.Pausing)
				{
					ChangeOperationState(LongRunningOperationState.Paused);
					m_pauseRequestedEvent.Reset();
					m_operationPausedEvent.Set();
				}
			}
		}

		public virtual void RequestResume()
		{
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (m_currentState == LongRunningOperationState.Paused)
				{
					ChangeOperationState(LongRunningOperationState.Resuming);
					m_operationPausedEvent.Reset();
					m_resumeRequestedEvent.Set();
				}
			}
		}

		protected virtual void Resumed()
		{
			object operationLock = m_operationLock;
			lock (operationLock)
			{
				if (m_currentState == LongRunningOperationState.Resuming)
				{
					ChangeOperationState(LongRunningOperationState.Running);
					m_resumeRequestedEvent.Reset();
				}
			}
		}

		[Conditional("DEBUG")]
		protected void CheckDisposed()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName, CSUACSelfElevation.sfxa.d_9e4ao("", "", 4, 27));
			}
		}

		public void Dispose()
		{
			lock (this)
			{
				if (!m_isDisposed)
				{
					m_isDisposed = true;
					Cleanup();
					GC.SuppressFinalize(this);
				}
			}
		}

		protected virtual void Cleanup()
		{
			if (!IsDisposed)
			{
				return;
			}
			m_stateChangedEvent = null;
			if (m_exitRequestedEvent != null)
			{
				m_exitRequestedEvent.Close();
				m_exitRequestedEvent = null;
			}
			if (m_operationEndedEvent != null)
			{
				m_operationEndedEvent.Close();
				m_operationEndedEvent = null;
			}
			if (m_pauseRequestedEvent != null)
			{
				m_pauseRequestedEvent.Close();
				m_pauseRequestedEvent = null;
			}
			if (m_operationPausedEvent != null)
			{
				m_operationPausedEvent.Close();
				m_operationPausedEvent = null;
			}
			if (m_resumeRequestedEvent != null)
			{
				m_resumeRequestedEvent.Close();
				m_resumeRequestedEvent = null;
			}
		}
	}
}
