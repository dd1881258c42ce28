using System.Collections.Generic;
using AddressSpaceStorage;

namespace Grid
{
    /// <summary>
    /// Interface contains the methods for Add objects in Address space storage
    /// </summary>
    public partial interface IAddressSpaceStorage
    {
        #region Object's

        /// <summary>
        /// Method for Add one or more objects in address space storage
        /// </summary>
        /// <param name="objects">Objects</param>
        void AddObjects(IEnumerable<AddObjectArgs> objects);

        #endregion

        #region Property's

        /// <summary>
        /// Method for Add properties to object
        /// </summary>
        /// <param name="properties">Properties</param>
        void AddProperties(IEnumerable<AddPropertyArgs> properties);

        #endregion

        #region Links

        /// <summary>
        /// Method for Add one or more links in address space storage
        /// </summary>
        /// <param name="links"></param>
        void LinkObjects(IEnumerable<LinkObjectAddArgs> links);

        #endregion
    }
}
