/*
 * Allocates a block of COM task memory when constructed and frees it once, through Dispose or, if
 * Dispose is never called, through the finalizer. Ptr keeps returning the released address
 * afterward, so it must not be used after disposal.
 */
using System;
using System.Runtime.InteropServices;

namespace Valnevia.Interop.Utils
{
    public class SmartBuffer : IDisposable
    {
        private bool _disposed;
        private readonly IntPtr _buffer;

        public SmartBuffer(int size)
        {
            _buffer = Marshal.AllocCoTaskMem(size);
        }

        public SmartBuffer(Type type)
        {
            _buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(type));
        }

        ~SmartBuffer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IntPtr Ptr
        {
            get { return _buffer; }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls free the memory only once.
            if (!_disposed)
            {
                Marshal.FreeCoTaskMem(_buffer);
                _disposed = true;
            }
        }
    }
}
