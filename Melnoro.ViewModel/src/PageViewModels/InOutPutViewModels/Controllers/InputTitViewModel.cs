using System.Linq.Expressions;
using GalaSoft.MvvmLight.Command;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Grid;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
  /// <summary>
  ///   Вывод интерфейса ПЭВМ для входа телеизмерения.
  /// </summary>
  public sealed class InputTitViewModel : BaseInputWithCenterAOIViewModel
  {
    #region private поля

    #region readonly

    /// <summary>
    ///   Вывод интерфейса ПЭВМ.
    /// </summary>
    private readonly InputTIT_KPR _input;

    #endregion

    #endregion

    /// <summary>
    ///   Создает новый экземпляр вывода интерфейса ПЭВМ для входа телеизмерения.
    /// </summary>
    public InputTitViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
      : base(input, currentMeterings)
    {
      // Inputs of any other model type leave _input null, so every flag below reads false and its
      // setter does nothing.
      var titInput = input as InputTIT_KPR;
      if (titInput != null)
      {
        _input = titInput;
      }

      // Columns are set up before the handlers are attached, so building the grid raises no change
      // notifications here.
      UpdateColumn();

      if (AveragingTime != null)
      {
        AveragingTime.Changed += AveragingTime_Changed;
      }

      if (Priority != null)
      {
        Priority.Changed += Priority_Changed;
      }

      if (RelativeDeviation != null)
      {
        RelativeDeviation.Changed += RelativeDeviation_Changed;
      }

      // Unlike the subscriptions above, this runs even when RelativeDeviation is null, so it needs
      // the Deviation property to exist on every input this view model is built for.
      var deviation = RelativeDeviation.Get(0.0);
      var deltaRange = Input.GetToi().GetDeltaRange(Input.Controller);
      // The deviation is a percentage of the measurement range: a range of 200 and a deviation of
      // 5 give 200 * 5 / 100 = 10 units.
      var deviationValue = deltaRange * deviation / 100;
      var unit = Input.GetToi().GetUnitMeasurement();
      RefreshRelativeDeviationString(deltaRange, deviationValue, unit);
    }

    #region свойства

    #region только для чтения

    /// <summary>
    ///   Получет и устанавливает периодические события, с учётом.
    /// </summary>
    public bool UsePeiodicEvents
    {
      // Reads false when the input is not a TIT input, because _input is then null.
      get { return _input != null && _input.UsePeiodicEvents; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.UsePeiodicEvents = value;
        RaisePropertyChanged(() => UsePeiodicEvents);
      }
    }

    /// <summary>
    ///   Получет и устанавливает периодические события.
    /// </summary>
    public IPropertyBase PeriodicEvents
    {
      get { return Input.Properties.PeiodicEvents; }
    }

    /// <summary>
    ///   Получет и устанавливает гистерезис.
    /// </summary>
    public IPropertyBase Hysteresis
    {
      get { return Input.Properties.Hysteresis; }
    }

    /// <summary>
    ///   Получет и устанавливает время осреднения.
    /// </summary>
    public IPropertyBase AveragingTime
    {
      get { return Input.Properties.AveragingTime; }
    }

    /// <summary>
    ///   Получет и устанавливает приоритетный сигнал.
    /// </summary>
    public IPropertyBase Priority
    {
      get { return Input.Properties.PrioritySignal; }
    }

    /// <summary>
    ///   Получет и устанавливает время осреднения, мс.
    /// </summary>
    public string AveragingTimeMS
    {
      // When _input is null the null-conditional passes null to the template, so the value part of
      // the text comes out empty.
      get { return string.Format(Resources.TemplateValueMS, _input?.AveragingTime); }

      // The setter does nothing; the text changes only through AveragingTime_Changed, which raises
      // the notification.
      set
      {
      }
    }

    /// <summary>
    ///   Получает и устанавливает приоритетный параметр.
    /// </summary>
    public bool HighPriority
    {
      // Any nonzero priority counts as high; the setter writes only the converted bool, so values
      // other than those two are lost on the first write.
      get { return _input != null && _input.Priority != 0; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.Priority = value.ToInt();
        RaisePropertyChanged(() => HighPriority);
      }
    }

    /// <summary>
    ///   Получает и устанавливает использовать относительное отклонение.
    /// </summary>
    public bool UseRelativeDeviation
    {
      get { return _input != null && _input.UseRelativeDeviation; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.UseRelativeDeviation = value;
        RaisePropertyChanged(() => UseRelativeDeviation);
      }
    }

    /// <summary>
    ///   Получает и устанавливает относительное отклонение.
    /// </summary>
    public IPropertyBase RelativeDeviation
    {
      get { return Input.Properties.Deviation; }
    }

    /// <summary>
    ///   Получает относительное отклонение с единицами измерения.
    /// </summary>
    public string RelativeDeviationString { get; private set; }

    /// <summary>
    ///   Получает и устанавливает использовать порог.
    /// </summary>
    public bool UseThreshold
    {
      get { return _input != null && _input.UseThreshold; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.UseThreshold = value;
        RaisePropertyChanged(() => UseThreshold);
      }
    }

    /// <summary>
    ///   Получает и устанавливает состояние.
    /// </summary>
    public bool Inversion
    {
      // The cast expects the Inversion value to be a bool; any other stored type throws here.
      get { return (bool) Input.Properties.Inversion.Value; }

      set
      {
        Input.Properties.Inversion.Value = value;
        // The base refresh runs instead of a notification for this one property, so every bound
        // property is reread.
        OnUpdateProperties();
      }
    }

    /// <summary>
    ///   Получает и устанавливает уставку 1.
    /// </summary>
    public IPropertyBase Threshold1
    {
      get { return Input.Properties.Threshold1; }
    }

    /// <summary>
    ///   Получает и устанавливает уставку 2.
    /// </summary>
    public IPropertyBase Threshold2
    {
      get { return Input.Properties.Threshold2; }
    }

    /// <summary>
    ///   Получает и устанавливает уставку 3.
    /// </summary>
    public IPropertyBase Threshold3
    {
      get { return Input.Properties.Threshold3; }
    }

    /// <summary>
    ///   Получает и устанавливает уставку 4.
    /// </summary>
    public IPropertyBase Threshold4
    {
      get { return Input.Properties.Threshold4; }
    }

    /// <summary>
    ///   Получает и устанавливает активность осциллографирование 1.
    /// </summary>
    public bool ActivityOsc1
    {
      get { return _input != null && _input.ActiveOsc1; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveOsc1 = value;
        RaisePropertyChanged(() => ActivityOsc1);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность осциллографирование 2.
    /// </summary>
    public bool ActivityOsc2
    {
      get { return _input != null && _input.ActiveOsc2; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveOsc2 = value;
        RaisePropertyChanged(() => ActivityOsc2);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность осциллографирование 3.
    /// </summary>
    public bool ActivityOsc3
    {
      get { return _input != null && _input.ActiveOsc3; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveOsc3 = value;
        RaisePropertyChanged(() => ActivityOsc3);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность осциллографирование 4.
    /// </summary>
    public bool ActivityOsc4
    {
      get { return _input != null && _input.ActiveOsc4; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveOsc4 = value;
        RaisePropertyChanged(() => ActivityOsc4);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность осциллографирование 5.
    /// </summary>
    public bool ActivityOsc5
    {
      get { return _input != null && _input.ActiveOsc5; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveOsc5 = value;
        RaisePropertyChanged(() => ActivityOsc5);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность огибающей 1.
    /// </summary>
    public bool ActivityEnvelope1
    {
      get { return _input != null && _input.ActiveEnvelope1; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveEnvelope1 = value;
        RaisePropertyChanged(() => ActivityEnvelope1);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность огибающей 2.
    /// </summary>
    public bool ActivityEnvelope2
    {
      get { return _input != null && _input.ActiveEnvelope2; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveEnvelope2 = value;
        RaisePropertyChanged(() => ActivityEnvelope2);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность огибающей 3.
    /// </summary>
    public bool ActivityEnvelope3
    {
      get { return _input != null && _input.ActiveEnvelope3; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveEnvelope3 = value;
        RaisePropertyChanged(() => ActivityEnvelope3);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность огибающей 4.
    /// </summary>
    public bool ActivityEnvelope4
    {
      get { return _input != null && _input.ActiveEnvelope4; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveEnvelope4 = value;
        RaisePropertyChanged(() => ActivityEnvelope4);
      }
    }

    /// <summary>
    ///   Получает и устанавливает активность огибающей 5.
    /// </summary>
    public bool ActivityEnvelope5
    {
      get { return _input != null && _input.ActiveEnvelope5; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.ActiveEnvelope5 = value;
        RaisePropertyChanged(() => ActivityEnvelope5);
      }
    }

    /// <summary>
    ///   Получает и устанавливает максимум.
    /// </summary>
    public bool FixMaximum
    {
      get { return _input != null && _input.FixMaximum; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.FixMaximum = value;
        RaisePropertyChanged(() => FixMaximum);
      }
    }

    /// <summary>
    ///   Получает и устанавливает максимум, с.
    /// </summary>
    public IPropertyBase FixMaximumPeriod
    {
      get { return Input.Properties.FixMaximumPeriod; }
    }

    /// <summary>
    ///   Получает и устанавливает минимум.
    /// </summary>
    public bool FixMinimum
    {
      get { return _input != null && _input.FixMinimum; }

      set
      {
        if (_input == null)
        {
          return;
        }
        _input.FixMinimum = value;
        RaisePropertyChanged(() => FixMinimum);
      }
    }

    /// <summary>
    ///   Получает и устанавливает минимум, с.
    /// </summary>
    public IPropertyBase FixMinimumPeriod
    {
      get { return Input.Properties.FixMinimumPeriod; }
    }

    #endregion

    #endregion

    #region обработчики событий

    /// <summary>
    ///   Обработчик события изменения значения.
    /// </summary>
    private void AveragingTime_Changed(object sender, PropertyBaseChangedEventArg e)
    {
      // The text follows the model field, so it must be raised again every time the averaging time
      // changes.
      RaisePropertyChanged(() => AveragingTimeMS);
    }

    /// <summary>
    ///   Обработчик события изменения значения.
    /// </summary>
    private void Priority_Changed(object sender, PropertyBaseChangedEventArg e)
    {
      // HighPriority is derived from the model priority, so it is refreshed whenever the priority
      // signal changes.
      RaisePropertyChanged(() => HighPriority);
    }

    /// <summary>
    ///   Обработчик события изменения значения.
    /// </summary>
    private void RelativeDeviation_Changed(object sender, PropertyBaseChangedEventArg e)
    {
      var newValue = (double)e.NewValue;
      var oldValue = (double)e.OldValue;

      // The value is validated against the old value before anything is shown, so the text never
      // displays a value that will be rejected.
      var validValue = Input.GetToi().GetValidRelativeDeviation(newValue, oldValue); //validation value
      // The text is also rebuilt when it is still empty, which happens after a zero range cleared
      // it, even if the value did not change.
      if (e.ValueChanged || string.IsNullOrWhiteSpace(RelativeDeviationString))
      {
        var deltaRange = Input.GetToi().GetDeltaRange(Input.Controller);
        var deviationValue = deltaRange * validValue / 100;
        var unit = Input.GetToi().GetUnitMeasurement();
        RefreshRelativeDeviationString(deltaRange, deviationValue, unit);
      }

      // Writing back only when validation changed the value stops the handler calling itself
      // forever; the second pass finds newValue equal to validValue.
      if (newValue != validValue)
      {
        RelativeDeviation.Set(validValue);
      }
    }

    /// <summary>
    ///   Обновляет представление в вннешнем перед с учётом изменения <see cref="RelativeDeviation" />.
    /// </summary>
    /// <param name="nominalValue">Номинальное значение.</param>
    /// <param name="valueInPercentage">Значение в процентах.</param>
    /// <param name="unit">Единица измерения.</param>
    private void RefreshRelativeDeviationString(double nominalValue, double valueInPercentage, string unit)
    {
      // A zero range cannot give a meaningful absolute deviation, so the text is cleared rather
      // than showing "0".
      if (nominalValue == 0)
      {
        RelativeDeviationString = string.Empty;
      }
      else
      {
        // The longer template is used only when a unit is known, so no stray blank unit is
        // printed.
        RelativeDeviationString = string.IsNullOrWhiteSpace(unit)
          ? string.Format(Resources.FromEqualTemplate, nominalValue, valueInPercentage)
          : string.Format(Resources.FromEqualTemplateExtended, nominalValue, valueInPercentage, unit);
      }

      RaisePropertyChanged(() => RelativeDeviationString);
    }
    #endregion
  }
}
