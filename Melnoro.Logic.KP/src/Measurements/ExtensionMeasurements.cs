using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;

namespace Melnoro.Logic.KP.Measurements
{
  /// <summary> Вспомогательные функции для работы с измерениями </summary>
  public static class ExtensionMeasurements
  {
    /// <summary> Имя группы каманд ТУ </summary>
    private const string Telecommand_Name = "Телекоманды";
    private const string IOCommandNameTemplate = "Команда {0}"; // 0 - тип команды
    private const string IOOutputStatesNameTemplate = "Сост. выхода {0}"; // 0- пометка

    // Определить, является ли это измерение командной группы ТУ
    public static bool IsCmdTUMeasurement(string nameMeasurement)
    {
      // This is a prefix test, so any name that begins with the telecommand group name counts as a
      // command measurement; null gives false.
      return nameMeasurement != null && nameMeasurement.StartsWith(Telecommand_Name);
    }

    /// <summary> Имя In/Out на основе родительского имени и конфигурации собственного имени  </summary>
    /// <param name="inOut"> Объект InputOutput </param>
    /// <param name="type"> Для вычисления имени для типа: DI, DO и тд </param> <param name="index"> Доп. индентификатор </param> <param name="useLocalName"> Использовать локальное имя </param>
    /// <returns> Полное имя </returns>
    public static string NameFullyBy(this InputOutput inOut, ExtensionsIoa.TOIType type, int index = -1, bool useLocalName = false)
    {
      if (inOut == null) return string.Empty;
      // With index -1 (the default), the name is built without an index; a null object yields an
      // empty string instead of throwing.
      return inOut.ParentName(useLocalName).NameFully(inOut.NameBy(type), string.Empty, index);
    }

    /// <summary> Имя Input/Output на основе конфигурации имени </summary> 
    /// <param name="io">Объект InputOutput </param>
    /// <param name="type"> Для вычисления имени для типа: DI, DO и тд </param><param name="isNameView"> Использовать Display </param>
    /// <returns> Имя или заголовок </returns>
    public static string NameBy(this InputOutput io, ExtensionsIoa.TOIType type, bool isNameView = true)
    {
      if (io == null) return string.Empty;
      string name = isNameView ? io.NameView : io.Name;
      // Only TU outputs get a decorated name: Common becomes "Сост. выхода X" and Command becomes "Команда
      // X"; every other case returns the bare name.
      if (io is ModOutputTU)
      {
        switch (type)
        {
          case ExtensionsIoa.TOIType.Common: return string.Format(IOOutputStatesNameTemplate, name);
          case ExtensionsIoa.TOIType.Command: return string.Format(IOCommandNameTemplate, name);
        }
      }
      return name;
    }

  }
}
