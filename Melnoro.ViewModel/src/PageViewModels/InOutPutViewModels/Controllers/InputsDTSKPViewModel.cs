using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Grid;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
  /// <summary>
  ///   Вывод интерфейса ПЭВМ для входов дискретных сигналов.
  /// </summary>
  public class InputsDTSKPViewModel : BaseInputsViewModel<InputOutput>
  {
    #region private поля

    /// <summary>
    ///   Тип контроллера.
    /// </summary>
    private Type _controllerType;

    /// <summary>
    ///   Показ окна моментальных значений.
    /// </summary>
    readonly CurrentMeteringsMainViewModel _currentMeterings;

    #endregion

    /// <summary>
    ///   Создает новый экземпляр вывода интерфейса ПЭВМ для входов дискретных сигналов.
    /// </summary>
    /// <param name="component">Модель представления компонента.</param>
    /// <param name="currentMeterings">Модель представления моментальных значений.</param>
    public InputsDTSKPViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
      : base(component)
    {
      // The subscription is skipped when there is no component, but RefreshTitle below still reads
      // Component.SelectedController.
      if (Component != null)
      {
        Component.PropertyChanged += SelectedController_PropertyChanged;
      }
      RefreshTitle();
      // The field is assigned after RefreshTitle; that order is fine only while RefreshTitle does
      // not build input view models.
      _currentMeterings = currentMeterings;
    }

    #region свойства

    #region перегрузка методов

    /// <summary>
    /// Переходит к объекта.
    /// </summary>
    /// <param name="object">Объект.</param>
    /// <param name="propertyType">Тип свойства.</param>
    public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
    {
      var input = Service.GetInstance<Workspace>().ModelByObject(@object);
      // The match compares the model instances. If no input matches, the selection holds a null
      // view model.
      var inputViewModel = Input.FirstOrDefault(x => x.Input.Equals(input));
      // The selected cell is keyed by the property type name; when no type is given, ToString on
      // the empty nullable yields an empty string.
      SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>
                               {
                                 new KeyValuePair<BaseInputViewModel, string>(inputViewModel,
                                   propertyType.ToString())
                               };

      RaisePropertyChanged(() => SelectedCells);
    }

    #endregion

    #region переопределение методов

    /// <summary>
    ///   Получает входы.
    /// </summary>
    /// <param name="device">Базовые модели без резерва.</param>
    protected override IEnumerable<InputOutput> GetInputs(IEnumerable<Base> device)
    {
      ControllerMP04 mp04 = null;
      ControllerKPR01M kpr01M = null;

      ControllerMP04 controllerMP04;
      if (Component.SelectedController.IsMPControllerType(out controllerMP04))
      {
        mp04 = controllerMP04;
      }

      ControllerKPR01M controllerKPR01M;
      if (Component.SelectedController.IsKPRControllerType(out controllerKPR01M))
      {
        kpr01M = controllerKPR01M;
      }

      // Neither MP nor KPR is selected, so an empty list is returned instead of null.
      if (mp04 == null && kpr01M == null)
      {
        return new List<InputOutput>();
      }

      // An MP controller is tried first; the KPR list is used only when the MP controller gives no
      // inputs.
      return mp04?.InputsDTS_KP()?.ToList() ?? kpr01M?.InputsDTS_KP()?.ToList();
    }

    #endregion

    #region только для чтения

    /// <summary>
    ///   Получает входы дискретных сигналов.
    /// </summary>
    public ObservableCollection<InputDTSViewModel> Input
    {
      get
      {
        // Each read builds new view models, so values held by the previous set are lost and their
        // handlers stay attached to the model properties.
        ObservableCollection<InputDTSViewModel> inputs =
          new ObservableCollection<InputDTSViewModel>();
        // Only agent devices are used, with duplicates removed, so a module selected more than
        // once does not repeat its inputs.
        foreach (InputOutput input in
          GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct())
          )
        {
          inputs.Add(new InputDTSViewModel(input, _currentMeterings));
        }

        return inputs;
      }
    }

    /// <summary>
    ///   Получает признак видимости периода измерения.
    /// </summary>
    public bool PeriodMeasureIsHidden
    {
      get { return OnLinux; }
    }

    /// <summary>
    ///   Получает признак видимости тип события.
    /// </summary>
    public bool TypeEventIsHidden
    {
      get { return OnLinux; }
    }

    /// <summary>
    ///   Получает признак видимости приоритетного сигнала.
    /// </summary>
    public bool PrioritySignalIsHidden
    {
      get { return OnLinux; }
    }

    /// <summary>
    ///   Получает признак видимости огибающей.
    /// </summary>
    public bool EnvelopeRecordingIsHidden
    {
      get
      {
        // Envelope and oscillogram columns are shown or hidden together by the same controller
        // capability.
        return !Component.SelectedController.SupportOscillograms();
      }
    }

    /// <summary>
    ///   Получает признак видимости осциллирования.
    /// </summary>
    public bool OscillogrammRecordingIsHidden
    {
      get { return !Component.SelectedController.SupportOscillograms(); }
    }

    /// <summary>
    ///   Получает признак видимости приоритетного параметра.
    /// </summary>
    public bool ParameterPriorityIsHidden
    {
      // This is the reverse of the Linux-only hiding above: the parameter priority is shown only
      // on Linux.
      get { return !OnLinux; }
    }

    ///  <summary>
    ///   Получает признак работы на Linux.
    ///  </summary>
    public bool OnLinux
    {
      // It is false when no controller is selected, so the QNX-specific columns show by default.
      get { return Component?.SelectedController != null && Component.SelectedController.OnLinux(); }
    }

    /// <summary>
    ///   Получает признак работы на QNX.
    /// </summary>
    public bool OnQNX
    {
      // This is simply the negation of the Linux flag, so any controller not on Linux is treated
      // as QNX.
      get { return !OnLinux; }
    }

    #endregion

    #endregion

    /// <summary>
    /// Обновляет входы.
    /// </summary>
    public void RefreshInputs()
    {
      // Because the getter rebuilds the collection, raising the notification alone is enough to
      // refresh the grid.
      RaisePropertyChanged(() => Input);
    }

    #region обработчики событий

    /// <summary>
    /// Обработчик события изменения значения свойства.
    /// </summary>
    /// <param name="sender">Отправитель.</param>
    /// <param name="e">Параметры.</param>
    private void SelectedController_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The title is rebuilt only when the controller type changes; switching between controllers
      // of the same type keeps the current title.
      if (e.PropertyName != @"SelectedController" || _controllerType == Component.SelectedController?.GetType())
      {
        return;
      }
      RefreshTitle();
    }

    #endregion

    /// <summary>
    /// Обновляет название.
    /// </summary>
    private void RefreshTitle()
    {
      if (Component.SelectedController.IsMPControllerType())
      {
        Title = Resources.InputDTSMP;
        _controllerType = Component.SelectedController.GetType();
      }
      else if (Component.SelectedController.IsKPRControllerType())
      {
        Title = Resources.InputDTSKPR;
        _controllerType = Component.SelectedController.GetType();
      }
      else
      {
        Title = string.Empty;
        // The fallback stores the base Controller type, so a later selection of an unsupported
        // controller with a different type still causes a refresh.
        _controllerType = typeof(Controller);
      }
    }
  }
}
