/*
 * A ribbon tab for help that holds one HelpGroupViewModel, the group that MainRibbonViewModel
 * looks up to run its help and manual commands.
 */
using System.Collections.Generic;
using Grid;
using Melnoro.ViewModel.Main.Ribbon.Groups;
using TagID = Grid.TagID;

namespace Melnoro.ViewModel.Main.Ribbon.Tabs
{
    /// <summary>
    /// Модель представления вкладки "Справка".
    /// </summary>
    public class HelpTabViewModel : TabViewModelBase
    {
        public HelpTabViewModel()
        {
            Title = Strings.Properties.Resources.Help;
            Groups = new List<GroupViewModelBase> { new HelpGroupViewModel() };
        }

        /// <summary>
        /// Accepts every object, so MainRibbonViewModel keeps this tab for any non-empty selection.
        /// </summary>
        public override bool Support(IObjectBase @object)
        {
            return true;
        }

        public override TagID Function
        {
            get { return unchecked((TagID)(-1)); }
        }
    }
}
