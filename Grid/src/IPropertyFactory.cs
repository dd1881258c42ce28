namespace Grid
{
    /// <summary>
    /// The interface of factory instantiation properties.
    /// </summary>
    public interface IPropertyFactory
    {
        /// <summary>
        /// Creates an instance of the property.
        /// </summary>
        /// <param name="definition">
        /// The definition of the property.
        /// </param>
        /// <param name="source">
        /// The source of the property.
        /// </param>
        IPropertyBase CreateInstance(IPropertyDefinition definition, Source source);
    }
}
