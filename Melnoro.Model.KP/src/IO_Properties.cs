#region Using

using Grid;

#endregion

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Named accessors over one IO object's properties. Each getter indexes the underlying object
    /// on every call; nothing is cached, so the current property is always returned.
    /// </summary>
    public class IO_Properties
    {
        private readonly IObjectBase _object;

        /// <summary>
        /// Internal constructor: instances come from this assembly, wrapping an existing object.
        /// </summary>
        internal IO_Properties(IObjectBase input)
        {
            _object = input;
        }

        /// <summary>
        /// The wrapped object itself, for access to anything not exposed by name.
        /// </summary>
        public IObjectBase IO => _object;

        /// <summary>
        /// Активность
        /// </summary>
        public IPropertyBase Activity => _object[PropertyType.PROPERTY_ACTIVITY];

        /// <summary>
        /// Индексы маски центров для ДТС
        /// </summary>
        public IPropertyBase MaskCenters => _object[PropertyType.PROPERTY_MASK_CENTERS];

        /// <summary>
        /// Индексы маски групп для ДТС
        /// </summary>
        public IPropertyBase MaskGroups => _object[PropertyType.PROPERTY_MASK_GROUPS];

        /// <summary>
        /// Инверсия
        /// </summary>
        public IPropertyBase Inversion => _object[PropertyType.PROPERTY_INVERSION];

        /// <summary>
        /// Инверсия для ОПС
        /// </summary>
        public IPropertyBase InversionOPC => _object[PropertyType.PROPERTY_INVERSIONOPC];

        /// <summary>
        /// Коэффициент строка
        /// </summary>
        public IPropertyBase CoefficientString => _object[PropertyType.PROPERTY_COEFFICIENTSTRING];

        /// <summary>
        /// ID объекта
        /// </summary>
        public IPropertyBase UIDObject => _object[PropertyType.PROPERTY_UIDOBJECT];
        /// <summary>
        /// Идентификатор объекта (для вывода)
        /// </summary>
        public IPropertyBase Identifier => _object[PropertyType.PROPERTY_IDENTIFIER];

        /// <summary>
        /// Маска  отключения ТС
        /// </summary>
        public IPropertyBase NumberInputOff => _object[PropertyType.PROPERTY_NUMBERINPUT_OFF];
        /// <summary>
        /// Маска  включения
        /// </summary>
        public IPropertyBase NumberInputOn => _object[PropertyType.PROPERTY_NUMBERINPUT_ON];
        /// <summary>
        /// Приоритет сигнализации
        /// </summary>
        public IPropertyBase PriorityQueue => _object[PropertyType.PROPERTY_PRIORITYQUEUE];
        /// <summary>
        /// Приоритет сигнализации
        /// </summary>
        public IPropertyBase PrioritySignal => _object[PropertyType.PROPERTY_PRIORITYQUEUE];
        /// <summary>
        /// Приоритет параметра
        /// </summary>
        public IPropertyBase ParameterPriority => _object[PropertyType.PROPERTY_PARAMETERPRIORITY];

        /// <summary>
        /// Период измерения
        /// </summary>
        public IPropertyBase PeriodMeasure => _object[PropertyType.PROPERTY_PERIOD_MEASURE];
        /// <summary>
        /// Использовать период измерения
        /// </summary>
        public IPropertyBase UsePeriodMeasure => _object[PropertyType.PROPERTY_USE_PERIOD_MEASURE];

        /// <summary>
        /// Период опроса
        /// </summary>
        public IPropertyBase PeriodPolling => _object[PropertyType.PROPERTY_PERIOD_POLLING];

        /// <summary>
        /// Период опроса ТС, ТИТ и ТУ: свойства модуля, общие для всех его входов/выходов
        /// (читаются у родителя: Parent.Object.Get(Properties.PeriodPollingTS, 1)); те же коды, что у ModuleTS/ModuleTIT/ModuleTU
        /// </summary>
        public PropertyType PeriodPollingTS => PropertyType.PropModulTSPollingPeriodTS;
        public PropertyType PeriodPollingTIT => PropertyType.PropModulTITPollingPeriodTIT;
        public PropertyType PeriodPollingTU => PropertyType.PropModulTUPollingPeriodTU;
        /// <summary>
        /// Выходной диапазон датчика (мА)
        /// </summary>
        public IPropertyBase OutputRangeOfSensor => _object[PropertyType.PROPERTY_OUTPUTRANGEOFSENSOR];
        /// <summary>
        /// Преобразование для ЭС
        /// </summary>
        public IPropertyBase TransformationEU => _object[PropertyType.PROPERTY_TRANSFORMATIONEU];
        /// <summary>
        /// Единицы измерения
        /// </summary>
        public IPropertyBase MeasureUnit => _object[PropertyType.PROPERTY_MEASURE_UNIT];
        /// <summary>
        /// Минимальное значение входного сигнала (мА)
        /// </summary>
        public IPropertyBase MinimumInput => _object[PropertyType.PROPERTY_MINIMUMINPUT];
        /// <summary>
        /// Максимальное значение входного сигнала (мА)
        /// </summary>
        public IPropertyBase MaximumInput => _object[PropertyType.PROPERTY_MAXIMUMINPUT];
        /// <summary>
        /// Погрешность
        /// </summary>
        public IPropertyBase Deviation => _object[PropertyType.PROPERTY_DEVIATION];
        /// <summary>
        /// Числитель отношения измеренного сигнала
        /// </summary>
        public IPropertyBase ApertVal => _object[PropertyType.PROPERTY_APERTVAL];
        /// <summary>
        /// Знаменатель отношения измеренного сигнала
        /// </summary>
        public IPropertyBase Denominator => _object[PropertyType.PROPERTY_DENOMINATOR];
        /// <summary>
        /// Обрабатываемый параметр
        /// </summary>
        public IPropertyBase TypeParameter => _object[PropertyType.PROPERTY_TYPEPARAMETER];
        /// <summary>
        /// Время фильтрации
        /// </summary>
        public IPropertyBase FilterTime => _object[PropertyType.PROPERTY_FILTERTIME];
        /// <summary>
        /// Время опроса 1 зоны нечувствительности (с)
        /// </summary>
        public IPropertyBase Timeout1 => _object[PropertyType.PROPERTY_TIMEOUT1];
        /// <summary>
        /// Время опроса 2 зоны нечувствительности (с)
        /// </summary>
        public IPropertyBase Timeout2 => _object[PropertyType.PROPERTY_TIMEOUT2];
        /// <summary>
        /// Время опроса 3 зоны нечувствительности (с)
        /// </summary>
        public IPropertyBase Timeout3 => _object[PropertyType.PROPERTY_TIMEOUT3];
        /// <summary>
        /// Время опроса 4 зоны нечувствительности (с)
        /// </summary>
        public IPropertyBase Timeout4 => _object[PropertyType.PROPERTY_TIMEOUT4];
        /// <summary>
        /// Порог для 1 зоны нечувствительности (x 0.01)
        /// </summary>
        public IPropertyBase Timeout1Threshold => _object[PropertyType.PROPERTY_TIMEOUT1_THRESHOLD];
        /// <summary>
        /// Порог для 2 зоны нечувствительности (x 0.01 ед.)
        /// </summary>
        public IPropertyBase Timeout2Threshold => _object[PropertyType.PROPERTY_TIMEOUT2_THRESHOLD];
        /// <summary>
        /// Порог для 3 зоны нечувствительности (x 0.01 ед.)
        /// </summary>
        public IPropertyBase Timeout3Threshold => _object[PropertyType.PROPERTY_TIMEOUT3_THRESHOLD];
        /// <summary>
        /// Порог для 4 зоны нечувствительности (x 0.01 ед.)
        /// </summary>
        public IPropertyBase Timeout4Threshold => _object[PropertyType.PROPERTY_TIMEOUT4_THRESHOLD];
        /// <summary>
        /// Время подавления порога
        /// </summary>
        public IPropertyBase TimeSuppressionThreshold => _object[PropertyType.PROPERTY_TIMESUPPRESSIONTHRESHOLD];
        /// <summary>
        /// Время подавления отказа
        /// </summary>
        public IPropertyBase TimeSuppressionOfRejection => _object[PropertyType.PROPERTY_TIMESUPPRESSIONOFREJECTION];
        /// <summary>
        /// Время переключения (для быстрой линии)
        /// </summary>
        public IPropertyBase TimeSwitching => _object[PropertyType.PROPERTY_TIMESWITCHING];
        /// <summary>
        /// Время удержания
        /// </summary>
        public IPropertyBase TimeRetention => _object[PropertyType.PROPERTY_TIMERETENTION];
        /// <summary>
        /// Время усреднения
        /// </summary>
        public IPropertyBase AveragingTime => _object[PropertyType.PROPERTY_AVERAGINGTIME];
        /// <summary>
        /// Использовать контроль целости цепи
        /// </summary>
        public IPropertyBase ControlBreakLoop => _object[PropertyType.PROPERTY_CONTROLBREAKLOOP];
        /// <summary>
        /// Время удержания
        /// </summary>
        public IPropertyBase HoldTime => _object[PropertyType.PROPERTY_HOLDTIME];
        /// <summary>
        /// Пауза между попытками
        /// </summary>
        public IPropertyBase PauseBetweenAttempts => _object[PropertyType.PROPERTY_PAUSEBETWEENATTEMPTS];
        /// <summary>
        /// Считать потерянной после кол-ва запросов
        /// </summary>
        public IPropertyBase CountAttemptsInclude => _object[PropertyType.PROPERTY_COUNTATTEMPTSINCLUDE];
        /// <summary>
        /// Обрабатываемое событие
        /// </summary>
        public IPropertyBase TypeEvent => _object[PropertyType.PROPERTY_TYPEEVENT];
        /// <summary>
        /// Тип ТИИ
        /// </summary>
        public IPropertyBase TypeTII => _object[PropertyType.PROPERTY_TYPETII];
        /// <summary>
        /// Передаваемое значение
        /// </summary>
        public IPropertyBase Mechout => _object[PropertyType.PROPERTY_MECHOUT];

        /// <summary>
        /// Коэффициент трансформации по току
        /// </summary>
        public IPropertyBase KoefCurrent => _object[PropertyType.PROPERTY_KOEFCURRENT];
        /// <summary>
        /// Коэффициент трансформации по напряжению
        /// </summary>
        public IPropertyBase KoefVoltage => _object[PropertyType.PROPERTY_KOEFVOLTAGE];
        /// <summary>
        /// Энергия в единицах (Дж)
        /// </summary>
        public IPropertyBase Energy => _object[PropertyType.PROPERTY_ENERGY];

        /// <summary>
        /// Метка времени ТС
        /// </summary>
        public IPropertyBase Timestamp => _object[PropertyType.PROPERTY_TIMESTAMP];
        /// <summary>
        /// Фиксированная квалификация
        /// </summary>
        public IPropertyBase FixedImplied => _object[PropertyType.PROPERTY_FIXEDIMPLIED];
        /// <summary>
        /// Начальное значение (сбросить данные)
        /// </summary>
        public IPropertyBase ResetData => _object[PropertyType.PROPERTY_RESETDATA];
        /// <summary>
        /// Коэффициент
        /// </summary>
        public IPropertyBase Coefficient => _object[PropertyType.PROPERTY_COEFFICIENT];
        /// <summary>
        /// Внешний адрес
        /// </summary>
        public IPropertyBase AdrHiadr => _object[PropertyType.PROPERTY_ADRHIADR];

        /// <summary>
        /// Использовать порог
        /// </summary>
        public IPropertyBase UseThreshold => _object[PropertyType.PROPERTY_USETHRESHOLD];
        /// <summary>
        /// Использовать относительное отклонение
        /// </summary>
        public IPropertyBase UseRelativeDeviation => _object[PropertyType.PROPERTY_USE_RELATIVE_DEVIATION];
        /// <summary>
        /// Гистерезис
        /// </summary>
        public IPropertyBase Hysteresis => _object[PropertyType.PROPERTY_HYSTERESIS];

        #region Маски для дополнительных ТИИ

        /// <summary>
        /// Маска запаси мгновенных значений
        /// </summary>
        public IPropertyBase MaskOsc => _object[PropertyType.PROPERTY_MASK_OSC];
        /// <summary>
        /// Маска запаси огибающей
        /// </summary>
        public IPropertyBase MaskEnvelope => _object[PropertyType.PROPERTY_MASK_ENVELOPE];

        #endregion

        /// <summary>
        /// Six thresholds and an inaccuracy, each read directly from the matching property type.
        /// </summary>
        public IPropertyBase Threshold1 => _object[PropertyType.PROPERTY_THRESHOLD1];
        public IPropertyBase Threshold2 => _object[PropertyType.PROPERTY_THRESHOLD2];
        public IPropertyBase Threshold3 => _object[PropertyType.PROPERTY_THRESHOLD3];
        public IPropertyBase Threshold4 => _object[PropertyType.PROPERTY_THRESHOLD4];
        public IPropertyBase Threshold5 => _object[PropertyType.PROPERTY_THRESHOLD5];
        public IPropertyBase Threshold6 => _object[PropertyType.PROPERTY_THRESHOLD6];
        public IPropertyBase Inaccuracy => _object[PropertyType.PROPERTY_INACCURACY];

        /// <summary>
        /// ID измерения КПР.CP2
        /// </summary>
        public IPropertyBase MeasurementID => _object[PropertyType.PROPERTY_MEASUREMENTID];

        /// <summary>
        /// запись мгновенных значений (осциллограмма)
        /// </summary>
        public IPropertyBase OscillogrammRecording => _object[PropertyType.PROPERTY_OSCILLOGRAMMRECORDING];
        /// <summary>
        /// Запись огибающей
        /// </summary>
        public IPropertyBase EnvelopeRecording => _object[PropertyType.PROPERTY_ENVELOPERECORDING];

        /// <summary>
        /// Fixing of maximum and minimum values and the period for each.
        /// </summary>
        public IPropertyBase FixMaximum => _object[PropertyType.PROPERTY_FIX_MAXIMUM];
        public IPropertyBase FixMinimum => _object[PropertyType.PROPERTY_FIX_MINIMUM];
        public IPropertyBase FixMaximumPeriod => _object[PropertyType.PROPERTY_FIX_MAXIMUM_PERIOD];
        public IPropertyBase FixMinimumPeriod => _object[PropertyType.PROPERTY_FIX_MINIMUM_PERIOD];

        /// <summary>
        /// Read straight from the object like the rest.
        /// </summary>
        public IPropertyBase UsedNumbers => _object[PropertyType.PROPERTY_USED_NUMBERS];

        #region Обертки доп. свойств

        /// <summary>
        /// Alias: returns the same property as UsePeriodMeasure, so setting it through either name
        /// changes one setting.
        /// </summary>
        public IPropertyBase UsePeiodicEvents => UsePeriodMeasure;

        /// <summary>
        /// Alias of PeriodMeasure; both names share one property.
        /// </summary>
        public IPropertyBase PeiodicEvents => PeriodMeasure;

        #endregion
    }
}
