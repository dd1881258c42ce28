/*
 * Holds a short DicType and an integer UserID as public fields.
 */
namespace Grid
{
    public class OPCSimpleObjectDefinition
    {
        public short DicType;
        public int UserID;

        public OPCSimpleObjectDefinition()
        {
        
        }
    }
}
