namespace Grid
{
    /// <summary>
    /// Unlike IObjectFactoryOld, this takes an IAddressSpace and a Source and returns IObjectBase
    /// instead of IObject.
    /// </summary>
    public interface IObjectFactory 
    {
        IObjectBase CreateInstance(IAddressSpace addressSpace, IObjectDefinition definition, Source source);
    }

    /// <summary>
    /// The interface of factory instantiation objects.
    /// </summary>
    public interface IObjectFactoryOld
    {
        /// <summary>
        /// Creates an instance of the object.
        /// </summary>
        /// <param name="addressSpace">
        /// The address space of the object.
        /// </param>
        /// <param name="definition">
        /// The definition of the object.
        /// </param>
        IObject CreateInstance(IAddressSpace2 addressSpace, IObjectDefinition definition);
    }
}
