using System.Collections.Generic;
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
        /// Object types listed for the admin tree; no member shown here reads this list.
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
