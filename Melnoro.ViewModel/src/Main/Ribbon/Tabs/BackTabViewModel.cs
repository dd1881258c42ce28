/*
 * A ribbon tab that accepts every object, has no groups and sets UseBack; MainRibbonViewModel
 * treats a user selection of it as opening the controllers list.
 */
using System.Collections.Generic;
using Grid;
using Melnoro.ViewModel.Main.Ribbon.Groups;

namespace Melnoro.ViewModel.Main.Ribbon.Tabs
{
    public class BackTabViewModel : TabViewModelBase
    {
        public BackTabViewModel()
        {
            UseBack = true;

            Groups = new List<GroupViewModelBase>();
        }

        public override bool Support(IObjectBase @object)
        {
            return true;
        }

        public override TagID Function
        {
            // Same value as HelpTabViewModel.Function, so a lookup by Function cannot tell the two
            // apart.
            get { return unchecked((TagID)(-1)); }
        }

    }
}
