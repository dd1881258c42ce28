/*
 * Provides the rows for this input grid and selection by object. Reading Input filters the
 * selected modules down to distinct agent devices, asks GetInputs for their inputs, and creates a
 * new row view model for each. Every row receives the same current-meterings view model stored at
 * construction.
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

  public class SubInputsTs2ViewModel : BaseInputsViewModel<SubInputTS2>
  {
    #region Fields

    private readonly CurrentMeteringsMainViewModel _currentMeterings;

    #endregion

    #region Constructors

    public SubInputsTs2ViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
      : base(component)
    {
      Title = Resources.SubInputTs2;
      _currentMeterings = currentMeterings;
    }

    /// <summary>
    /// Resolves the object to its model through the Workspace and picks the first rebuilt row whose
    /// Input equals that model. It then sets a one-element selection of that row and the property
    /// name. With no matching row, the pair holds null.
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

    public ObservableCollection<SubInputTs2ViewModel> Input
    {
      get
      {
        var agents = LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct();
        var items = new ObservableCollection<SubInputTs2ViewModel>();
        foreach (var input in GetInputs(agents))
        {
          items.Add(new SubInputTs2ViewModel(input, _currentMeterings));
        }

        return items;
      }
    }

    #endregion
  }

}
