/*
 * Adapts SuperSocket's ILog interface onto the agent's ILogger, so SuperSocket's own messages land
 * in the agent log. Every Is...Enabled flag returns true, so SuperSocket never filters and every
 * call is formatted and written. The plain Error and Fatal calls and every overload that takes an
 * exception go to WriteError. All other calls, including each ...Format overload, go to WriteInfo,
 * with the level kept only in a "SuperSocket - Level:" text prefix. SuperSocketLogFactory returns
 * one ILog for every name, so a single adapter passed to it serves all of SuperSocket's loggers.
 */
using System;

namespace Pridanor.Agent.Core
{
    /// <summary>
    /// Provides a SuperSocket logger that uses the agent logs.
    /// </summary>
    public class SuperSocketLogger : SuperSocket.SocketBase.Logging.ILog
    {
        /// <summary>
        /// Agent log that receives every message; it is set once in the constructor and is never
        /// null afterwards.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// Fails fast on a null logger, so no later log call can hit a null reference.
        /// </summary>
        public SuperSocketLogger(ILogger logger)
        {                       
            logger.ThrowOnNull(() => logger);
            this.logger = logger; 
        }

        /// <summary>
        /// Always true, as are the other four Is...Enabled properties, so callers that check the
        /// flag before building a message never skip it; no filtering happens in this adapter.
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsFatalEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsWarnEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The message object is formatted through {0}, so a null message yields empty text after
        /// the prefix rather than an exception.
        /// </summary>
        public void Debug(object message)
        {
            logger.WriteInfo(string.Format("SuperSocket - Debug: {0}", message));
        }

        /// <summary>
        /// Passing an exception switches the target to WriteError even at debug level, so the
        /// exception is handed to the agent logger along with the text.
        /// </summary>
        public void Debug(object message, Exception exception)
        {
            logger.WriteError(string.Format("SuperSocket - Debug: {0}", message), exception);
        }

        /// <summary>
        /// The prefix is concatenated after formatting, so braces in it never act as placeholders;
        /// a format string with more placeholders than arguments, e.g. DebugFormat("{0} {1}", x),
        /// makes string.Format throw FormatException out of this call.
        /// </summary>
        public void DebugFormat(string format, object arg0)
        {
            logger.WriteInfo("SuperSocket - Debug: " + string.Format(format, arg0));
        }

        public void DebugFormat(string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Debug: " + string.Format(format, args));
        }

        /// <summary>
        /// The provider controls culture-specific formatting of the arguments, e.g. a decimal 1.5
        /// renders as "1,5" under a culture that uses a comma as its decimal separator.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Debug: " + string.Format(provider, format, args));
        }

        public void DebugFormat(string format, object arg0, object arg1)
        {
            logger.WriteInfo("SuperSocket - Debug: " + string.Format(format, arg0, arg1));
        }

        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            logger.WriteInfo("SuperSocket - Debug: " + string.Format(format, arg0, arg1, arg2));
        }

        /// <summary>
        /// With no exception available, null is passed explicitly, so plain errors still reach
        /// WriteError.
        /// </summary>
        public void Error(object message)
        {
            logger.WriteError(string.Format("SuperSocket - Error: {0}", message), null);
        }

        public void Error(object message, Exception exception)
        {
            logger.WriteError(string.Format("SuperSocket - Error: {0}", message), exception);
        }

        public void ErrorFormat(string format, object arg0)
        {
            logger.WriteInfo("SuperSocket - Error: " + string.Format(format, arg0));
        }

        public void ErrorFormat(string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Error: " + string.Format(format, args));
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Error: " + string.Format(provider, format, args));
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            logger.WriteInfo("SuperSocket - Error: " + string.Format(format, arg0, arg1));
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            logger.WriteInfo("SuperSocket - Error: " + string.Format(format, arg0, arg1, arg2));
        }

        /// <summary>
        /// This prefix uses lowercase "fatal", while the FatalFormat overloads write "Fatal"; log
        /// searches by prefix text need to match both spellings.
        /// </summary>
        public void Fatal(object message)
        {
            logger.WriteError(string.Format("SuperSocket - fatal: {0}", message), null);
        }

        public void Fatal(object message, Exception exception)
        {
            logger.WriteError(string.Format("SuperSocket - fatal: {0}", message), exception);
        }

        public void FatalFormat(string format, object arg0)
        {
            logger.WriteInfo("SuperSocket - Fatal: " + string.Format(format, arg0));
        }

        public void FatalFormat(string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Fatal: " + string.Format(format, args));
        }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Fatal: " + string.Format(provider, format, args));
        }

        public void FatalFormat(string format, object arg0, object arg1)
        {
            logger.WriteInfo("SuperSocket - Fatal: " + string.Format(format, arg0, arg1));
        }

        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            logger.WriteInfo("SuperSocket - Fatal: " + string.Format(format, arg0, arg1, arg2));
        }

        public void Info(object message)
        {
            logger.WriteInfo(string.Format("SuperSocket - Info: {0}", message));
        }

        /// <summary>
        /// As with every other exception overload, an info message that carries an exception goes
        /// to WriteError rather than WriteInfo.
        /// </summary>
        public void Info(object message, Exception exception)
        {
            logger.WriteError(string.Format("SuperSocket - Info: {0}", message), exception);
        }

        public void InfoFormat(string format, object arg0)
        {
            logger.WriteInfo("SuperSocket - Info: " + string.Format(format, arg0));
        }

        public void InfoFormat(string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Info: " + string.Format(format, args));
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Info: " + string.Format(provider, format, args));
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            logger.WriteInfo("SuperSocket - Info: " + string.Format(format, arg0, arg1));
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            logger.WriteInfo("SuperSocket - Info: " + string.Format(format, arg0, arg1, arg2));
        }

        /// <summary>
        /// Warnings without an exception go to WriteInfo; the agent's WriteWarning is never called
        /// by this adapter.
        /// </summary>
        public void Warn(object message)
        {
            logger.WriteInfo(string.Format("SuperSocket - Warn: {0}", message));
        }

        public void Warn(object message, Exception exception)
        {
            logger.WriteError(string.Format("SuperSocket - Warn: {0}", message), exception);
        }

        public void WarnFormat(string format, object arg0)
        {
            logger.WriteInfo("SuperSocket - Warn: " + string.Format(format, arg0));
        }

        public void WarnFormat(string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Warn: " + string.Format(format, args));
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.WriteInfo("SuperSocket - Warn: " + string.Format(provider, format, args));
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            logger.WriteInfo("SuperSocket - Warn: " + string.Format(format, arg0, arg1));
        }

        /// <summary>
        /// Produces the same text as WarnFormat(format, new[] { arg0, arg1, arg2 }).
        /// </summary>
        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            logger.WriteInfo("SuperSocket - Warn: " + string.Format(format, arg0, arg1, arg2));
        }
    }
}
