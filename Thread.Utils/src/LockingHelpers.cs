/*
 * Scoped lock holders for an ISynchronizable. WriteSync, ReadSync and UpgradeableReadSync each
 * enter their mode in the constructor and leave it in Dispose, for use in using blocks. SlimSync
 * implements the interface over a recursive ReaderWriterLockSlim. The extension methods let
 * callers skip null checks. Because the slim lock is thread-affine, a scope must be disposed on
 * the thread that created it.
 */
using System;
using System.Threading;

namespace Thread.Utils
{
    public class WriteSync : IDisposable
    {
        private ISynchronizable FSyncObject;
        private Boolean Locked;

        public WriteSync(ISynchronizable SyncObject)
        {
            // With a null sync object the scope does nothing: no lock is entered and Dispose
            // releases nothing.
            if (SyncObject == null) return;
            FSyncObject = SyncObject;
            Locked = false;

            // Locked is set only after BeginWrite returns. If entering throws, the finalizer
            // therefore finds nothing to release.
            FSyncObject.BeginWrite();
            Locked = true;
        }

        public void Dispose()
        {
            // The Locked flag, checked under this monitor, makes Dispose idempotent: a second call
            // releases nothing.
            lock (this)
            {
                if (Locked)
                {
                    if (FSyncObject != null) FSyncObject.EndWrite();
                    Locked = false;
                }
            }

            GC.SuppressFinalize(this);
        }

        ~WriteSync()
        {
            // The finalizer thread does not own the lock, so releasing it from here fails.
            try { Dispose(); }
            catch (SynchronizationLockException) { }
        }
    }

    /// <summary>
    /// Same pattern as WriteSync, for the shared read mode.
    /// </summary>
    public class ReadSync : IDisposable
    {
        private ISynchronizable FSyncObject;
        private Boolean Locked;

        public ReadSync(ISynchronizable SyncObject)
        {
            if (SyncObject == null) return;
            FSyncObject = SyncObject;
            Locked = false;

            FSyncObject.BeginRead();
            Locked = true;
        }

        public void Dispose()
        {
            lock (this)
            {
                if (Locked)
                {
                    if (FSyncObject != null) FSyncObject.EndRead();
                    Locked = false;
                }
            }

            GC.SuppressFinalize(this);
        }

        ~ReadSync()
        {
            // The finalizer thread does not own the lock, so releasing it from here fails.
            try { Dispose(); }
            catch (SynchronizationLockException) { }
        }
    }

    /// <summary>
    /// Same pattern for upgradeable read. With SlimSync, a WriteSync can be nested inside it on the
    /// same thread to upgrade.
    /// </summary>
    public class UpgradeableReadSync : IDisposable
    {
        private ISynchronizable FSyncObject;
        private Boolean Locked;

        public UpgradeableReadSync(ISynchronizable SyncObject)
        {
            if (SyncObject == null) return;
            FSyncObject = SyncObject;
            Locked = false;

            FSyncObject.BeginUpgradeableRead();
            Locked = true;
        }

        public void Dispose()
        {
            lock (this)
            {
                if (Locked)
                {
                    if (FSyncObject != null) FSyncObject.EndUpgradeableRead();
                    Locked = false;
                }
            }

            GC.SuppressFinalize(this);
        }

        ~UpgradeableReadSync()
        {
            // The finalizer thread does not own the lock, so releasing it from here fails.
            try { Dispose(); }
            catch (SynchronizationLockException) { }
        }
    }

    /// <summary>
    /// SupportsRecursion lets a thread re-enter a mode it already holds, for example nested
    /// ReadSync scopes. Each Begin still needs a matching End on the same thread.
    /// </summary>
    public class SlimSync : ISynchronizable
    {
        private readonly ReaderWriterLockSlim FSync;

        public SlimSync()
        {
            FSync = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        }

        public void BeginRead() { FSync.EnterReadLock(); }

        public void EndRead() { FSync.ExitReadLock(); }

        public void BeginWrite() { FSync.EnterWriteLock(); }

        public void EndWrite() { FSync.ExitWriteLock(); }

        public void BeginUpgradeableRead() { FSync.EnterUpgradeableReadLock(); }

        public void EndUpgradeableRead() { FSync.ExitUpgradeableReadLock(); }

    }

    /// <summary>
    /// Null-tolerant wrappers: calling any of these on a null ISynchronizable does nothing.
    /// </summary>
    public static class SlimSyncExtentions
    {
        public static void SafeBeginRead(this ISynchronizable sync) { if (sync != null) sync.BeginRead(); }
        public static void SafeEndRead(this ISynchronizable sync) { if (sync != null) sync.EndRead(); }

        public static void SafeBeginUpgradeableRead(this ISynchronizable sync) { if (sync != null) sync.BeginUpgradeableRead(); }
        public static void SafeEndUpgradeableRead(this ISynchronizable sync) { if (sync != null) sync.EndUpgradeableRead(); }

        public static void SafeBeginWrite(this ISynchronizable sync) { if (sync != null) sync.BeginWrite(); }
        public static void SafeEndWrite(this ISynchronizable sync) { if (sync != null) sync.EndWrite(); }
    }
}
