/*
 * Writes and reads the MAIN section of /TM/emb.ini, but only for controllers whose
 * IsUSPDControllerType() is true; other controllers get no file, and ToModel returns false for
 * them. ConstPoll is the only key tied to the model: FromModel writes it from Config.CTSTSPeriod
 * next to three fixed values, and ToModel reads it back.
 */
namespace Melnoro.CfgFiles.EmbIni
{
    using System.Collections.Generic;
    using System.Linq;
    using NLog;
    using Melnoro.CfgFiles.Common.Wrappers.Ini;
    using Melnoro.Model.KP;
    using Melnoro.Strings;

    public class EmbIni
    {
        private const string SectionMain = "MAIN";

        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            if (kp.IsUSPDControllerType())
            {
                const string fileName = "/TM/emb.ini";
                LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);

                var embIni = new IniWrapper(ExtensionsPath.CombineWin(dir, fileName));

                embIni.WriteValue(SectionMain, "FirstDevSerNum", 9);
                embIni.WriteValue(SectionMain, "NumeroPorts", 2);
                embIni.WriteValue(SectionMain, "ConstPoll", kp.Config.CTSTSPeriod);
                embIni.WriteValue(SectionMain, "SwapPorts", 1);

                embIni.SaveFile();

                // Returns the name relative to dir, not the combined path.
                return new[] { fileName };
            }

            return Enumerable.Empty<string>();
        }

        public bool ToModel(Controller kp, string dir)
        {
            if (kp.IsUSPDControllerType())
            {
                var embIni = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/emb.ini"));
                if (embIni.LoadFile())
                {
                    // Any file that loads turns CTSTSEnable on; ConstPoll is read with 1000 given
                    // as its fallback.
                    kp.CTSTSEnable = true;
                    kp.Config.CTSTSPeriod = embIni.ReadValue<int>(SectionMain, "ConstPoll", 1000);
                    return true;
                }
            }

            return false;
        }
    }
}
