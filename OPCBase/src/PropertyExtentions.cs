namespace OPCBase
{
    public static class PropertyExtentions
    {
        /// <summary>
        /// The value as text for a file or a database, in the form Utils.GetTypedValue reads back.
        /// </summary>
        public static string EncodedValue(this IProperty property)
        {
            return Utils.EncodedValue(property.Value, property.Definition.ValueType);
        }
    }
}
