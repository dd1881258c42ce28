/*
 * Serves as the base for page view models that list inputs of type T on the controller selected in
 * a ComponentsConfigViewModel. It reads the selected controller and modules from that component on
 * each access instead of caching them, so its results follow the current selection. It builds a
 * display label from the controller's centers and exposes one address-separation setting as two
 * complementary flags. It also gives derived pages helpers that gather inputs and meters from the
 * selected modules. FunctionSupported matches only the page's own Function tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Grid;
using GalaSoft.MvvmLight;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.IKPBasis;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Task;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels
{
    public abstract class BaseInputsViewModel<T> : PageViewModel where T : InputOutput
    {
        /// <summary>
        /// Подтекст для полей описания
        /// </summary>
        public const string DefaultRecordDefaultParametresPeriodMeasure =
            "Период фиксации: 0 - выдавать по событию, 100 - выдавать по запросу или событию; Период опроса: 0 - отключить опрос, 1000 - опрашивать с максимальной скоростью.";

        /// <summary>
        /// Supplies the selected controller and modules. Every accessor below dereferences it
        /// directly except Controller, which tolerates a null component.
        /// </summary>
        protected readonly ComponentsConfigViewModel Component;

        protected BaseInputsViewModel(ComponentsConfigViewModel component)
        {
            Component = component;
            // Starts as an empty list so bindings can add cells without a null check.
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>();
        }

        /// <summary>
        /// Получение наименований центров ввода-вывода для контроллера
        /// </summary>
        /// <returns>Наименование центров ввода-вывода для контроллера</returns>
        public string GetNameCenters()
        {
            // Each center contributes "К{n} - name | ", where n is NumberSection + 1, so section 0
            // is shown as К1.
            String lable = Component.SelectedController.Centers.ToList().Aggregate(string.Empty,
                                                                                   (current, center) =>
                                                                                   current +
                                                                                   string.Format("К{0} - {1} | ",
                                                                                                 center.NumberSection +1,
                                                                                                 center.Name));
            // Trims the last two characters, "| ", so centers A (section 0) and B (section 1) give
            // "К1 - A | К2 - B ". With no centers, the empty string is returned unchanged.
            if (lable.Length < 2)
                return lable;
            return lable.Remove(lable.Length - 2);
        }

        #region Публичный интерфейс

        public string GetDefaultRecordDefaultParametresPeriodMeasure()
        {
            return DefaultRecordDefaultParametresPeriodMeasure;
        }

        /// <summary>
        /// Наименоевание центров ввода-вывода
        /// </summary>
        public string NamesCenters
        {
            get { return GetNameCenters(); }
        }

        /// <summary>
        /// Описание фрагментов виртуального таблицы
        /// </summary>
        public string ParametresPeriodMeasure
        {
            get { return GetDefaultRecordDefaultParametresPeriodMeasure(); }
        }

        /// <summary>
        /// Выделенные ячейки таблицы
        /// </summary>
        public List<KeyValuePair<BaseInputViewModel, string>> SelectedCells { get; set; }

        #endregion

        #region Управление страницей

        /// <summary>
        /// Перейти к странице в соответствии с объектом
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.Undefined)
        {
            // Only a tag equal to this page's Function is supported. Undefined matches only when
            // Function is also Undefined.
            return tagID == Function;
        }

        #endregion

        #region public

        /// <summary>
        /// Текущий контроллер
        /// </summary>
        public Controller Controller
        {
            get { return Component?.SelectedController; }
        }

        /// <summary>
        /// Контроллер имеет спецификацию ПУ Линукс
        /// </summary>
        public bool OnLinux
        {
            // OnQNX is defined as the negation of this value, so every controller counts as
            // exactly one of the two.
            get { return Controller.OnLinux(); }
        }

        /// <summary>
        /// Контроллер имеет спецификацию ПУ QNX
        /// </summary>
        public bool OnQNX
        {
            get { return !OnLinux; }
        }

        /// <summary>
        /// Скрыть столбец периода фиксации из-за прав
        /// </summary>
        public virtual bool PeriodMeasureIsHidden
        {
            get { return false; }
        }

        public bool AdrHiAdrSeparated
        {
            // Both flags read and write one application setting. Each setter notifies both
            // properties so controls bound to either one stay consistent.
            get { return Config.AppConfig_SeparateInternalAddresses; }
            set
            {
                Config.AppConfig_SeparateInternalAddresses = value;
                RaisePropertyChanged(() => AdrHiAdrSeparated);
                RaisePropertyChanged(() => AdrHiAdrCommon);
            }
        }

        public bool AdrHiAdrCommon
        {
            get { return !Config.AppConfig_SeparateInternalAddresses; }
            set
            {
                Config.AppConfig_SeparateInternalAddresses = !value;
                RaisePropertyChanged(() => AdrHiAdrCommon);
                RaisePropertyChanged(() => AdrHiAdrSeparated);
            }
        }

        protected ConfigurationProject Config
        {
            // The settings object is looked up on each access rather than stored.
            get { return Melnoro.CfgFiles.Common.Extensions.Settings(); }
        }
        #endregion

        #region protected

        protected virtual IEnumerable<InputOutput> GetInputs(IEnumerable<Base> device)
        {
            // Default selection of inputs, which derived pages can override.
            return device.GetManyIOCenterIED<T>();
        }

        protected virtual IEnumerable<T> GetControllerInputs(IEnumerable<Base> device)
        {
            // Returns null rather than an empty sequence for a null device list, so callers must
            // check the result.
            return device == null ? null : device.GetManyIOFromController<T>();
        }


        /// <summary>
        /// Получить текущий счетчик
        /// </summary>
        protected Model.KP.Task.Meter CurrentMeter
        {
            get
            {
                // Only the first distinct AgentDevice is examined. If it isn't an AgentMeter, or
                // its Device isn't a Meter, the result is null even when later modules hold
                // meters.
                var currentMeters = Component.SelectedModules.GetModule().Where(ag => ag is AgentDevice).Distinct();
                if (currentMeters == null || !currentMeters.Any()) return null;
                var meter = currentMeters.FirstOrDefault() as AgentMeter;
                if (meter != null) return meter.Device as Model.KP.Task.Meter;
                return null;
            }
        }

        protected IEnumerable<Model.KP.Task.Meter> GetMeterByTypeStation(params TypeStation[] station)
        {
            var meters = new List<Model.KP.Task.Meter>();
            var meterses = CurrentMeters;
            // Returns an empty list, not null, when there are no meters or no station types are
            // given. Otherwise it keeps the meters whose TypeStation is one of those passed.
            if (meterses == null || !meterses.Any() || station.IsNullOrEmpty()) return meters;
            meters.AddRange(meterses.Where(m => station.Contains(m.TypeStation)));
            return meters;
        }


        /// <summary>
        /// Получить текущие счетчики
        /// </summary>
        protected IEnumerable<Model.KP.Task.Meter> CurrentMeters
        {
            get
            {
                var meters = new List<Model.KP.Task.Meter>();
                // Collects every selected agent that is an AgentMeter holding a Meter. The result
                // is always a list, which is empty when nothing matches.
                var currentAgents = Component.SelectedModules.GetModule().Where(ag => ag is AgentDevice).Distinct();
                if (currentAgents == null || !currentAgents.Any()) return meters;
                var currentAgentses = currentAgents.Where(ag =>
                                                              {
                                                                  var meter = ag as AgentMeter;
                                                                  return meter != null &&
                                                                         meter.Device is Model.KP.Task.Meter;
                                                              }).Distinct();
                if (currentAgentses == null || !currentAgentses.Any()) return meters;
                meters.AddRange(currentAgentses.Select(ag => (ag as AgentMeter).Device as Model.KP.Task.Meter));
                return meters;
            }
        }

        #endregion
    }
}
