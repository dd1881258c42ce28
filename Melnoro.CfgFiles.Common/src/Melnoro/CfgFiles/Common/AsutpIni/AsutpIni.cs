/*
 * Reads and writes asutp.ini, whose path depends on the controller system, and moves LogLimit
 * between bytes in the file and kp.Log.DebugIU in 1024-byte units. ToModel loads the file if it
 * exists and reports whether it did. FromModel writes a fixed set of keys and returns the written
 * path.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Common.AsutpIni
{
    public class AsutpIni
    {
        public bool ToModel(Controller kp, string dir)
        {
            var ini = new IniLinesWrapper();
            var filepath = kp.System == KP_System.QNX425 ? "/InDev/asutp.ini" : "/KPR/asutp.ini";
            if (ini.LoadFile(dir.CombineWin(filepath)))
            {
                var value = ini.ReadValue("LogLimit", 300000)/1024;
                // Integer division rounds down, so the default 300000 gives 292 and then 250,
                // while 307200 gives exactly 300.
                value = value >= 300
                    ? (value)/100*100
                    : (value)/50*50;
                kp.Log.DebugIU = value;
                return true;
            }
            return false;
        }

        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            // USPD controller types get no asutp.ini.
            if (kp.IsUSPDControllerType()) return Enumerable.Empty<string>();
            var file = kp.System == KP_System.QNX425 ? "/InDev/asutp.ini" : "/KPR/asutp.ini";
            LogManager.GetCurrentClassLogger().Info("Формируем файл " + file);
            var ini = new IniLinesWrapper();
            ini.WriteValue("TimeShift", 0);
            ini.WriteValue("UseDST", 0);
            ini.WriteValue("ShutdownIfLostConnect", 0);
            ini.WriteValue("LogData", 0);
            ini.WriteValue("LogLimit", kp.Log.DebugIU * 1024, 300000);
            ini.WriteValue("LowPrio", 0);
            ini.SaveFile(dir.CombineWin(file));

            return new[] {file};
        }
    }
}
