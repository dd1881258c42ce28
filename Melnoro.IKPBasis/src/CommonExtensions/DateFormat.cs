using System;
using System.ComponentModel;
namespace Melnoro.IKPBasis.CommonExtensions
{
  /// <summary>
  /// Формат даты и времени
  /// </summary>
  public static class DateFormat
  {
    public enum Type
    {
      /// <summary>
      /// dd"/"MM"/"yyyy HH:mm:ss
      /// </summary>
      Default,
      /// <summary>
      /// dd.MM.yyyy HH:mm:ss (Для файла лога)
      /// </summary>
      Log,
      /// <summary>
      /// dd.MM.yyyy HH:mm:ssfff (Для файла лога без мс)
      /// </summary>
      LogNoMs,
      /// <summary>
      /// yyyyMMdd-HHmmss (Стандартный формат гггг-мм-дд-чч-мм-сс)
      /// </summary>
      Standard,
      /// <summary>
      /// HH:mm:ss dd/MM/yyyy (Для файла лога с таймстемпом)
      /// </summary>
      LogTimestamp,
      /// <summary>
      /// dd.MM.yyyy HH:mm:ss (Для для Меню Веб)
      /// </summary>
      Web,
      /// <summary>
      /// dd.MM.yyyy HH:mm:ssfff (Для для Меню Веб без мс)
      /// </summary>
      WebNoMs,
      /// <summary>
      /// ddd MMM dd HH:mm:ss yyyy  (Для плагинов)
      /// </summary>
      Plugins,
      /// <summary>
      /// yyyy-MM-dd_hh-mm-ss (Для теста)
      /// </summary>
      ForTest,
      /// <summary>
      /// yy.MM.dd.HH (Версия ПО)
      /// </summary>
      SwVersion,
      /// <summary>
      /// (dd MMMM yyyyг (Версия ПО с датой))
      /// </summary>
      SwVersionDate,
      /// <summary>
      /// yyyyMMddHHmmss
      /// </summary>
      Compact,
      /// <summary>
      /// "Osc_"yyyyMMdd_Hmsfff
      /// </summary>
      OscFileName,
      /// <summary>
      /// "Jrnl_"yyyyMMdd_Hmsfff
      /// </summary>
      JrnFileName,
      /// <summary>
      /// dd_MM_yyyy
      /// </summary>
      LogFileName,
      /// <summary>
      /// MM/dd/yy,HH:mm:ss.ffffff
      /// </summary>
      ComtradeFile,
      /// <summary>
      /// yyyy.MM.dd HH:mm:ss.fff
      /// </summary>
      AsciizTimestamp,
      /// <summary>
      /// HH:mm:ss
      /// </summary>
      [Description("HH:mm:ss")]
      Time,
      /// <summary>
      /// Формат задаётся программно при использовании метода ToString(format)
      /// </summary>
      Custom,
    Extended = 19,
    File = 20,
    }

    /// <summary>
    /// Формат даты и времени строки для названия файла
    /// </summary>
    private const string OscFileNameFormat = "yyyyMMdd_Hmsfff";
    /// <summary>
    /// The slashes are escaped so they stay literal "/". An unescaped "/" would be replaced by the
    /// current culture's date separator, for example "." under ru-RU.
    /// </summary>
    private const string ComtradeFileFormat = "MM\\/dd\\/yy,HH:mm:ss.ffffff";
    private const string TimeFileFormat = "HH:mm:ss";
    private const string DefaultFormat = "dd\"/\"MM\"/\"yyyy HH:mm:ss";
    private const string LogFormat = "dd.MM.yyyy HH:mm:ss";
    private const string LogNoMsFormat = "dd.MM.yyyy HH:mm:ssfff";
    private const string StandardFormat = "yyyyMMdd-HHmmss";
    private const string LogTimestampFormat = "HH:mm:ss dd\\/MM\\/yyyy";
    private const string PluginsFormat = "ddd MMM dd HH:mm:ss yyyy";
    private const string ForTestFormat = "yyyy-MM-dd_hh-mm-ss";
    private const string SwVersionFormat = "yy.MM.dd.HH";
    private const string SwVersionDateFormat = "dd MMMM yyyyг";
    private const string CompactFormat = "yyyyMMddHHmmss";
    private const string JrnFileNameFormat = "\"Jrnl_\"yyyyMMdd_Hmsfff";
    private const string LogFileNameFormat = "dd_MM_yyyy";
    private const string AsciizTimestampFormat = "yyyy.MM.dd HH:mm:ss.fff";

    /// <summary>
    /// Функция Для DateTime. Конвертация формата в строку
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="type">формат</param>
    /// <returns>Строка. Без ошибок</returns>
    public static string ToString(this DateTime dateTime, DateFormat.Type type)
    {
      // Each Type with a pattern of its own sets it here. Custom, Extended and File leave the
      // format empty, and DateTime.ToString("") then uses the general "G" pattern of the current
      // culture.
      var format = string.Empty;
      switch (type)
      {
        case Type.Default:
          format = DefaultFormat;
          break;
        case Type.Log:
        case Type.Web:
          format = LogFormat;
          break;
        case Type.LogNoMs:
        case Type.WebNoMs:
          format = LogNoMsFormat;
          break;
        case Type.Standard:
          format = StandardFormat;
          break;
        case Type.LogTimestamp:
          format = LogTimestampFormat;
          break;
        case Type.Plugins:
          format = PluginsFormat;
          break;
        case Type.ForTest:
          format = ForTestFormat;
          break;
        case Type.SwVersion:
          format = SwVersionFormat;
          break;
        case Type.SwVersionDate:
          format = SwVersionDateFormat;
          break;
        case Type.Compact:
          format = CompactFormat;
          break;
        case Type.JrnFileName:
          format = JrnFileNameFormat;
          break;
        case Type.LogFileName:
          format = LogFileNameFormat;
          break;
        case Type.AsciizTimestamp:
          format = AsciizTimestampFormat;
          break;
        case Type.OscFileName:
          format = OscFileNameFormat;
          break;
        case Type.ComtradeFile:
          format = ComtradeFileFormat;
          break;
        case Type.Time:
          format = TimeFileFormat;
          break;
      }

      // Culture-dependent. Month and day names, the ":" time separator and "G" follow the thread
      // culture.
      return dateTime.ToString(format);
    }
  }
}
