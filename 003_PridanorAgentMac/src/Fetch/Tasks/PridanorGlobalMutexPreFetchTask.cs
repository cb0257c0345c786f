/*
 * Pre-fetch task that serializes access across processes by holding an exclusive file stream on a
 * lock file in /tmp. Run tries to open the file up to 40 times, one second apart. If that fails,
 * it deletes the file with rm and tries up to 40 more times. The stream stays open in lockedFile
 * until Dispose closes it and deletes the file, so the lock lasts as long as the task object and
 * Run can acquire it only once per instance.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Fetch.Tasks;
using System;
using System.IO;
using System.Threading;

namespace Pridanor.Agent.Mac.Fetch.Tasks
{
    [FetchTask("pridanor", FetchTaskType.PreFetchRunAlways)]
    public class PridanorGlobalMutexPreFetchTask : FetchTaskBase
    {
        private const string PRIDANOR_GLOBAL_RECEIVER_MUTEX_File = "PridanorUSBGlobalReceiver.lock";
        private const string TMP_FOLDER = "/tmp";
        /// <summary>
        /// A 1000 ms wait follows every failed attempt, so one round takes about 40 s in the worst
        /// case, and TryAquireLock can run two rounds.
        /// </summary>
        private const int lockFileMaxRetryAttempts = 40;
        private const int lockFileRetryWaitIntervalMs = 1000;
        /// <summary>
        /// This is static so the static Lock method can log. Each new instance replaces it for all
        /// instances.
        /// </summary>
        private static ILogger logger;
        private FileStream lockedFile;


        public PridanorGlobalMutexPreFetchTask(ILogger logger)
        {
            logger.ThrowOnNull(() => logger);
            PridanorGlobalMutexPreFetchTask.logger = logger;
        }

        public override FetchTaskResult Run()
        {
            string error;
            return TryAquireLock(out error) ? FetchTaskResult.Create(this) : FetchTaskResult.CreateWithError(this, error);
        }

        public override void Dispose()
        {
            CleanUpLock();
        }

        /// <summary>
        /// Succeeds if either round gets the lock. On success error stays null; on failure it says
        /// whether the removal or the second round failed.
        /// </summary>
        private bool TryAquireLock(out string error)
        {
            error = null;
            var lockFilePath = Path.Combine(TMP_FOLDER, PRIDANOR_GLOBAL_RECEIVER_MUTEX_File);
            var rtv = AquireLockWithRetries(lockFilePath);
            if (!rtv)
            {
                // On Unix, rm removes the directory entry, so the next OpenOrCreate makes a new
                // file instead of opening the one held elsewhere.
                var removalSuccess = ForceRemoveFile(lockFilePath);
                if (!removalSuccess)
                {
                    error = $"unable to force remove the lock file '{lockFilePath}' after attempting to aquire a lock";
                }
                else
                {
                    rtv = AquireLockWithRetries(lockFilePath);
                    if (!rtv)
                    {
                        error = $"Failed to aquire lock on file '{lockFilePath}'";
                    }
                }
            }
            return rtv;
        }

        private bool AquireLockWithRetries(string lockFilePath)
        {
            // Throws instead of returning false, because a second acquisition on the same instance
            // would replace the stream already held.
            if (lockedFile != null) throw new InvalidOperationException($"file lock already aquired on {lockedFile.Name}");

            var hasLock = false;
            // Attempts are counted from 1, so the log reads "Attempt 1 of 40" through "Attempt 40
            // of 40".
            var attempts = 1;
            while ((!hasLock) && (attempts <= lockFileMaxRetryAttempts))
            {
                logger.WriteInfo($"Attempt {attempts} of {lockFileMaxRetryAttempts} to aquire lock on file '{lockFilePath}'");
                hasLock = Lock(lockFilePath, out lockedFile);
                if (!hasLock)
                {
                    // The wait also follows the last failed attempt, which adds one second before
                    // the round gives up.
                    Thread.Sleep(lockFileRetryWaitIntervalMs);
                }
                attempts++;
            }
            return hasLock;
        }

        private static bool Lock(string filePath, out FileStream lockedStream)
        {
            lockedStream = null;
            try
            {
                // FileShare.None requests exclusive access. The open throws while another holder
                // keeps the file, and the catch turns that into false.
                lockedStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            } catch (Exception e)
            {
                var msg = $"unable to obtain lock on {filePath}";
                logger.WriteError(msg, e);
                return false;
            }
        }

        /// <summary>
        /// Returns true when nothing is held. The field is cleared only after both the close and
        /// the delete succeed.
        /// </summary>
        private bool CleanUpLock()
        {
            if (lockedFile == null) return true;
            logger.WriteInfo($"Cleaning up lock on file '{lockedFile.Name}'");
            try
            {
                lockedFile.Close();
                File.Delete(lockedFile.Name);
                lockedFile = null;
                return true;
            }
            catch(Exception e)
            {
                var error = $"Failed to clean up lock on file '{lockedFile.Name}'";
                logger.WriteError(error, e);
                return false;
            }
        }

        private bool ForceRemoveFile(string filePath)
        {
            logger.WriteWarning($"Forcing removal of lock file '{filePath}'");
            var command = "rm";
            var args = filePath;
            // Only exit code 0 counts as removed. Without -f, rm also fails when the file does not
            // exist.
            var returnCode = CommandHelper.Execute(command, args);
            return (returnCode == 0);
        }
    }
}
