using System.Collections.Generic;
using AddressSpaceStorage;

namespace Grid
{
    /// <summary>
    /// Interface contains the methods for Remove objects in Address space storage
    /// </summary>
    public partial interface IAddressSpaceStorage
    {
        /// <summary>
        /// Method for unlink objects in addess store
        /// </summary>
        /// <param name="links">Links to unlink</param>
        void UninstallLinks(IEnumerable<LinkObjectRemoveArgs> links);

        /// <summary>
        /// Method for remove the Links forever
        /// </summary>
        /// <param name="links"></param>
        void RemoveLinksForever(IEnumerable<int> links);

        /// <summary>
        /// Method for update original link
        /// </summary>
        /// <param name="links"></param>
        void UpdateLinksHistory(IEnumerable<LinkObjectUpdateArgs> links);

        /// <summary>
        /// Method for remove objects
        /// </summary>
        /// <param name="ids">id object for removing</param>
        void RemoveObjects(IEnumerable<RemoveObjectArgs> ids);

        /// <summary>
        /// Method update objects name and definition id
        /// </summary>
        /// <param name="objects"></param>
        void UpdateObjects(IEnumerable<UpdateObjectArgs> objects);

        /// <summary>
        /// Method for update the properties
        /// </summary>
        /// <param name="properties"></param>
        void UpdateProperties(IEnumerable<UpdatePropertyArgs> properties);

        /// <summary>
        /// Method for remove properties by ID
        /// </summary>
        /// <param name="ids">Id collection</param>
        void RemoveProperties(IEnumerable<int> ids);

        /// <summary>
        /// Method for remove objects forever
        /// </summary>
        /// <param name="ids"></param>
        void RemoveObjectsForever(IEnumerable<int> ids);
    }
}
