/*
 * Converts the controller model to and from TM/uspd.ini, which holds synchronization, accounting
 * priority, storage size and log size settings in the KP, Database and LogFile sections. ToModel
 * reads most settings back, while ToModelSOEV reads only the four synchronization keys. Both
 * return false without changes when the file cannot be loaded. FromModel builds the file from the
 * model, adds keys that depend on controller type, modification, software type and slave center
 * channels, then saves it and returns its relative path.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.UspdIni
{
    public class UspdIni
    {
        public string TypeController;

        /// <summary>
        /// Filled from WaitTime by ToModel and ToModelSOEV; FromModel writes kp.SOEV.WaitSyncTime
        /// rather than this field.
        /// </summary>
        public bool WaitSyncTime;

        /// <summary>
        /// Filled from Sync_event (default 5000); FromModel writes kp.SOEV.TimeSyncEventDelta
        /// rather than this field.
        /// </summary>
        public int TimeSyncEventDelta;

        /// <summary>
        /// Set only by ToModel, from std_format and prdata.
        /// </summary>
        public UchetSpace UchetSpace;

        #region Взаимодействие с моделью
        /// <summary>
        /// секция "kp" конфигурационного файла ini-формата
        /// </summary>
        private const string SectionKp = "KP";

        /// <summary>
        /// секция "Database" конфигурационного файла ini-формата
        /// </summary>
        private const string SectionDatabase = "Database";

        /// <summary>
        /// секция "LogFile" конфигурационного файла ini-формата
        /// </summary>
        private const string SectionLogFile = "LogFile";

        /// <summary>
        /// Prefers the value of the modification's source property. Without one, it falls back to
        /// the controller object's static property of type ИмяТипаКонтроллера. FromModel writes the
        /// result as Type.
        /// </summary>
        public string GetTypeController(Controller kp)
        {
            var prop = kp.Modification.SourceProperty;
            return prop != null 
				? prop.GetValueController() 
				: kp.Object.PropertyStaticByType(Grid.PropertyType.ИмяТипаКонтроллера).GetValueController();
        }

        /// <summary>
        /// Reads only WaitTime, Sync_event, Sync_min and Sync_max, with the same defaults as
        /// ToModel, and leaves the rest of the model untouched.
        /// </summary>
        public bool ToModelSOEV(Controller kp, string dir)
        {
            IniWrapper iniFile = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/uspd.ini"), IniWrapper.TypeSort.None); 

            if (!iniFile.LoadFile())
            {
                return false;
            }

			WaitSyncTime		     = iniFile.ReadValue(SectionKp, "WaitTime", true);
			TimeSyncEventDelta       = iniFile.ReadValue(SectionKp, "Sync_event", 5000);
            kp.SOEV.SyncMin = iniFile.ReadValue(SectionKp, "Sync_min", 2000);
            kp.SOEV.SyncMax = iniFile.ReadValue(SectionKp, "Sync_max", 90000);
			

            return true;
        }

        /// <summary>
        /// Returns false without changes when the file cannot be loaded. Otherwise it assigns each
        /// setting below, using the default shown for any missing key.
        /// </summary>
        public bool ToModel(Controller kp, string dir)
        {
            IniWrapper iniFile = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/uspd.ini"), IniWrapper.TypeSort.None);

            if (!iniFile.LoadFile())
            {
                return false;
            }

			// Defaults to "СP2.01" when Type is absent; the value stays on this object and is not
			// copied to kp.
			TypeController			 = iniFile.ReadValue(SectionKp, "Type", "СP2.01");
			
			ControllerUSPD spKp;
			// Only USPD controllers get the two TC settings; FromModel writes them under the same
			// condition.
			if (kp.IsUSPDControllerType(out spKp))
			{
				spKp.TcFixedMin			 = iniFile.ReadValue(SectionKp, "TC_Fixed_min", 0);
				spKp.Config.ReservePowerTC = iniFile.ReadValue(SectionKp, "TC_ResPower", 24);
			}
            
			WaitSyncTime		     = iniFile.ReadValue(SectionKp, "WaitTime", true);
			TimeSyncEventDelta       = iniFile.ReadValue(SectionKp, "Sync_event", 5000);
            kp.SOEV.SyncMin = iniFile.ReadValue(SectionKp, "Sync_min", 2000);
            kp.SOEV.SyncMax = iniFile.ReadValue(SectionKp, "Sync_max", 90000);

            // True if either key is true; FromModel writes both keys from this one flag.
            kp.Accounting.UseDeviceCoef = (iniFile.ReadValue(SectionKp, "Multip_koeff", false) || iniFile.ReadValue(SectionKp, "Use_koeff_CEE", false));
            kp.Accounting.EventLogQueryPeriod = iniFile.ReadValue(SectionKp, "PeriodReadJournal", 240);
            // The common priority must be read first, because the four priorities below use it as
            // their default. For example, prio_uchet=3 with no prio_aux gives AuxDataPriority 3.
            kp.Accounting.CommonDataPriority    = (PriorityQueueQnx)iniFile.ReadValue(SectionKp, "prio_uchet", 2);
            kp.Accounting.EventsPriority        = (PriorityQueueQnx)iniFile.ReadValue(SectionKp, "prio_event", 0);
            kp.Accounting.CommProfilePriority = (PriorityQueueQnx)iniFile.ReadValue(SectionKp, "prio_prof", (int)kp.Accounting.CommonDataPriority);
            kp.Accounting.TechProfilePriority = (PriorityQueueQnx)iniFile.ReadValue(SectionKp, "prio_short", (int)kp.Accounting.CommonDataPriority);
            kp.Accounting.IndicationPriority    = (PriorityQueueQnx)iniFile.ReadValue(SectionKp, "prof_demand", (int)kp.Accounting.CommonDataPriority);
            kp.Accounting.AuxDataPriority       = (PriorityQueueQnx)iniFile.ReadValue(SectionKp, "prio_aux", (int)kp.Accounting.CommonDataPriority);

            kp.Storage.DelaySaveInDB = iniFile.ReadValue(SectionKp, "DelaySaveInDB", 0);
            kp.Accounting.SaveTechProfileAsComm = iniFile.ReadValue(SectionKp, "SaveMerkTUasCU", false);
            kp.Accounting.CompatibilityMode = iniFile.ReadValue(SectionKp, "Aux_compatable", false);

			kp.Accounting.UseModules			= iniFile.ReadValue(SectionKp, "Using_modules", true);
			// UseScheduling is stored under the key ZoneMaxTime.
			kp.Accounting.UseScheduling		= iniFile.ReadValue(SectionKp, "ZoneMaxTime", false);

            // The value -1 means the key is absent and leaves the space Unknown, so the caller takes
            // it from cnt.cfg. Otherwise 0 gives GOST, and 1 or more gives DlmsComm when prdata is
            // set and GOST_31819_21 when it is not.
            var std_format			       = iniFile.ReadValue(SectionKp, "std_format", -1);

            if (std_format < 0)
            {
                UchetSpace = UchetSpace.Unknown;
            }
            else
            {
                var prdata = iniFile.ReadValue(SectionKp, "prdata", false);
                UchetSpace = std_format >= 1
                    ? prdata ? UchetSpace.DlmsComm : UchetSpace.GOST_31819_21
                    : UchetSpace.GOST;
            }

			kp.Accounting.ConsiderTimeTransitionRules = iniFile.ReadValue(SectionKp, "Transition_CP", false);
			// The default rule string equals the one FromModel passes for TZ_rules.
			kp.Accounting.DaylightTransitionRules		= iniFile.ReadValue(SectionKp, "TZ_rules", "EST1EDT0,M3.5.0/2,M10.5.0/3");

			kp.Storage.ControlSaveDB					= iniFile.ReadValue(SectionKp, "control_DB", true);

			// Defaults 1000, 1000 and 50 match the last arguments FromModel passes for these keys.
			kp.Storage.EventLogRecordsCount       = iniFile.ReadValue(SectionDatabase, "SizeGEvent", 1000);
			kp.Storage.TimeSyncEventLogRecordsCount = iniFile.ReadValue(SectionDatabase, "SizeGTime", 1000);
			kp.Storage.DiagEventLogStorageSize       = iniFile.ReadValue(SectionDatabase, "SizeGDiag", 50);

			#region Журналы
			// Each log size is 0 when its key is absent.
			kp.Log.AccSrvLogSize          = iniFile.ReadValue(SectionLogFile, "accsrv", 0);
			kp.Log.SpvisLogSize           = iniFile.ReadValue(SectionLogFile, "spvis", 0);
			kp.Log.TSTIILogSize           = iniFile.ReadValue(SectionLogFile, "tstii", 0);
			kp.Log.LCDLogSize             = iniFile.ReadValue(SectionLogFile, "lcd", 0);
			kp.Log.SborLogSize            = iniFile.ReadValue(SectionLogFile, "sbor", 0);
			kp.Log.SaveToDBLogSize        = iniFile.ReadValue(SectionLogFile, "dbase", 0);
			kp.Log.TimeSyncLogSize        = iniFile.ReadValue(SectionLogFile, "sync", 0);
			kp.Log.QueryLogSize           = iniFile.ReadValue(SectionLogFile, "serial", 0);

			// When serial.bf.enable is true, the size comes from serial.bf and replaces the serial
			// value. FromModel sets the flag whenever QueryLogSize > 0, so a size of 500 goes to
			// serial.bf and reads back as 500.
			if(iniFile.ReadValue(SectionLogFile, "serial.bf.enable", false))
			{
				kp.Log.QueryLogSize = iniFile.ReadValue(SectionLogFile, "serial.bf", 0);
			}

			kp.Log.ErrorLogSize           = iniFile.ReadValue(SectionLogFile, "uchet.err", 100);

			#endregion

            return true;
        }

        /// <summary>
        /// Runs for every controller type. The file is not loaded first, so its contents come only
        /// from the values written here, and SaveFile stores them at the end.
        /// </summary>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            var path = "/TM/uspd.ini";
            LogManager.GetCurrentClassLogger().Info("Формируем файл " + path);
            
			var iniFile = new IniWrapper(ExtensionsPath.CombineWin(dir, path), IniWrapper.TypeSort.None);

            ControllerUSPD tempUspd;
			if (kp.IsUSPDControllerType(out tempUspd))
            {
                // AddressTC and TC_Offset are fixed values that ToModel does not read back.
                iniFile.WriteValue(SectionKp, "AddressTC", 256);
                iniFile.WriteValue(SectionKp, "TC_Offset", 0);
				iniFile.WriteValue(SectionKp, "TC_Fixed_min", tempUspd.TcFixedMin, 0);
				iniFile.WriteValue(SectionKp, "TC_ResPower", tempUspd.Config.ReservePowerTC, 24);
			}

            // Watchdog is written only for the VM and SPDim modifications.
            if (kp.ModificationType == KP_Modif.VM || kp.ModificationType == KP_Modif.SPDim)
            {
                iniFile.WriteValue(SectionKp, "Watchdog", true);
            }

			// True when at least one center channel is a slave; it adds three profile keys further
			// down.
			bool isKp2 = kp.Channels.Centers.Any(ch => ch.TypeServer == TypeServer.Slave);

			// Also stores the computed type on this object.
			TypeController = GetTypeController(kp);
			iniFile.WriteValue(SectionKp, "Type", TypeController);
			iniFile.WriteValue(SectionKp, "WaitTime", kp.SOEV.WaitSyncTime);
		
			iniFile.WriteValue(SectionKp, "Multip_koeff", kp.Accounting.UseDeviceCoef, false);
			// Both coefficient keys carry the same flag, which ToModel combines with OR.
			iniFile.WriteValue(SectionKp, "Use_koeff_CEE", kp.Accounting.UseDeviceCoef, false);
            iniFile.WriteValue(SectionKp, "PeriodReadJournal", kp.Accounting.EventLogQueryPeriod, 240);
            iniFile.WriteValue(SectionKp, "prio_uchet", (int)kp.Accounting.CommonDataPriority, 2);
            iniFile.WriteValue(SectionKp, "prio_event", (int)kp.Accounting.EventsPriority, 0);
            // The per-queue priorities pass the common priority as the last argument, the same
            // value ToModel uses as their default.
            iniFile.WriteValue(SectionKp, "prio_prof", (int)kp.Accounting.CommProfilePriority, (int)kp.Accounting.CommonDataPriority);
            iniFile.WriteValue(SectionKp, "prio_short", (int)kp.Accounting.TechProfilePriority, (int)kp.Accounting.CommonDataPriority);
            iniFile.WriteValue(SectionKp, "prof_demand", (int)kp.Accounting.IndicationPriority, (int)kp.Accounting.CommonDataPriority);
            iniFile.WriteValue(SectionKp, "prio_aux", (int)kp.Accounting.AuxDataPriority, (int)kp.Accounting.CommonDataPriority);
            // StructPO is 1 for MPEK software and 2 otherwise; ToModel does not read it.
            iniFile.WriteValue(SectionKp, "StructPO", kp.SoftwareType == KP_Software.MPEK ? 1 : 2);

			iniFile.WriteValue(SectionKp, "TZ_rules", kp.Accounting.DaylightTransitionRules,
							   "EST1EDT0,M3.5.0/2,M10.5.0/3");

			iniFile.WriteValue(SectionKp, "DelaySaveInDB", kp.Storage.DelaySaveInDB, 0);
			iniFile.WriteValue(SectionKp, "SaveMerkTUasCU", kp.Accounting.SaveTechProfileAsComm, false);
			iniFile.WriteValue(SectionKp, "Aux_compatable", kp.Accounting.CompatibilityMode, false);

		    // journals_ms, using_jps, vdir and Current_mA are written with fixed values, whatever
		    // the model holds.
		    const bool isJournalsMs = true;
			iniFile.WriteValue(SectionKp, "journals_ms", isJournalsMs);
			iniFile.WriteValue(SectionKp, "control_DB", kp.Storage.ControlSaveDB, true);
			iniFile.WriteValue(SectionKp, "Using_modules", kp.Accounting.UseModules, true);

			iniFile.WriteValue(SectionKp, "using_jps", false);
			iniFile.WriteValue(SectionKp, "vdir", true);
			iniFile.WriteValue(SectionKp, "ZoneMaxTime", kp.Accounting.UseScheduling, false);
            iniFile.WriteValue(SectionKp, "Sync_event", kp.SOEV.TimeSyncEventDelta, 5000);
            iniFile.WriteValue(SectionKp, "Sync_min", kp.SOEV.SyncMin, 2000);
            iniFile.WriteValue(SectionKp, "Sync_max", kp.SOEV.SyncMax, 90000);

			iniFile.WriteValue(SectionKp, "Transition_CP", kp.Accounting.ConsiderTimeTransitionRules, false);

            // prdata is true only for DlmsComm; ToModel rebuilds UchetSpace from this key and
            // std_format.
            iniFile.WriteValue(SectionKp, "std_format", kp.Accounting.GOST(), false);
            iniFile.WriteValue(SectionKp, "prdata", kp.Accounting.UchetSpace == UchetSpace.DlmsComm, false);

            iniFile.WriteValue(SectionKp, "Current_mA", false);

		    if(isKp2)
		    {
				iniFile.WriteValue(SectionKp, "Prof_compatable", false);
				iniFile.WriteValue(SectionKp, "Eventmq_profile", false);
				iniFile.WriteValue(SectionKp, "Arhiv_split_profile", true);
		    }

            // "Database"
			iniFile.WriteValue(SectionDatabase, "SizeGEvent", kp.Storage.EventLogRecordsCount, 1000);
			iniFile.WriteValue(SectionDatabase, "SizeGTime", kp.Storage.TimeSyncEventLogRecordsCount, 1000);
			iniFile.WriteValue(SectionDatabase, "SizeGDiag", kp.Storage.DiagEventLogStorageSize, 50);

			// для СПОДКУ
		    if (kp.SoftwareType == KP_Software.MPEK)
		    {
				// MPEK software also gets fixed sizes for further database tables, none of which
				// ToModel reads.
				iniFile.WriteValue(SectionDatabase, "SizeYear", 1000);
				iniFile.WriteValue(SectionDatabase, "SizeMonth", 1000);
				iniFile.WriteValue(SectionDatabase, "SizeDay", 1000);
				iniFile.WriteValue(SectionDatabase, "SizeTC", 1000);
				iniFile.WriteValue(SectionDatabase, "SizeEvent", 1000);
				iniFile.WriteValue(SectionDatabase, "SizeParam", 500);
				iniFile.WriteValue(SectionDatabase, "SizeAux", 200);
				iniFile.WriteValue(SectionDatabase, "SizeShort", 200);
				iniFile.WriteValue(SectionDatabase, "SizeProfSave", 300);
				iniFile.WriteValue(SectionDatabase, "SizeProf", 100000);
		    }
		    
            // "LogFile"
            iniFile.WriteValue(SectionLogFile, "accsrv", kp.Log.AccSrvLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "spvis", kp.Log.SpvisLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "tstii", kp.Log.TSTIILogSize, 0);
			iniFile.WriteValue(SectionLogFile, "lcd", kp.Log.LCDLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "sbor", kp.Log.SborLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "dbase", kp.Log.SaveToDBLogSize, 0);
			// The four db_* keys repeat the dbase size; ToModel reads only dbase.
			iniFile.WriteValue(SectionLogFile, "db_accsrv", kp.Log.SaveToDBLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "db_spvis", kp.Log.SaveToDBLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "db_lcd", kp.Log.SaveToDBLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "db_tstii", kp.Log.SaveToDBLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "sync", kp.Log.TimeSyncLogSize, 0);
			// Here serial holds only whether the exchange log is on; the size itself goes to
			// serial.bf.
			iniFile.WriteValue(SectionLogFile, "serial", (kp.Log.QueryLogSize > 0), false);

			// т.к. в прошлом вывод журнала обменов был только в режиме "only"
			iniFile.WriteValue(SectionLogFile, "serial.bf", kp.Log.QueryLogSize, 0);
			iniFile.WriteValue(SectionLogFile, "serial.bf.enable", (kp.Log.QueryLogSize > 0), false);

			iniFile.WriteValue(SectionLogFile, "uchet.err", kp.Log.ErrorLogSize, 100);

			// ToModel does not read path back.
			iniFile.WriteValue(SectionLogFile, "path", kp.Log.Path, "/ram");

			// Saves every value written above; the returned path is relative to dir.
			iniFile.SaveFile();
            
			return new []{path};
        }
        #endregion
    }
}
