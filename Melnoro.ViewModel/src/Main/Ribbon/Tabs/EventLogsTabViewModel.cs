/*
 * Ribbon tab for event logs that carries two event-log groups and is offered only for agent
 * objects, identified to the ribbon by its function tag.
 */
using System.Collections.Generic;
using Common.Strings;
using Grid;
using Melnoro.ViewModel.Main.Ribbon.Groups;

namespace Melnoro.ViewModel.Main.Ribbon.Tabs
{
  public class EventLogsTabViewModel : TabViewModelBase
  {
    public EventLogsTabViewModel()
    {
      Title = global::Common.Strings.Properties.Resources.EventLogsTab;
      Groups = new List<GroupViewModelBase> {new EventLogsGroupViewModel(), new EventLogsViewGroupViewModel()};
    }

    public override bool Support(IObjectBase @object)
    {
      // Shown for agent objects only.
      return @object.IsAgent();
    }

    public override TagID Function
    {
      // The ribbon matches this tag against the remembered last tab when reselecting and publishes
      // it to the shared view state.
      get { return TagID.VELRENIAEventLogs; }
    }
  }
}
