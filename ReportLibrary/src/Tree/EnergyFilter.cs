/*
 * Decides which objects appear in the energy report tree. ReportObjectWrapper roots the tree at
 * the subscribers object and, while loading or refreshing children, keeps a linked object only if
 * Filter accepts it. Filter accepts an object when its definition type is one of the six entries
 * in _allowedTypes, which is the only data the filter holds.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
namespace ReportLibrary.Tree
{
    public class EnergyFilter : IReportTreeFilter
    {
        /// <summary>
        /// The tree for this filter starts at the subscribers root.
        /// </summary>
        public ObjectConsts RootObjectType { get { return ObjectConsts.cn_subscribers; } }

        /// <summary>
        /// Rejecting an object also drops every branch below it that has no other path into the
        /// tree.
        /// </summary>
        public bool Filter(IObjectBase baseObject)
        {
            // The definition ID is compared by numeric value after the enum cast. An ID outside
            // the list, named or not, yields false.
            return _allowedTypes.Contains((ObjectConsts)baseObject.Definition.ID);
        }


        /// <summary>
        /// Object types listed for the energy tree; Filter keeps the objects of these types.
        /// </summary>
        private readonly IEnumerable<ObjectConsts> _allowedTypes = new List<ObjectConsts>()
                                                                      {
                                                                          ObjectConsts.cn_abonents,
                                                                          ObjectConsts.cn_supply_monitoring_object,
                                                                          ObjectConsts.cn_region,
                                                                          ObjectConsts.cn_settlement,
                                                                          ObjectConsts.cn_archive_locations,
                                                                          ObjectConsts.cn_load_profile_channels
                                                                          
                                                                      };
    }
}
