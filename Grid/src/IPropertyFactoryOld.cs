namespace Grid
{
    /// <summary>
    /// The interface of factory instantiation properties.
    /// </summary>
    public interface IPropertyFactoryOld
    {
        /// <summary>
        /// Creates an instance of the property.
        /// </summary>
        /// <param name="definition">
        /// The definition of the property.
        /// </param>
        IProperty CreateInstance(IPropertyDefinition definition);
    }
}
