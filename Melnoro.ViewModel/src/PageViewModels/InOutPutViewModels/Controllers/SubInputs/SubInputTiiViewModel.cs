/*
 * Grid row for one input that adds the model's measurement-period property object to the base row
 * columns, set up through UpdateColumn after base construction.
 */
namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
  using Melnoro.Model.KP;
  using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

  /// <summary> Spec - Поле ввода 7.8.2 </summary>
  public sealed class SubInputTiiViewModel : BaseInputWithCenterAOIViewModel
  {
    public SubInputTiiViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
      : base(input, currentMeterings)
    {
      UpdateColumn();
    }

    /// <summary> Spec - Период измерения </summary>
    public Grid.IPropertyBase PeriodMeasure
    {
      get { return Input.Properties.PeriodMeasure; }
    }
  }

}
