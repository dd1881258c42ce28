/*
 * Builds the grid rows for one input kind and moves the grid selection to a given object. Each
 * read of Input queries the agent devices among Component.SelectedModules, drops duplicates, and
 * wraps every input returned by GetInputs in a new row view model. All rows share the
 * current-meterings view model passed to the constructor.
 */
namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using Grid;
  using Melnoro.Model.KP;
  using Melnoro.Model.KP.Task.TM.Subblocks;
  using Melnoro.Strings.Properties;
  using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

  public class SubInputsTiViewModel : BaseInputsViewModel<SubInputTI>
  {
    #region Fields

    private readonly CurrentMeteringsMainViewModel _currentMeterings;

    #endregion

    #region Constructors

    public SubInputsTiViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
      : base(component)
    {
      Title = Resources.SubInputTi;
      _currentMeterings = currentMeterings;
    }

    /// <summary>
    /// Maps the object to its model through the Workspace and finds the row whose model Input
    /// equals it. It then selects that row's cell named by propertyType and notifies the view. With
    /// no matching row, the pair holds null.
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

    public ObservableCollection<SubInputTiViewModel> Input
    {
      get
      {
        var agents = LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct();
        var items = new ObservableCollection<SubInputTiViewModel>();
        foreach (var input in GetInputs(agents))
        {
          items.Add(new SubInputTiViewModel(input, _currentMeterings));
        }

        return items;
      }
    }

    #endregion
  }

}
