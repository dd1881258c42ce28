/*
 * Tree filter that accepts only logical channels and roots the tree at meters. Its int overload
 * looks the ID up in the Grid.IDictionary from the service locator and then runs the same
 * logical-channel check.
 */
using Grid;
using CommonServiceLocator;
using Telerik.Windows.Controls;

namespace ReportLibrary.Tree
{
    public class LogicalChannelFilter : IReportTreeFilter
    {
        public bool Filter(IObjectBase baseObject)
        {
            return baseObject.IsLogicalChannel();
        }

        public bool Filter(int defId)
        {
            // The current ServiceLocator must be configured with a Grid.IDictionary, or this
            // lookup cannot resolve.
            return ObjectBaseExtentions.IsLogicalChannel(ServiceLocator.Current.GetInstance<Grid.IDictionary>().GetObjectByID(defId));
        }

        public ObjectConsts RootObjectType
        {
            get { return ObjectConsts.cn_meters; }
        }
    }
}
