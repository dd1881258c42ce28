/*
 * Holds a short TypeComponent and an integer IDTypeObject as public fields.
 */
namespace Grid
{
    public class ERSimpleObjectDefinition
    {
        public short TypeComponent;
        public int IDTypeObject;

        public ERSimpleObjectDefinition()
        {
        
        }
    }
}
