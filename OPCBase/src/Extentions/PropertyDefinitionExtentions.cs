using System.Linq;

namespace OPCBase.Extentions
{
    public static class PropertyDefinitionExtentions
    {
        /// <summary>
        /// Configuration properties are the ones the configurator edits; the others carry values
        /// that the server reads from the devices.
        /// </summary>
        public static bool IsConfig(this IPropertyDefinition definition)
        {
            return definition != null && definition.Editable;
        }

        /// <summary>
        /// A property is linked with an enum when its definition names one that has values.
        /// </summary>
        public static bool LinkedWithEnum(this IPropertyDefinition definition)
        {
            return definition.ValueEnum != null && definition.ValueEnum.Values.Any();
        }
    }
}
