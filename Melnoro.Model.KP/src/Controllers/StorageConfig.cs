using System;
using Grid;
using Thread.Utils;
using Thread;

namespace Melnoro.Model.KP.Controllers
{
	/// <summary>
	/// Facade over the controller's storage properties: each getter reads the stored value or a
	/// fixed default, and each setter writes it and then raises PropertiesChanged.
	/// </summary>
	public class StorageConfig
	{
		public StorageConfig(Controller controller)
		{
			// Properties are bound to controller.Object once here, so this config always reflects
			// that one object.
			Properties = new StorageConfigProperties(controller.Object);
		}

		public Int32 MaxMemAlloc
		{
			// Get(0) returns 0 when no value is stored, so 0 here can mean either unset or a real
			// zero.
			get { return Properties.MaxMemAlloc.Get(0); }
			set
			{
				// Each setter stores the value before raising the event, so handlers read the new
				// value; no range check is made here.
				Properties.MaxMemAlloc.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public string PathEvent
		{
			// The default "base/" is returned only when the property holds no value; an explicitly
			// set value replaces it.
			get { return Properties.PathEvent.Get("base/"); }
			set
			{
				Properties.PathEvent.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 BaseSizeQE0
		{
			get { return Properties.BaseSizeQE0.Get(100); }
			set
			{
				Properties.BaseSizeQE0.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 BaseSizeQE1
		{
			get { return Properties.BaseSizeQE1.Get(100); }
			set
			{
				Properties.BaseSizeQE1.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 BaseSizeQM0
		{
			get { return Properties.BaseSizeQM0.Get(100); }
			set
			{
				Properties.BaseSizeQM0.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 BaseSizeQM1
		{
			get { return Properties.BaseSizeQM1.Get(100); }
			set
			{
				Properties.BaseSizeQM1.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 BaseSize
		{
			get { return Properties.BaseSize.Get(100); }
			set
			{
				Properties.BaseSize.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Глубина архива годовок 
		/// </summary>
		public Int32 YearStorageDeep
		{
			// Defaults differ per archive depth (2 years, 13 months, 64 days), so a missing value
			// still yields a usable depth.
			get { return Properties.YearStorageDeep.Get(2); }
			set
			{
				Properties.YearStorageDeep.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Глубина архива месячок 
		/// </summary>
		public Int32 MonthStorageDeep
		{
			get { return Properties.MonthStorageDeep.Get(13); }
			set
			{
				Properties.MonthStorageDeep.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Глубина архива суточных 
		/// </summary>
		public Int32 DayStorageDeep
		{
			get { return Properties.DayStorageDeep.Get(64); }
			set
			{
				Properties.DayStorageDeep.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Максимальное количество записей в архиве событий
		/// </summary>
		public Int32 EventLogRecordsCount
		{
			get { return Properties.EventLogRecordsCount.Get(0); }
			set
			{
				Properties.EventLogRecordsCount.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Максимальное количество записей в архиве событий синхронизации
		/// </summary>
		public Int32 TimeSyncEventLogRecordsCount
		{
			get { return Properties.TimeSyncEventLogRecordsCount.Get(0); }
			set
			{
				Properties.TimeSyncEventLogRecordsCount.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Объем памяти для диагностической ленты событий
		/// </summary>
		public Int32 DiagEventLogStorageSize
		{
			get { return Properties.DiagEventLogStorageSize.Get(50); }
			set
			{
				Properties.DiagEventLogStorageSize.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Максимальное кол-во записей в архиве требуемого интервала 
		/// </summary>
		public Int32 MaxArchiveRecordCount
		{
			get { return Properties.MaxArchiveRecordCount.Get(0); }
			set
			{
				Properties.MaxArchiveRecordCount.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 ArchiveStorageSize
		{
			get { return Properties.ArchiveStorageSize.Get(40); }
			set
			{
				Properties.ArchiveStorageSize.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Объем памяти под ленту событий
		/// </summary>
		public Int32 EventLogStorageSize
		{
			get { return Properties.EventLogStorageSize.Get(1); }
			set
			{
				Properties.EventLogStorageSize.Set(value);

				SetPropertiesChangedEvent();
			}
		}
 
		public Int32 SizeData
		{
			get { return Properties.SizeData.Get(0); }
			set
			{
				Properties.SizeData.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 SizeApplicationPO
		{
			get { return Properties.SizeApplicationPO.Get(0); }
			set
			{
				Properties.SizeApplicationPO.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 SizeSystemPO
		{
			get { return Properties.SizeSystemPO.Get(0); }
			set
			{
				Properties.SizeSystemPO.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Объем памяти для ленты событий
		/// </summary>
		public Int32 LogStorageSize
		{
			get { return Properties.LogStorageSize.Get(5); }
			set
			{
				Properties.LogStorageSize.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Объем памяти под Очередь данных
		/// </summary>
		public Int32 DataQueueStorageSize
		{
			get { return Properties.DataQueueStorageSize.Get(3); }
			set
			{
				Properties.DataQueueStorageSize.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Объем памяти для вытеснения из архива ранее просмотренных данных
		/// остальное будет ответом "Не доступно из за нехватки памяти"
		/// Дата от которой ранее просмотренные данные могут быть вытеснены в атомах
		/// </summary>
		public Int32 IndicationStorageSize
		{
			get { return Properties.IndicationStorageSize.Get(5); }
			set
			{
				Properties.IndicationStorageSize.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Boolean ControlSaveDB
		{
			get { return Properties.ControlSaveDB.Get(true); }
			set
			{
				Properties.ControlSaveDB.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		public Int32 DelaySaveInDB
		{
			get { return Properties.DelaySaveInDB.Get(0); }
			set
			{
				Properties.DelaySaveInDB.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Размер системной памяти выделенной для драйверов.
		/// Читается из устройства после загрузки конфигурации
		/// </summary>
		public Int32 MemoryTotal
		{
			get { return Properties.MemoryTotal.Get(0); }
			set
			{
				Properties.MemoryTotal.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Размер памяти доступной для выделения под динамические фигуры
		/// </summary>
		public Int32 MemoryFree
		{
			get { return Properties.MemoryFree.Get(0); }
			set
			{
				Properties.MemoryFree.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// возвращает размер памяти выделенной для драйвера в Мбайтах
		/// </summary>
		public string MemoryTotalMB
		{
			// The value is divided by 1024.0 to give MB, which assumes the stored value is in KB;
			// for example 1536 gives "1.5 Мбайт" and 0 gives "0 Мбайт".
			get { return (MemoryTotal / 1024.0).ToString("0.##") + " Мбайт"; }
		}

		public string MemoryFreeMB
		{
			// Same conversion as MemoryTotalMB; "0.##" keeps at most two decimals and drops
			// trailing zeros.
			get { return (MemoryFree / 1024.0).ToString("0.##") + " Мбайт"; }
		}

		/// <summary>
		/// Тип хранилища измерений.
		/// </summary>
		public Int32 MeasurementStorageType
		{
			get { return Properties.MeasurementStorageType.Get(0); }
			set
			{
				Properties.MeasurementStorageType.Set(value);

				SetPropertiesChangedEvent();
			}
		}

		/// <summary>
		/// Все параметры
		/// </summary>
		public StorageConfigProperties Properties { get; private set; }

		/// <summary>
		/// The null check skips the raise when there are no subscribers; Raise receives the field
		/// by reference.
		/// </summary>
		private void SetPropertiesChangedEvent()
		{
			if (PropertiesChanged != null)
				EventArgs.Empty.Raise(this, ref PropertiesChanged);
		}

		public event EventHandler PropertiesChanged;
	}
}
