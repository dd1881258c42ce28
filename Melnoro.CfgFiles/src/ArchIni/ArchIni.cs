/*
 * Loads and saves the TM/arch.ini archive settings for a controller. ToModel reads only NumArch
 * from section "2" into the storage model's maximum archive record count. FromModel writes that
 * count back with the event path and three fixed values, and returns the relative name of the file
 * it produced.
 */
using System.Collections.Generic;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.ArchIni
{
    public class ArchIni
    {
        private const string SectionUchet = "2";

        public bool ToModel(Controller kp, string dir)
        {
            var arch = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/arch.ini"));
            if (!arch.LoadFile())
            {
                return false;
            }
            // A missing NumArch key yields 100000.
            kp.Storage.MaxArchiveRecordCount = arch.ReadValue(SectionUchet, "NumArch", 100000);
            return true;
        }

        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            const string file = "/TM/arch.ini";
            LogManager.GetCurrentClassLogger().Info("Формируем файл " + file);
            var arch = new IniWrapper(ExtensionsPath.CombineWin(dir, file));
            arch.WriteValue(SectionUchet, "PathEvent", kp.Storage.PathEvent);
            // ArchSize, Type and IndexEnable are constants and are not taken from the model.
            arch.WriteValue(SectionUchet, "ArchSize", 80);
            arch.WriteValue(SectionUchet, "NumArch", kp.Storage.MaxArchiveRecordCount);
            arch.WriteValue(SectionUchet, "Type", 1);
            arch.WriteValue(SectionUchet, "IndexEnable", 2);
            arch.SaveFile();
            return new List<string> { file };
        }
    }
}
