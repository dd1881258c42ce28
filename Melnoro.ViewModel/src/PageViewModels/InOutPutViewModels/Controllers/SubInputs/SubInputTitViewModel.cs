namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
  using Grid;
  using Melnoro.Model.KP;
  using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

  /// <summary>
  /// Spec - Поле ввода 7.11.5
  /// </summary>
  public sealed class SubInputTitViewModel : BaseInputWithCenterAOIThresholdsViewModel
  {
    /// <summary>
    /// Row view model for an analog measurement input with thresholds; columns are refreshed once
    /// the base has bound the input.
    /// </summary>
    public SubInputTitViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
      : base(input, currentMeterings)
    {
      UpdateColumn();
    }

    /// <summary>
    /// Spec - Зона нечувствительности 
    /// </summary>
    public Grid.IPropertyBase Inaccuracy
    {
      get { return Input.Properties.Inaccuracy; }
    }

    /// <summary>
    /// Spec - Диапазон выходного сигнала 
    /// </summary>
    public Grid.IPropertyBase OutputRangeOfSensor
    {
      get { return Input.Properties.OutputRangeOfSensor; }
    }

    /// <summary>
    /// Reads assume the property value is a boxed bool; any other value throws on the cast.
    /// </summary>
    public bool TransformationEu
    {
      get { return (bool)Input.Properties.TransformationEU.Value; }
      set
      {
        // The model is written first, then the change is raised, then dependent properties are
        // refreshed, so listeners see the stored value.
        Input.Properties.TransformationEU.Set(value);
        RaisePropertyChanged(() => TransformationEu);
        OnUpdateProperties();
      }
    }

    /// <summary>
    /// The getter shows the description while the setter stores the raw value, so binding
    /// round-trips through the property's own conversion.
    /// </summary>
    public string MeasureUnit
    {
      get { return Input.Properties.MeasureUnit.ValueDescription; }
      set
      {
        Input.Properties.MeasureUnit.Set(value);
        RaisePropertyChanged(() => MeasureUnit);
        OnUpdateProperties();
      }
    }

    /// <summary>
    /// Spec - Нижняя граница диапазона преобразования 
    /// </summary>
    public Grid.IPropertyBase MinimumInput
    {
      get { return Input.Properties.MinimumInput; }
    }

    /// <summary>
    /// Spec - Верхняя граница диапазона преобразования 
    /// </summary>
    public Grid.IPropertyBase MaximumInput
    {
      get { return Input.Properties.MaximumInput; }
    }

    /// <summary>
    /// Spec - Отклонение для фиксации изменения значения ФВ 
    /// </summary>
    public Grid.IPropertyBase Deviation
    {
      get { return Input.Properties.Deviation; }
    }

    /// <summary>
    /// Spec - Выдержка времени 1 порога 
    /// </summary>
    public Grid.IPropertyBase Timeout1
    {
      get { return Input.Properties.Timeout1; }
    }

    /// <summary>
    /// Spec - Выдержка времени 2 порога 
    /// </summary>
    public Grid.IPropertyBase Timeout2
    {
      get { return Input.Properties.Timeout2; }
    }

    /// <summary>
    /// Spec - Выдержка времени 3 порога 
    /// </summary>
    public Grid.IPropertyBase Timeout3
    {
      get { return Input.Properties.Timeout3; }
    }

    /// <summary>
    /// Spec - Выдержка времени 4 порога 
    /// </summary>
    public Grid.IPropertyBase Timeout4
    {
      get { return Input.Properties.Timeout4; }
    }

    /// <summary>
    /// Spec - Значение 1 порога 
    /// </summary>
    public Grid.IPropertyBase Timeout1Threshold
    {
      get { return Input.Properties.Timeout1Threshold; }
    }

    /// <summary>
    /// Spec - Значение 2 порога 
    /// </summary>
    public Grid.IPropertyBase Timeout2Threshold
    {
      get { return Input.Properties.Timeout2Threshold; }
    }

    /// <summary>
    /// Spec - Значение 3 порога 
    /// </summary>
    public Grid.IPropertyBase Timeout3Threshold
    {
      get { return Input.Properties.Timeout3Threshold; }
    }

    /// <summary>
    /// Spec - Значение 4 порога 
    /// </summary>
    public Grid.IPropertyBase Timeout4Threshold
    {
      get { return Input.Properties.Timeout4Threshold; }
    }
  }

}
