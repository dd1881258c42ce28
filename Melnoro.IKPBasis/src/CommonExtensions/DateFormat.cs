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
      /// ddd MMM dd HH:mm:ss yyyyY  (Для плагинов)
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

    /// <summary>
    /// Функция Для DateTime. Конвертация формата в строку
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="type">формат</param>
    /// <returns>Строка. Без ошибок</returns>
    public static string ToString(this DateTime dateTime, DateFormat.Type type)
    {
      // Only OscFileName, ComtradeFile and Time set a format here. Every other Type leaves the
      // format empty, and DateTime.ToString("") then uses the general "G" pattern of the current
      // culture.
      var format = string.Empty;
      switch (type)
      {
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

      // Culture-dependent. Month and day names and the ":" time separator in "G" follow the thread
      // culture.
      return dateTime.ToString(format);
    }
  }
}
