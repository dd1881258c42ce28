namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
  using Grid;
  using Melnoro.Model.KP;
  using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

  /// <summary>
  /// Spec - Поле ввода 7.12.5
  /// </summary>
  public sealed class SubInputTs3ViewModel : BaseInputWithCenterAOIViewModel
  {
    /// <summary>
    /// Row view model for a signal input with loop control; columns follow the bound input.
    /// </summary>
    public SubInputTs3ViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
      : base(input, currentMeterings)
    {
      UpdateColumn();
    }

    /// <summary> Spec - Длительность каждого из 8-и интервалов приоритетного опроса ФВ </summary>
    public IPropertyBase PriorityQueue
    {
      get { return Input.Properties.PriorityQueue; }
    }

    /// <summary> Spec - Контролировать И-НЕ ПС </summary>
    public bool ControlBreakLoop
    {
      // The stored value must be a bool or the cast throws.
      get { return (bool)Input.Properties.ControlBreakLoop.Value; }
      set
      {
        Input.Properties.ControlBreakLoop.Set(value);
        RaisePropertyChanged(() => ControlBreakLoop);
        // Called after the write and the change notice so other columns are refreshed from the new
        // value.
        OnUpdateProperties();
      }
    }

    /// <summary> Spec - Инверсия </summary>
    public bool Inversion
    {
      // Same bool requirement as the loop control flag.
      get { return (bool)Input.Properties.Inversion.Value; }
      set
      {
        Input.Properties.Inversion.Set(value);
        RaisePropertyChanged(() => Inversion);
        OnUpdateProperties();
      }
    }

    /// <summary> Spec - Задержка переключения типизированного входа </summary>
    public IPropertyBase TimeSwitching
    {
      get { return Input.Properties.TimeSwitching; }
    }

    /// <summary> Spec Время удержания (для ступеней) </summary>
    public Grid.IPropertyBase TimeRetention
    {
      get { return Input.Properties.TimeRetention; }
    }

    /// <summary> Spec - Период измерения </summary>
    public IPropertyBase PeriodMeasure
    {
      get { return Input.Properties.PeriodMeasure; }
    }
  }

}
