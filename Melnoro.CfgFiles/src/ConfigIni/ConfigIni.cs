/*
 * Parses a controller's config text, from TM/config.ini under a directory or from a string, into
 * this object's public fields and the UchetIni base values through ReadConfigParams. The private
 * ToModel then copies them into the Controller model. It rejects the data on a FormatException or
 * a non-positive disk total. Folder sizes come from separate "-du:" lines. GetDiskInfo derives
 * them from the model's MemoryTotal and MemoryFree, so it must run after ToModel has stored those,
 * as ToModelDiskInfoMemory does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.CfgFiles.UchetIni;
using Melnoro.Common.Maths;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.ConfigIni
{
    public class ConfigIni : UchetIni.UchetIni
    {
        public string Name;
        public Guid Guid;
        public int UID;
        public int FreeSizeKb;
        public int FreeMemoryKb;
        //Свободное место на RamDisk
        public int FreeRamDiskKb;
        public int StructPO;
        //Идентификатор версии ПО
        public string FactoryID;
        public string MD5_PO;
        /// <summary>
        /// Holds one MAC per interface section "en0" to "en2", upper-cased; the array is filled in
        /// place and never replaced.
        /// </summary>
        public readonly string[] MAC;

        public ConfigIni()
        {
            MAC = new string[3];
        }

        public bool ToModel(Controller kp, string dir)
        {
            var ini = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/config.ini"));
            return ini.LoadFile() && ToModel(kp, ini);
        }

        public bool ToModelFromMemory(Controller kp, string memory)
        {
            // Input containing this marker is treated as having no config at all and leaves the
            // model untouched.
            if (memory.Contains("melnoro: not found"))
            {
                return false;
            }
            var ini = new IniWrapper();
            ini.LoadFromMemory(memory);
            // The result of ToModel is not passed on, so true here means only that the marker was
            // absent.
            ToModel(kp, ini);
            return true;
        }

        public bool ToModelDiskInfoMemory(Controller kp, string memory)
        {
            if (!ToModelFromMemory(kp, memory))
            {
                return false;
            }
            // GetDiskInfo uses the memory totals that ToModel has just stored, so it runs second;
            // it searches the same text for "-du:" lines.
            GetDiskInfo(kp, memory);
            return true;
        }

        public void ToModelDiskInfo(Controller kp, string dir)
        {
            // Path.GetFileName reduces the constant to "diskInfo.txt" under /tmp/MelnoroRep; the
            // file is read as Windows-1251.
            var file = ExtensionsPath.CombineWin(dir, "/tmp/MelnoroRep", Path.GetFileName("/tmp/MelnoroRep/diskInfo.txt"));
            if (File.Exists(file))
            {
                var memory = File.ReadAllText(file, Encoding.GetEncoding(1251));
                GetDiskInfo(kp, memory);
            }
        }

        public bool LoadFromMemory(string memory)
        {
            var ini = new IniWrapper();
            ini.LoadFromMemory(memory);
            // Fills only this object's fields, not a model; a FormatException from GetDisk is not
            // caught here and reaches the caller.
            ReadConfigParams(ini);
            return true;
        }

        protected override string DefaultNameSysinit()
        {
            return "/etc/config/sysinit";
        }

        private static void GetDiskInfo(Controller kp, string memory)
        {
            var split = memory.Split('\n');
            var sizeDir = 0;
            sizeDir += DuSizeFolder(split, "/home");
            // The trailing space keeps "/TM " from matching the "/TM/base" line, because
            // DuSizeFolder takes the first line starting with the prefix.
            sizeDir += DuSizeFolder(split, "/TM ");
            sizeDir += DuSizeFolder(split, "/InDev");
            sizeDir += DuSizeFolder(split, "/Rescue");
            // System size is used memory minus the four folders: MemoryTotal 100000, MemoryFree
            // 40000 and a folder sum of 50000 give 60000 - 50000 = 10000 KB.
            var sizeSystemPo = kp.Storage.MemoryTotal - kp.Storage.MemoryFree;
            sizeSystemPo -= sizeDir;
            kp.Storage.SizeSystemPO = sizeSystemPo;

            var sizeData = DuSizeFolder(split, "/InDev/tmp");
            sizeData += DuSizeFolder(split, "/TM/base");
            kp.Storage.SizeData = sizeData;

            var sizeApplication = sizeDir - sizeData;
            kp.Storage.SizeApplicationPO = sizeApplication;
        }

        /// <summary>
        /// Expects lines like "-du: Dir=/home Size=2048000" with size in bytes, giving 2000 KB; an
        /// absent folder counts as 0, a non-numeric size throws.
        /// </summary>
        private static int DuSizeFolder(IEnumerable<string> lines, string folder)
        {
            var line = lines.FirstOrDefault(s => s.StartsWith("-du: Dir=" + folder));
            // Splitting on '=' gives three parts, "-du: Dir", "/home Size" and the number, so
            // index 2 is the byte count; integer division by 1024 truncates.
            return line == null ? 0 : int.Parse(line.Split('=')[2]) / 1024;
        }

        private bool ToModel(Controller kp, IniWrapper ini)
        {
            try
            {
                // GetDisk's int.Parse throws FormatException on a malformed "free/total" value,
                // which rejects the whole config.
                ReadConfigParams(ini);
            }
            catch (FormatException)
            {
                return false;
            }
            // A missing disk total stays at -1, so a config without disk data is rejected before
            // the model is touched.
            if (TotalSizeKb <= 0)
            {
                return false;
            }
            if (kp.IsMPControllerType())
            {
                var typeController = ExtensionsDicController.ModifControllerByName(TypeController, KP_Group.MP);
                kp.Modification.Set(typeController);
                var interfaceLans = kp.InterfacesLan();
                foreach (var lan in interfaceLans)
                {
                    // LAN numbers are 1-based: interface 1 gets MAC[0] and interface 3 gets
                    // MAC[2]; any other number keeps its address.
                    var number = lan.Number() - 1;
                    if (number >= 0 && number < 3)
                    {
                        lan.MACAddress = MAC[number];
                    }
                }
            }
            else if (kp.IsUSPDControllerType())
            {
                var typeController = ExtensionsDicController.ModifControllerByName(TypeController, KP_Group.USPD);
                kp.Modification.Set(typeController);
            }
            else if (kp.IsCPControllerType())
            {
                var typeController = ExtensionsDicController.ModifControllerByName(TypeController, KP_Group.CP2);
                kp.Modification.Set(typeController);
            }
            // Only the values 1 and 2 are applied; the default 0 from a missing SData leaves the
            // software setting as it was.
            if (StructPO >= 1 && StructPO <= 2)
            {
                kp.Software.Set(StructPO);
            }
            kp.Config.SysinitFilePath = NameSysinit;
            kp.Storage.MemoryTotal = TotalSizeKb;
            kp.Storage.MemoryFree = FreeSizeKb;
            kp.Agent.MACAddress = MAC[0];
            kp.Config.MACAddress = MAC[0];
            kp.Config.FactoryID = FactoryID;
            kp.Config.MD5_PO = MD5_PO;
            LogManager.GetCurrentClassLogger()
                .Info("DeviceType: " + kp.ModificationType.DescriptionExt() +  " MAC: " + kp.Config.MACAddress + " System File: " + kp.Config.SysinitFilePath);
            LogManager.GetCurrentClassLogger()
                .Info("Software: Type=" + kp.SoftwareTypeName + ", Version=" + kp.Config.FactoryID);
            return true;
        }

        private void ReadConfigParams(IniWrapper iniFile)
        {
            ReadParams(iniFile);
            Name = iniFile.ReadValue(SectionMain, "Name", string.Empty);
            if (!Guid.TryParse(iniFile.ReadValue(SectionMain, "Guid", string.Empty), out Guid))
            {
                Guid = System.Guid.Empty;
            }
            UID = iniFile.ReadValue(SectionMain, "UID", -1);
            StructPO = iniFile.ReadValue(SectionMain, "SData", 0);
            FactoryID = iniFile.ReadValue(SectionMain, "FID", string.Empty);
            MD5_PO = iniFile.ReadValue(SectionMain, "MD5", string.Empty);
            GetDisk(iniFile, "RAM", ref TotalMemoryKb, ref FreeMemoryKb);
            GetDisk(iniFile, "Disk", ref TotalSizeKb, ref FreeSizeKb);
            GetDisk(iniFile, "RAMDisk", ref TotalRamDiskKb, ref FreeRamDiskKb);
            for (var i = 0; i < MAC.Count(); i++)
            {
                // A missing section defaults to "ffffffffffff", which is stored as "FFFFFFFFFFFF".
                MAC[i] = iniFile.ReadValue("en" + i, "MAC", "ffffffffffff").ToUpper();
            }
        }

        /// <summary>
        /// Reads "Free&lt;param&gt;" and "Total&lt;param&gt;" first. If either is missing or
        /// negative, it falls back to a single "&lt;param&gt;=free/total" key: "Disk=1000/4000"
        /// gives free 1000 and total 4000. With no slash only free is set. If the fallback key is
        /// also absent, both keep the values already read, possibly -1.
        /// </summary>
        private void GetDisk(IniWrapper iniFile, string param, ref int total, ref int free)
        {
            free = iniFile.ReadValue(SectionMain, "Free" + param, -1);
            total = iniFile.ReadValue(SectionMain, "Total" + param, -1);
            if (free < 0 || total < 0)
            {
                var s = iniFile.ReadValue(SectionMain, param, string.Empty);
                if (!string.IsNullOrWhiteSpace(s))
                {
                    var split = s.Split('/');
                    if (split.Any())
                    {
                        free = int.Parse(split[0]);
                    }
                    if (split.Count() >= 2)
                    {
                        total = int.Parse(split[1]);
                    }
                }
            }
        }
    }
}
