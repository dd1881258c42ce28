/*
 * Tree filter that accepts agents and logical channels and roots the tree at the meters object
 * type.
 */
using Grid;

namespace ReportLibrary.Tree
{
    public class CommunicationFilter : IReportTreeFilter
    {
        public bool Filter(IObjectBase baseObject)
        {
            return baseObject.IsAgent() || baseObject.IsLogicalChannel();
        }

         public ObjectConsts RootObjectType { get { return ObjectConsts.cn_meters; } }
    }
}
