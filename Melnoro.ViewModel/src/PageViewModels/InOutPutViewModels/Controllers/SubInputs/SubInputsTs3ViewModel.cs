/*
 * Produces the grid rows for this input kind and can select a cell for a given object. Each access
 * to Input creates a new collection: distinct agent devices from the selected modules are passed
 * to GetInputs, and each input becomes a new row view model. All rows share the stored
 * current-meterings view model.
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

  public class SubInputsTs3ViewModel : BaseInputsViewModel<SubInputTS3>
  {
    #region Fields

    private readonly CurrentMeteringsMainViewModel _currentMeterings;

    #endregion

    #region Constructors

    public SubInputsTs3ViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
      : base(component)
    {
      Title = Resources.SubInputTs3;
      _currentMeterings = currentMeterings;
    }

    /// <summary>
    /// Looks up the model for the object through the Workspace and matches it against each freshly
    /// built row's Input by Equals. It then replaces SelectedCells with that row and the property
    /// name, and notifies the view. With no matching row, the pair holds null.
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

    public ObservableCollection<SubInputTs3ViewModel> Input
    {
      get
      {
        var agents = LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct();
        var items = new ObservableCollection<SubInputTs3ViewModel>();
        foreach (var input in GetInputs(agents))
        {
          items.Add(new SubInputTs3ViewModel(input, _currentMeterings));
        }

        return items;
      }
    }

    #endregion
  }

}
