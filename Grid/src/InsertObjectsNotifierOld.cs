/*
 * Scoped marker for nested insert batches on an AddressSpaceOld. Construction calls
 * BeginInsertObjects, and Dispose, or the finalizer as a fallback, calls EndInsertObjects.
 */
using System;
using System.Threading;

namespace Grid
{
    internal class InsertObjectsNotifierOld : IDisposable
    {
        private AddressSpaceOld _addressSpace;

        public InsertObjectsNotifierOld(AddressSpaceOld addressSpace)
        {
            _addressSpace = addressSpace;
            if (_addressSpace != null)
            {
                _addressSpace.BeginInsertObjects();
            }
        }

        ~InsertObjectsNotifierOld()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Takes the reference and nulls it in one step, so a second Dispose does not end the
            // batch twice.
            var addressSpace = Interlocked.CompareExchange(ref _addressSpace, null, _addressSpace);
            if (addressSpace != null)
            {
                addressSpace.EndInsertObjects();
            }
            GC.SuppressFinalize(this);
        }
    }
}
