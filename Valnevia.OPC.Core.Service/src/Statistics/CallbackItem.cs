using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    /// <summary>
    /// Represents a value callback data for a single item
    /// </summary>
    [DataContract]
    public class CallbackItem
    {
        /// <summary>
        /// Id of the item whose value arrived in a callback.
        /// </summary>
        [DataMember] public string ItemId;

        /// <summary>
        /// Typed as object, so the data contract serializer must know the runtime type of each
        /// value sent.
        /// </summary>
        [DataMember] public object Value;

        [DataMember] public DateTimeOffset Timestamp;

        [DataMember] public short Quality;
    }
}
