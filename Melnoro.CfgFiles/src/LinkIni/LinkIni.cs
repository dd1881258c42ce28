/*
 * Converts a controller model to and from the INI files it reads under /TM: link.ini for channel
 * and port layout, hilink.ini for protocol and permission settings, and one command file per modem
 * channel. FromModel sets the shared _kp, _dir and MaxChannels fields, writes both files in the
 * newer or the older key layout chosen by IsNewQnxVersion14, and returns the written paths.
 * ToModel runs LoadFile, which parses both files into Channel records and HiLinkMainParams on the
 * instance. It then runs MakeUpChannelKPfromLinkIni, which updates, removes and creates model
 * channels from those records. The private helpers read _kp and the file wrappers from fields, so
 * they rely on an entry point having set them first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grid;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.Centers.WorkModes;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM.Subblocks;
using NLog;
using Melnoro.Common.Maths;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.LinkIni
{
    /// <summary>
    /// Keeps per-call state in fields: the parsed Channels and HiLinkMainParams from the last load,
    /// the open file wrappers and the controller being worked on. One instance therefore handles
    /// one conversion at a time.
    /// </summary>
    public class LinkIni
    {
        private const bool FixedPermitQuery = true;
        private const string MainSection = "Main";
        private const string LogSection = "LogCutting";
        private const string SectionRadioClock = "RadioClock";
        private const string SectionNTP = "NTP";
        private const string DefaultHost = "0.0.0.0";

        /// <summary>
        /// Upper bound for section numbers and for the channel count. It starts at 8 and is
        /// replaced by kp.MaxChannels() in FromModel and LoadFile. GetListFilesConfigModem does not
        /// refresh it, so that method caps with whatever value is current.
        /// </summary>
        private int MaxChannels = 8;

        /// <summary>
        /// Records parsed by the last LoadFile: the named radio clock first, if present, then the
        /// numbered sections in ascending order. LoadFile clears the list, and
        /// MakeUpChannelKPfromLinkIni marks each record once it is matched or created in the model.
        /// </summary>
        protected readonly List<Channel> Channels;

        /// <summary>
        /// Filled by LoadLinkIniMain. It is also the default Address of every parsed section, so
        /// the main section must be read before the channel sections.
        /// </summary>
        public int CommonAddress;
        /// <summary>
        /// Section count from the main section, already capped at MaxChannels. LoadFile and
        /// GetListFilesConfigModem read only sections 0 to CountChannels - 1.
        /// </summary>
        public int CountChannels;

        /// <summary>
        /// Main-section values of hilink.ini in file units, filled by LoadHiLinkIniMain and applied
        /// by SetKpModelFromLinkHiLinkIni. The same object is reused across loads, and the older
        /// layout fills only part of it, so fields it does not read keep their earlier values.
        /// </summary>
        protected readonly HiLinkMainParam HiLinkMainParams;

        /// <summary>
        /// Writer for link.ini. MakeLinkIniMain creates it, the section writers add to it, and
        /// LinkIniFinish saves it; FromModel clears the field afterwards.
        /// </summary>
        private IniWrapper iniLink;

        /// <summary>
        /// Writer for hilink.ini, created in FromModel before any hilink helper runs. MaskDozedCurr
        /// and LoadFile open their own wrappers instead of using this one.
        /// </summary>
        private IniWrapper iniHiLink;

        /// <summary>
        /// Read from hilink.ini, with 5000 as the fallback for a missing or negative value, then
        /// copied into the model's SOEV settings.
        /// </summary>
        public int TimeSyncEventDelta;

        /// <summary>
        /// Kept in the file's form, which is the opposite of the model's WaitSyncTime.
        /// </summary>
        public bool TimelessAcquisition;

        /// <summary>
        /// True only when the controller runs newer software and link.ini enables it.
        /// MakeUpChannelKPfromLinkIni checks the software again before copying the flag.
        /// </summary>
        public bool HotReserve;
        public bool DefRangeUchot;
        public bool RemoteControlKey;
        private string NameSubstation;
        /// <summary>
        /// Log cutting period from link.ini, where 0 means cutting is disabled. CutLength, next to
        /// it, is in bytes.
        /// </summary>
        private int CutPeriod;
        private int CutLength;

        /// <summary>
        /// Output list of GetListFilesConfigModem. The method clears and refills it and returns
        /// this same list instance on every call.
        /// </summary>
        private readonly List<string> FilesModems = new List<string>();

        /// <summary>
        /// Base directory of the /TM files for the current call. LinkIniModem and the modem branch
        /// of SetChannelModelFromLinkIni build command file paths from it.
        /// </summary>
        protected string _dir;

        /// <summary>
        /// Controller for the current call. FromModel, LoadFile and GetListFilesConfigModem set it,
        /// and many helpers read it.
        /// </summary>
        protected Controller _kp;

        public LinkIni()
        {
            Channels = new List<Channel>();
            HiLinkMainParams = new HiLinkMainParam();
        }

        /// <summary>
        /// Writes link.ini, any modem command files and hilink.ini for the controller into dir. It
        /// returns their /TM paths, with link.ini and the modem files first and hilink.ini last.
        /// </summary>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            _kp = kp;
            _dir = dir;

            // Only hilink.ini is opened here; link.ini is created inside the MakeLinkIni methods.
            var fileHiLinkIni = "/TM/hilink.ini";
            LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileHiLinkIni);

            // Only the path is given here. The hilink writers add keys to this wrapper, and
            // MakeHiLinkIniOS or MakeHiLinkIniNS saves it.
            iniHiLink = new IniWrapper(ExtensionsPath.CombineWin(dir, fileHiLinkIni));

            var files = new List<string>();

            // Set before link.ini is written, because MakeLinkIniMain caps NumeroChannels at this
            // value and the radio clock checks compare against it.
            MaxChannels = kp.MaxChannels();

            // The newer layout writes a named RadioClock section, hot reserve and per-channel
            // permissions. The older layout writes a smaller key set and uses its own log bit
            // pattern.
            if (kp.IsNewQnxVersion14())
            {
                files.AddRange(MakeLinkIniNS());

                files.Add(MakeHiLinkIniNS());
            }
            else
            {
                int numeroChannels;

                // The older layout passes the link.ini section count along, so hilink.ini can
                // record the same number as NumeroTmChannels.
                files.AddRange(MakeLinkIniOS(out numeroChannels));

                files.Add(MakeHiLinkIniOS(numeroChannels));
            }

            // The file wrappers are dropped after writing, so they only live for the duration of
            // one FromModel call.
            iniLink = iniHiLink = null;

            // Each modem command file appears only once in the list, because the link.ini builders
            // collect the paths in a HashSet.
            return files;
        }

        /// <summary>
        /// The model is rebuilt only when link.ini loads; a missing hilink.ini leaves every hilink
        /// value at its default.
        /// </summary>
        public bool ToModel(Controller kp, string dirTm)
        {
            // The && skips MakeUpChannelKPfromLinkIni after a failed LoadFile, so a missing
            // link.ini returns false and leaves the model untouched.
            return LoadFile(kp, dirTm) && MakeUpChannelKPfromLinkIni();
        }

        /// <summary>
        /// Returns the /TM paths of the modem command files listed in link.ini. It only reads the
        /// main section and the channel sections.
        /// </summary>
        public IEnumerable<string> GetListFilesConfigModem(Controller kp, string dir)
        {
            // Needed because LoadLinkIniMain asks _kp which software it runs when it reads
            // HotReserve.
            _kp = kp;
            var ini = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/link.ini"));
            FilesModems.Clear();
            ini.LoadFile();
            // Besides CountChannels, this call also overwrites the CommonAddress, name, hot
            // reserve, remote control and log cutting fields held on the instance.
            LoadLinkIniMain(ini);

            for (var ch = 0; ch < CountChannels; ch++)
            {
                // Each section adds at most one path, and a channel without a ModemCommandFile
                // adds none.
                LoadLinkIniSectionForModem(ini, ch);
            }

            return FilesModems;
        }

        /// <summary>
        /// Reads MaskDozedCurr from hilink.ini in dir and applies it to the AllowCurrentData flags
        /// of the controller's subblocks. It returns false, without changing anything, when the
        /// controller type, the software or the file rules it out.
        /// </summary>
        public bool MaskDozedCurr(Controller kp, string dir)
        {
            // The mask is only supported on CP controllers running newer software.
            if (!kp.IsCPControllerType() || !kp.IsNewQnxVersion14())
                return false;

            var ini = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/hilink.ini"));

            // Если не заргузился - это значит у нас КП еще не собирали настройки.
            if (!ini.LoadFile())
                return false;

            // A missing key reads as uint.MaxValue, meaning every subblock allows current data;
            // the same value is the write default, so an all-allowed mask may be absent from the
            // file.
            var maskAll = ini.ReadValue(MainSection, "MaskDozedCurr", uint.MaxValue);

            // Collects every subblock device once. Each SetMaskDozedCurr call below picks out its
            // own subblock type from this array.
            var subBloks = kp.Agents<AgentModule>().Select(sub => sub.Device).ToArray();

            // Each call consumes its own slice of the mask: TIT takes bits 0-7, TS2 8-11, TS3
            // 12-15, TU 16-23 and TII2 24-31. For example, 0x00000105 enables TIT addresses 1 and
            // 3 and TS2 address 1.
            SetMaskDozedCurr<SubblocTIT>(subBloks, maskAll, 8);
            SetMaskDozedCurr<SubblocTS2>(subBloks, maskAll >> 8, 4);
            SetMaskDozedCurr<SubblocTS3>(subBloks, maskAll >> 12, 4);
            SetMaskDozedCurr<SubblocTU>(subBloks, maskAll >> 16, 8);
            SetMaskDozedCurr<SubblocTII2>(subBloks, maskAll >> 24, 8);

            // True means the mask was applied, even when it was the all-allowed default.
            return true;
        }

        /// <summary>
        /// Rebuilds the model's channels from the parsed files in three passes. First, model
        /// channels matching on UID, type, reserve flag and section are updated, and unmatched
        /// model channels are removed. Next, missing main channels are created at their own section
        /// number. Last, whatever is still missing, such as reserves, goes to the first free
        /// section.
        /// </summary>
        protected bool MakeUpChannelKPfromLinkIni()
        {
            // The file stores bytes and the model stores kilobytes; for example, the default 1000
            // becomes 0 after integer division.
            _kp.Log.MaxSize = CutLength / 1024;
            // CutPeriod is 0 when link.ini had DisableCutting, and MakeLinkIniMain turns 0 back
            // into DisableCutting on the next write.
            _kp.Log.CutPeriod = CutPeriod;
            _kp.HotReserveActive = _kp.IsNewQnxVersion14() && HotReserve;

            _kp.RemoteControlKey = RemoteControlKey;

            // Controller-wide values are applied first. The channel passes below change only
            // channel objects and the manager log flag.
            SetKpModelFromLinkHiLinkIni(_kp);

            // Every model channel not matched below, including subblock and radio clock channels,
            // ends up in listAliens and has its agent removed.
            var listAliens = _kp.Channels.ChannelsTotal.ToList();

            // A file record can match several model channels if they share all four keys. Each
            // match is updated and removed from listAliens.
            foreach (var chInLinkIni in Channels)
            {
                // Reset first, so records left from an earlier load on the same instance cannot
                // count as already present.
                chInLinkIni.EnExistInModel = enTypeExistInModel.NoneInModel;

                foreach (var chPU in _kp.Channels.Centers)
                {
                    // A record from a section without a UID key carries -1, so it matches only a
                    // model channel whose UID is also -1.
                    if (chPU != null && chInLinkIni.UID == chPU.UID
                        && chInLinkIni.LogicalType == chPU.TypeChannel && chInLinkIni.IsReserve == chPU.IsReserve
                        && chInLinkIni.NumberSection == chPU.NumberSection)
                    {
                        listAliens.Remove(chPU);

                        chInLinkIni.EnExistInModel = enTypeExistInModel.GuidInModel;

                        SetChannelModelFromLinkIni(chPU, chInLinkIni);
                    }
                }
            }

            // Removal runs only after all matching is done, so the section numbers of removed
            // channels are free when the creation passes look for slots.
            foreach (var ch in listAliens)
            {
                _kp.RemoveAgentForChannel(ch);
            }

            // The filter is lazy and tests each record when the loop reaches it. Records marked
            // inside the loop are not revisited.
            var createFromIni = Channels.Where(chInLinkIni => chInLinkIni.EnExistInModel == enTypeExistInModel.NoneInModel);

            foreach (var chFromIni in createFromIni)
            {
                // First pass: main channels are created at their own section number, and any model
                // channel already holding that number is pushed aside.
                var chModel = CreateChannelInModel(_kp, chFromIni, true);

                // Null covers reserves, unsupported types, subblocks on non-CP controllers and the
                // case with no usable section. Those records stay NoneInModel for the next pass.
                if (chModel != null)
                {
                    // The file UID is set before SetChannelModelFromLinkIni runs, because that
                    // method copies the model UID back into the record.
                    chModel.UID = chFromIni.UID;

                    SetChannelModelFromLinkIni(chModel, chFromIni);

                    chFromIni.EnExistInModel = enTypeExistInModel.GuidInModel;
                }
            }

            // Second pass: whatever the first pass skipped, mostly reserves, whose base channels
            // now exist.
            var createFromIni2 = Channels.Where(chInLinkIni => chInLinkIni.EnExistInModel == enTypeExistInModel.NoneInModel);

            foreach (var chFromIni in createFromIni2)
            {
                // Without isMainOnly, the channel goes into the first free section, or is not
                // created at all when no section below MaxChannels is free.
                var chModel = CreateChannelInModel(_kp, chFromIni);

                if (chModel != null)
                {
                    chModel.UID = chFromIni.UID;

                    // SetChannelModelFromLinkIni assigns the record's section number to the new
                    // channel, so the free slot chosen during creation holds only until this call.
                    SetChannelModelFromLinkIni(chModel, chFromIni);

                    chFromIni.EnExistInModel = enTypeExistInModel.GuidInModel;
                }
            }

            // The result is true on every path, so only LoadFile can make ToModel fail.
            return true;
        }

        /// <summary>
        /// Decides the HardType flag written for an RS channel from the port type coded in the
        /// interface value and from the controller modification. RS485 gives true except on CP2_01.
        /// An Optoport gives true only on USPD controllers, and RS232 gives false.
        /// </summary>
        protected bool RelPortTypeHardType(KP_Interface selectPort)
        {
            var value = false;
            var typePort = TypePortProperty(selectPort);
            var modif = _kp.ModificationType;

            // Order matters here: the CP2_01 RS485 case must be tested before the generic RS485
            // rule, otherwise it would return true.
            if (modif == KP_Modif.CP2_01 && typePort == ELocalDefine.RS485)
            {
                value = false;
            }
            else if (modif.GroupOnly() == KP_Group.USPD && typePort == ELocalDefine.Optoport)
            {
                value = true;
            }
            else if (typePort == ELocalDefine.RS485)
            {
                value = true;
            }

            return value;
        }

        /// <summary>
        /// Decides the HFlow flag. It is true for RS232 on any controller and for an Optoport on
        /// USPD controllers, and false otherwise; for example, RS485 port 405 gives false.
        /// </summary>
        protected bool RelPortTypeHFlow(KP_Interface selectPort)
        {
            var value = false;
            var typePort = TypePortProperty(selectPort);

            if (typePort == ELocalDefine.RS232)
            {
                value = true;
            }
            else if (_kp.ModificationType.GroupOnly() == KP_Group.USPD && typePort == ELocalDefine.Optoport)
            {
                value = true;
            }

            return value;
        }

        /// <summary>
        /// Decides the RTSPause value for a channel without a modem. It is 1 for a USPD Optoport
        /// and for RS485 ports 5 and 6 on CP2_03 or in the MP group, and 0 otherwise. For example,
        /// RS485 port 405 on a modification outside those cases gives 0.
        /// </summary>
        protected int RelPortTypeRtsPause(KP_Interface selectPort)
        {
            var value = 0;
            var typePort = TypePortProperty(selectPort);
            var numPort = NumPortProperty(selectPort);

            // Only RS485 ports numbered 5 and 6 qualify, for example interface value 405 or 406.
            bool IsPort5_6() => typePort == ELocalDefine.RS485 && (numPort == 5 || numPort == 6);

            var modif = _kp.ModificationType;
            var group = modif.GroupOnly();

            if (group == KP_Group.USPD && typePort == ELocalDefine.Optoport)
            {
                value = 1;
            }
            else if (modif == KP_Modif.CP2_03 && IsPort5_6())
            {
                value = 1;
            }
            else if (group == KP_Group.MP && IsPort5_6())
            {
                value = 1;
            }

            return value;
        }

        /// <summary>
        /// Decides the Tx485Activity flag. It starts as true and turns false for RS232 ports, for
        /// every port on CP2_01, and for an Optoport on USPD controllers.
        /// </summary>
        protected bool RelPortTypeTx485Activity(KP_Interface selectPort)
        {
            var value = true;
            var typePort = TypePortProperty(selectPort);
            var modif = _kp.ModificationType;

            // CP2_01 disables TX activity for every port type, not only RS232.
            if (typePort == ELocalDefine.RS232 || modif == KP_Modif.CP2_01)
            {
                value = false;
            }
            else if (modif.GroupOnly() == KP_Group.USPD && typePort == ELocalDefine.Optoport)
            {
                value = false;
            }

            return value;
        }

        /// <summary>
        /// Port types as coded in the hundreds place of a KP_Interface value. Any other hundreds
        /// value casts to an unnamed member that matches none of the RelPortType rules.
        /// </summary>
        private enum ELocalDefine
        {
            RS232 = 2,
            Optoport = 3,
            RS485 = 4
        }

        /// <summary>
        /// Writes hilink.ini in the older layout: the shared main keys, the section count, and one
        /// section per PU channel. Each section holds only its EDT and SkipFail keys on top of what
        /// MakeHiLinkIniSection writes.
        /// </summary>
        private string MakeHiLinkIniOS(int numeroChannels)
        {
            MakeHiLinkIniMain();

            // Same count as NumeroChannels in link.ini, so sections filled with Free placeholders
            // are counted too.
            iniHiLink.WriteValue(MainSection, "NumeroTmChannels", numeroChannels);

            iniHiLink.WriteValue(MainSection, "IVKE", 1);

            // Sections are written in ascending section order. Only the PU channels in Centers get
            // a hilink section; subblocks and radio clocks get none.
            foreach (var chm in _kp.Channels.Centers.OrderBy(ch => ch.NumberSection))
            {
                var sectionHiLink = MakeHiLinkIniSection(chm);

                var chm104 = chm as ChannelPU_104;
                var chm101 = chm as ChannelPU_101;
                if (chm104 != null)
                {
                    // Older software reads this value under the key EnableEDT, and the reader's
                    // default is 1. The newer layout uses the key EDT instead.
                    iniHiLink.WriteValue(sectionHiLink, "EnableEDT", chm104.EDTProp, 1);

                    if (chm104.TypeServer != TypeServer.IVK && _kp.IsCPControllerType())
                    {
                        // SkipFail is written only for non-IVK IEC channels on CP controllers. IVK
                        // channels and other controllers leave it out.
                        iniHiLink.WriteValue(sectionHiLink, "SkipFail", 1);
                    }
                }
                else if (chm101 != null)
                {
                    iniHiLink.WriteValue(sectionHiLink, "EnableEDT", chm101.EDTProp, 0);

                    if (chm101.TypeServer != TypeServer.IVK && _kp.IsCPControllerType())
                    {
                        iniHiLink.WriteValue(sectionHiLink, "SkipFail", 1);
                    }
                }
            }

            iniHiLink.SaveFile();
            return "/TM/hilink.ini";
        }

        /// <summary>
        /// Writes the main-section keys shared by both layouts. Both hilink builders call it before
        /// writing their own main keys.
        /// </summary>
        private void MakeHiLinkIniMain()
        {
            iniHiLink.WriteValue(MainSection, "TimelessAcquisition", !_kp.SOEV.WaitSyncTime, false);
            // Written without a default, so the key always appears. The reader turns a missing or
            // negative value into 5000.
            iniHiLink.WriteValue(MainSection, "TimeSyncEventDelta", _kp.SOEV.TimeSyncEventDelta);
            iniHiLink.WriteValue(MainSection, "Decline4BytedTime", _kp.SOEV.Decline4BytedTime, false);

            // Intervals below 60 are raised to 60 on write. The same floor is applied on read.
            iniHiLink.WriteValue(MainSection, "WriteOffFileInterval", Math.Max(60, _kp.Config.WriteOffFileInterval));

            // The controller-wide IVKE flag belongs to old application software. The newer layout
            // keeps IVKE per section instead.
            if (_kp.IsOldApplicationSoftware())
                iniHiLink.WriteValue(MainSection, "IVKE", _kp.EventsIVKE, false);

            // MP controllers get no self-sync bias keys, so the reader uses 0 for both.
            if (!_kp.IsMPControllerType())
            {
                iniHiLink.WriteValue(MainSection, "SelfSyncBiasOn", _kp.SOEV.SelfSyncBiasOn, 0);
                iniHiLink.WriteValue(MainSection, "SelfSyncBiasOff", _kp.SOEV.SelfSyncBiasOff, 0);
            }

            // The out variable gives the controller as ControllerCP2, so the CP-only flag can be
            // read from it.
            if (_kp.IsCPControllerType(out var cp2))
            {
                iniHiLink.WriteValue(MainSection, "EnableInnerTS", cp2.EnableInnerTS, false);
            }
        }

        /// <summary>
        /// Writes the keys both layouts share for one PU channel. It returns the section name,
        /// which is the decimal section number, so the caller can add its layout-specific keys to
        /// the same section.
        /// </summary>
        private string MakeHiLinkIniSection(ChannelPU ch)
        {
            var number = ch.NumberSection;

            var sectionHiLink = number.ToString(CultureInfo.InvariantCulture);

            // A channel with no protocol type is forced to the IVK server type. This changes the
            // model while the file is being written.
            if (ch.TypeChannel == 0)
            {
                ch.TypeServer = TypeServer.IVK;
            }

            iniHiLink.WriteValue(sectionHiLink, "Name", ch.Name);

            // Time zone shift from local time. Both layouts read it back into
            // ShiftTimeZoneFromLocal.
            iniHiLink.WriteValue(sectionHiLink, "TimezoneLocal", ch.ShiftTimeZoneFromLocal);

            // If the parent is not a controller, the null reference goes on to the extension call
            // below.
            var controller = ch.Parent.IsController(out var kp) ? kp : null;
            if (controller.IsNewQnxVersion14())
                iniHiLink.WriteValue(sectionHiLink, "IVKE", ch.EventsIVKE);

            var ch104 = ch as ChannelPU_104;
            var ch101 = ch as ChannelPU_101;
            if (ch104 != null)
            {
                // GetLogicalSubtype may reset the model property before the value is written, so
                // an out-of-range subtype is changed in the model as well as in the file.
                iniHiLink.WriteValue(sectionHiLink, "LogicalSubtype",
                    GetLogicalSubtype(ch104.LogicalSubtypeProp, controller.IsNewQnxVersion14()), "0");

                // The file stores the opposite of TimestampCurr, and the reader inverts
                // NoTimeStampCurr again.
                iniHiLink.WriteValue(sectionHiLink, "NoTimeStampCurr", !ch104.TimestampCurr, false);

                // The TS3 frame type is written as its integer value and cast back to
                // FrameType_TS3 on read.
                iniHiLink.WriteValue(sectionHiLink, "TS3SP", (int)ch104.FrameTypeTS3, 0);

                // For OWEN_ROUTER servers these four flags are skipped here and written as false
                // by the block after the type branches.
                if (ch.TypeServer != TypeServer.OWEN_ROUTER)
                {
                    iniHiLink.WriteValue(sectionHiLink, "ConfirmIC", ch104.ConfirmIC, true);
                    iniHiLink.WriteValue(sectionHiLink, "ConfirmCS", ch104.ConfirmCS, true);
                    iniHiLink.WriteValue(sectionHiLink, "TerminateIC", ch104.TerminateIC, true);
                    iniHiLink.WriteValue(sectionHiLink, "FormEI", ch104.FormEI, true);
                }
            }
            else if (ch101 != null)
            {
                iniHiLink.WriteValue(sectionHiLink, "LogicalSubtype",
                    GetLogicalSubtype(ch101.LogicalSubtypeProp, controller.IsNewQnxVersion14()), "0");

                iniHiLink.WriteValue(sectionHiLink, "NoTimeStampCurr", !ch101.TimestampCurr, false);

                iniHiLink.WriteValue(sectionHiLink, "TS3SP", (int)ch101.FrameTypeTS3, 0);

                if (ch.TypeServer != TypeServer.OWEN_ROUTER)
                {
                    iniHiLink.WriteValue(sectionHiLink, "ConfirmIC", ch101.ConfirmIC, true);
                    iniHiLink.WriteValue(sectionHiLink, "ConfirmCS", ch101.ConfirmCS, true);
                    iniHiLink.WriteValue(sectionHiLink, "TerminateIC", ch101.TerminateIC, true);
                    iniHiLink.WriteValue(sectionHiLink, "FormEI", ch101.FormEI, true);
                }
            }

            // Both IEC types share this override, so an OWEN_ROUTER channel gets false for all
            // four flags whatever the model holds.
            if (ch104 != null || ch101 != null)
            {
                if (ch.TypeServer == TypeServer.OWEN_ROUTER)
                {
                    iniHiLink.WriteValue(sectionHiLink, "ConfirmIC", false);
                    iniHiLink.WriteValue(sectionHiLink, "ConfirmCS", false);
                    iniHiLink.WriteValue(sectionHiLink, "TerminateIC", false);
                    iniHiLink.WriteValue(sectionHiLink, "FormEI", false);
                }
            }

            return sectionHiLink;
        }

        /// <summary>
        /// Normalises the subtype stored in the model before writing it. New software accepts 0-2
        /// and resets anything else to 0. Older software stores 3-4, so subtype - 3 must lie in
        /// 0-1; otherwise the property is reset to 3.
        /// </summary>
        private string GetLogicalSubtype(IPropertyBase property, bool isNewStructPo)
        {
            var subtype = property.Get(0);

            if (isNewStructPo)
            {
                if (subtype < 0 || subtype > 2)
                    property.Set(0);
            }
            else
            {
                // Example: a stored 4 becomes 1, which is in range, so the property keeps 4. A
                // stored 7 becomes 4, so the property is reset to 3.
                subtype -= 3;

                if (subtype is < 0 or > 1)
                    property.Set(3);
            }

            // The property is read again after any reset, so the written value is the normalised
            // one.
            return property.GetValueController();
        }

        /// <summary>
        /// This is the inverse of GetLogicalSubtype. For older software, a file value of 0 or 1
        /// becomes 3 or 4 in the model, and anything outside 0-1 becomes 3.
        /// </summary>
        private void SetLogicalSubtype(IPropertyBase property, int logicalSubtype, bool isNewStructPo)
        {
            // Example with new software: a file value of 2 is kept, and 5 becomes 0.
            if (isNewStructPo)
            {
                if (logicalSubtype < 0 || logicalSubtype > 2)
                    logicalSubtype = 0;
            }
            else
            {
                if (logicalSubtype is < 0 or > 1)
                    logicalSubtype = 0;

                // Example with older software: a file value of 1 becomes 4, and a file value of 7
                // becomes 0 and then 3.
                logicalSubtype += 3;
            }

            property.Set(logicalSubtype);
        }

        /// <summary>
        /// Writes hilink.ini in the newer layout. The main section gets the shared keys,
        /// controller-type keys, the CTS input map, the address slots and the subblock current-data
        /// mask. Each PU channel then gets a section with query, permission, IEC and diagnostic
        /// keys.
        /// </summary>
        private string MakeHiLinkIniNS()
        {
            MakeHiLinkIniMain();

            if (_kp.IsUSPDControllerType())
            {
                switch (_kp.ModificationType)
                {
                    // The USPD601 variants get no temperature or clock-correction keys, so the
                    // reader falls back to its own defaults for them.
                    case KP_Modif.USPD601:
                    case KP_Modif.USPD601SYN:
                        break;

                    default:
                        iniHiLink.WriteValue(MainSection, "PorogRegTemp", _kp.SOEV.PorogRegTemp, 80);
                        // The model keeps these periods in minutes and the file keeps seconds: 10
                        // minutes is written as 600 and 60 minutes as 3600.
                        // SetKpModelFromLinkHiLinkIni divides by 60.
                        iniHiLink.WriteValue(MainSection, "PeriodTemp", _kp.SOEV.PeriodTemp.Get(10) * 60, 600);
                        iniHiLink.WriteValue(MainSection, "PeriodCorr", _kp.SOEV.PeriodCorr.Get(60) * 60, 3600);
                        iniHiLink.WriteValue(MainSection, "NumRecordTemp", _kp.SOEV.NumRecordTemp, 2000);
                        iniHiLink.WriteValue(MainSection, "MaxDiff", _kp.SOEV.MaxDiffTime, 2);
                        iniHiLink.WriteValue(MainSection, "NoRegACLO", true);
                        break;
                }
            }

            // The queue flag is stored under the key AckEnabled with default true, the same
            // default the reader uses.
            iniHiLink.WriteValue(MainSection, "AckEnabled", _kp.Config.EnableAckQueue, true);
            iniHiLink.WriteValue(MainSection, "TaskSendTimeout", _kp.Config.TaskSendTimeout, 1000);
            iniHiLink.WriteValue(MainSection, "CTSTSEnable", _kp.CTSTSEnable, false);

            // The period and per-input keys exist only while CTS monitoring is on. When it is off
            // they are absent, and the reader marks every CTS input inactive.
            if (_kp.CTSTSEnable)
            {
                iniHiLink.WriteValue(MainSection, "CTSTSPeriod", _kp.Config.CTSTSPeriod, 1000);
                // Each CTS input writes its serial port number. The reader only checks whether the
                // value is above 0 when it sets Activity.
                foreach (var inputTsCts in _kp.InputsTS_CTS())
                {
                    // The key is the zero-based input index followed by "CTSTS"; for example,
                    // input number 3 becomes "2CTSTS". The reader matches index i to input number
                    // i + 1.
                    iniHiLink.WriteValue(MainSection, inputTsCts.Number - 1 + "CTSTS", inputTsCts.SerialPort);
                }
            }

            iniHiLink.WriteValue(MainSection, "AllowTUDefaultConv", _kp.Config.AllowTUDefaultConv, false);

            // Only the UchetSpace.All setting is stored; any other setting is written as false.
            iniHiLink.WriteValue(MainSection, "DefRangeUchot", _kp.Accounting.UchetSpace == UchetSpace.All, false);

            iniHiLink.WriteValue(MainSection, "SmartSyncRCH", _kp.SOEV.SmartSyncRCH, false);

            // Ten fixed slots under the keys 0Addr to 9Addr. The reader reads the same ten keys,
            // and SetKpModelFromLinkHiLinkIni copies them back by index.
            for (var j = 0; j < 10; j++)
            {
                iniHiLink.WriteValue(MainSection, j + "Addr", _kp.Addr[j], 0);
            }

            iniHiLink.WriteValue(MainSection, "Timemon", _kp.Log.Timemon, false);

            iniHiLink.WriteValue(MainSection, "LogDefAddr", _kp.Log.LogDefAddr, false);

            if (_kp.IsCPControllerType(out var cp2))
            {
                // The CP controller's subblock devices, the same set that MaskDozedCurr later
                // reads the mask back into.
                var subbloks = cp2.Agents<AgentModule>().Select(sub => sub.Device).ToArray();
                // With no subblocks the key is absent, and the reader then treats every bit as
                // set.
                if (subbloks.Any())
                {
                    uint maskAll = 0;

                    // The mask is packed most-significant group first, so the final 32-bit layout
                    // is TIT in bits 0-7, TS2 in 8-11, TS3 in 12-15, TU in 16-23 and TII2 in
                    // 24-31; MaskDozedCurr unpacks with the same offsets, so the order of these
                    // five lines must match the shifts used there.
                    maskAll = (maskAll * (1u << 8)) + GetMaskDozedCurr<SubblocTII2>(subbloks, 8);
                    maskAll = (maskAll * (1u << 8)) + GetMaskDozedCurr<SubblocTU>(subbloks, 8);
                    // TS2 and TS3 shift by only 4 bits each, but GetMaskDozedCurr returns a full
                    // byte; bits 4-7 stay zero here only because it is called with bits = 4.
                    maskAll = (maskAll * (1u << 4)) + GetMaskDozedCurr<SubblocTS3>(subbloks, 4);
                    maskAll = (maskAll * (1u << 4)) + GetMaskDozedCurr<SubblocTS2>(subbloks, 4);
                    // Final packing step. Example: with only TII2 address 1, TS2 address 1 and TIT
                    // addresses 1 and 3 allowed, maskAll goes 1, 256, 4096, 65537, and here
                    // becomes 65537 * 256 + 5 = 0x01000105.
                    maskAll = (maskAll * (1u << 8)) + GetMaskDozedCurr<SubblocTIT>(subbloks, 8);

                    iniHiLink.WriteValue(MainSection, "MaskDozedCurr", maskAll, uint.MaxValue);
                }

                // HashTITMode, ARK2Forever and DataProc are CP-only. The reader applies the first
                // two only when the controller is a ControllerCP2.
                iniHiLink.WriteValue(MainSection, "HashTITMode", cp2.HashTITMode, 0);

                iniHiLink.WriteValue(MainSection, "ARK2Forever", cp2.ARK2Forever, false);

                // DataProc mirrors TM_prdata on CP controllers. Non-CP controllers always get
                // true.
                iniHiLink.WriteValue(MainSection, "DataProc", cp2.TM_prdata, false);
            }
            else
            {
                iniHiLink.WriteValue(MainSection, "DataProc", true);

                if (_kp.IsMPControllerType())
                {
                    var mpModel = _kp as ControllerMP04;

                    // MP controllers store the TU hold time with default 1000, and the reader
                    // copies it back only for MP controllers.
                    iniHiLink.WriteValue(MainSection, "TUHoldTime", mpModel.TU_HoldTime, 1000);
                }
            }

            // Channels are written in the same ascending order as in the older layout.
            // MakeHiLinkIniSection writes the shared keys before the keys below.
            foreach (var chm in _kp.Channels.Centers.OrderBy(ch => ch.NumberSection))
            {
                var sectionHiLink = MakeHiLinkIniSection(chm);

                var chm104 = chm as ChannelPU_104;
                var chm101 = chm as ChannelPU_101;
                var type = chm.TypeServer;

                // A reserve gets only its base section number. When the key is missing, the reader
                // uses the section's own number, which makes the channel a main channel.
                if (chm.IsReserve)
                {
                    iniHiLink.WriteValue(sectionHiLink, "BaseChannel", chm.BaseNumberChannel);
                }
                else
                {
                    // A channel counts as master unless its IEC subtype is 1. Only section 0 of a
                    // non-master channel gets true as the default, so a value equal to the default
                    // is not written.
                    var master = (chm104 == null || chm104.LogicalSubtype != 1) && (chm101 == null || chm101.LogicalSubtype != 1);

                    // Example: section 3 with subtype 1 writes no Q keys, because false equals its
                    // default and the reader also defaults to false for a nonzero section. Section
                    // 0 with subtype 1 writes false explicitly.
                    var backTimestamp = chm.NumberSection == 0 && !master;

                    iniHiLink.WriteValue(sectionHiLink, "QE0", master, backTimestamp);
                    iniHiLink.WriteValue(sectionHiLink, "QE1", master, backTimestamp);
                    iniHiLink.WriteValue(sectionHiLink, "QM0", master, backTimestamp);

                    // RDU channels never query QM1. In section 0 the default is forced to true, so
                    // false is always written out explicitly.
                    if (type == TypeServer.RDU)
                    {
                        master = false;

                        if (chm.NumberSection == 0)
                        {
                            backTimestamp = true;
                        }
                    }

                    iniHiLink.WriteValue(sectionHiLink, "QM1", master, backTimestamp);
                }

                // Permissions written without a default always appear in the file.
                iniHiLink.WriteValue(sectionHiLink, "PermitClockSync", chm.PermitClockSync);
                iniHiLink.WriteValue(sectionHiLink, "PermitCmdTU", chm.PermitCmdTU);
                // The clear permissions follow the TU command permission. On read they are OR-ed
                // back into PermitCmdTU.
                iniHiLink.WriteValue(sectionHiLink, "PermitClearE", chm.PermitCmdTU, true);
                iniHiLink.WriteValue(sectionHiLink, "PermitClearM", chm.PermitCmdTU, true);
                // The query permissions are always written as true. On read they are OR-ed into
                // PermitQuery, so a read never turns query access off.
                iniHiLink.WriteValue(sectionHiLink, "PermitCurrE", true, true);
                iniHiLink.WriteValue(sectionHiLink, "PermitBuffE", true, true);
                iniHiLink.WriteValue(sectionHiLink, "PermitCurrM", true, true);
                iniHiLink.WriteValue(sectionHiLink, "PermitBuffM", true, true);
                iniHiLink.WriteValue(sectionHiLink, "PermitArchR", true, true);
                iniHiLink.WriteValue(sectionHiLink, "PermitSetting", chm.PermitSetting);
                iniHiLink.WriteValue(sectionHiLink, "PermitFileT", true);
                // Both file-access keys follow PermitConfig, and the reader ORs them back into
                // PermitConfig. PermitFileT above is always true and is never copied into the
                // model.
                iniHiLink.WriteValue(sectionHiLink, "PermitFileR", chm.PermitConfig);
                iniHiLink.WriteValue(sectionHiLink, "PermitFileSetting", chm.PermitConfig);
                iniHiLink.WriteValue(sectionHiLink, "PermitSystem", chm.PermitSystem);

                // Per-protocol IEC keys. The 104 and 101 branches differ only in the
                // IECObjAddrSize default and in the IVKE override for 101.
                if (chm104 != null)
                {
                    // In the newer layout EDT uses this key with default 0, unlike EnableEDT in
                    // the older layout.
                    iniHiLink.WriteValue(sectionHiLink, "EDT", chm104.EDTProp, 0);
                    iniHiLink.WriteValue(sectionHiLink, "CP24", chm104.CP24, false);
                    iniHiLink.WriteValue(sectionHiLink, "IECObjAddrSize", chm104.IECObjAddrSizeProp, 3);
                    // The file stores the opposite of ClearBufferData, which is read back as
                    // !DontClearIC.
                    iniHiLink.WriteValue(sectionHiLink, "DontClearIC", !chm104.ClearBufferData, false);
                    // NoNegativeCS carries the model's AllwaysAckSync flag under a different name.
                    iniHiLink.WriteValue(sectionHiLink, "NoNegativeCS", chm.AllwaysAckSync, false);
                    iniHiLink.WriteValue(sectionHiLink, "IECTitSVA", chm104.IECTitSVA, false);
                    iniHiLink.WriteValue(sectionHiLink, "IECPrioPolicy", chm104.IECPrioPolicy, false);
                    iniHiLink.WriteValue(sectionHiLink, "MinCycCycle", chm104.MinCycCycleProp, 0);
                    iniHiLink.WriteValue(sectionHiLink, "IECGOSTCOTs", chm104.IECGOSTCOTs, false);
                    iniHiLink.WriteValue(sectionHiLink, "BkScanCOT", chm104.BkScanCot, 2);
                }
                else if (chm101 != null)
                {
                    iniHiLink.WriteValue(sectionHiLink, "EDT", chm101.EDTProp, 0);
                    iniHiLink.WriteValue(sectionHiLink, "CP24", chm101.CP24, false);
                    iniHiLink.WriteValue(sectionHiLink, "IECObjAddrSize", chm101.IECObjAddrSizeProp, 2);
                    iniHiLink.WriteValue(sectionHiLink, "DontClearIC", !chm101.ClearBufferData, false);
                    iniHiLink.WriteValue(sectionHiLink, "NoNegativeCS", chm.AllwaysAckSync, false);
                    iniHiLink.WriteValue(sectionHiLink, "IECTitSVA", chm101.IECTitSVA, false);
                    iniHiLink.WriteValue(sectionHiLink, "IECPrioPolicy", chm101.IECPrioPolicy, false);
                    iniHiLink.WriteValue(sectionHiLink, "MinCycCycle", chm101.MinCycCycleProp, 0);
                    iniHiLink.WriteValue(sectionHiLink, "IECGOSTCOTs", chm101.IECGOSTCOTs, false);
                    iniHiLink.WriteValue(sectionHiLink, "BkScanCOT", chm101.BkScanCot, 2);
                    // Non-IVK 101 channels get IVKE 0 in their section, after MakeHiLinkIniSection
                    // has already written the channel's own IVKE value there.
                    if (type is not (TypeServer.IVK or TypeServer.IVK2))
                        iniHiLink.WriteValue(sectionHiLink, "IVKE", 0);
                }
                else
                {
                    var chmMO = chm as ChannelPU_OM;

                    if (chmMO != null)
                    {
                        // The file stores the opposite of NotifyDataQueue with default true. A
                        // channel that notifies therefore gets false written, and a missing key
                        // reads back as no notification.
                        iniHiLink.WriteValue(sectionHiLink, "NoQueueInfo", !chmMO.NotifyDataQueue, true);
                    }
                }

                // Non-IVK servers get fixed diagnostic values instead of the channel's MonState,
                // GiveState, CurrStat and DiagChannels settings.
                if (type != TypeServer.IVK)
                {
                    iniHiLink.WriteValue(sectionHiLink, "DiagChannelsPeriod", 0);
                    iniHiLink.WriteValue(sectionHiLink, "CurrStat", 0);
                    iniHiLink.WriteValue(sectionHiLink, "NoRunInfo", true);

                    if (_kp.IsCPControllerType())
                    {
                        iniHiLink.WriteValue(sectionHiLink, "SkipVer", true);
                        iniHiLink.WriteValue(sectionHiLink, "ApplyKf", true);
                    }
                }
                else
                {
                    // IVK channels carry their own state and diagnostic settings, which the reader
                    // copies back on newer software.
                    iniHiLink.WriteValue(sectionHiLink, "MonState", chm.MonState, false);
                    iniHiLink.WriteValue(sectionHiLink, "GiveState", chm.GiveState, false);
                    iniHiLink.WriteValue(sectionHiLink, "CurrStat", chm.CurrStat, 2);
                    iniHiLink.WriteValue(sectionHiLink, "DiagChannelsPeriod", chm.DiagChannels, 0);
                }

                // Stored inverted; the reader sets NotifyAbsentTime to !NoReqTime.
                iniHiLink.WriteValue(sectionHiLink, "NoReqTime", !chm.NotifyAbsentTime, false);
                iniHiLink.WriteValue(sectionHiLink, "Numero137Buffs", chm.Numero137Buffs, 256);
                iniHiLink.WriteValue(sectionHiLink, "ReportTU", chm.ReportTU, false);
            }

            // Saves the filled hilink.ini. FromModel adds the returned path as the last entry of
            // its list.
            iniHiLink.SaveFile();
            return "/TM/hilink.ini";
        }

        /// <summary>
        /// Stamps the written file with a program version in a section of its own. A null wrapper
        /// is ignored.
        /// </summary>
        private void AddServiceInfo(IniWrapper iniFile)
        {
            if (iniFile == null)
                return;

            iniFile.WriteValue("Melnoro", "Version", KP_ConfigurationSourceExtension.GetMelnoroVersion());
        }

        private void LoadLinkIniSectionForModem(IniWrapper linkIniFile, int ch)
        {
            var section = ch.ToString(CultureInfo.InvariantCulture);

            // The value read here is discarded.
            linkIniFile.ReadValue(section, "Modem", 0);

            // An empty value means the channel has no modem command file, so nothing is added.
            var fileName = linkIniFile.ReadValue(section, "ModemCommandFile", string.Empty);
            if (fileName != string.Empty)
                FilesModems.Add(ExtensionsPath.CombineUnix("/TM", fileName));
        }

        /// <summary>
        /// Starts a new link.ini wrapper, writes the main and LogCutting keys, and returns the
        /// wrapper. The caller keeps it in iniLink for the section writers.
        /// </summary>
        private IniWrapper MakeLinkIniMain(ChannelKP[] channelsLink, out int numeroChannels)
        {
            iniLink = new IniWrapper(ExtensionsPath.CombineWin(_dir, "/TM/link.ini"));
            // The channel count is the highest used section number plus one, not the number of
            // channels, so gaps are counted too. For example, sections 0, 2 and 5 give 6. The
            // result is capped at MaxChannels and is 0 when there are no channels.
            numeroChannels = channelsLink.Any() ? Math.Min(MaxChannels, channelsLink.Max(ch => ch.NumberSection) + 1) : 0;
            iniLink.WriteValue(MainSection, "NumeroChannels", numeroChannels);
            // Controller name. The reader keeps the current model name when this value is blank.
            iniLink.WriteValue(MainSection, "Name", _kp.Name);
            // The controller address is stored as CommonAddress, which the reader also uses as the
            // default Address of each section.
            iniLink.WriteValue(MainSection, "CommonAddress", _kp.DeviceAddress);

            // An empty GUID is left out rather than written as zeros.
            if (_kp.GUID != Guid.Empty)
            {
                iniLink.WriteValue(MainSection, "GUID", _kp.GUID.ToString());
            }

            iniLink.WriteValue(MainSection, "UID", _kp.UID);
            // CP2_02 gets format version 2 and every other modification gets 1.
            iniLink.WriteValue(MainSection, "Versio", _kp.ModificationType == KP_Modif.CP2_02 ? 2 : 1);

            // Stored as 1 or 0, with 0 as the default.
            iniLink.WriteValue(MainSection, "RemoteControlKeyEnabled", _kp.RemoteControlKey.ToInt(), 0);

            // The model stores the log size in kilobytes while the file stores bytes; for example,
            // MaxSize 4 is written as 4096. The reverse in MakeUpChannelKPfromLinkIni divides by
            // 1024 with truncation.
            iniLink.WriteValue(LogSection, "CutLength", _kp.Log.MaxSize * 1024, 1000);
            // A zero or negative cut period is written as DisableCutting instead of a period;
            // LoadLinkIniMain maps DisableCutting back to period 0.
            if (_kp.Log.CutPeriod <= 0)
            {
                iniLink.WriteValue(LogSection, "DisableCutting", 1);
            }
            else
            {
                iniLink.WriteValue(LogSection, "CutPeriod", _kp.Log.CutPeriod, 60);
            }

            return iniLink;
        }

        /// <summary>
        /// Writes one numbered link.ini section for any kind of channel and returns its name. The
        /// type checks run independently: PU keys, then serial keys for ChannelPU_RS, then at most
        /// one of the OM, 101, 104 or subblock branches.
        /// </summary>
        private string MakeLinkIniSection(ChannelKP channelKp)
        {
            var sectionLink = channelKp.NumberSection.ToString(CultureInfo.InvariantCulture);

            if (channelKp is ChannelPU chpu)
            {
                iniLink.WriteValue(sectionLink, "UID", chpu.UID);
                if (chpu.TypeChannel == ProtocolChannelCommon.None)
                {
                    chpu.TypeServer = TypeServer.IVK;
                }

                // The server type is written under the key RDU as an integer. The reader stores it
                // in Channel.TypeServer and casts it back when applying.
                iniLink.WriteValue(sectionLink, "RDU", (int)chpu.TypeServer, 0);
                iniLink.WriteValue(sectionLink, "Name", chpu.Name);
                if (!string.IsNullOrWhiteSpace(chpu.Description))
                    iniLink.WriteValue(sectionLink, "Note", chpu.Description);
                iniLink.WriteValue(sectionLink, "DevName", chpu.NameSelectInterface);
                // The ASDU address defaults to 1 when unset. On read, a missing key falls back to
                // CommonAddress instead.
                iniLink.WriteValue(sectionLink, "Address", chpu.ASDUProperty.Get(1));
                // -1 is the default on both the write and the read side.
                iniLink.WriteValue(sectionLink, "RemoteControlPUType", chpu.RemoteControlPUType, -1);
            }

            if (channelKp is ChannelPU_RS chrs)
            {
                var port = chrs.SelectInterface;

                // LogicalType follows the channel's protocol; IEC104 channels below write their
                // own constant instead.
                iniLink.WriteValue(sectionLink, "LogicalType", (int)chrs.TypeChannel);
                iniLink.WriteValue(sectionLink, "BaudRate", chrs.Baudrate, 9600);
                // IEC101 defaults to even parity and everything else to none, matching the
                // reader's defaults.
                iniLink.WriteValue(sectionLink, "Parity", chrs.Parity, chrs.TypeChannel == ProtocolChannelCommon.IEC101 ? "E" : "N");
                // The three hardware flags come from the port and the controller modification, not
                // from the model, so the reader does not load them.
                iniLink.WriteValue(sectionLink, "HFlow", RelPortTypeHFlow(port));
                iniLink.WriteValue(sectionLink, "HardType", RelPortTypeHardType(port));
                iniLink.WriteValue(sectionLink, "Tx485Activity", RelPortTypeTx485Activity(port));
                iniLink.WriteValue(sectionLink, "SuicideTimeoutBefore", chrs.SuicideTimeoutBefore, 16);
                iniLink.WriteValue(sectionLink, "SuicideTimeoutAfter", chrs.SuicideTimeoutAfter, 16);
                // The frame size defaults are 230 for IEC101 and 200 otherwise, the same defaults
                // the reader uses.
                iniLink.WriteValue(sectionLink, "MaxFrameSize", chrs.MaxFrameSize, chrs.TypeChannel == ProtocolChannelCommon.IEC101 ? 230 : 200);
                iniLink.WriteValue(sectionLink, "Modem", chrs.ModemTypeProperty.GetValueController(), "0");
            }

            var chmRsMO = channelKp as ChannelPU_OM;
            if (chmRsMO != null)
            {
                // OM-only window and squeeze keys. The reader reads them for both no-protocol and
                // IEC101 sections but applies them only to OM channels.
                iniLink.WriteValue(sectionLink, "WinSize", chmRsMO.WinSize, 7);
                iniLink.WriteValue(sectionLink, "TypeSt", chmRsMO.TypeStationProp, 0);
                iniLink.WriteValue(sectionLink, "EnableSqueeze", chmRsMO.EnableSqueeze, false);
                iniLink.WriteValue(sectionLink, "SqueezeLength", chmRsMO.SqueezeLength, 80u);
                iniLink.WriteValue(sectionLink, "MaxMessageSize", chmRsMO.MaxMessageSize, 4095u);
            }
            else
            {
                var channel101 = channelKp as ChannelPU_101;
                if (channel101 != null)
                {
                    // K and W are left out when zero or less, and the reader then uses 12 and 8,
                    // so a zero in the model comes back as 12 or 8.
                    if (channel101.MaximumTransmitedK > 0)
                        iniLink.WriteValue(sectionLink, "K", channel101.MaximumTransmitedK);

                    if (channel101.MaximumAcceptedW > 0)
                        iniLink.WriteValue(sectionLink, "W", channel101.MaximumAcceptedW);

                    iniLink.WriteValue(sectionLink, "IECAckFormat", channel101.IECAckFormatProp, 0);
                }
                else
                {
                    var channel104 = channelKp as ChannelPU_104;
                    if (channel104 != null)
                    {
                        // The logical type is written as the IEC104 constant rather than read from
                        // the model.
                        iniLink.WriteValue(sectionLink, "LogicalType", (int)ProtocolChannelCommon.IEC104);

                        // The first address goes under ClientIP, and each extra address is added
                        // as a repeated ClientIP key. The reader gets the first one with ReadValue
                        // and the repeats through DublicateFields.
                        iniLink.WriteValue(sectionLink, "ClientIP", channel104.Host, string.Empty);

                        // An extra address is skipped when it is blank, equals DefaultHost, or
                        // equals Host. The reader applies the same three tests.
                        var hostAdd1 = channel104.Host2.Get<string>(null);
                        if (!string.IsNullOrWhiteSpace(hostAdd1)
                            && hostAdd1 != DefaultHost && hostAdd1 != channel104.Host.Get<string>(null))
                            iniLink.WriteMoreValue(sectionLink, "ClientIP", hostAdd1, string.Empty);

                        var hostAdd2 = channel104.Host3.Get<string>(null);
                        if (!string.IsNullOrWhiteSpace(hostAdd2)
                            && hostAdd2 != DefaultHost && hostAdd2 != channel104.Host.Get<string>(null))
                            iniLink.WriteMoreValue(sectionLink, "ClientIP", hostAdd2, string.Empty);

                        var hostAdd3 = channel104.Host4.Get<string>(null);
                        if (!string.IsNullOrWhiteSpace(hostAdd3)
                            && hostAdd3 != DefaultHost && hostAdd3 != channel104.Host.Get<string>(null))
                            iniLink.WriteMoreValue(sectionLink, "ClientIP", hostAdd3, string.Empty);

                        // Same positive-only rule as for the IEC101 K and W keys.
                        if (channel104.MaximumTransmitedK > 0)
                            iniLink.WriteValue(sectionLink, "K", channel104.MaximumTransmitedK);

                        if (channel104.MaximumAcceptedW > 0)
                            iniLink.WriteValue(sectionLink, "W", channel104.MaximumAcceptedW);

                        // Timeouts are kept in seconds in the model and written in milliseconds.
                        // On read they are divided by 1000 with truncation, so 1500 ms comes back
                        // as 1 s.
                        if (channel104.TimeoutT0 > 0)
                            iniLink.WriteValue(sectionLink, "T0", channel104.TimeoutT0 * 1000);

                        if (channel104.TimeoutT1 > 0)
                            iniLink.WriteValue(sectionLink, "T1", channel104.TimeoutT1 * 1000);

                        if (channel104.TimeoutT2 > 0)
                        {
                            // T2 must stay below T1. When the configured T2 is not smaller, it is
                            // replaced by two thirds of T1 in milliseconds; for example, T1 = 15 s
                            // gives T2 = 10000 ms.
                            if (channel104.TimeoutT2 >= channel104.TimeoutT1)
                                iniLink.WriteValue(sectionLink, "T2", channel104.TimeoutT1 * 1000 * 2 / 3);
                            else
                                iniLink.WriteValue(sectionLink, "T2", channel104.TimeoutT2 * 1000);
                        }

                        if (channel104.TimeoutT3 > 0)
                            iniLink.WriteValue(sectionLink, "T3", channel104.TimeoutT3 * 1000);
                    }
                    else
                    {
                        // Subblock sections are written only on CP controllers. On other
                        // controllers the section number still counts as used, so LinkIniFinish
                        // adds no Free placeholder for it.
                        var subblocs = channelKp as ChannelSubblocs;
                        if (subblocs != null && _kp.IsCPControllerType())
                        {
                            iniLink.WriteValue(sectionLink, "UID", subblocs.UID);
                            iniLink.WriteValue(sectionLink, "LogicalType", (int)ProtocolChannelCommon.Subblock);

                            iniLink.WriteValue(sectionLink, "DevName", subblocs.DevName);
                        }
                    }
                }
            }

            return sectionLink;
        }

        /// <summary>
        /// Fills every unused section number below numeroChannels with a placeholder channel, so
        /// the file has no gaps. For example, with sections 0 and 2 used and numeroChannels 3,
        /// section 1 becomes "Free" on /dev/null with LogicalType -1. LoadLinkIniSection later
        /// discards that section because LogicalType -1 is below 0.
        /// </summary>
        private string LinkIniFinish(int numeroChannels, ICollection<int> usedChannels)
        {
            for (var ch = 0; ch < numeroChannels; ch++)
            {
                if (usedChannels.Contains(ch))
                    continue;

                var section = ch.ToString(CultureInfo.InvariantCulture);

                iniLink.WriteValue(section, "Name", "Free");
                iniLink.WriteValue(section, "DevName", "/dev/null");
                iniLink.WriteValue(section, "LogicalType", -1);
            }

            // The NTP section is written only while NTP is active. On read, the presence of the
            // section alone turns ActiveNTP on.
            if (_kp.SOEV.ActiveNTP)
            {
                iniLink.WriteValue(SectionNTP, "ServerNTP", _kp.SOEV.NTPServer);
                // Period and time zone are written without defaults, and the reader falls back to
                // 600 and 0 when they are missing.
                iniLink.WriteValue(SectionNTP, "Interval", _kp.SOEV.PeriodSyncNTP);
                iniLink.WriteValue(SectionNTP, "TimeZone", _kp.SOEV.NTPTimezone);
                // Accuracy is stored in seconds in the model and in milliseconds in the file. On
                // read it is divided by 1000 with integer truncation.
                iniLink.WriteValue(SectionNTP, "Accuracy", _kp.SOEV.NTPAccuracy * 1000);
                iniLink.WriteValue(SectionNTP, "LogSize", _kp.Log.NTPLogSize, 0);
            }

            // Saves link.ini once every section, placeholder and NTP key has been added. The
            // returned path goes into the caller's file list.
            iniLink.SaveFile();

            return "/TM/link.ini";
        }

        /// <summary>
        /// Writes link.ini in the older layout, where every channel kind, radio clocks included,
        /// gets a numbered section. It returns the link.ini path together with any modem command
        /// file paths.
        /// </summary>
        private IEnumerable<string> MakeLinkIniOS(out int numeroChannels)
        {
            var modemTuneFiles = new HashSet<string>();

            // All channels are taken, not only PU channels, so subblocks and radio clocks also get
            // sections and count toward NumeroChannels.
            var chms = _kp.Channels.ChannelsTotal.ToArray();

            iniLink = MakeLinkIniMain(chms, out numeroChannels);

            AddServiceInfo(iniLink);

            // Section numbers written so far, so that LinkIniFinish fills only the gaps.
            var usedChannels = new List<int>();
            foreach (var ch in chms.OrderBy(ch => ch.NumberSection))
            {
                usedChannels.Add(ch.NumberSection);

                var section = MakeLinkIniSection(ch);
                var chPU = ch as ChannelPU;
                if (chPU != null)
                {
                    // For older software, bit 7 holds modem logs and bit 5 holds the
                    // controller-wide manager log. Channel logs set the pattern 5 | 8 (bits 0, 2
                    // and 3), and bit 4 holds message logs. The reader treats any of bits 0, 1, 2
                    // or 3 as the channel flag.
                    var type = 0;
                    if (chPU.LogsModem.Get(false))
                        type |= 1 << 7;
                    if (chPU.LogsChannel.Get(false))
                        type |= 5 | 8;
                    if (_kp.Log.Manager)
                        type |= 1 << 5;
                    if (chPU.LogsMessage.Get(false))
                        type |= 1 << 4;

                    // Example: channel and modem logs give 8 | 5 | 128 = 141; adding the manager
                    // log gives 173.
                    iniLink.WriteValue(section, "Logs", type, 0);

                    // Only reserves get ChannelSubst. Without it, the reader treats the section as
                    // its own base.
                    if (chPU.IsReserve)
                        iniLink.WriteValue(section, "ChannelSubst", chPU.BaseNumberChannel);

                    var chRs = chPU as ChannelPU_RS;
                    if (chRs != null)
                    {
                        var modif = chRs.Modem;
                        // A channel counts as a modem channel only when it has a modem object and
                        // a modem type other than NoModem.
                        if (modif != null && chRs.ModemType != ModemType.NoModem)
                        {
                            modemTuneFiles.Add(LinkIniModem(_dir, chRs, section));

                            // KgAmBp is the older key for the three-wire modem setting, which the
                            // reader maps to ThreeWiredModem in the older layout.
                            iniLink.WriteValue(section, "KgAmBp", modif.ThreeWiredModem, 0);
                        }
                        else
                        {
                            // Without a modem, the RTS pause comes from the port rules. With a
                            // modem, LinkIniModem writes the modem's own RTSPause instead.
                            iniLink.WriteValue(section, "RTSPause", RelPortTypeRtsPause(chRs.SelectInterface));
                        }

                        var chMO = chRs as ChannelPU_OM;
                        // Written only for OM stations with a nonzero station type.
                        if (chMO != null && chMO.TypeStation != 0)
                        {
                            iniLink.WriteValue(section, "PrimaryTaskName", chMO.PrimaryTaskNameProp.GetValueController(), "valnevia/tm");
                        }
                    }
                }
            }

            modemTuneFiles.Add(LinkIniFinish(numeroChannels, usedChannels));
            return modemTuneFiles;
        }

        /// <summary>
        /// Writes the modem keys into one link.ini section, saves the command list to the command
        /// file named in the modem settings, and returns that file's /TM path for the caller's
        /// list.
        /// </summary>
        private string LinkIniModem(string dir, ChannelPU_RS chRs, string section)
        {
            var modif = chRs.Modem;
            // An empty file name still produces a command file path directly under /TM.
            var fileModif = modif.ModemCommandFile.Get(string.Empty);
            iniLink.WriteValue(section, "ModemCommandFile", fileModif, string.Empty);
            iniLink.WriteValue(section, "RTSPause", modif.RTSPause, 0);

            // The file is saved through a Windows-style path under dir, while the path returned is
            // the Unix-style /TM one.
            var iniModif = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM", fileModif));
            fileModif = ExtensionsPath.CombineUnix("/TM", fileModif);

            // Builds the command list for the channel's modem type from the modem's settings; the
            // next line saves it into the command file.
            var list = modif.GetCommandList(ModemCommandFile.SelectModem, chRs.ModemType);
            iniModif.SaveModemCommandFile(list);
            return fileModif;
        }

        /// <summary>
        /// Writes link.ini in the newer layout. Radio clocks go to the named RadioClock section
        /// instead of a numbered one, MP controllers get hot reserve and watchdog keys, and modem
        /// channels get reset keys. A radio clock numbered at or above MaxChannels is renumbered
        /// first.
        /// </summary>
        protected IEnumerable<string> MakeLinkIniNS()
        {
            var modemTuneFiles = new HashSet<string>();

            var chms = _kp.Channels.ChannelsTotal.ToArray();
            // Channel set used only for the section count. It differs from chms only when the
            // radio clock cannot be placed below MaxChannels.
            var chmsLink = chms;

            //Нужно исключить возможность перезаписи каналов и "перекрестного" в настройках регионального канала.

            //Сначала проверяется был ли назначен РЧ стандартный момер по настройкам из ini.
            var chRch = chms.FirstOrDefault(ch => ch is ChannelRCH);

            // The radio clock channel has its own named section, but it still takes a section
            // number. If it sits at or above MaxChannels, for example after loading a file meant
            // for a controller with more channels, it is moved to the first free slot below
            // MaxChannels.
            if (chRch?.NumberSection >= MaxChannels)
            {
                //Мы могли допустить загрузку файла ini на КП с большими являющимися для него лишними каналами.
                var sectionFirst = GetFirstFreeNumberSection(_kp);

                // When no slot is free, the radio clock is parked at MaxChannels and left out of
                // the channel count, so NumeroChannels is not raised past the limit.
                if (sectionFirst <= -1 || sectionFirst >= MaxChannels)
                {
                    //Такая ситуация может возникнуть если большие каналы занимают все возможные слоты.
                    //Устанавливаем РЧ по умолчанию.
                    chRch.NumberSection = MaxChannels;
                    //Исключаем РЧ из списка валидных каналов КП при построении ini.
                    chmsLink = chms.Where(ch => !(ch is ChannelRCH)).ToArray();
                }
                else
                {
                    //Устанавливаем РЧ в свободный слот, в котором могли при работе с файлом быть "большие" каналы.
                    chRch.NumberSection = sectionFirst;
                }
            }

            // The count comes from chmsLink, so a parked radio clock does not raise
            // NumeroChannels, while a renumbered one counts at its new slot.
            iniLink = MakeLinkIniMain(chmsLink, out var numeroChannels);

            AddServiceInfo(iniLink);

            if (_kp.IsMPControllerType())
            {
                // Hot reserve is written only for MP controllers, although LoadLinkIniMain reads
                // it on any controller with newer software.
                iniLink.WriteValue(MainSection, "HotReserve", _kp.HotReserveActive);
                // The watchdog flag has its own Watch section, which LoadFile reads back only for
                // MP controllers.
                iniLink.WriteValue("Watch", "NeedWDT", _kp.Config.NeedWDT);
            }

            // Radio clock channels are written only to the RadioClock section below and never to a
            // numbered section. They are still added to usedChannels, so LinkIniFinish does not
            // fill their number with a Free placeholder.
            var chmsFiltered = chms.Where(ch => !(ch is ChannelRCH));

            var usedChannels = new List<int>();
            foreach (var ch in chmsFiltered.OrderBy(ch => ch.NumberSection))
            {
                usedChannels.Add(ch.NumberSection);

                var section = MakeLinkIniSection(ch);

                if (ch is ChannelPU chPU)
                {
                    // The newer layout uses only bit 3 for channel logs and has no manager bit.
                    // For example, modem and message logs together give 0x90.
                    var type = 0;
                    if (chPU.LogsModem.Get(false))
                        type |= 1 << 7;
                    if (chPU.LogsChannel.Get(false))
                        type |= 1 << 3;
                    if (chPU.LogsMessage.Get(false))
                        type |= 1 << 4;

                    // Example: channel logs alone give 8, matching the bit 3 test in
                    // SetChannelModelFromLinkIni.
                    iniLink.WriteValue(section, "Logs", type, 0);

                    if (ch is ChannelPU_RS chRs)
                    {
                        var modif = chRs.Modem;
                        if (modif != null && chRs.ModemType != ModemType.NoModem)
                        {
                            modemTuneFiles.Add(LinkIniModem(_dir, chRs, section));

                            // Reset keys exist only in the newer layout. Their defaults 0, 10, 1
                            // and 1 match the reader's.
                            iniLink.WriteValue(section, "ThreeWiredModem", modif.ThreeWiredModem, 0);
                            iniLink.WriteValue(section, "ModemResetTimeout", modif.ModemResetTimeout, 0);
                            iniLink.WriteValue(section, "ModemResetPort", modif.ModemResetPort, 10);
                            iniLink.WriteValue(section, "ModemResetDuration", modif.ModemResetDuration, 1);
                            iniLink.WriteValue(section, "ModemResetActivity", modif.ModemResetActivity, 1);
                        }
                        else
                        {
                            iniLink.WriteValue(section, "RTSPause", RelPortTypeRtsPause(chRs.SelectInterface));
                        }

                        if (chRs is ChannelPU_OM chMO)
                        {
                            // Written without a default, so it always appears for OM stations with
                            // a nonzero station type.
                            if (chMO.TypeStation != 0)
                                iniLink.WriteValue(section, "PrimaryTaskName", chMO.PrimaryTaskNameProp.GetValueController());
                        }
                    }
                }
            }

            // Every radio clock writes into the same single RadioClock section, so if there are
            // several, the last one in section order wins.
            foreach (var chm in chms.Where(ch => ch is ChannelRCH).Select(ch => ch as ChannelRCH).OrderBy(ch => ch.NumberSection))
            {
                // The number is recorded so that no Free placeholder is written for the radio
                // clock's slot.
                usedChannels.Add(chm.NumberSection);

                var section = SectionRadioClock;

                iniLink.WriteValue(section, "UID", chm.UID);
                iniLink.WriteValue(section, "LogicalType", (int)ProtocolChannelCommon.Radiowatch);
                iniLink.WriteValue(section, "DevName", chm.NameSelectInterface);

                iniLink.WriteValue(section, "Baudrate", chm.Baudrate, -1);
                iniLink.WriteValue(section, "Parity", chm.Parity, "N");

                iniLink.WriteValue(section, "InitialZoneLong", chm.InitialZoneLong, 1200);
                // The model keeps the sync difference in a unit 1000 times finer than the file;
                // the default 50000 is written as 50, and the reader multiplies by 1000 again.
                iniLink.WriteValue(section, "SyncDifference", chm.SyncDifference.Get(50000) / 1000);
                iniLink.WriteValue(section, "SameSequence", chm.SameSequence, 60);
                // Written without a default; the reader falls back to 6 when the key is missing.
                iniLink.WriteValue(section, "TimeZone", chm.TimeZone.Get(7));
                // The log size is a controller-wide setting, so every radio clock writes the same
                // value.
                iniLink.WriteValue(section, "LogSize", _kp.Log.RadioClock, 0);
            }

            modemTuneFiles.Add(LinkIniFinish(numeroChannels, usedChannels));
            return modemTuneFiles;
        }

        //Переносятся только настройки из файла ini задействующие уже имеющиеся в памяти объекты.
        private void SetKpModelFromLinkHiLinkIni(Controller kp)
        {
            kp.DeviceAddress = CommonAddress;

            // A blank or missing name leaves the current model name in place.
            if (!string.IsNullOrWhiteSpace(NameSubstation))
                kp.Name = NameSubstation;

            kp.SOEV.TimeSyncEventDelta = TimeSyncEventDelta;
            kp.SOEV.WaitSyncTime = !TimelessAcquisition;
            kp.SOEV.Decline4BytedTime = HiLinkMainParams.Decline4BytedTime;

            kp.SOEV.SelfSyncBiasOn.Set(HiLinkMainParams.SelfSyncBiasOn);
            kp.SOEV.SelfSyncBiasOff.Set(HiLinkMainParams.SelfSyncBiasOff);

            kp.Config.WriteOffFileInterval = HiLinkMainParams.WriteOffFileInterval;

            if (kp is ControllerCP2 cp2)
            {
                cp2.EnableInnerTS = HiLinkMainParams.EnableInnerTS;
            }

            // Older software has only the main-section IVKE flag and none of the settings that
            // follow.
            if (!kp.IsNewQnxVersion14())
            {
                kp.EventsIVKE = HiLinkMainParams.IVKE;
                return;
            }

            if (kp.IsUSPDControllerType())
            {
                // These five keys are applied on every USPD controller, including the USPD601
                // variants whose files never contain them. Those controllers receive the reader's
                // defaults; for example, PeriodTemp 600 s becomes 10 minutes.
                kp.SOEV.PorogRegTemp.Set(HiLinkMainParams.PorogRegTemp);
                kp.SOEV.PeriodTemp.Set(HiLinkMainParams.PeriodTemp / 60);
                kp.SOEV.PeriodCorr.Set(HiLinkMainParams.PeriodCorr / 60);
                kp.SOEV.NumRecordTemp.Set(HiLinkMainParams.NumRecordTemp);
                kp.SOEV.MaxDiffTime.Set(HiLinkMainParams.MaxDiff);
            }

            kp.SOEV.SmartSyncRCH = HiLinkMainParams.SmartSyncRCH;

            kp.Config.TaskSendTimeout = HiLinkMainParams.TaskSendTimeout;
            // The loop is bounded by the CTSTS array length, which is 10.
            for (var i = 0; i < HiLinkMainParams.CTSTS.Count(); i++)
            {
                // Example: key 2CTSTS with value 3 makes input number 3 active. An index with no
                // matching input on the controller is skipped.
                var inputCTS = kp.InputsTS_CTS().FirstOrDefault(ts => ts.Number == i + 1);

                if (inputCTS != null)
                    inputCTS.Activity = HiLinkMainParams.CTSTS[i] > 0;
            }

            kp.Config.EnableAckQueue = HiLinkMainParams.EnableAckQueue;

            kp.CTSTSEnable = HiLinkMainParams.CTSTSEnable;
            // The period is copied only when the model exposes a CTSTSPeriod property.
            if (kp.Config.Properties.CTSTSPeriod != null)
                kp.Config.CTSTSPeriod = HiLinkMainParams.CTSTSPeriod;

            kp.Config.AllowTUDefaultConv = HiLinkMainParams.AllowTUDefaultConv;

            var j = 0;

            // This assumes kp.Addr has at least the 10 slots of HiLinkMainParams.Addr.
            foreach (var t in HiLinkMainParams.Addr)
            {
                kp.Addr[j++].Value = t;
            }

            kp.Log.Timemon = HiLinkMainParams.Timemon;

            kp.Log.LogDefAddr = HiLinkMainParams.LogDefAddr;

            if (kp is ControllerCP2 cp)
            {
                cp.HashTITMode.Set(HiLinkMainParams.HashTITMode);
                cp.ARK2Forever = HiLinkMainParams.ARK2Forever;
                cp.TM_prdata = HiLinkMainParams.TM_prdata;
            }
            else if (kp.IsMPControllerType())
            {
                (kp as ControllerMP04).TU_HoldTime = HiLinkMainParams.TUHoldTime;
            }
        }

        /// <summary>
        /// Builds a bitmask for one subblock type, where bit i means the subblock with
        /// DeviceAddress i + 1 allows current data. Missing addresses leave their bit clear; with
        /// duplicate addresses only the first subblock found counts.
        /// </summary>
        private byte GetMaskDozedCurr<T>(IEnumerable<Device> subbloks, int bits) where T : SubblocBase
        {
            var value = 0;
            // Only devices of type T are searched, so a TS2 and a TS3 subblock at the same address
            // do not affect each other's bits.
            var subs = subbloks.OfType<T>().ToArray();
            for (var i = 0; i < bits; i++)
            {
                var sub = subs.FirstOrDefault(d => d.DeviceAddress == i + 1);
                var allow = sub != null && sub.AllowCurrentData;

                if (allow)
                    BitOperations.UpdateMaskByValue(ref value, i, allow);
            }

            // The cast to byte keeps only the low 8 bits, so bits must not exceed 8.
            return (byte)value;
        }

        /// <summary>
        /// This is the inverse of GetMaskDozedCurr: bit i of mask sets AllowCurrentData on the
        /// subblock with DeviceAddress i + 1. Only the low bits positions are read, so callers pass
        /// the mask already shifted down to this group. Absent addresses are skipped.
        /// </summary>
        private void SetMaskDozedCurr<T>(IEnumerable<Device> subbloks, uint mask, int bits) where T : SubblocBase
        {
            var subs = subbloks.OfType<T>().ToArray();
            // Addresses above bits are never reached; for example, a TS2 subblock at address 5
            // keeps its current flag.
            for (var i = 0; i < bits; i++)
            {
                var sub = subs.FirstOrDefault(d => d.DeviceAddress == i + 1);
                if (sub != null)
                {
                    sub.AllowCurrentData = BitOperations.GetBitValueByIndex(mask, i);
                }
            }
        }

        //Проверяем возможность задания имени без переопределения номеров section
        //Bозвращает является ли занятым номер
        private bool PushSectionNum(Controller kp, int numberSection)
        {
            // Stays -1 when no channel holds the number or when no free slot exists below
            // MaxChannels.
            var chmPushed = -1;
            var channels = kp.Channels.ChannelsTotal.ToArray();
            // Example: with channels in sections 0, 1 and 3, pushing 1 moves the channel from
            // section 1 to section 2.
            foreach (var channel in channels)
            {
                if (numberSection == channel.NumberSection)
                {
                    for (var numSection = 0; numSection < MaxChannels; numSection++)
                    {
                        // The array holds the live channel objects, so this check sees section
                        // numbers already changed during the call.
                        if (channels.All(channelKp => channelKp.NumberSection != numSection))
                        {
                            chmPushed = numSection;
                            channel.NumberSection = numSection;
                            break;
                        }
                    }
                    break;
                }
            }

            // Reserves based on the pushed number are pointed at the channel's new section.
            foreach (var pu in channels.OfType<ChannelPU>())
            {
                if (numberSection == pu.BaseNumberChannel)
                    pu.BaseNumberChannel = chmPushed;
            }

            // CreateChannelInModel ignores this result and uses the requested number either way.
            return chmPushed > -1;
        }

        /// <summary>
        /// Creates an empty model channel for a parsed record, either at the record's own section
        /// number or at the first free one. It returns null when the type is not supported here or
        /// no section is available. Settings are copied afterwards by SetChannelModelFromLinkIni.
        /// </summary>
        protected ChannelKP CreateChannelInModel(Controller kp, Channel chInLinkIni, bool isMainOnly = false)
        {
            int section;

            if (isMainOnly)
            {
                // The main channel from the file takes its recorded section number. Any model
                // channel already holding that number is moved aside first.
                PushSectionNum(kp, chInLinkIni.NumberSection);
                section = chInLinkIni.NumberSection;
            }
            else
            {
                section = GetFirstFreeNumberSection(kp);
            }

            // Only the free-section path can give -1, which happens when every number below
            // MaxChannels is taken.
            if (section <= -1)
            {
                return null;
            }

            ChannelPU result;

            switch (chInLinkIni.LogicalType)
            {
                case ProtocolChannelCommon.None:
                case ProtocolChannelCommon.IEC101:
                case ProtocolChannelCommon.IEC104:
                    // Reserves are skipped in the main-only pass because their base channel may
                    // not exist yet; the second pass creates them.
                    if (isMainOnly && chInLinkIni.IsReserve)
                        return null;

                    // Reserves get their base section number straight from the parsed record.
                    result = chInLinkIni.IsReserve
                        ? kp.Channels.CreateChannelReserve(chInLinkIni.LogicalType, section, chInLinkIni.BaseChannel)
                        : kp.Channels.CreateChannelMain(chInLinkIni.LogicalType, section);
                    break;

                case ProtocolChannelCommon.Subblock:
                    if (!kp.IsCPControllerType())
                        return null;

                    // Subblock and radio clock channels return right away, so they skip the
                    // interface assignment below.
                    return kp.Channels.CreateChannelSubbloks(section);

                case ProtocolChannelCommon.Radiowatch:
                    // Radio clock channels are created on any controller type.
                    return kp.Channels.CreateChannelRadiowatch(section);

                // Records of other logical types are not created, so they stay NoneInModel after
                // both passes.
                default:
                    return null;
            }

            // Only PU channels reach this line. A missing or /dev/null device name becomes
            // /dev/ser3.
            result.NameSelectInterface = CorrectInterface(chInLinkIni.SelectIterface);

            return result;
        }

        /// <summary>
        /// Returns the lowest section number below MaxChannels that no non-radio-clock channel
        /// uses, or -1. For example, with sections 0, 1 and 3 taken it returns 2.
        /// </summary>
        private int GetFirstFreeNumberSection(Controller kp)
        {
            // Radio clock channels are ignored here, so their section number can be given to
            // another channel.
            var chs = (from ch in kp.Channels.ChannelsTotal where !(ch is ChannelRCH) select ch).ToArray();
            for (var num = 0; num < MaxChannels; num++)
            {
                if (chs.All(channelKp => channelKp.NumberSection != num))
                {
                    return num;
                }
            }

            return -1;
        }

        /// <summary>
        /// Copies one parsed record into a model channel in stages: the settings both layouts
        /// share, then either the newer-layout hilink settings or the older-layout log and subtype
        /// settings. Each stage casts the model channel and is skipped when the cast fails. A
        /// record applied to a channel of another kind therefore changes only what the two kinds
        /// share.
        /// </summary>
        private void SetChannelModelFromLinkIni(ChannelKP chModel, Channel ch)
        {
            // UID is copied back from the model to the file entry. For newly created channels the
            // caller has already set the model UID from the file.
            chModel.NumberSection = ch.NumberSection;
            ch.UID = chModel.UID;

            if (ch.LogicalType == ProtocolChannelCommon.None || ch.LogicalType == ProtocolChannelCommon.IEC101 ||
                ch.LogicalType == ProtocolChannelCommon.IEC104)
            {
                var chPU = chModel as ChannelPU;
                if (chPU != null)
                {
                    // The address is the section's Address key, or CommonAddress when that key was
                    // missing.
                    chPU.ASDUProperty.Set(ch.Address);
                    // A record with no protocol type always becomes IVK. Otherwise the integer
                    // from the RDU key is cast to TypeServer.
                    chPU.TypeServer = ch.LogicalType == ProtocolChannelCommon.None ? TypeServer.IVK : (TypeServer)ch.TypeServer;

                    if (string.IsNullOrWhiteSpace(ch.Name))
                    {
                        // Unnamed channels get a name from the server type and the one-based
                        // section number; for example, an IVK channel in section 2 becomes ИВК_3.
                        chPU.Name = (chPU.TypeServer == TypeServer.IVK ? "ИВК_" : "РДУ_") + (ch.NumberSection + 1);
                    }
                    else
                    {
                        chPU.Name = ch.Name;
                    }

                    chPU.Description = ch.Description;
                    chPU.BaseNumberChannel = ch.BaseChannel;
                    chPU.RemoteControlPUType = ch.RemoteControlPUType;
                }

                // Serial settings apply to no-protocol and IEC101 records; IEC104 records take the
                // network branch below.
                if (ch.LogicalType == ProtocolChannelCommon.None || ch.LogicalType == ProtocolChannelCommon.IEC101)
                {
                    ChannelPU_RS chRs = chModel as ChannelPU_RS;
                    if (chRs != null)
                    {
                        chRs.NameSelectInterface = CorrectInterface(ch.SelectIterface);
                        chRs.Baudrate.Set(ch.Baudrate);
                        chRs.Parity.Set(ch.Parity);
                        chRs.SuicideTimeoutBefore.Set(ch.SuicideTimeoutBefore);
                        chRs.SuicideTimeoutAfter.Set(ch.SuicideTimeoutAfter);
                        chRs.MaxFrameSize.Set(ch.MaxFrameSize);

                        // The default Modem value of 0 also passes this check, so the modem type
                        // is taken from the command file name even when no file is set.
                        if (ch.Modem >= 0)
                        {
                            // The returned modem type decides whether a user-defined command file
                            // is read below.
                            var type = chRs.SetModemTypeFromModemCommandFile(ch.ModemCommandFile);
                            var modif = chRs.Modem;
                            if (modif != null)
                            {
                                if (type == ModemType.UserSet)
                                {
                                    // For a user-set modem, the Main section of the command file
                                    // under dir/TM is read, and each key is copied with the first
                                    // element of its stored tuple.
                                    var iniModem = new IniWrapper(ExtensionsPath.CombineWin(_dir, "/TM", ch.ModemCommandFile));
                                    iniModem.LoadFile();
                                    var dictionarySection = iniModem.GetSection(MainSection);
                                    var dictionary = new Dictionary<string, string>();
                                    foreach (var key in dictionarySection.Keys)
                                    {
                                        dictionary.Add(key, dictionarySection[key].Item1);
                                    }
                                    // Prepares the modem's command list for the user-set type
                                    // before the file values are merged into SelectModem; the
                                    // returned list is not used here.
                                    chRs.Modem.GetCommandList(ModemCommandFile.SelectModem, type);
                                    ModemCommandFile.ToListForUserSet(chRs.Modem.SelectModem, dictionary);
                                }
                                // The three-wire and RTS pause values are copied for every modem,
                                // whether user-set or not.
                                modif.ThreeWiredModem.Set(ch.ThreeWiredModem);
                                modif.RTSPause.Set(ch.RTSPause);
                            }
                        }
                    }

                    if (ch.LogicalType == ProtocolChannelCommon.None)
                    {
                        ChannelPU_OM chMO = chModel as ChannelPU_OM;
                        if (chMO != null)
                        {
                            chMO.PrimaryTaskNameProp.SetValueController(ch.PrimaryTaskName);
                            chMO.EnableSqueeze = ch.EnableSqueeze;
                            chMO.SqueezeLength.Set(ch.SqueezeLength);
                            chMO.WinSize.Set(ch.WinSize);
                            chMO.MaxMessageSize.Set(ch.MaxMessageSize);
                            chMO.TypeStationProp.Set(ch.TypeSt);
                        }
                    }
                    else if (ch.LogicalType == ProtocolChannelCommon.IEC101)
                    {
                        var cm = chModel as ChannelPU_101;

                        if (cm != null)
                        {
                            cm.MaximumAcceptedW = ch.MaximumAcceptedW;
                            cm.MaximumTransmitedK = ch.MaximumTransmitedK;

                            cm.IECAckFormatProp.Set(ch.IECAckFormat);

                            cm.TimestampCurr = !ch.HiLink.NoTimeStampCurr;

                            cm.ConfirmIC = ch.HiLink.ConfirmIC;
                            cm.ConfirmCS = ch.HiLink.ConfirmCS;
                            cm.TerminateIC = ch.HiLink.TerminateIC;
                            cm.FormEI = ch.HiLink.FormEI;

                            // The EDT value came from EnableEDT with default 1 in the older
                            // layout, and from EDT with default 0 in the newer one.
                            cm.EDTProp.Set(ch.HiLink.EDT);
                        }
                    }
                }
                else if (ch.LogicalType == ProtocolChannelCommon.IEC104)
                {
                    var cm = chModel as ChannelPU_104;

                    if (cm != null)
                    {
                        cm.Host.Set(ch.ClientIP1);
                        // Extra addresses pass the same blank, DefaultHost and duplicate-of-first
                        // tests as on read. A rejected address is stored as an empty string.
                        cm.Host2.Set(!string.IsNullOrWhiteSpace(ch.ClientIP2) && ch.ClientIP2 != DefaultHost
                                     && ch.ClientIP1 != ch.ClientIP2 ? ch.ClientIP2 : string.Empty);
                        cm.Host3.Set(!string.IsNullOrWhiteSpace(ch.ClientIP3) && ch.ClientIP3 != DefaultHost
                                     && ch.ClientIP1 != ch.ClientIP3 ? ch.ClientIP3 : string.Empty);
                        cm.Host4.Set(!string.IsNullOrWhiteSpace(ch.ClientIP4) && ch.ClientIP4 != DefaultHost
                                     && ch.ClientIP1 != ch.ClientIP4 ? ch.ClientIP4 : string.Empty);

                        // A non-Ethernet device name is replaced by the generic Ethernet
                        // interface.
                        if (ch.SelectIterface.StartsWith("/dev/eth"))
                        {
                            cm.NameSelectInterface = CorrectInterface(ch.SelectIterface, "/dev/eth1");
                        }
                        else
                        {
                            cm.SelectInterfaceProperty.Set(KP_Interface.Ethernet);
                        }

                        cm.MaximumAcceptedW = ch.MaximumAcceptedW;
                        cm.MaximumTransmitedK = ch.MaximumTransmitedK;
                        // Timeouts are already in seconds, because they were divided by 1000 when
                        // read.
                        cm.TimeoutT0 = ch.TimeoutT0;
                        cm.TimeoutT1 = ch.TimeoutT1;
                        cm.TimeoutT2 = ch.TimeoutT2;
                        cm.TimeoutT3 = ch.TimeoutT3;

                        cm.TimestampCurr = !ch.HiLink.NoTimeStampCurr;

                        cm.ConfirmIC = ch.HiLink.ConfirmIC;
                        cm.ConfirmCS = ch.HiLink.ConfirmCS;
                        cm.TerminateIC = ch.HiLink.TerminateIC;
                        cm.FormEI = ch.HiLink.FormEI;

                        cm.EDTProp.Set(ch.HiLink.EDT);
                    }
                }
            }

            // Newer software gets the full hilink settings. Older software gets only the time
            // zone, log flags and subtype, in the else branch.
            if (_kp.IsNewQnxVersion14())
            {
                if (ch.LogicalType == ProtocolChannelCommon.None ||
                    ch.LogicalType == ProtocolChannelCommon.IEC101 ||
                    ch.LogicalType == ProtocolChannelCommon.IEC104)
                {
                    var cm = chModel as ChannelPU;
                    if (cm != null)
                    {
                        // Example: Logs 0x90 turns on modem and message logs and leaves channel
                        // logs off.
                        cm.LogsModem.Set((ch.Logs & (1 << 7)) > 0);
                        cm.LogsChannel.Set((ch.Logs & (1 << 3)) > 0);
                        cm.LogsMessage.Set((ch.Logs & (1 << 4)) > 0);

                        cm.PermitSetting = ch.HiLink.PermitSetting;
                        cm.PermitClockSync = ch.HiLink.PermitClockSync;
                        // These OR-ed flags rebuild the single model permissions from the
                        // finer-grained file keys written by MakeHiLinkIniNS.
                        cm.PermitCmdTU = ch.HiLink.PermitCmdTU || ch.HiLink.PermitClearE || ch.HiLink.PermitClearM;
                        cm.PermitQuery = ch.HiLink.PermitBuffM || ch.HiLink.PermitBuffE || ch.HiLink.PermitCurrM || ch.HiLink.PermitCurrE || ch.HiLink.PermitArchR;
                        cm.PermitConfig = ch.HiLink.PermitFileR || ch.HiLink.PermitFileSetting;
                        cm.PermitSystem = ch.HiLink.PermitSystem;

                        cm.MonState = ch.HiLink.MonState;
                        cm.GiveState = ch.HiLink.GiveState;
                        cm.CurrStat = ch.HiLink.CurrStat;
                        cm.DiagChannels = ch.HiLink.DiagChannels;
                        cm.ReportTU = ch.HiLink.ReportTU;
                        cm.AllwaysAckSync = ch.HiLink.NoNegativeCS;
                        cm.NotifyAbsentTime = !ch.HiLink.NoReqTime;

                        cm.Numero137Buffs.Set(ch.HiLink.Numero137Buffs);
                        cm.ShiftTimeZoneFromLocal = ch.HiLink.TimezoneLocal;
                        // The section IVKE defaults to 1 when the key is missing.
                        cm.EventsIVKE = ch.HiLink.IVKE;

                        cm.RemoteControlPUType = ch.RemoteControlPUType;
                    }

                    if (ch.LogicalType == ProtocolChannelCommon.None || ch.LogicalType == ProtocolChannelCommon.IEC101)
                    {
                        if (chModel is ChannelPU_RS chRs)
                        {
                            var modif = chRs.Modem;
                            if (modif != null)
                            {
                                // Reset settings exist only in the newer layout, which is where
                                // LoadLinkIniSection reads them.
                                modif.ModemResetTimeout.Set(ch.ModemResetTimeout);
                                modif.ModemResetPort.Set(ch.ModemResetPort);
                                modif.ModemResetDuration.Set(ch.ModemResetDuration);
                                modif.ModemResetActivity.Set(ch.ModemResetActivity);
                            }
                        }

                        if (ch.LogicalType == ProtocolChannelCommon.None)
                        {
                            if (chModel is ChannelPU_OM chMO)
                            {
                                chMO.NotifyDataQueue = !ch.HiLink.NoQueueInfo;
                            }
                        }
                        else if (ch.LogicalType == ProtocolChannelCommon.IEC101)
                        {
                            ChannelPU_101 cp = chModel as ChannelPU_101;

                            if (cp != null)
                            {
                                SetLogicalSubtype(cp.LogicalSubtypeProp, ch.HiLink.LogicalSubtype, true);

                                cp.IECObjAddrSizeProp.Set(ch.HiLink.IECObjAddrSize);

                                cp.ClearBufferData = !ch.HiLink.DontClearIC;

                                cp.IECTitSVA = ch.HiLink.IECTitSVA;

                                cp.IECPrioPolicy = ch.HiLink.IECPrioPolicy;

                                cp.MinCycCycleProp.Set(ch.HiLink.MinCycCycle);

                                cp.IECGOSTCOTs = ch.HiLink.IECGOSTCOTs;

                                cp.BkScanCot = ch.HiLink.BkScanCOT;

                                cp.CP24 = ch.HiLink.CP24;

                                // The integer read from TS3SP is cast straight to FrameType_TS3.
                                cp.FrameTypeTS3 = (FrameType_TS3)ch.HiLink.FrameTypeTS3;

                                // ApplyKf per channel, or FullApplyKf for all channels, turns an
                                // IVK channel into RDU. The writer emits ApplyKf only for non-IVK
                                // channels on CP controllers.
                                if ((ch.HiLink.ApplyKf || HiLinkMainParams.FullApplyKf) &&
                                    cp.TypeServer == TypeServer.IVK)
                                {
                                    cp.TypeServer = TypeServer.RDU;
                                }
                            }
                        }
                    }
                    else if (ch.LogicalType == ProtocolChannelCommon.IEC104)
                    {
                        var cp = chModel as ChannelPU_104;

                        if (cp != null)
                        {
                            SetLogicalSubtype(cp.LogicalSubtypeProp, ch.HiLink.LogicalSubtype, true);

                            cp.IECObjAddrSizeProp.Set(ch.HiLink.IECObjAddrSize);

                            cp.ClearBufferData = !ch.HiLink.DontClearIC;

                            cp.IECTitSVA = ch.HiLink.IECTitSVA;

                            cp.IECPrioPolicy = ch.HiLink.IECPrioPolicy;

                            cp.MinCycCycleProp.Set(ch.HiLink.MinCycCycle);

                            cp.IECGOSTCOTs = ch.HiLink.IECGOSTCOTs;

                            cp.BkScanCot = ch.HiLink.BkScanCOT;

                            cp.CP24 = ch.HiLink.CP24;

                            cp.FrameTypeTS3 = (FrameType_TS3)ch.HiLink.FrameTypeTS3;

                            if ((ch.HiLink.ApplyKf || HiLinkMainParams.FullApplyKf) && cp.TypeServer == TypeServer.IVK)
                            {
                                cp.TypeServer = TypeServer.RDU;
                            }
                        }
                    }
                }
                else if (ch.LogicalType == ProtocolChannelCommon.Radiowatch)
                {
                    var cp = chModel as ChannelRCH;

                    if (cp != null)
                    {
                        cp.NameSelectInterface = CorrectInterface(ch.SelectIterface);
                        cp.Baudrate.Set(ch.Baudrate);
                        cp.Parity.Set(ch.Parity);
                        cp.InitialZoneLong.Set(ch.InitialZoneLong);
                        // The file value is multiplied by 1000 here and divided by 1000 on write,
                        // so a round trip gives back the same value.
                        cp.SyncDifference.Set(ch.SyncDifferenceMS * 1000);
                        cp.TimeZone.Set(ch.TimeZone);
                        cp.SameSequence.Set(ch.SameSequence);
                    }
                }
            }
            else
            {
                if (ch.LogicalType == ProtocolChannelCommon.None ||
                    ch.LogicalType == ProtocolChannelCommon.IEC101 ||
                    ch.LogicalType == ProtocolChannelCommon.IEC104)
                {
                    var chPU = chModel as ChannelPU;
                    if (chPU != null)
                    {
                        chPU.ShiftTimeZoneFromLocal = ch.HiLink.TimezoneLocal;
                        chPU.LogsModem.Set((ch.Logs & (1 << 7)) > 0);
                        // Older software wrote channel logs as 5 | 8, so any of the low bits 0-3
                        // counts as the channel flag.
                        chPU.LogsChannel.Set((ch.Logs & ((1 << 3) | 5)) > 0);
                        // Example: an older file with Logs 141 turns on modem and channel logs and
                        // leaves message logs off; the manager check below finds bit 5 clear.
                        chPU.LogsMessage.Set((ch.Logs & (1 << 4)) > 0);

                        // The manager log flag applies to the whole controller. Any channel with
                        // bit 5 set turns it on, and nothing read here turns it off.
                        if ((ch.Logs & (1 << 5)) > 0)
                        {
                            _kp.Log.Manager = true;
                        }
                        if (ch.LogicalType == ProtocolChannelCommon.IEC104)
                        {
                            var cp = chModel as ChannelPU_104;

                            if (cp != null)
                            {
                                // With false, a file subtype of 0 or 1 becomes 3 or 4 in the
                                // model.
                                SetLogicalSubtype(cp.LogicalSubtypeProp, ch.HiLink.LogicalSubtype, false);
                            }
                        }
                        else if (ch.LogicalType == ProtocolChannelCommon.IEC101)
                        {
                            var cp = chModel as ChannelPU_101;

                            if (cp != null)
                            {
                                SetLogicalSubtype(cp.LogicalSubtypeProp, ch.HiLink.LogicalSubtype, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty name or a /dev/null placeholder falls back to the given default device.
        /// </summary>
        private string CorrectInterface(string devName, string defaultName = "/dev/ser3")
        {
            // Contains matches /dev/null anywhere in the name, not only as an exact match.
            if (String.IsNullOrEmpty(devName) || devName.Contains("/dev/null"))
                return defaultName;

            return devName;
        }

        /// <summary>
        /// Parses link.ini and hilink.ini from dir into the instance fields and the Channels list.
        /// It also writes a few controller settings straight into the model, such as the watchdog,
        /// NTP and radio clock log size. It returns false only when link.ini does not load.
        /// </summary>
        private bool LoadFile(Controller kp, string dir)
        {
            Channels.Clear();
            _dir = dir;
            _kp = kp;
            // Must run before LoadLinkIniMain, which caps CountChannels with this value.
            MaxChannels = _kp.MaxChannels();

            var linkIniFile = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/link.ini"));
            var hiLinkIniFile = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/hilink.ini"));

            if (!linkIniFile.LoadFile())
                return false;

            hiLinkIniFile.LoadFile();

            Channel radioClock = null;

            // Read only for MP controllers, the only ones whose link.ini gets the Watch section.
            if (_kp.IsMPControllerType())
                _kp.Config.NeedWDT = linkIniFile.ReadValue("Watch", "NeedWDT", false);

            // The main sections are read before any channel section, because section parsing uses
            // CommonAddress and CountChannels.
            LoadLinkIniMain(linkIniFile);
            LoadHiLinkIniMain(hiLinkIniFile, _kp.IsNewQnxVersion14());

            if (linkIniFile.Sections().Any(s => s == SectionNTP))
            {
                _kp.SOEV.ActiveNTP = true;
                _kp.SOEV.NTPServer = linkIniFile.ReadValue(SectionNTP, "ServerNTP", string.Empty);
                _kp.SOEV.PeriodSyncNTP = linkIniFile.ReadValue(SectionNTP, "Interval", 600);
                _kp.SOEV.NTPTimezone = linkIniFile.ReadValue(SectionNTP, "TimeZone", 0);
                // Integer division truncates, so 1500 ms becomes 1.
                _kp.SOEV.NTPAccuracy = linkIniFile.ReadValue(SectionNTP, "Accuracy", 1000) / 1000;
                // The NTP log size is a controller setting and is written directly into the model
                // here.
                _kp.Log.NTPLogSize = linkIniFile.ReadValue(SectionNTP, "LogSize", 0);
            }
            else
            {
                // A file without the NTP section switches NTP off in the model.
                _kp.SOEV.ActiveNTP = false;
            }

            // The radio clock read from its named section takes the last slot number. A numbered
            // section of the same type is then ignored, so at most one radio clock is loaded.
            if (_kp.IsNewQnxVersion14() && linkIniFile.GetSection(SectionRadioClock) != null)
            {
                // The named radio clock has no hilink section and is placed in the last slot below
                // MaxChannels; for example, with MaxChannels 8 it gets section 7.
                radioClock = new Channel
                {
                    EnExistInModel = enTypeExistInModel.NoneInModel,
                    NumberSection = MaxChannels - 1,
                    LogicalType = ProtocolChannelCommon.Radiowatch,
                    UID = linkIniFile.ReadValue(SectionRadioClock, "UID", -1)
                };

                LoadLinkIniRadioClock(linkIniFile, radioClock, SectionRadioClock);
                Channels.Add(radioClock);
            }

            for (var ch = 0; ch < CountChannels; ch++)
            {
                if (linkIniFile.GetSection(ch.ToString()) == null)
                    continue;

                var channel = LoadLinkIniSection(linkIniFile, ch, _kp.IsNewQnxVersion14());
                if (channel == null)
                    continue;

                if (channel.LogicalType == ProtocolChannelCommon.Radiowatch && radioClock != null)
                    continue;

                Channels.Add(channel);

                // Only records with no protocol type or an IEC type read a hilink section.
                // Subblocks and radio clocks keep the HiLink defaults.
                if (channel.LogicalType == ProtocolChannelCommon.IEC104
                    || channel.LogicalType == ProtocolChannelCommon.None
                    || channel.LogicalType == ProtocolChannelCommon.IEC101)
                {
                    LoadHiLinkIniSection(hiLinkIniFile, ch, channel, _kp.IsNewQnxVersion14());
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one numbered hilink.ini section into the record's HiLink values. The older layout
        /// stops after the time zone and EDT keys. The newer layout adds base channel, state,
        /// permission and IEC settings, and may lower the subtype when no query is enabled.
        /// </summary>
        private void LoadHiLinkIniSection(IniWrapper hiLinkIniFile, int ch, Channel chm, bool isNewStructPo)
        {
            var section = ch.ToString(CultureInfo.InvariantCulture);

            if (chm.LogicalType == ProtocolChannelCommon.IEC104 || chm.LogicalType == ProtocolChannelCommon.IEC101)
            {
                chm.HiLink.LogicalSubtype = hiLinkIniFile.ReadValue(section, "LogicalSubtype", 0);
                chm.HiLink.ConfirmIC = hiLinkIniFile.ReadValue(section, "ConfirmIC", true);
                chm.HiLink.ConfirmCS = hiLinkIniFile.ReadValue(section, "ConfirmCS", true);
                chm.HiLink.TerminateIC = hiLinkIniFile.ReadValue(section, "TerminateIC", true);
                chm.HiLink.FormEI = hiLinkIniFile.ReadValue(section, "FormEI", true);
                chm.HiLink.FrameTypeTS3 = hiLinkIniFile.ReadValue(section, "TS3SP", 0);
            }

            chm.HiLink.NoTimeStampCurr = hiLinkIniFile.ReadValue(section, "NoTimeStampCurr", false);
            chm.HiLink.TimezoneLocal = hiLinkIniFile.ReadValue(section, "TimezoneLocal", 0);

            if (!isNewStructPo)
            {
                chm.HiLink.EDT = hiLinkIniFile.ReadValue(section, "EnableEDT", 1);
                return;
            }

            // In the newer layout the reserve link comes from this key and replaces the
            // ChannelSubst value read from link.ini. A missing key makes the channel its own base.
            chm.BaseChannel = hiLinkIniFile.ReadValue(section, "BaseChannel", ch);
            chm.HiLink.Numero137Buffs = hiLinkIniFile.ReadValue(section, "Numero137Buffs", 256);
            chm.HiLink.MonState = hiLinkIniFile.ReadValue(section, "MonState", false);
            chm.HiLink.GiveState = hiLinkIniFile.ReadValue(section, "GiveState", false);
            chm.HiLink.CurrStat = hiLinkIniFile.ReadValue(section, "CurrStat", 2);
            chm.HiLink.DiagChannels = hiLinkIniFile.ReadValue(section, "DiagChannelsPeriod", 0);
            chm.HiLink.ReportTU = hiLinkIniFile.ReadValue(section, "ReportTU", false);
            chm.HiLink.NoReqTime = hiLinkIniFile.ReadValue(section, "NoReqTime", false);
            // Every permission defaults to true, so an absent key grants that permission.
            chm.HiLink.PermitClockSync = hiLinkIniFile.ReadValue(section, "PermitClockSync", true);
            chm.HiLink.PermitCmdTU = hiLinkIniFile.ReadValue(section, "PermitCmdTU", true);
            chm.HiLink.PermitArchR = hiLinkIniFile.ReadValue(section, "PermitArchR", true);
            chm.HiLink.PermitCurrE = hiLinkIniFile.ReadValue(section, "PermitCurrE", true);
            chm.HiLink.PermitBuffE = hiLinkIniFile.ReadValue(section, "PermitBuffE", true);
            chm.HiLink.PermitCurrM = hiLinkIniFile.ReadValue(section, "PermitCurrM", true);
            chm.HiLink.PermitBuffM = hiLinkIniFile.ReadValue(section, "PermitBuffM", true);
            chm.HiLink.PermitClearE = hiLinkIniFile.ReadValue(section, "PermitClearE", true);
            chm.HiLink.PermitClearM = hiLinkIniFile.ReadValue(section, "PermitClearM", true);
            chm.HiLink.PermitFileR = hiLinkIniFile.ReadValue(section, "PermitFileR", true);
            chm.HiLink.PermitFileT = hiLinkIniFile.ReadValue(section, "PermitFileT", true);
            chm.HiLink.PermitFileSetting = hiLinkIniFile.ReadValue(section, "PermitFileSetting", true);
            chm.HiLink.PermitSystem = hiLinkIniFile.ReadValue(section, "PermitSystem", true);
            chm.HiLink.PermitSetting = hiLinkIniFile.ReadValue(section, "PermitSetting", true);
            chm.HiLink.IVKE = hiLinkIniFile.ReadValue(section, "IVKE", 1);

            if (chm.LogicalType == ProtocolChannelCommon.IEC104 || chm.LogicalType == ProtocolChannelCommon.IEC101)
            {
                chm.HiLink.IECObjAddrSize = hiLinkIniFile.ReadValue(section, "IECObjAddrSize",
                    chm.LogicalType == ProtocolChannelCommon.IEC104 ? 3 : 2);
                chm.HiLink.IECTitSVA = hiLinkIniFile.ReadValue(section, "IECTitSVA", false);
                chm.HiLink.IECPrioPolicy = hiLinkIniFile.ReadValue(section, "IECPrioPolicy", false);
                chm.HiLink.MinCycCycle = hiLinkIniFile.ReadValue(section, "MinCycCycle", 0);
                chm.HiLink.IECGOSTCOTs = hiLinkIniFile.ReadValue(section, "IECGOSTCOTs", false);
                chm.HiLink.BkScanCOT = hiLinkIniFile.ReadValue(section, "BkScanCOT", 2);
                chm.HiLink.CP24 = hiLinkIniFile.ReadValue(section, "CP24", false);
                chm.HiLink.ApplyKf = hiLinkIniFile.ReadValue(section, "ApplyKf", false);
                chm.HiLink.EDT = hiLinkIniFile.ReadValue(section, "EDT", 0);
                chm.HiLink.DontClearIC = hiLinkIniFile.ReadValue(section, "DontClearIC", false);
                chm.HiLink.NoNegativeCS = hiLinkIniFile.ReadValue(section, "NoNegativeCS", false);

                // This default must agree with the writer, which leaves the Q keys out when their
                // value equals the default.
                var defaultQuery = ch == 0;
                // One query key being true is enough; the || chain stops reading at the first true
                // value.
                var anyQuery = hiLinkIniFile.ReadValue(section, "QE0", defaultQuery)
                               || hiLinkIniFile.ReadValue(section, "QE1", defaultQuery)
                               || hiLinkIniFile.ReadValue(section, "QM0", defaultQuery)
                               || hiLinkIniFile.ReadValue(section, "QM1", defaultQuery);

                // A subtype 2 channel with no QE/QM queries enabled is downgraded to subtype 1,
                // and its cyclic period is cleared. Section 0 defaults all four queries to true,
                // so this only happens there when all of them are written false.
                if (chm.HiLink.LogicalSubtype == 2 && !anyQuery)
                {
                    chm.HiLink.LogicalSubtype = 1;
                    chm.HiLink.MinCycCycle = 0;
                }
            }
            else if (chm.LogicalType == ProtocolChannelCommon.None)
            {
                chm.HiLink.NoQueueInfo = hiLinkIniFile.ReadValue(section, "NoQueueInfo", true);
            }
        }

        /// <summary>
        /// Reads the main and LogCutting keys of link.ini into the instance fields. It needs _kp to
        /// be set, because hot reserve depends on the software version.
        /// </summary>
        private void LoadLinkIniMain(IniWrapper linkIniFile)
        {
            // A missing count means one channel, and the count is capped at MaxChannels. Sections
            // past the cap are never read.
            CountChannels = Math.Min(MaxChannels, linkIniFile.ReadValue(MainSection, "NumeroChannels", 1));
            CommonAddress = linkIniFile.ReadValue(MainSection, "CommonAddress", 1);
            NameSubstation = linkIniFile.ReadValue(MainSection, "Name", string.Empty);
            HotReserve = _kp.IsNewQnxVersion14() && linkIniFile.ReadValue(MainSection, "HotReserve", false);
            RemoteControlKey = linkIniFile.ReadValue(MainSection, "RemoteControlKeyEnabled", false);
            // DisableCutting takes precedence over any CutPeriod key. Without either key, the
            // period is 60.
            CutPeriod = linkIniFile.ReadValue(LogSection, "DisableCutting", 0) > 0
                ? 0
                : linkIniFile.ReadValue(LogSection, "CutPeriod", 60);
            // Kept in bytes; MakeUpChannelKPfromLinkIni converts it to kilobytes.
            CutLength = linkIniFile.ReadValue(LogSection, "CutLength", 1000);
        }

        /// <summary>
        /// Reads the hilink.ini main section into the instance fields. Both layouts read the time
        /// and self-sync keys. After that, the older layout reads only IECTimeShift and IVKE, while
        /// the newer one reads the temperature, queue, CTS, address and CP settings.
        /// </summary>
        private void LoadHiLinkIniMain(IniWrapper hiLinkIniFile, bool isNewStructPo)
        {
            TimelessAcquisition = hiLinkIniFile.ReadValue(MainSection, "TimelessAcquisition", false);
            // A missing or negative delta falls back to 5000.
            TimeSyncEventDelta = hiLinkIniFile.ReadValue(MainSection, "TimeSyncEventDelta", -1);
            if (TimeSyncEventDelta < 0)
                TimeSyncEventDelta = 5000;

            HiLinkMainParams.EnableInnerTS = hiLinkIniFile.ReadValue(MainSection, "EnableInnerTS", false);
            // Example: a missing key and a value of 30 both become 60.
            HiLinkMainParams.WriteOffFileInterval = Math.Max(60, hiLinkIniFile.ReadValue(MainSection, "WriteOffFileInterval", 0));
            HiLinkMainParams.Decline4BytedTime = hiLinkIniFile.ReadValue(MainSection, "Decline4BytedTime", false);
            HiLinkMainParams.SelfSyncBiasOn = hiLinkIniFile.ReadValue(MainSection, "SelfSyncBiasOn", 0);
            HiLinkMainParams.SelfSyncBiasOff = hiLinkIniFile.ReadValue(MainSection, "SelfSyncBiasOff", 0);

            if (!isNewStructPo)
            {
                HiLinkMainParams.IECTimeShift = hiLinkIniFile.ReadValue(MainSection, "IECTimeShift", 4);
                HiLinkMainParams.IVKE = hiLinkIniFile.ReadValue(MainSection, "IVKE", false);
                return;
            }

            HiLinkMainParams.PorogRegTemp = hiLinkIniFile.ReadValue(MainSection, "PorogRegTemp", 80);
            // Kept in seconds; SetKpModelFromLinkHiLinkIni divides by 60 to get minutes.
            HiLinkMainParams.PeriodTemp = hiLinkIniFile.ReadValue(MainSection, "PeriodTemp", 600);
            HiLinkMainParams.PeriodCorr = hiLinkIniFile.ReadValue(MainSection, "PeriodCorr", 3600);
            HiLinkMainParams.NumRecordTemp = hiLinkIniFile.ReadValue(MainSection, "NumRecordTemp", 2000);
            HiLinkMainParams.MaxDiff = hiLinkIniFile.ReadValue(MainSection, "MaxDiff", 2);
            DefRangeUchot = hiLinkIniFile.ReadValue(MainSection, "DefRangeUchot", false);
            HiLinkMainParams.TUHoldTime = hiLinkIniFile.ReadValue(MainSection, "TUHoldTime", 1000);
            HiLinkMainParams.TaskSendTimeout = hiLinkIniFile.ReadValue(MainSection, "TaskSendTimeout", 1000);
            // This reads "Dataproc" while the writer uses "DataProc". Whether they match depends
            // on how IniWrapper compares key names.
            HiLinkMainParams.TM_prdata = hiLinkIniFile.ReadValue(MainSection, "Dataproc", false);
            HiLinkMainParams.ARK2Forever = hiLinkIniFile.ReadValue(MainSection, "ARK2Forever", false);
            HiLinkMainParams.EnableAckQueue = hiLinkIniFile.ReadValue(MainSection, "AckEnabled", true);
            HiLinkMainParams.CTSTSEnable = hiLinkIniFile.ReadValue(MainSection, "CTSTSEnable", false);
            HiLinkMainParams.CTSTSPeriod = hiLinkIniFile.ReadValue(MainSection, "CTSTSPeriod", 1000);

            // Keys 0CTSTS to 9CTSTS fill all ten slots. A missing key reads as 0, which later
            // marks the matching input inactive.
            for (var i = 0; i < 10; i++)
            {
                HiLinkMainParams.CTSTS[i] = hiLinkIniFile.ReadValue(MainSection, i + "CTSTS", 0);
            }

            HiLinkMainParams.AllowTUDefaultConv = hiLinkIniFile.ReadValue(MainSection, "AllowTUDefaultConv", false);
            // FullApplyKf is read here but never written by this class. When it is true on newer
            // software, every IVK channel of IEC101 or IEC104 type becomes RDU.
            HiLinkMainParams.FullApplyKf = hiLinkIniFile.ReadValue(MainSection, "FullApplyKf", false);
            HiLinkMainParams.SmartSyncRCH = hiLinkIniFile.ReadValue(MainSection, "SmartSyncRCH", false);

            for (var j = 0; j < 10; j++)
            {
                HiLinkMainParams.Addr[j] = hiLinkIniFile.ReadValue(MainSection, j + "Addr", 0);
            }

            HiLinkMainParams.Timemon = hiLinkIniFile.ReadValue(MainSection, "Timemon", false);
            HiLinkMainParams.HashTITMode = hiLinkIniFile.ReadValue(MainSection, "HashTITMode", 0);
            HiLinkMainParams.LogDefAddr = hiLinkIniFile.ReadValue(MainSection, "LogDefAddr", false);
        }

        /// <summary>
        /// Parses one numbered link.ini section into a new Channel record, or returns null when its
        /// LogicalType is out of range. Common keys come first. Then come serial keys for
        /// no-protocol and IEC101 sections, network keys for IEC104, the baud rate for subblocks,
        /// or radio clock keys. The reserve link is read last.
        /// </summary>
        private Channel LoadLinkIniSection(IniWrapper ini, int ch, bool isNewStructPo)
        {
            var section = ch.ToString(CultureInfo.InvariantCulture);

            // Types outside 0-12, including the -1 used for Free placeholders, cause the section
            // to be skipped.
            var logicalType = ini.ReadValue(section, "LogicalType", ProtocolChannelCommon.None);
            if ((int)logicalType < 0 || (int)logicalType >= 13)
                return null;

            // The record starts as NoneInModel and keeps UID -1 when the section has no UID key.
            var channel = new Channel
            {
                LogicalType = logicalType,
                EnExistInModel = enTypeExistInModel.NoneInModel,
                NumberSection = ch,
                TypeServer = ini.ReadValue(section, "RDU", 0),
                Address = ini.ReadValue(section, "Address", CommonAddress),
                Name = ini.ReadValue(section, "Name", string.Empty),
                Description = ini.ReadValue(section, "Note", string.Empty),
                UID = ini.ReadValue(section, "UID", -1),
                RemoteControlPUType = ini.ReadValue(section, "RemoteControlPUType", -1)
            };

            if (channel.LogicalType == ProtocolChannelCommon.None || channel.LogicalType == ProtocolChannelCommon.IEC101)
            {
                if (channel.LogicalType == ProtocolChannelCommon.IEC101)
                {
                    channel.MaximumTransmitedK = ini.ReadValue(section, "K", 12);
                    channel.MaximumAcceptedW = ini.ReadValue(section, "W", 8);
                    channel.IECAckFormat = ini.ReadValue(section, "IECAckFormat", 0);
                }
                else if (channel.LogicalType == ProtocolChannelCommon.None)
                {
                    channel.PrimaryTaskName = ini.ReadValue(section, "PrimaryTaskName", isNewStructPo ? "valnevia/trm" : "valnevia/tm");
                    channel.TypeSt = ini.ReadValue(section, "TypeSt", 0);
                }

                // Serial sections without DevName default to /dev/ser1. SetChannelModelFromLinkIni
                // then passes the name through CorrectInterface.
                channel.SelectIterface = ini.ReadValue(section, "DevName", "/dev/ser1");
                channel.MaxFrameSize = ini.ReadValue(section, "MaxFrameSize",
                    channel.LogicalType == ProtocolChannelCommon.IEC101 ? 230 : 200);
                channel.Baudrate = ini.ReadValue(section, "BaudRate", 9600);
                channel.Parity = ini.ReadValue(section, "Parity",
                    channel.LogicalType == ProtocolChannelCommon.IEC101 ? "E" : "N");
                // The Logs bit field is kept raw. Its meaning depends on the layout, and
                // SetChannelModelFromLinkIni decodes it.
                channel.Logs = ini.ReadValue(section, "Logs", 0);
                channel.EnableSqueeze = ini.ReadValue(section, "EnableSqueeze", false);
                channel.SqueezeLength = ini.ReadValue(section, "SqueezeLength", 80);
                channel.SuicideTimeoutBefore = ini.ReadValue(section, "SuicideTimeoutBefore", 16);
                channel.SuicideTimeoutAfter = ini.ReadValue(section, "SuicideTimeoutAfter", 16);
                channel.WinSize = ini.ReadValue(section, "WinSize", 7);
                channel.MaxMessageSize = ini.ReadValue(section, "MaxMessageSize", 4095);
                channel.RTSPause = ini.ReadValue(section, "RTSPause", 0);
                channel.Modem = ini.ReadValue(section, "Modem", 0);
                channel.ModemCommandFile = ini.ReadValue(section, "ModemCommandFile", string.Empty);

                if (!isNewStructPo)
                {
                    channel.ThreeWiredModem = ini.ReadValue(section, "KgAmBp", 0);
                }
                else
                {
                    channel.ThreeWiredModem = ini.ReadValue(section, "ThreeWiredModem", 0);
                    channel.ModemResetTimeout = ini.ReadValue(section, "ModemResetTimeout", 0);
                    channel.ModemResetPort = ini.ReadValue(section, "ModemResetPort", 10);
                    channel.ModemResetDuration = ini.ReadValue(section, "ModemResetDuration", 1);
                    channel.ModemResetActivity = ini.ReadValue(section, "ModemResetActivity", 1);
                }
            }

            if (channel.LogicalType == ProtocolChannelCommon.IEC104)
            {
                channel.MaximumTransmitedK = ini.ReadValue(section, "K", 12);
                channel.MaximumAcceptedW = ini.ReadValue(section, "W", 8);
                channel.TimeoutT0 = ini.ReadValue(section, "T0", 0) / 1000;
                channel.TimeoutT1 = ini.ReadValue(section, "T1", 0) / 1000;
                channel.TimeoutT2 = ini.ReadValue(section, "T2", 0) / 1000;
                channel.TimeoutT3 = ini.ReadValue(section, "T3", 0) / 1000;

                channel.ClientIP1 = ini.ReadValue(section, "ClientIP", string.Empty);

                // The repeated ClientIP entries are taken in order. The first three become extra
                // addresses, and any further ones are ignored.
                var moreClientIPs = ini.DublicateFields(section, "ClientIP").ToArray();

                var clientIP2 = moreClientIPs.Length > 0 ? moreClientIPs[0] : string.Empty;
                // Example: a repeat equal to ClientIP, or equal to DefaultHost, becomes an empty
                // string.
                channel.ClientIP2 = !string.IsNullOrWhiteSpace(clientIP2) && channel.ClientIP1 != clientIP2
                                    && clientIP2 != DefaultHost ? clientIP2 : string.Empty;

                var clientIP3 = moreClientIPs.Length > 1 ? moreClientIPs[1] : string.Empty;
                channel.ClientIP3 = !string.IsNullOrWhiteSpace(clientIP3) && channel.ClientIP1 != clientIP3
                                    && clientIP3 != DefaultHost ? clientIP3 : string.Empty;

                var clientIP4 = moreClientIPs.Length > 2 ? moreClientIPs[2] : string.Empty;
                channel.ClientIP4 = !string.IsNullOrWhiteSpace(clientIP4) && channel.ClientIP1 != clientIP4
                                    && clientIP4 != DefaultHost ? clientIP4 : string.Empty;

                channel.SelectIterface = ini.ReadValue(section, "DevName", "/dev/eth1");
                // IEC104 sections default to a frame size of 240, unlike the 230 or 200 used for
                // serial sections.
                channel.MaxFrameSize = ini.ReadValue(section, "MaxFrameSize", 240);
            }
            else if (channel.LogicalType == ProtocolChannelCommon.Subblock)
            {
                channel.Baudrate = ini.ReadValue(section, "BaudRate", 10472);
            }
            else if (isNewStructPo && channel.LogicalType == ProtocolChannelCommon.Radiowatch)
            {
                // In the older layout, a numbered radio clock section keeps only the common keys.
                LoadLinkIniRadioClock(ini, channel, section);
            }

            // A section with no ChannelSubst is its own base channel, which makes IsReserve false.
            // In older files, a nonzero section marked with Reserve but without ChannelSubst is
            // treated as a reserve of channel 0.
            channel.BaseChannel = ini.ReadValue(section, "ChannelSubst", ch);

            if (!isNewStructPo && ch != 0 && channel.BaseChannel == ch && ini.ReadValue(section, "Reserve", 0) != 0)
                channel.BaseChannel = 0;

            return channel;
        }

        /// <summary>
        /// Fills a record's radio clock keys from the given named or numbered section. As a side
        /// effect, it sets the controller's radio clock log size.
        /// </summary>
        private void LoadLinkIniRadioClock(IniWrapper ini, Channel channel, string section)
        {
            channel.SelectIterface = ini.ReadValue(section, "DevName", "/dev/ser1");
            channel.Baudrate = ini.ReadValue(section, "BaudRate", 4800);
            channel.Parity = ini.ReadValue(section, "Parity", "N");
            channel.InitialZoneLong = ini.ReadValue(section, "InitialZoneLong", 1200);
            // Kept in file units; SetChannelModelFromLinkIni multiplies it by 1000.
            channel.SyncDifferenceMS = ini.ReadValue(section, "SyncDifference", 50);
            channel.TimeZone = ini.ReadValue(section, "TimeZone", 6);
            channel.SameSequence = ini.ReadValue(section, "SameSequence", 60);
            _kp.Log.RadioClock = ini.ReadValue(section, "LogSize", 0);
        }

        /// <summary>
        /// A KP_Interface value encodes the port as type * 100 + number. For example, 405 gives
        /// number 5 and type 4 (RS485), and 302 gives an Optoport with number 2.
        /// </summary>
        private int PortProperty(KP_Interface port, out ELocalDefine typePort)
        {
            var value = (int)port;
            var numPort = value % 100;
            // Example: 302 gives numPort 2, and then (302 - 2) / 100 = 3, which is Optoport.
            typePort = (ELocalDefine)((value - numPort) / 100);
            return numPort;
        }

        private ELocalDefine TypePortProperty(KP_Interface port)
        {
            PortProperty(port, out var typePort);
            return typePort;
        }

        private int NumPortProperty(KP_Interface port)
        {
            return PortProperty(port, out _);
        }

        /// <summary>
        /// One parsed link.ini section together with its hilink.ini values. Values stay in file
        /// units, except the IEC104 timeouts, which are already in seconds.
        /// MakeUpChannelKPfromLinkIni uses these records to match, create and configure model
        /// channels.
        /// </summary>
        protected class Channel
        {
            public readonly HiLinkSectionParam HiLink = new HiLinkSectionParam();

            public int Address;

            public int BaseChannel;

            public int Baudrate;

            public string ClientIP1;

            public string ClientIP2;

            public string ClientIP3;

            public string ClientIP4;

            public string Name;
            public string Description;

            /// <summary>
            /// NoneInModel until the record is matched to a model channel or created as one.
            /// </summary>
            public enTypeExistInModel EnExistInModel;

            /// <summary>
            /// -1 when the section has no UID key. After matching, it holds the model channel's
            /// UID.
            /// </summary>
            public int UID;

            public int IECAckFormat;

            public int InitialZoneLong;

            public ProtocolChannelCommon LogicalType;

            /// <summary>
            /// Raw integer from the RDU key, cast to TypeServer when applied.
            /// </summary>
            public int TypeServer;

            public int Logs;

            public int MaxFrameSize;

            public int Modem;

            public string ModemCommandFile;

            public int ModemResetActivity;

            public int ModemResetDuration;

            public int ModemResetPort;

            public int ModemResetTimeout;

            public int NumberSection;

            public string Parity;

            public int RTSPause;

            public string SelectIterface;

            public bool EnableSqueeze;

            public int SqueezeLength;

            public int SuicideTimeoutAfter;

            public int SuicideTimeoutBefore;

            /// <summary>
            /// SyncDifference in file units, multiplied by 1000 when applied.
            /// </summary>
            public int SyncDifferenceMS;

            public int ThreeWiredModem;

            public int TimeZone;

            public int TypeSt;

            public int WinSize;

            public int MaxMessageSize;

            public int SameSequence;

            public string PrimaryTaskName;

            public int MaximumTransmitedK;

            public int MaximumAcceptedW;

            public int TimeoutT0;

            public int TimeoutT1;

            public int TimeoutT2;

            public int TimeoutT3;

            public int RemoteControlPUType;

            /// <summary>
            /// A channel is a reserve when its base channel differs from its own section number.
            /// </summary>
            public bool IsReserve => BaseChannel != NumberSection;

            /// <summary>
            /// Text for debugging and display. A main channel ends with its model state, such as
            /// \NoneInModel, while a reserve based on section 0 ends with Резерв=0 instead.
            /// </summary>
            public override string ToString()
            {
                return "[" + NumberSection + "] Тип=" + LogicalType + " \"" + Name + "\" {" + UID + "} " +
                       (IsReserve ? "Резерв=" + BaseChannel : " \\" + EnExistInModel);
            }
        }

        /// <summary>
        /// Main-section values of hilink.ini in file units. The arrays have ten slots to match the
        /// ten numbered keys that are written and read.
        /// </summary>
        protected class HiLinkMainParam
        {
            public readonly int[] Addr = new int[10];

            public readonly int[] CTSTS = new int[10];

            public bool TM_prdata;
            public bool ARK2Forever;
            public bool AllowTUDefaultConv;

            public bool CTSTSEnable;
            public int CTSTSPeriod;

            public bool EnableAckQueue;
            public bool EnableInnerTS;
            public bool FullApplyKf;

            public int HashTITMode;
            public int TUHoldTime;

            public bool LogDefAddr;

            public int SelfSyncBiasOff;
            public int SelfSyncBiasOn;

            public bool SmartSyncRCH;

            public int TaskSendTimeout;

            public bool Timemon;

            public int WriteOffFileInterval;

            public int PorogRegTemp;

            public int PeriodTemp;

            public int PeriodCorr;

            public int NumRecordTemp;

            public int MaxDiff;

            public bool Decline4BytedTime;

            /// <summary>
            /// Read only in the older layout and not applied to the model by this class.
            /// </summary>
            public int IECTimeShift;

            public bool IVKE;
        }

        /// <summary>
        /// Values of one hilink.ini section for a channel record. Fields not read for a given
        /// layout or protocol keep their C# defaults. In the older layout every permission stays
        /// false, and the older branch of SetChannelModelFromLinkIni does not use them.
        /// </summary>
        protected class HiLinkSectionParam
        {
            public bool ApplyKf;

            public int BkScanCOT;

            public bool CP24;

            public bool ConfirmCS;

            public bool ConfirmIC;

            public int CurrStat;

            public bool DontClearIC;

            public int EDT;

            public bool FormEI;

            public bool GiveState;

            public bool IECGOSTCOTs;

            public int IECObjAddrSize;

            public bool IECPrioPolicy;

            public bool IECTitSVA;

            /// <summary>
            /// Raw subtype from the file, possibly lowered from 2 to 1 on read; SetLogicalSubtype
            /// maps it into the model.
            /// </summary>
            public int LogicalSubtype;

            public int MinCycCycle;

            public bool MonState;

            // Read only from IEC 101/104 sections; an IVK section has none and keeps the channel's sync acknowledgement on.
            public bool NoNegativeCS = true;

            public bool NoQueueInfo;

            public bool NoReqTime;

            public bool NoTimeStampCurr;

            /// <summary>
            /// Filled from the TS3SP key.
            /// </summary>
            public int FrameTypeTS3;

            public int Numero137Buffs;

            public bool PermitBuffE;

            public bool PermitBuffM;

            public bool PermitClearE;

            public bool PermitClearM;

            public bool PermitClockSync;

            public bool PermitCmdTU;

            public bool PermitCurrE;

            public bool PermitCurrM;

            public bool PermitArchR;

            public bool PermitFileR;

            public bool PermitFileT;

            public bool PermitFileSetting;

            public bool PermitSystem;

            public bool PermitSetting;

            public bool ReportTU;

            public bool TerminateIC;

            public int TimezoneLocal;

            public int IVKE;

            public int DiagChannels;
        }
    }
}
