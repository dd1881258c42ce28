using Grid;

namespace RightLogic.Internal
{
    /// <summary>
    /// The dictionary tags the address-space logic checks on property definitions.
    /// </summary>
    internal static class PropertyTag
    {
        /// <summary>The template property is shown to the user.</summary>
        public const TagID Visibileness = TagID.PropertyPknewVisible;
    }
}
