/*
 * Supplies the grid of one input kind with freshly built rows and can jump the selection to an
 * object. Every read of Input rebuilds the collection from the distinct agent devices in the
 * selected modules, with one row per input from GetInputs. Each row gets the shared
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

  public class SubInputsTitViewModel : BaseInputsViewModel<SubInputTIT>
  {
    #region Fields

    private readonly CurrentMeteringsMainViewModel _currentMeterings;

    #endregion

    #region Constructors

    public SubInputsTitViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
      : base(component)
    {
      Title = Resources.SubInputTit;
      _currentMeterings = currentMeterings;
    }

    /// <summary>
    /// Input is rebuilt here, so the match is made on the underlying model through Equals, not on
    /// row identity. The chosen row and the property name together form the single selected cell,
    /// and the view is notified afterwards.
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

    public ObservableCollection<SubInputTitViewModel> Input
    {
      get
      {
        var agents = LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct();
        var items = new ObservableCollection<SubInputTitViewModel>();
        foreach (var input in GetInputs(agents))
        {
          items.Add(new SubInputTitViewModel(input, _currentMeterings));
        }

        return items;
      }
    }

    #endregion
  }
}
