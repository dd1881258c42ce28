/*
 * Converts between the controller model and the addrcnv.1.csv package file, whose lines have the
 * form "key=address" and are stored in code page 1251. FromModel walks the controller's busy
 * address ranges for meter agents and writes one line for each nonzero AI, TS or TU range,
 * building the key with BmrzObjId. ToModel reads the file back and matches each key to a meter
 * agent by device number. It collects one address per agent and type, then sets the IED base
 * addresses from them. Both methods reduce the same path to its final segment, so they read and
 * write the same package entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles.RAY.AddrconvIni
{
    public class AddrcnvCsv
    {
        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns false only when the package lacks the file. Otherwise it returns true, even if
        /// lines were skipped and logged as errors.
        /// </summary>
        public bool ToModel(Controller kp, IPackage package)
        {
            var addrcnvFull = package.GetFile(Path.GetFileName("/KPR/BASE/CFG/addrcnv.1.csv"));
            if (addrcnvFull == null)
                return false;

            var meters = kp.IU.AllMeters().ToList();
            var tit = new Dictionary<AgentMeter, int>();
            var ts = new Dictionary<AgentMeter, int>();
            var tu = new Dictionary<AgentMeter, int>();

            using (var reader = new StringReader(Encoding.GetEncoding(1251).GetString(addrcnvFull)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Lines without '=' are skipped. The split is at the first '=', so any further
                    // '=' stays in the address part and makes TryParse fail.
                    var indEq = line.IndexOf('=');
                    if (indEq < 0) continue;
                    var strStruct = line.Substring(0, indEq);
                    var strAddr = line.Substring(indEq + 1);
                    var toi = TObjId.ConvertToToi(strStruct);
                    if (toi == null)
                    {
                        _logger.Error("Структура '{0}' не преобразуется", strStruct);
                        continue;
                    }
                    // Keys for which IsIedAsutp is false are skipped without logging.
                    if (!toi.IsIedAsutp())
                        continue;
                    // If several agents share an ID_IED, only the first is used.
                    var agent = meters.FirstOrDefault(a => a.ID_IED == toi.Devnum);
                    if (agent == null)
                    {
                        _logger.Error("Не найден агент для: " + strStruct);
                        continue;
                    }
                    int addr;
                    if (!int.TryParse(strAddr, out addr))
                    {
                        _logger.Error("Адрес объекта информации для '{0}' не преобразуется из {1}", strStruct, strAddr);
                        continue;
                    }

                    // Types other than the three written by FromModel (dtall, dtbool, dtcmdbool) are
                    // ignored; a repeated line for the same agent and type overwrites the earlier address.
                    // The type is the key's data type field: an IED's TOI keeps none (its pin type is Any for each).
                    var fields = strStruct.Split('.');
                    // For example, "bmrz.0.12.dtbool.0.8" splits into six fields, and fields[3] is
                    // "dtbool", so the address goes to ts. Keys with fewer than four fields match
                    // no case.
                    switch (fields.Length > 3 ? fields[3] : string.Empty)
                    {
                        case "dtbool":
                            ts[agent] = addr;
                            break;
                        case "dtcmdbool":
                            tu[agent] = addr;
                            break;
                        case "dtall":
                            tit[agent] = addr;
                            break;
                    }
                }
            }

            // Base addresses are set only for agents with a dtall line. An agent with only TS or
            // TU lines keeps its old values.
            foreach (var pair in tit)
            {
                var agent = pair.Key;
                meters.Remove(agent);
                var meter = agent.Device as Meter;
                if (meter == null)
                {
                    _logger.Error("Агент без устройства: " + agent.NameView);
                    continue;
                }

                // Meters without SupportIU are left unchanged.
                if (!meter.SupportIU) continue;

                meter.IED.BaseAddressTIT = pair.Value;

                int itemp;
                // A missing TS or TU address, or one equal to the TIT base, is stored as 0. For
                // example, dtall=100 with dtbool=100 gives BaseAddressTS 0, while dtbool=200 gives
                // 200.
                if (ts.TryGetValue(agent, out itemp) && itemp != pair.Value)
                    meter.IED.BaseAddressTS = itemp;
                else
                    meter.IED.BaseAddressTS = 0;

                if (tu.TryGetValue(agent, out itemp) && itemp != pair.Value)
                    meter.IED.BaseAddressTU = itemp;
                else
                    meter.IED.BaseAddressTU = 0;
            }

            return true;
        }

        /// <summary>
        /// Формирует addrcnv.1.csv: по строке "ключ=адрес" на каждый занятый диапазон адресов ИУ
        /// (dtall - измерения, dtbool - сигналы, dtcmdbool - команды), как addrconv.ini на QNX.
        /// </summary>
        public bool FromModel(Controller kp, IPackage package)
        {
            var text = new StringBuilder();
            foreach (Controller.BusyAddress item in kp.BusyAddressMeters(null, true, false))
            {
                var agent = item.Agent as AgentMeter;
                // Entries not owned by a meter agent, or at address 0, are not written.
                if (agent == null || (long)item.Address == 0)
                    continue;

                string dtype;
                if (item.Range == KP_BusyAddress.TypeRange.AI)
                    dtype = "dtall";
                else if (item.Range == KP_BusyAddress.TypeRange.TS)
                    dtype = "dtbool";
                else if (item.Range == KP_BusyAddress.TypeRange.TU)
                    dtype = "dtcmdbool";
                else
                    continue;

                // For example, ID_IED 12 with a TS range of 8 allocated addresses at 200 writes
                // "bmrz.0.12.dtbool.0.8=200" followed by LF.
                text.Append(BmrzObjId(agent.ID_IED, dtype, item.AllocatedAddresses)).Append('=').Append(item.Address).Append("\n");
            }

            package.AddFile(Path.GetFileName("/KPR/BASE/CFG/addrcnv.1.csv"), Encoding.GetEncoding(1251).GetBytes(text.ToString()));
            return true;
        }

        /// <summary>
        /// The pin count goes in the last field. ToModel reads only the type field at index 3.
        /// </summary>
        private string BmrzObjId(int devnum, string dtype, int pins)
        {
            return string.Format("bmrz.0.{0}.{1}.0.{2}", devnum, dtype, pins);
        }
    }
}
