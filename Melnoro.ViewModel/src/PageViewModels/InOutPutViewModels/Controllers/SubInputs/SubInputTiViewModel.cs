/*
 * Exposes one input's conversion settings as a grid row. The boolean and text properties write
 * through to Input.Properties, raise their own change notification and then call
 * OnUpdateProperties. The range bounds are returned as the model's property objects, which the
 * grid edits directly.
 */
namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
  using Grid;
  using Melnoro.Model.KP;
  using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

  /// <summary>
  /// Spec - Поле ввода 7.11.3
  /// </summary>
  public sealed class SubInputTiViewModel : BaseInputWithCenterAOIThresholdsViewModel
  {
    public SubInputTiViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
      : base(input, currentMeterings)
    {
      // UpdateColumn runs only after the base constructor has set up Input and the current
      // meterings.
      UpdateColumn();
    }

    public bool TransformationEu
    {
      get { return (bool)Input.Properties.TransformationEU.Value; }
      // The order is model write, then notification, then OnUpdateProperties, so anything reacting
      // to the notification reads the new value.
      set
      {
        Input.Properties.TransformationEU.Set(value);
        RaisePropertyChanged(() => TransformationEu);
        OnUpdateProperties();
      }
    }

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
  }

}
