using Grid;

namespace Melnoro.Model.KP.Controllers
{
  /// <summary>
  /// Thin accessor layer: each member indexes the wrapped object by PropertyType on every read, so
  /// no value is cached.
  /// </summary>
  public class StorageConfigProperties
  {
    private readonly IObjectBase _object;
    /// <summary>
    /// The object is stored as given; a null controller fails on first property access.
    /// </summary>
    public StorageConfigProperties(IObjectBase controller)
    {
      _object = controller;
    }

    /// <summary>
    /// Размер системной памяти выделенной для драйверов.
    /// Читается из устройства после загрузки конфигурации
    /// </summary>
    public IPropertyBase MemoryTotal
    {
      get { return _object[PropertyType.MemoryTotal]; }
    }

    /// <summary>
    /// Размер памяти доступной для выделения под динамические фигуры
    /// </summary>
    public IPropertyBase MemoryFree
    {
      get { return _object[PropertyType.MemoryFree]; }
    }
    
    /// <summary>
    /// Максимальное кол-во записей в архиве "интервала Д"
    /// </summary>
    public IPropertyBase BaseSizeQE0
    {
      get { return _object[PropertyType.BaseSizeQE0]; }
    }
    
    /// <summary>
    /// Максимальное кол-во записей в архиве "интервала Е"
    /// </summary>
    public IPropertyBase BaseSizeQE1
    {
      get { return _object[PropertyType.BaseSizeQE1]; }
    }
    
    /// <summary>
    /// Максимальное кол-во записей в архиве "интервала М"
    /// </summary>
    public IPropertyBase BaseSizeQM0
    {
      get { return _object[PropertyType.BaseSizeQM0]; }
    }
    
    /// <summary>
    /// Максимальное кол-во записей в архиве "интервала П"
    /// </summary>
    public IPropertyBase BaseSizeQM1
    {
      get { return _object[PropertyType.BaseSizeQM1]; }
    }
    
    /// <summary>
    /// Максимальное кол-во записей в архиве "интервала Мг"
    /// </summary>
    public IPropertyBase BaseSize
    {
      get { return _object[PropertyType.BaseSize]; }
    }
    
    /// <summary>
    /// Объем выделяемой памяти для динамического распределения в драйвере
    /// </summary>
    public IPropertyBase MaxMemAlloc
    {
      get { return _object[PropertyType.MaxMemAlloc]; }
    }
    
    /// <summary>
    /// путь к архиву событий
    /// </summary>
    public IPropertyBase PathEvent
    {
      get { return _object[PropertyType.PathEvent]; }
    }
    
    /// <summary>
    /// Глубина архива годовых данных
    /// </summary>
    public IPropertyBase YearStorageDeep
    {
      get { return _object[PropertyType.YearStorageDeep]; }
    }
    
    /// <summary>
    /// Глубина архива месячных данных
    /// </summary>
    public IPropertyBase MonthStorageDeep
    {
      get { return _object[PropertyType.MonthStorageDeep]; }
    }
    
    /// <summary>
    /// Глубина архива суточных данных
    /// </summary>
    public IPropertyBase DayStorageDeep
    {
      get { return _object[PropertyType.DayStorageDeep]; }
    }
    
    /// <summary>
    /// Максимальное кол-во записей в архиве событий
    /// </summary> 
    public IPropertyBase EventLogRecordsCount
    {
      get { return _object[PropertyType.EventLogRecordsCount]; }
    }
    
    /// <summary>
    /// Максимальное кол-во записей в архиве событий синхронизации
    /// </summary>
    public IPropertyBase TimeSyncEventLogRecordsCount => _object[PropertyType.TimeSyncEventLogCount];

    /// <summary>
    /// Объем памяти для диагностической ленты событий
    /// </summary> 
    public IPropertyBase DiagEventLogStorageSize => _object[PropertyType.DiagEventLogStorageSize];
    
    /// <summary>
    /// Максимальное кол-во записей в архиве требуемого интервала
    /// </summary>
    public IPropertyBase MaxArchiveRecordCount
    {
      get { return _object[PropertyType.MaxArchiveRecordCount]; }
    }
   
    /// <summary>
    /// Same lookup as the other sizes; StorageConfig supplies the default of 40 when nothing is
    /// stored.
    /// </summary>
    public IPropertyBase ArchiveStorageSize
    {
      get { return _object[PropertyType.ArchiveStorageSize]; }
    }

    /// <summary>
    /// Объем памяти под ленту событий
    /// </summary> 
    public IPropertyBase EventLogStorageSize
    {
      get { return _object[PropertyType.EventLogStorageSize]; }
    }
   
    /// <summary>
    /// Объем памяти распределяемой под "динамические очереди"
    /// </summary> 
    public IPropertyBase SizeData
    {
      get { return _object[PropertyType.SizeData]; }
    }

    /// <summary>
    /// Объем памяти под программный образ
    /// </summary> 
    public IPropertyBase SizeSystemPO
    {
      get { return _object[PropertyType.SizeSystemPO]; }
    }

    /// <summary>
    /// Объем памяти под авторское приложение
    /// </summary> 
    public IPropertyBase SizeApplicationPO
    {
      get { return _object[PropertyType.SizeApplicationPO]; }
    }
    
    /// <summary>
    /// Объем памяти для ленты событий
    /// </summary> 
    public IPropertyBase LogStorageSize
    {
      get { return _object[PropertyType.LogStorageSize]; }
    }

    /// <summary>
    /// Объем памяти под Очередь данных
    /// </summary>  
    public IPropertyBase DataQueueStorageSize
    {
      get { return _object[PropertyType.DataQueueStorageSize]; }
    }

    /// <summary>
    /// Объем памяти для вытеснения из архива ранее просмотренных данных
    /// остальное будет ответом "Не доступно из за нехватки памяти"
    /// Дата от которой ранее просмотренные данные могут быть вытеснены в атомах
    /// </summary>
    public IPropertyBase IndicationStorageSize
    {
      get { return _object[PropertyType.IndicationStorageSize]; }
    }

    /// <summary>
    /// Контроль сохранения данных в БД
    /// </summary>
    public IPropertyBase ControlSaveDB
    {
      get { return _object[PropertyType.ControlSaveDB]; }
    }

    /// <summary>
    /// Задержка сохранения данных в БД
    /// </summary>
    public IPropertyBase DelaySaveInDB
    {
      get { return _object[PropertyType.DelaySaveInDb]; }
    }
    
    /// <summary>
    /// Тип хранилища измерений.
    /// </summary>
    public IPropertyBase MeasurementStorageType => _object[PropertyType.MeasurementStorageType];
  }
}
