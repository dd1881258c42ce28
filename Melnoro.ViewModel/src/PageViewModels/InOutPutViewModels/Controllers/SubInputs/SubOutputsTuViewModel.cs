/*
 * Supplies the grid of outputs with rows able to send telecontrol commands. The constructor
 * resolves the command manager and address space once from the service locator and hands them to
 * every row that Input builds. Input rebuilds the rows from the distinct agent devices of the
 * selected modules on each read. The boolean properties describe the selected controller for the
 * view.
 */
namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using Grid;
  using Grid.Commands;
  using CommonServiceLocator;
  using Melnoro.Model.KP;
  using Melnoro.Model.KP.Task.TM.Subblocks;
  using Melnoro.Model.Services.AccessLevel;
  using Melnoro.Model.Services.Commands;
  using Melnoro.Strings.Properties;
  using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

  public class SubOutputsTuViewModel : BaseInputsViewModel<SubOutputTU>
  {
    #region Fields

    private readonly CurrentMeteringsMainViewModel _currentMeterings;
    private readonly IAddressSpace _addressSpace;
    private readonly ICommandManager _commandManager;

    #endregion

    #region Constructors

    public SubOutputsTuViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
      : base(component)
    {
      Title = Resources.SubOutputTu;
      _currentMeterings = currentMeterings;
      // The resolved services are shared by all rows, so every row queues into the same command
      // manager.
      _commandManager = ServiceLocator.Current.GetInstance<ICommandManager>();
      _addressSpace = ServiceLocator.Current.GetInstance<IAddressSpace>();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Matches the object's Workspace model against the rows that Input rebuilds, then selects that
    /// row's cell named by propertyType. With no matching row, the pair holds null.
    /// </summary>
    public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
    {
      var input = Service.GetInstance<Workspace>().ModelByObject(@object);
      var inputVM = Input.FirstOrDefault(x => x.Input.Equals(input));
      SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> {new KeyValuePair<BaseInputViewModel, string>(inputVM, propertyType.ToString())};
      RaisePropertyChanged(() => SelectedCells);
    }

    #endregion

    #region Public properties

    public ObservableCollection<SubOutputTuViewModel> Input
    {
      get
      {
        var agents = LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct();
        var items = new ObservableCollection<SubOutputTuViewModel>();
        foreach (var input in GetInputs(agents))
        {
          items.Add(new SubOutputTuViewModel(input, _currentMeterings, _addressSpace, _commandManager));
        }

        return items;
      }
    }

    public bool TurnOnOffCommandIsHidden
    {
      // The turn-on/off command is hidden unless the selected controller runs on QNX.
      get { return !OnQNX; }
    }

    public bool OnQNX
    {
      // False when no component is set, so with no component TurnOnOffCommandIsHidden is true.
      get { return Component != null && Component.SelectedController.OnQNX(); }
    }

    public bool IsHiddenAddressCommandPu
    {
      // True only when a component exists and its selected controller supports addressing tables.
      get { return Component != null && Component.SelectedController.SupportAddressingTables(); }
    }

    #endregion
  }

}
