/*
 * Decides which objects appear in the admin report tree. ReportObjectWrapper starts the tree at
 * RootObjectType, the users root, and when it loads or refreshes a node's children it keeps only
 * the linked objects that Filter accepts. Filter accepts an object when its definition type is one
 * of the seven listed in _allowedTypes.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace ReportLibrary.Tree
{
    public class AdminFilter : IReportTreeFilter
    {
        /// <summary>
        /// The tree for this filter starts at the users root.
        /// </summary>
        public ObjectConsts RootObjectType { get { return ObjectConsts.cn_users; } }

        /// <summary>
        /// A false result hides the object and also every object reachable only through it.
        /// </summary>
        public bool Filter(IObjectBase baseObject)
        {
            // The definition ID is cast to ObjectConsts and searched for in the list. An ID with
            // no matching constant returns false. baseObject and its Definition must not be null.
            return _allowedTypes.Contains((ObjectConsts)baseObject.Definition.ID);
        }

        /// <summary>
        /// Object types listed for the admin tree; Filter keeps the objects of these types.
        /// </summary>
        private readonly IEnumerable<ObjectConsts> _allowedTypes = new List<ObjectConsts>()
                                                                      {
                                                                          ObjectConsts.cn_groups,
                                                                          ObjectConsts.cn_attributes,
                                                                          ObjectConsts.cn_classes,
                                                                          ObjectConsts.cn_states,
                                                                          ObjectConsts.cn_areas,
                                                                          ObjectConsts.cn_methods,
                                                                          ObjectConsts.cn_docs_folders,
                                                                      };
    }
}
