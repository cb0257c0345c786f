/*
 * Keeps one copy of the uploader running across processes by holding a POSIX advisory write lock
 * on a fixed file in /tmp. Acquire and release run under a shared monitor. The open descriptor is
 * the state that records the hold: a negative value means nothing is held, so acquiring twice
 * succeeds without reopening and releasing twice does nothing.
 */
using System;
using System.IO;
using Mono.Unix.Native;
using Pridanor.Agent.Core;


namespace Pridanor.Agent.Mac.Uploader
{
    public class FileMutex
    {
        private readonly object m_mutexLock = new object();
        /// <summary>
        /// int.MinValue is the not-held marker; any non-negative value is an open descriptor that
        /// owns the lock.
        /// </summary>
        int m_LockFileDescriptor = int.MinValue;
        ILogger logger;
        public bool AcquiredMutex
        {
            get
            {
                return m_LockFileDescriptor >= 0;
            }
        }
        public FileMutex(ILogger logger)
        {
            this.logger = logger;
        }

        public bool CreateGlobalMutex()
        {
            lock (m_mutexLock)
            {
                return DoAcquireFileLock();
            }
        }

        public void CloseGlocalMutexes()
        {
            lock (m_mutexLock)
            {
                DoReleaseFileLock();
            }
        }

        private bool DoAcquireFileLock()
        {
            // acquire file if not already have
            if (m_LockFileDescriptor >= 0)
            {
                return true;
            }

            var lockPath = Path.Combine("/tmp", "PridanorUploaderGlobal.lock");

            // l_start 0 with l_len 0 covers the whole file, from its start to any length it
            // reaches.
            var lockArgs = new Flock
            {
                l_len = 0,
                l_pid = Syscall.getpid(),
                l_start = 0,
                l_type = LockType.F_WRLCK,
                l_whence = SeekFlags.SEEK_SET,
            };

            // The mode string is parsed as octal, giving 0666, so any user can open the file.
            m_LockFileDescriptor = Syscall.open(lockPath, OpenFlags.O_RDWR | OpenFlags.O_CREAT, (FilePermissions)Convert.ToInt32("666", 8));

            if (m_LockFileDescriptor < 0)
            {
                return false;
            }

            // F_SETLK does not wait: it fails at once when another process holds a conflicting
            // lock. The descriptor is then closed and reset, so AcquiredMutex stays false.
            if (Syscall.fcntl(m_LockFileDescriptor, FcntlCommand.F_SETLK, ref lockArgs) < 0)
            {
                Syscall.close(m_LockFileDescriptor);
                m_LockFileDescriptor = int.MinValue;
                return false;
            }
            return true;
        }

        private void DoReleaseFileLock()
        {
            // release file (if aleady lock acquired)
            if (m_LockFileDescriptor < 0)
            {
                return;
            }

            var args = new Flock
            {
                l_len = 0,
                l_pid = Syscall.getpid(),
                l_start = 0,
                l_type = LockType.F_UNLCK,
                l_whence = SeekFlags.SEEK_SET,
            };

            if (Syscall.fcntl(m_LockFileDescriptor, FcntlCommand.F_SETLK, ref args) < 0)
            {
                logger.WriteError("Issue releasing lock", null);
            }
            // The descriptor is closed even when unlocking failed; closing it drops this process's
            // fcntl locks on the file anyway.
            Syscall.close(m_LockFileDescriptor);
            m_LockFileDescriptor = int.MinValue;
        }
    }
}
