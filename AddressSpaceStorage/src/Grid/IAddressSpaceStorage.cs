using Grid;
using AddressSpaceStorage;

namespace Grid
{
    /// <summary>
    /// Interface contains the methods for working with the Address space storage
    /// </summary>
    public partial interface IAddressSpaceStorage
    {
        void Open();
        void Close();

        /// <summary>
        /// Method for initialization of address space in storage
        /// </summary>
        /// <param name="fast">fast mode add new object to DB,not add Def_Root object</param>
        void CreateAddressSpace(bool fast = false);

        /// <summary>
        /// Method for cleanup storage of objects, properties and links
        /// </summary>
        void Clear();
    }
}
