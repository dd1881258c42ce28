/*
 * Converts the enlog.ini logging setup between the file and the controller's Log settings. The
 * file starts with a hex bit mask of enabled log groups, read as a plain first line. It continues
 * with "task=level:status" entries read through a line-based INI wrapper. ToModel decodes the mask
 * and the iec104 and tunnel levels, plus eventmq and rsync on QNX 14 controllers. FromModel
 * rebuilds the whole file from the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.EnlogIni
{
    public class EnlogIni
    {
        /// <summary>
        /// Level 0 with status 0 is the disabled form, and it is also the fallback for a missing
        /// key.
        /// </summary>
        private const string DisabledDebug = "0:0";

        public bool ToModel(Controller kp, string dir)
        {
            var enlog = ExtensionsPath.CombineWin(dir, "/TM/enlog.ini");
            
            var iniWrapper = new IniLinesWrapper();
            var strWrapper = new StringWrapper();
            if (!strWrapper.LoadFile(enlog))
            {
                return false;
            }
            var hex = strWrapper.ReadLine();
            // A non-hex first line makes uint.Parse throw; the catch leaves every mask-based flag
            // unchanged, and the debug entries are still read.
            try
            {
                // GetBytes gives the mask's bytes in host order, little-endian on common hosts, so
                // BitArray index n is mask bit n: "1202" sets bits 1, 9 and 12, which turns on
                // Telemechanics and Server.
                var bits = new BitArray(BitConverter.GetBytes(StrToHex4(hex)));
                kp.Log.Telemechanics = bits[1];
                kp.Log.Manager = bits[3];
                kp.Log.Subblocks = bits[4];
                kp.Log.Retranslation = bits[0] || bits[5];
                kp.Log.Server = bits[12];
            }
            catch (Exception)
            {
            }
            if (iniWrapper.LoadFile(enlog))
            {
                var levelDebug = FromLevelDebug(iniWrapper.ReadValue("iec104", DisabledDebug));
                kp.Log.DebugIEC104 = levelDebug;
                levelDebug = FromLevelDebug(iniWrapper.ReadValue("tunnel", DisabledDebug));
                kp.Log.DebugTunnel = levelDebug;
                if (kp.IsNewQnxVersion14())
                {
                    levelDebug = FromLevelDebug(iniWrapper.ReadValue("eventmq", DisabledDebug));
                    kp.Log.LevelDebugQueue = levelDebug;
                    HotReserveConfig cfg;
                    // rsync is read only when hot reserve is available; a level above 0 with a
                    // nonzero status turns LogRsync on.
                    if (kp.HotReserveAvailable(out cfg))
                    {
                        levelDebug = FromLevelDebug(iniWrapper.ReadValue("rsync", DisabledDebug));
                        cfg.LogRsync = levelDebug > 0;
                    }
                }
            }
            return true;
        }

        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            const string file = "/TM/enlog.ini";
            LogManager.GetCurrentClassLogger().Info("Формируем файл " + file);
            var enlog = ExtensionsPath.CombineWin(dir, file);

            var enlogIni = new IniLinesWrapper();
            uint log = 0;
            if (kp.Log.Telemechanics)
            {
                // 0x0202 sets bits 1 and 9; ToModel reads back only bit 1.
                log = log | 0x0202;
            }
            if (kp.Log.RadioClock > 0)
            {
                // RadioClock's bit 2 is written but not read back by ToModel.
                log = log | 0x0004;
            }        
            if (kp.Log.Manager)
            {
                log = log | 0x0008;
            }
            if (kp.Log.Subblocks)
            {
                log = log | 0x0010;
            }
            if (kp.Log.Retranslation)
            {
                log = log | 0x0021;
            }
            if (kp.Log.Server)
            {
                log = log | 0x1000;
            }
            // Formatted as four upper-case hex digits, so Telemechanics plus Server gives "1202";
            // it is written before every other entry.
            enlogIni.WriteValue(log.ToString("X4"), string.Empty);
            enlogIni.WriteValue("# {task}={0 off, 1 errlog, 2 writelog, 3 debug}:{0 off, 1 file, 2 console, 3 both}", string.Empty);

            // The "all", ASUTP and device channel entries are constant, whatever the model holds.
            enlogIni.WriteValue("all", "1:1");
            enlogIni.WriteValue("tunnel", ToLevelDebug(kp.Log.DebugTunnel), DisabledDebug);
            enlogIni.WriteValue("ASUTP", DisabledDebug);
            enlogIni.WriteValue("device ch0", DisabledDebug);
            enlogIni.WriteValue("device ch1", DisabledDebug);
            enlogIni.WriteValue("device ch2", DisabledDebug);
            enlogIni.WriteValue("device ch3", DisabledDebug);
            enlogIni.WriteValue("iec104", ToLevelDebug(kp.Log.DebugIEC104), DisabledDebug);
            if (kp.IsNewQnxVersion14())
            {
                enlogIni.WriteValue("eventmq", ToLevelDebug(kp.Log.LevelDebugQueue), DisabledDebug);
                HotReserveConfig cfg;
                if (kp.HotReserveActive && kp.HotReserveAvailable(out cfg))
                {
                    enlogIni.WriteValue("rsync", ToLevelDebug(kp.HotReserveActive && cfg.LogRsync), DisabledDebug);
                }
            }
            enlogIni.SaveFile(enlog);
            return new List<string> { file };
        }

        private string ToLevelDebug(bool debug)
        {
            return ToLevelDebug(debug.ToInt());
        }

        private string ToLevelDebug(int debug)
        {
            // Positive levels are written with status 1, so 3 gives "3:1"; zero or a negative
            // level gives "0:0".
            return debug <= 0 ? DisabledDebug : debug + ":1";
        }

        private short FromLevelDebug(string debug)
        {
            var dbg = LevelDebug(debug);
            // A level counts only when its status is above 0: "3:1" gives 3, while "3:0" and a
            // bare "3" give 0. short.Parse throws on non-numeric parts, and ToModel does not catch
            // that.
            return dbg.Item2 > 0 ? dbg.Item1 : (short)0;
        }

        private Tuple<short, short> LevelDebug(string debug)
        {
            var strings = debug.Split(':');
            var level = short.Parse(strings[0]);
            var status = (short) (strings.Length > 1 ? short.Parse(strings[1]) : 0);
            return new Tuple<short, short>(level, status);
        }

        private uint StrToHex4(string hexValue)
        {
            return string.IsNullOrWhiteSpace(hexValue) ? 0 : uint.Parse(hexValue, NumberStyles.HexNumber);
        }
    }
}
