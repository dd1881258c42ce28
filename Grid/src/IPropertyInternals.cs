/*
 * Gives the address space write access to a property: its id, owner, synchronization object and
 * value.
 */
using System;
using Thread.Utils;

namespace Grid
{
    public interface IPropertyInternals
    {
        void SetAddressSpaceInternals(IAddressSpaceInternals internals);
        void SetId(int newId);
        void SetOwner(IObjectBase owner);
        /// <summary>
        /// A silent set. Set below raises the change notifications.
        /// </summary>
        void SetSilent(object value, DateTime? timestamp = null, Quality quality = Quality.LocalOverride);
        void Set(object value, DateTime? timestamp = null, Quality quality = Quality.LocalOverride);
        void SetSync(ISynchronizable sync);
        event EventHandler<PropertyBaseIdChangedEventArg> IdChanged;
        /// <summary>
        /// Changes only the value, unlike Set and SetSilent, which also take a timestamp and
        /// quality.
        /// </summary>
        void SetOnlyValue(object value);
    }
}
