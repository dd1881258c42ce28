using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Grid;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
  /// <summary>
  ///   Вывод интерфейса ПЭВМ для входа дискретного сигнала.
  /// </summary>
  public sealed class InputDTSViewModel : BaseInputWithCenterAOIViewModel
  {

    /// <summary>
    /// NumberInputOff and NumberInputOn are stored zero-based, while input Numbers in SourceTS are
    /// compared one-based. A stored 0 means input number 1.
    /// </summary>
    private const int DefaultNumberTS = 0;
    private const int ShiftNumberTS = 1;

    /// <summary>
    ///   Создает новый экземпляр вывода интерфейса ПЭВМ для входа дискретного сигнала.
    /// </summary>
    public InputDTSViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
      : base(input, currentMeterings)
    {
      // The handler is attached only when the priority property exists; the Priority getter below
      // still reads it without a null check.
      UpdateColumn();
      if (ParameterPriority != null)
      {
        ParameterPriority.Changed += Priority_Changed;
      }
    }

    #region свойства

    #region только для чтения

    /// <summary>
    ///   Получет и устанавливает период измерения.
    /// </summary>
    public IPropertyBase PeriodMeasure
    {
      get { return Input.Properties.PeriodMeasure; }
    }

    /// <summary>
    ///   Получет и устанавливает время переключения.
    /// </summary>
    public IPropertyBase TimeSwitching
    {
      get { return Input.Properties.TimeSwitching; }
    }

    /// <summary>
    ///   Получет и устанавливает время удержания.
    /// </summary>
    public IPropertyBase TimeRetention
    {
      get { return Input.Properties.TimeRetention; }
    }

    /// <summary>
    ///   Получет и устанавливает тип события.
    /// </summary>
    public IPropertyBase TypeEvent
    {
      get { return Input.Properties.TypeEvent; }
    }

    /// <summary>
    ///   Получет и устанавливает осциллографирование.
    /// </summary>
    public IPropertyBase OscillogrammRecording
    {
      get { return Input.Properties.OscillogrammRecording; }
    }

    /// <summary>
    ///   Получет и устанавливает огибающую.
    /// </summary>
    public IPropertyBase EnvelopeRecording
    {
      get { return Input.Properties.EnvelopeRecording; }
    }

    /// <summary>
    ///   Получет и устанавливает приоритетный сигнал.
    /// </summary>
    public IPropertyBase PrioritySignal
    {
      get { return Input.Properties.PrioritySignal; }
    }

    /// <summary>
    ///   Получет и устанавливает ТС выхода выключен.
    /// </summary>
    public IPropertyBase NumberInputOff
    {
      get { return Input.Properties.NumberInputOff; }
    }

    /// <summary>
    ///   Получет и устанавливает ТС выхода включен.
    /// </summary>
    public IPropertyBase NumberInputOn
    {
      get { return Input.Properties.NumberInputOn; }
    }

    /// <summary>
    ///   Получет и устанавливает приоритетный параметр.
    /// </summary>
    public IPropertyBase ParameterPriority
    {
      get { return Input.Properties.ParameterPriority; }
    }

    /// <summary>
    ///   Получет и устанавливает приоритет.
    /// </summary>
    public int Priority
    {
      get { return ParameterPriority.Get(0); }
      // The null-conditional skips the write when the property is missing, while the getter above
      // has no such check.
      set { ParameterPriority?.Set(value); }
    }

    /// <summary>
    ///   Получает и устанавливает приоритетный параметр.
    /// </summary>
    public bool HighPriority
    {
      // Any nonzero priority counts as high, so a stored 3 reads true but is written back as 1.
      get { return Priority != 0; }

      set
      {
        Priority = value.ToInt();
        RaisePropertyChanged(() => HighPriority);
      }
    }

    /// <summary>
    ///   Получает исходные вывода ТС.
    /// </summary>
    public ObservableCollection<InputOutput> SourceTS
    {
      get
      {
        // The definition ID chooses which pool of discrete inputs on the controller can be linked:
        // MP inputs for that ID, KPR inputs for every other one.
        var inputs = Input.Object.Definition.ID != 200716
                                     ? Input.Controller?.InputOutputs<InputTS_KPR>()?.Select(i => (InputOutput)i)
                                     : Input.Controller?.InputOutputs<InputTS_MP>()?.Select(i => (InputOutput)i);

        if (inputs == null)
        {
          return new ObservableCollection<InputOutput>();
        }
        var list = inputs.ToList();

        // The list is sorted by name with the current culture, so the picker order does not depend
        // on the model order.
        list.Sort((x,y)=> x.Name.CompareTo(y.Name));

        return new ObservableCollection<InputOutput>(list);
      }
    }

    /// <summary>
    ///   Получает и задает выбранный номер входа выключен.
    /// </summary>
    public int SelectedNumberInputOff
    {
      get
      {
        // A stored 0 is shown as 1; a missing value falls back to the default 0 and so also shows
        // as 1.
        return NumberInputOff.Get(DefaultNumberTS) + ShiftNumberTS;
      }

      set
      {
        var oldValue = NumberInputOff.Get(DefaultNumberTS);
        // The selected number is shifted back to the zero-based form before it is compared and
        // stored.
        var newValue = value - ShiftNumberTS;
        if (newValue == oldValue)
        {
          return;
        }

        NumberInputOff.Set(newValue);
        RaisePropertyChanged(() => SelectedNumberInputOff);
        // The name depends on the number, so it has to be raised with it.
        RaisePropertyChanged(() => SelectedInputOffName);
      }
    }

    /// <summary>
    ///   Получает и задает выбранный номер входа включен.
    /// </summary>
    public int SelectedNumberInputOn
    {
      get
      {
        return NumberInputOn.Get(DefaultNumberTS) + ShiftNumberTS;
      }

      set
      {
         var oldValue = NumberInputOn.Get(DefaultNumberTS);
        var newValue = value - ShiftNumberTS;
        if (newValue == oldValue)
        {
          return;
        }

        NumberInputOn.Set(newValue);
        RaisePropertyChanged(() => SelectedNumberInputOn);
        RaisePropertyChanged(() => SelectedInputOnName);
      }
    }

    /// <summary>
    ///   Получает и задает выбранный вывод.
    /// </summary>
    public InputOutput SelectedInputOff
    {
      get
      {
        // SourceTS is rebuilt and sorted on every read, so each name lookup walks a fresh list; if
        // no input has that number the result is null.
        return SourceTS.FirstOrDefault(i => i.Number == SelectedNumberInputOff);
      }
    }

    /// <summary>
    ///   Получает и задает выбранный вывод.
    /// </summary>
    public InputOutput SelectedInputOn
    {
      get
      {
        return SourceTS.FirstOrDefault(i => i.Number == SelectedNumberInputOn);
      }
    }

    /// <summary>
    ///   Получает и задает выбранный вывод.
    /// </summary>
    public string SelectedInputOffName
    {
      get
      {
        return SelectedInputOff != null ? SelectedInputOff.Name : string.Empty;
      }
    }

    /// <summary>
    ///   Получает и задает выбранный вывод.
    /// </summary>
    public string SelectedInputOnName
    {
      get
      {
        return SelectedInputOn != null ? SelectedInputOn.Name : string.Empty;
      }
    }

    #endregion

    #endregion

    #region обработчики событий

    /// <summary>
    ///   Обработчик события изменения значения.
    /// </summary>
    private void Priority_Changed(object sender, PropertyBaseChangedEventArg e)
    {
      RaisePropertyChanged(() => HighPriority);
    }


    #endregion
  }
}
