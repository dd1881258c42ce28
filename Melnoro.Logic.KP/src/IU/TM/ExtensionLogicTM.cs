using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;

namespace Melnoro.Logic.KP.IU.TM
{
  public static class ExtensionLogicTM
  {
    public const int HarmonicsCount = 50; // Количество гармоник
    public const int PairAddressesCount = 2; // Количество пар адресов в буферной области таблицы 76.
    private const string GroupName_JournalFiles = @"Журналы_файлами.";

    /// <summary> Вкючить в выбор настроек контроллера пункт: Дискретные входы; Дискретные выходы </summary>
    public static bool ForSettings(this InputOutput inputOutput)
    {
      // Inactive items and items in the journal-files group are kept out of controller settings. A
      // null Name would throw here.
      return inputOutput.Activity && !inputOutput.Name.StartsWith(GroupName_JournalFiles);
    }
  }
}
