using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Searching
{
    /// <summary>
    /// Result of a property search, sent back through OnPropertySearchComplete.
    /// </summary>
    [DataContract]
    public class PropertySearchResult
    {
        /// <summary>
        /// An object the search found properties in.
        /// </summary>
        [DataContract]
        public class ObjectName
        {
        }

        /// <summary>
        /// A property the search found.
        /// </summary>
        [DataContract]
        public class Property
        {
        }
    }
}
