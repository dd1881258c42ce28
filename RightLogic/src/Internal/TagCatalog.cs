using Grid;

namespace RightLogic.Internal
{
    /// <summary>
    /// The dictionary tags the address-space logic checks on object definitions.
    /// </summary>
    internal static class TagCatalog
    {
        /// <summary>The device is placed among the external devices of the root.</summary>
        public const TagID Module_BinOutLocate = TagID.LocateToRoot;
        /// <summary>The device is placed in the equipment set of its controller.</summary>
        public const TagID Module_BinOutEquipment = TagID.LocateToComplectKP;
        /// <summary>Numbers of such objects are not checked against the relation's limits.</summary>
        public const TagID Obj_NoCheckNumber = TagID.AllowDublicateNumbers;
        public const TagID Obj_NoDelete = TagID.Obj_NoDelete;
        public const TagID Obj_AvalabilityMultiple = TagID.Obj_AvalabilityMultiple;
        public const TagID Obj_InitNumberUsed = TagID.Obj_InitNumberUsed;
        public const TagID Obj_InitIndex = TagID.Obj_InitIndex;
        public const TagID Obj_InitNumber = TagID.Obj_InitNumber;
    }
}
