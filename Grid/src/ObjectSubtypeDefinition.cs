/*
 * Holds an immutable object subtype: its enum ID, display name, name mask and a minimum number
 * width used for OPC, all fixed by the constructor.
 */
namespace Grid
{
    public class ObjectSubtypeDefinition : IObjectSubtypeDefinition
    {
        public ObjectSubtypeDefinition(ObjectSubtype id, string name, string nameMask, int opcMinNumberWidth)
        {
            this.FID = id;
            this.FName = name;
            this.FNameMask = nameMask;
            this.FOPCMinNumberWidth = opcMinNumberWidth;
        }

        private readonly ObjectSubtype FID;
        private readonly string FName;
        private readonly string FNameMask;
        /// <summary>
        /// Stored exactly as passed, with no range check, so zero or negative widths are kept.
        /// </summary>
        private readonly int FOPCMinNumberWidth;

        public ObjectSubtype ID
        {
            get
            {
                return FID;
            }
        }
        public string Name
        {
            get
            {
                return FName;
            }
        }
        public string NameMask
        {
            get
            {
                return FNameMask;
            }
        }
        public int OPCMinNumberWidth
        {
            get
            {
                return FOPCMinNumberWidth;
            }
        }
    }
}
