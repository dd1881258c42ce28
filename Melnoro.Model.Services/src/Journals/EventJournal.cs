/*
 * Reads the header and records of a journal table through EcontTbl and converts each record's
 * error code into a display text and a source. Names come from IvkeErrorCodes. For the two
 * file-change event codes, the record's address also selects a file name from the static tables,
 * where each entry's array position is its file code.
 */
using System.Collections.Generic;
using System.IO;
using Melnoro.CfgFiles.Common.EcontTbl;
using Melnoro.CfgFiles.Common.Journals.Enums;
using Melnoro.CfgFiles.Common.Journals.Strings;
using Melnoro.CfgFiles.Common.Wrappers.Tbl;

namespace Melnoro.Model.Services.Journals
{
    public class EventJournal
    {
        /// <summary>
        /// A single parser instance is created per EventJournal and reused by both read methods.
        /// </summary>
        private readonly EcontTbl _tbl;
        /// <summary>
        /// Index equals the file code for EvKPChangePO events. The table has fewer than 100
        /// entries, so code 100 falls through to Evn8POFile100.
        /// </summary>
        private static readonly string[] Evn8POfiles = new[]
            {
                "accsrv",
                "archbufer",
                "archmq",
                "ark2frvr",
                "auth",
                "ctask",
                "DaemonC",
                "emb",
                "eventbufer",
                "eventmq",
                "filesrv",
                "filesrv2",
                "fscn",
                "god",
                "gt_shst",
                "iec104",
                "iecdisp",
                "ipse",
                "lcd",
                "momed",
                "msgdt",
                "prdata",
                "prii41",
                "reader",
                "rxcan",
                "sbor",
                "sbor_old",
                "sbor_ce",
                "sbor_axx0",
                "sbor_set",
                "sbor_merk",
                "sbor_abb",
                "sbor_valnevia",
                "sbor_epqs",
                "spawner",
                "spvis",
                "stacan",
                "svcon",
                "tm",
                "tmiec",
                "tmm",
                "transfil",
                "trm",
                "tstii",
                "updater",
                "xdispprh",
                "xi41",
                "xrcfrm",
                "xrcfrmh",
                "xrcfrmi",
                "xrxcomm",
                "xtxcomm",
                "/bin/chmod",
                "tu.exe",
                "/InDev/ASUTP",
                "Teplo1",
                "teplo.dir/teplo1_sbor"
            };

        private const string Evn8POFile100 = @"/KPR/kpr-01";
        /// <summary>
        /// Same scheme for EvKPChangeUst events, with code 100 mapped to Evn9UstFile100.
        /// </summary>
        private static readonly string[] Evn9Ustfiles = new[]
            {
                "link.ini"
                , "accsrv.ini"
                , "addrconv.ini"
                , "emb.ini"
                , "enlog.ini"
                , "events.ini"
                , "filesrv.ini"
                , "godbless.ini"
                , "hilink.ini"
                , "iecdefs.ini"
                , "maxtime.ini"
                , "updater.ini"
                , "mnem.cfg"
                , "udmp2.uf"
                , "udiu.uf"
                , "uduchet.uf"
                , "udteplo.uf"
                , "udcp2.uf"
                , "uspd.ini"
                , "hardware.ini"
                , "/etc/config/sysinit"
                , "/etc/config/sysinit.1"
                , "/etc/netstart"
                , "arch.ini"
                , "can.ini"
                , "prdata.ini"
                , "tdrd.ini"
                , "teplo.dir/teplo.ini"
                , "teplo.dir/meters1.ini"
            };

        private const string Evn9UstFile100 = @"/KPR/BASE/CFG/active_vXX.dat";

        public EventJournal()
        {
            _tbl = new EcontTbl();
        }

        /// <summary>
        /// A null stream yields null rather than a header, so callers must check the result.
        /// </summary>
        public HeadTbl GetHead(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            return _tbl.GetHead(stream);
        }

        /// <summary>
        /// Same null rule as GetHead; otherwise the sequence comes straight from EcontTbl.
        /// </summary>
        public IEnumerable<EcontRecord> GetRecords(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            return _tbl.GetRecords(stream);
        }

        /// <summary>
        /// Codes from 1000 up return only their registered name. Lower codes also return their
        /// name, and the two file-change codes get a file name appended.
        /// </summary>
        public static string EventType(EcontRecord record)
        {
            int eventCode = (int)record.ErrorCode;
            if ((int)record.ErrorCode >= 1000)
            {
                string customName;
                if (IvkeErrorCodes.TryGetName(eventCode, out customName))
                {
                    return customName;
                }
                return "Неизвестный код события";
            }
            else
            {
                string originalName;
                if (!IvkeErrorCodes.TryGetName(eventCode, out originalName))
                {
                    return "Неизвестный код события";
                }
                //Для событий пуска (8) и останова (9) в адресе передаётся код файла, соответствие кодов и файлов задано таблицами выше
                int fileNumber = (record.Address & 0x7FFF);
                if (record.ErrorCode == IvkeEventCodes.EvKPChangePO)
                {
                    // A code beyond the table that is not 100 yields an empty file name, which
                    // leaves the text ending in a space.
                    return originalName + " " + (fileNumber < Evn8POfiles.Length ? Evn8POfiles[fileNumber] : (fileNumber == 100 ? Evn8POFile100 : string.Empty));
                }
                if (record.ErrorCode == IvkeEventCodes.EvKPChangeUst)
                {
                    return originalName + " " + (fileNumber < Evn9Ustfiles.Length ? Evn9Ustfiles[fileNumber] : (fileNumber == 100 ? Evn9UstFile100 : string.Empty));
                }
                return originalName;
            }
        }

        public static string EventSource(EcontRecord record)
        {
            return IvkeErrorCodes.EventSource(record.ErrorCode);
        }
    }
}
