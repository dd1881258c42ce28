namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
  using Grid;
  using Melnoro.Model.KP;
  using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

  /// <summary>
  /// Spec - Поле ввода 7.10.3
  /// </summary>
  public sealed class SubInputTs2ViewModel : BaseInputWithCenterAOIViewModel
  {
    /// <summary>
    /// Row view model for a signal input; columns are refreshed after the base constructor binds
    /// the input.
    /// </summary>
    public SubInputTs2ViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
      : base(input, currentMeterings)
    {
      UpdateColumn();
    }

    /// <summary>
    /// Spec - Длительность каждого из 4-х интервалов приоритетного опроса
    /// </summary>
    public Grid.IPropertyBase PriorityQueue
    {
      get { return Input.Properties.PriorityQueue; }
    }

    /// <summary>
    /// Spec - Задержка переключения типизированного входа
    /// </summary>
    public Grid.IPropertyBase TimeSwitching
    {
      get { return Input.Properties.TimeSwitching; }
    }

    /// <summary>
    /// Spec - Инверсия
    /// </summary>
    public bool Inversion
    {
      // The cast requires the stored value to be a bool.
      get { return (bool)Input.Properties.Inversion.Value; }
      set
      {
        Input.Properties.Inversion.Set(value);
        RaisePropertyChanged(() => Inversion);
        // Refreshes dependent properties after the new inversion state is stored and announced.
        OnUpdateProperties();
      }
    }
  }

}
