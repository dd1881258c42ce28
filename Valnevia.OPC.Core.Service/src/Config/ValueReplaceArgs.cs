/*
 * Bundles the arguments of a value-replace request into one data contract. The single-root
 * constructor wraps its id in a one-element array and forwards to the array constructor, so both
 * paths fill every field the same way.
 */
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Config
{
    [DataContract]
    public class ValueReplaceArgs
    {
        [DataMember] public bool MatchCase;

        [DataMember] public bool MatchWholeValue;

        [DataMember] public object FromValue;

        [DataMember] public object ToValue;

        [DataMember] public long[] SearchRootIds;

        [DataMember] public string[] SearchMasks;

        /// <summary>
        /// Leaves the flags false and the object and array fields null.
        /// </summary>
        public ValueReplaceArgs()
        { }

        public ValueReplaceArgs(long searchRootId, object fromValue, object toValue, bool matchCase, bool matchWholeValue, params string[] searchMasks)
            : this(new[] { searchRootId }, fromValue, toValue, matchCase, matchWholeValue, searchMasks) { }

        public ValueReplaceArgs(long[] searchRootIds, object fromValue, object toValue, bool matchCase, bool matchWholeValue, params string[] searchMasks)
        {
            this.MatchCase = matchCase;
            this.MatchWholeValue = matchWholeValue;
            this.FromValue = fromValue;
            this.ToValue = toValue;
            this.SearchRootIds = searchRootIds;
            // The arrays are stored by reference, not copied, so later changes the caller makes to
            // them show through here.
            this.SearchMasks = searchMasks;
        }
    }
}
