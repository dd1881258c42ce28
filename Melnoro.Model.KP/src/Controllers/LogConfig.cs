using System;
using Grid;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
    /// <summary>
    /// Logging and debug settings stored on the controller object itself. Every setter writes the
    /// value and then raises PropertiesChanged.
    /// </summary>
    public class LogConfig
    {
        #region Constructors

        /// <summary>
        /// The controller must not be null, and its Object is read once here and kept by the
        /// properties wrapper.
        /// </summary>
        public LogConfig(Controller controller)
        {
            Properties = new LogConfigProperties(controller);
        }

        #endregion


        #region Events

        public event EventHandler PropertiesChanged;

        /// <summary>
        /// Raises only when there are subscribers; no check is made that the new value differs from
        /// the old one.
        /// </summary>
        private void SetPropertiesChangedEvent()
        {
            if (PropertiesChanged != null)
            {
                EventArgs.Empty.Raise(this, ref PropertiesChanged);
            }
        }

        #endregion

        #region Properties

        public string Path
        {
            // Archive path; an unset path reads as an empty string.
            get => Properties.Path.Get(string.Empty); // Путь к архиву (LogConsts.Base)

            set
            {
                Properties.Path.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public bool LogDefAddr
        {
            get => Properties.LogDefAddr.Get(false); // Вести журнал связи по умолчальному адресу (LogConsts.Base)
            set
            {
                Properties.LogDefAddr.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int CutPeriod
        {
            // Unit is minutes per the comment; an unset value reads as 0.
            get => Properties.CutPeriod.Get(0); // Период обрезки журнала, мин. (LogConsts.Base)
            set
            {
                Properties.CutPeriod.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int DebugWatchdog
        {
            get => Properties.DebugWatchdog.Get(0); // Уровень отладки сторожа
            set
            {
                Properties.DebugWatchdog.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int DebugIEC104
        {
            get => Properties.DebugIEC104.Get(0); // Уровень отладки МЭК-104
            set
            {
                Properties.DebugIEC104.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int DebugTunnel
        {
            get => Properties.DebugTunnel.Get(0); // Уровень отладки Tunnel
            set
            {
                Properties.DebugTunnel.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int MaxSize
        {
            // Unset reads as 1000 kB, the only size property here with a non-zero default.
            get => Properties.MaxSize.Get(1000); // Максимальный размер журнала, кБ.
            set
            {
                // Unlike the other setters this one goes through SetBound instead of a plain Set,
                // so the stored value may differ from the value passed in; the event is raised
                // either way.
                ExtensionsInternal.SetBound(Properties.MaxSize, value);
                SetPropertiesChangedEvent();
            }
        }

        public int LevelDebugQueue
        {
            get => Properties.LevelDebugQueue.Get(0); // Уровень отладки очереди
            set
            {
                Properties.LevelDebugQueue.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public bool Retranslation
        {
            // Unset flags in this group read as false.
            get => Properties.Retranslation.Get(false); // Ведение ретрансляционного журнала (DebugLogConsts.LogBase)
            set
            {
                Properties.Retranslation.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public bool Subblocks
        {
            get => Properties.Subblocks.Get(false); // Ведение журнала приема/передачи субблоков
            set
            {
                Properties.Subblocks.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public bool Telemechanics
        {
            get => Properties.Telemechanics.Get(false); // Ведение журнала телемеханики
            set
            {
                Properties.Telemechanics.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public bool Server
        {
            get => Properties.Server.Get(false); // Ведение журнала сервера
            set
            {
                Properties.Server.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public bool Manager
        {
            get => Properties.Manager.Get(false); // Вести журнал работы диспетчера (LogConsts.Base)
            set
            {
                Properties.Manager.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //размер журнала экрана КП, кбайт
        public int LCDLogSize
        {
            get => Properties.LCDLogSize.Get(0);
            set
            {
                Properties.LCDLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //размер журнала сервера КП, кбайт
        public int AccSrvLogSize
        {
            get => Properties.AccSrvLogSize.Get(0);
            set
            {
                Properties.AccSrvLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //размер журнала подключений по протоколу ТСТЭЙ4
        public int TSTIILogSize
        {
            get => Properties.TSTIILogSize.Get(0);
            set
            {
                Properties.TSTIILogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //размер журнала выдачи сообщений в спонтанном варианте
        public int SpvisLogSize
        {
            get => Properties.SpvisLogSize.Get(0);
            set
            {
                Properties.SpvisLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //размер журнала передачи информации по запросу
        public int QueryLogSize
        {
            get => Properties.QueryLogSize.Get(0);
            set
            {
                Properties.QueryLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //Размер журнала ошибок, кбайт
        public int ErrorLogSize
        {
            get => Properties.ErrorLogSize.Get(0);
            set
            {
                Properties.ErrorLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //размер единичного журнала заполнения сборки, кбайт
        public int SborLogSize
        {
            get => Properties.SborLogSize.Get(0);
            set
            {
                Properties.SborLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //размер единичного журнала синхронизации времени, Кбайт
        public int TimeSyncLogSize
        {
            get => Properties.TimeSyncLogSize.Get(0);
            set
            {
                Properties.TimeSyncLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        //размер единичного журнала записи в БД, кбайт
        public int SaveToDBLogSize
        {
            get => Properties.SaveToDBLogSize.Get(0);
            set
            {
                Properties.SaveToDBLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public bool Timemon
        {
            // Unlike the other logging flags, an unset Timemon reads as true, so logging stays on
            // until it is switched off explicitly.
            get => Properties.Timemon.Get(true); // Ведение журнала Timemon (LogConsts.Base)
            set
            {
                Properties.Timemon.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int RadioClock
        {
            // Despite the name, this is a debug level, not a time value.
            get => Properties.RadioClock.Get(0); // Уровень отладки радиочасов (LogConsts.Base)
            set
            {
                Properties.RadioClock.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public int DebugIU
        {
            // Unset reads as 300, unlike the other debug levels, which default to 0.
            get => Properties.DebugIU.Get(300); // Уровень отладки измерений
            set
            {
                Properties.DebugIU.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Has no unit comment, unlike the other log sizes.
        /// </summary>
        public int NTPLogSize
        {
            get => Properties.NTPLogSize.Get(0);
            set
            {
                Properties.NTPLogSize.Set(value);
                SetPropertiesChangedEvent();
            }
        }


        public LogConfigProperties Properties { get; private set; }

        #endregion
    }

    /// <summary>
    /// Accessors over the controller object. There is no ?. here, so a null object makes every
    /// accessor throw instead of returning null as the other wrapper classes do.
    /// </summary>
    public class LogConfigProperties
    {
        private readonly IObjectBase _object;

        public LogConfigProperties(Controller controller)
        {
            _object = controller.Object;
        }

        public IPropertyBase Path => _object[PropertyType.Path]; // Путь к архиву (LogConsts.Base)
        public IPropertyBase NTPLogSize => _object[PropertyType.NTPLogSize];
        public IPropertyBase LogDefAddr => _object[PropertyType.LogDefAddr]; // Вести журнал связи по умолчальному адресу (LogConsts.Base)
        public IPropertyBase CutPeriod => _object[PropertyType.CutPeriod]; // Период обрезки журнала, мин. (LogConsts.Base)
        public IPropertyBase MaxSize => _object[PropertyType.MaxSize];  // Максимальный размер журнала, кБ.
        public IPropertyBase LevelDebugQueue => _object[PropertyType.LevelDebugQueue];  // Уровень отладки очереди
        public IPropertyBase LCDLogSize => _object[PropertyType.LCDLogSize];  //размер журнала экрана КП, кбайт
        public IPropertyBase AccSrvLogSize => _object[PropertyType.AccSrvLogSize];  //размер журнала сервера КП, кбайт
        public IPropertyBase TSTIILogSize => _object[PropertyType.TSTIILogSize];  //размер журнала подключений по протоколу ТСТЭЙ4
        public IPropertyBase SpvisLogSize => _object[PropertyType.SpvisLogSize];  //размер журнала выдачи сообщений в спонтанном варианте
        public IPropertyBase QueryLogSize => _object[PropertyType.QueryLogSize];  //размер журнала передачи информации по запросу
        public IPropertyBase ErrorLogSize => _object[PropertyType.ErrorLogSize];  //Размер журнала ошибок, кбайт
        public IPropertyBase SborLogSize => _object[PropertyType.SborLogSize];  //размер единичного журнала заполнения сборки, кбайт
        public IPropertyBase TimeSyncLogSize => _object[PropertyType.TimeSyncLogSize];  //размер единичного журнала синхронизации времени, Кбайт
        public IPropertyBase SaveToDBLogSize => _object[PropertyType.SaveToDBLogSize];  //размер единичного журнала записи в БД, кбайт
        public IPropertyBase Timemon => _object[PropertyType.Timemon];  // Ведение журнала Timemon
        public IPropertyBase RadioClock => _object[PropertyType.RadioClock];  // Уровень отладки радиочасов
        public IPropertyBase DebugIU => _object[PropertyType.DebugIU];  // Уровень отладки измерений
        public IPropertyBase Retranslation => _object[PropertyType.Retranslation]; // Ведение ретрансляционного журнала (DebugLogConsts.LogBase)
        public IPropertyBase Subblocks => _object[PropertyType.Subblocks]; // Ведение журнала приема/передачи субблоков
        public IPropertyBase Telemechanics => _object[PropertyType.Telemechanics]; // Ведение журнала телемеханики
        public IPropertyBase Server => _object[PropertyType.Server]; // Ведение журнала сервера
        public IPropertyBase Manager => _object[PropertyType.Manager];  // Вести журнал работы диспетчера
        public IPropertyBase DebugWatchdog => _object[PropertyType.DebugWatchdog]; // Уровень отладки сторожа
        public IPropertyBase DebugIEC104 => _object[PropertyType.DebugIEC104]; // Уровень отладки МЭК-104
        public IPropertyBase DebugTunnel => _object[PropertyType.DebugTunnel]; // Уровень отладки Tunnel
    }
}
