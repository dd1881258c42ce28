using Grid;

namespace RightLogic.Internal
{
    /// <summary>
    /// Relation kinds the address-space logic treats specially.
    /// </summary>
    internal static class RelationType
    {
        /// <summary>
        /// Relations from SkipedDictionaryBegin on are skipped when the logic looks for where a
        /// new object may go.
        /// </summary>
        public const Relation FindSkipper = Relation.SkipedDictionaryBegin;
    }
}
