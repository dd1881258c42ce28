/*
 * Builds PropertyOld instances for a definition, each with a fresh negative id from IdGenerator.
 */
namespace Grid
{
    public class BasicPropertyFactory : IPropertyFactoryOld
    {
        public IProperty CreateInstance(IPropertyDefinition definition)
        {
            var id = IdGenerator.GetId();
            return new PropertyOld(null, definition, id, null);
        }
    }
}
