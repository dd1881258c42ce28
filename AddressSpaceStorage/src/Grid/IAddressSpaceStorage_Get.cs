using System.Collections.Generic;
using Grid;
using AddressSpaceStorage;
namespace Grid
{
    /// <summary>
    /// Interface contains the methods for Get objects in Address space storage
    /// </summary>
    public partial interface IAddressSpaceStorage
    {
        /// <summary>
        /// Objects at the top of the hierarchy, those added without a parent.
        /// </summary>
        IEnumerable<ObjectInfo> RootObjects();

        #region Links

        /// <summary>
        /// Method get links by objectId
        /// </summary>
        /// <param name="fromObjectId">from Id></param>
        /// <returns></returns>
        IEnumerable<LinkObjectInfo> GetLinks(int fromObjectId);

        /// <summary>
        /// Method get links by objects Ids and relations
        /// </summary>
        /// <param name="fromObjectIds">object
        /// id list></param>
        /// <param name="relations">relations list</param>
        /// <returns></returns>
        IEnumerable<LinkObjectFullInfo> GetLinks(IEnumerable<int> fromObjectIds, IEnumerable<Relation> relations);
        
        /// <summary>
        /// Method get links by objectId
        /// </summary>
        /// <param name="toObjectId"></param>
        /// <returns></returns>
        IEnumerable<LinkObjectInfo> GetLinksTo(int toObjectId);

        /// <summary>
        /// Method get links by objects Ids and relations
        /// </summary>
        /// <param name="toObjectIds">object
        /// id list></param>
        /// <param name="relations">relations list</param>
        /// <returns></returns>
        IEnumerable<LinkObjectFullInfo> GetLinksTo(IEnumerable<int> toObjectIds, IEnumerable<Relation> relations);

        #endregion

        /// <summary>
        /// Method for get object(s) by id
        /// </summary>
        /// <param name="ids">Id list</param>
        /// <returns></returns>
        IEnumerable<ObjectInfo> GetObjects(IEnumerable<int> ids);

        /// <summary>
        /// Method get objects information by their definitions
        /// </summary>
        /// <param name="ids">objects definitions list</param>
        /// <returns>objects list</returns>
        IEnumerable<ObjectInfo> GetObjectsByTypes(IEnumerable<int> ids);

        /// <summary>
        /// Method for get property list of object by id
        /// </summary>
        /// <param name="objectId"></param>
        /// <returns></returns>
        IEnumerable<PropertyBase> GetProperties(int objectId);

        /// <summary>
        /// Method for get properties of objects
        /// </summary>
        /// <param name="objectsIds"></param>
        /// <returns></returns>
        IEnumerable<ObjectProperty> GetProperties(IEnumerable<int> objectsIds);


        /// <summary>
        /// Retreive the history of changing Property of Object
        /// </summary>
        /// <param name="objectId">Object system Id</param>
        /// <returns>values with timestamps</returns>
        IEnumerable<PropertyHistory> GetObjectPropertiesHistory(int objectId);

        /// <summary>
        /// Method for retrieving PropertyHistory values by id
        /// </summary>
        /// <param name="propsIds"></param>
        /// <returns></returns>
        IEnumerable<PropertyBase> GetPropertiesValues(IEnumerable<int> propsIds, bool getHistory);
    }
}
