/*
 * Builds the list of addressing table descriptions for a controller in two stages that append to
 * one shared list: default tables first, when requested or when the controller reports default
 * addressing, then every non-default table in kp.Addressing.Tables. Both stages read the same
 * measurement dictionary, fetched once. Default tables list the measurements from that dictionary,
 * skipping inactive meter measurements, plus their retransmitted inputs. Non-default tables list
 * only their configured inputs, deduplicated by UniqueTOI, and add retransmitted inputs only for
 * TOIs not already present. The time spent on each stage is logged through NLog.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Logic.KP.Measurements;
using Melnoro.Model.KP.Task;

namespace Melnoro.CfgFiles.Common.Addressing
{
    /// <summary>
    /// Расширитель для таблиц адресации
    /// </summary>
    public static class AddressingTableInfoExtensions
    {
        /// <summary>
        /// Разделитель используемый для конвертера из объекта в строку
        /// </summary>
        public const string DelimeterStr = ",";

        /// <summary>
        /// Загрузить информацию о таблицах адресации
        /// </summary>
        /// <param name="kp">Модель КП.</param>
        /// <param name="keepDefaultAddressing">Флаг сохранить данные адресации по умолчанию.</param>
        /// <returns>Перечисление данных таблиц</returns>
        public static IEnumerable<TableInfo> LoadTablesInfo(this Controller kp, bool keepDefaultAddressing = true)
        {
            // One stopwatch times both stages; it is reset after the default stage so the second
            // log entry covers only the non-default stage.
            var measureTime = Stopwatch.StartNew();
            // Passed by ref to both loaders, which append to it, so default tables always come
            // before the others; being non-null, it is never replaced by the loaders.
            var tables = new List<TableInfo>();

            // Данные по типам данных
            var measurements = kp.GetAllMeasurementsDic(true, false, false); 

            // Если таблицы по умолчанию должны быть сохранены - то сохраняем их
            if (keepDefaultAddressing || kp.Addressing.IsExistDefaultAddressing)
            {
                // Runs when the caller asks to keep defaults or when the controller has default
                // addressing, so passing false does not suppress existing default tables.
                LoadDefaultAddressingTableInfosFrom(kp, measurements, ref tables);
            
                LogManager.GetCurrentClassLogger().Info("На загрузку таблиц по умолчанию потрачено - {0} мс", measureTime.ElapsedMilliseconds);
                measureTime.Reset();
                measureTime.Start();
            }

            // Грузим иерархию адресации
            LoadAddressingTableInfosFrom(kp, measurements, ref tables);
                
            // If the default stage was skipped, this figure also includes the time taken by
            // GetAllMeasurementsDic.
            LogManager.GetCurrentClassLogger().Info("На формирование таблиц адресации потрачено - {0} мс", measureTime.ElapsedMilliseconds);
            return tables;
        }

        /// <summary>
        /// Загрузить информацию о таблицах адресации по умолчанию из незаполненного КП
        /// </summary>
        /// <param name="kp">КП, в котором содержится информация о таблицах адресации</param>
        /// <param name="Measurements">Измерения, использующиеся в КП</param>
        /// <param name="Tables">Таблицы адресации. Если null - то создается копия</param>
        private static void LoadDefaultAddressingTableInfosFrom(Controller kp, Dictionary<TOI, InputOutput> Measurements, ref List<TableInfo> Tables)
        {
            // Если таблицы равны null - создаем их
            if (Tables == null)
            {
                // Only reached when a caller passes null; LoadTablesInfo always passes an existing
                // list.
                Tables = new List<TableInfo>();
            }

            // Если нет таблиц по умолчанию - выходим
            var defaultTableIds = kp?.GetDefaultAddressingTables(false);
            // A null kp makes defaultTableIds null through the ?. operator, and this check then
            // returns before any table is added.
            if (defaultTableIds.IsNullOrEmpty())
            {
                return;
            }

            // Перебираем все таблицы
            foreach (var tableId in defaultTableIds)
            {
                // May be null; the measurement rows below are still built from Measurements, and
                // only the retransmission step depends on this table.
                var tableAddressing = kp.Addressing.GetTable((int)tableId);
                // The enum value selects which centers use this table and is passed to each row so
                // it can compute the address for that addressing type.
                var typeAddressing = tableId.ToDefaultAddressing();
                // Default tables always report the default protocol, not a protocol stored on the
                // table.
                var typeProtocol = AddressingProtocol.DefaultProtocol();
                
                // Получаем используемые ЦС для данных по умолчанию
                string usedCenterNames = string.Empty;
                if (kp.Channels.Centers != null)
                {
                    var usedCenters = kp.Channels.Centers.Where(ch => ch.AddressingTypeEValue == typeAddressing);
                    if (usedCenters.IsNullOrEmpty() == false)
                    {
                        // Center names are joined with the delimiter; for example, centers named
                        // "A" and "B" give "A,B", which TableInfo.FullName appends after " : ".
                        usedCenterNames = string.Join(DelimeterStr, usedCenters.Select(ch => ch.NameID).ToArray());
                    }
                }

                // Создаем очищенный объект таблицы и добавляем его в перечисление
                var tableInfo = new TableInfo
                                {
                                    ID = (int)tableId,
                                    Name = AddresingTable.GetName(tableId),
                                    ProtocolType = AddressingProtocol.NameByProtocol(typeProtocol),
                                    UsedChannels = usedCenterNames
                                };
                // Added before its rows exist; the same object is filled by
                // AddMeasurementAddressings at the end of the loop body.
                Tables.Add(tableInfo);

                var newMeasurementAddressings = new List<MeasurementAddressingInfo>();
                // Перебираем все измерения и заносим их в таблицу
                if (Measurements.IsNullOrEmpty() == false)
                {
                    foreach (var pairDic in Measurements)
                    {
                        var key = pairDic.Key;
                        var io = pairDic.Value;
                        if (key == null) continue;

                        // Пропускаем неактивные измерения счетчиков.
                        if (io.Activity == false)
                        {
                            // Inactive measurements are skipped only when their parent is a Meter;
                            // inactive measurements with any other parent are still listed.
                            if (io.Parent is Meter)
                            {
                                continue;
                            }
                        }
                            
                        MeasurementAddressingInfo addressingInfo;
                        // A DTU row carries two extra TOIs: BaseSourceOff goes into the
                        // constructor's off parameter and BaseSourceOn into its on parameter; the
                        // constructor itself tries the Common TOI type, then Command.
                        if (io is IOutputDtu)
                        {
                            var tuToi = (io as IOutputDtu)?.BaseSourceOff?.GetToi();
                            var tiToi = (io as IOutputDtu)?.BaseSourceOn?.GetToi();
                            addressingInfo = new MeasurementAddressingInfo(io, tuToi, tiToi, typeAddressing);
                        }
                        else
                        {
                            // The TOI type comes from the dictionary key, which determines the
                            // row's TOI, address and name.
                            var typeTOI = io.GetToiTypeBy(key);
                            addressingInfo = new MeasurementAddressingInfo(io, typeAddressing, typeTOI);
                        }
                        if (addressingInfo != null)
                        {
                            newMeasurementAddressings.Add(addressingInfo);
                        }
                    }
                }

                // Если есть ретранслированные данные - заносим их в таблицу
                if (tableAddressing != null && tableAddressing.RetransmissionInputs.IsNullOrEmpty() == false)
                {
                    // Appended after the measurements without any duplicate check, unlike the
                    // non-default loader.
                    foreach (var riAddressing in tableAddressing.RetransmissionInputs)
                    {
                        var addressingInfo = new MeasurementAddressingInfo(riAddressing);
                        
                        newMeasurementAddressings.Add(addressingInfo);
                    }
                }

                // Creates the row list even when nothing was collected, so every default table
                // ends with a non-null list.
                tableInfo.AddMeasurementAddressings(newMeasurementAddressings);
            }
        }

        /// <summary>
        /// Загрузить информацию о таблицах адресации из незаполненного КП
        /// </summary>
        /// <param name="kp">КП, в котором содержится информация о таблицах адресации</param>
        /// <param name="Measurements">Измерения, использующиеся в КП</param>
        /// <param name="Tables">Таблицы адресации. Если null - то создается копия</param>
        private static void LoadAddressingTableInfosFrom(Controller kp, Dictionary<TOI, InputOutput> Measurements, ref List<TableInfo> Tables)
        {
            // Если таблицы равны null - создаем их
            if (Tables == null)
            {
                Tables = new List<TableInfo>();
            }

            // With no addressing or no tables, nothing is appended and the default tables already
            // in the list remain.
            if (kp?.Addressing == null || kp.Addressing.Tables.IsNullOrEmpty())
            {
                return;
            }

            // Перебираем все таблицы
            foreach (var tableAddressing in kp.Addressing.Tables)
            {
                // Default tables are skipped here because they are handled by the default loader,
                // or left out when defaults were not requested.
                if(tableAddressing == null || tableAddressing.IsDefaultTable) continue;

                // Centers are matched on the integer AddressingTypeValue here, whereas default
                // tables match on the enum value.
                var tableId = tableAddressing.Identifier;

                // Делаем копию строки с используемыми сечениями
                var usedChannels = string.Empty;
                List<int> centerNumbers = new List<int>();
                if (kp.Channels.Centers.IsNullOrEmpty() == false)
                {
                    var usedChannelsMas = kp.Channels.Centers.Where(ch => ch.AddressingTypeValue == tableId);
                    if (usedChannelsMas.IsNullOrEmpty() == false)
                    {
                        foreach (var usedChannel in usedChannelsMas)
                        {
                            // Section numbers and names are collected from the same filtered
                            // centers, so both lists follow the same order.
                            centerNumbers.Add(usedChannel.NumberSection);
                        }
                        usedChannels = string.Join(DelimeterStr, usedChannelsMas.Select(ch => ch.NameID).ToArray());
                    }
                }
                

                // Создаем очищенный объект таблицы и добавляем его в перечисление
                var tableInfo = new TableInfo
                                {
                                    ID = tableId,
                                    Name = tableAddressing.Name,
                                    ProtocolType = AddressingProtocol.NameByProtocol(tableAddressing.TypeProtocol),
                                    UsedChannels = usedChannels,
                                    UsedCenterNumbers = centerNumbers,
                                };

                // Создаем таблицу адресации данных так чтобы все TOI были уникальные
                var newMeasurementAddressings = new Dictionary<TOI, MeasurementAddressingInfo>();
                // Перебираем все измерения и заносим их в таблицу
                if (Measurements.IsNullOrEmpty() == false &&
                    tableAddressing.Inputs.IsNullOrEmpty() == false)
                {
                    foreach (var inputAddressing in tableAddressing.Inputs)
                    {
                        var io = inputAddressing.LinkedIO;
                        // LinkedIO is used first; only when it is null is the measurement looked
                        // up by UniqueTOI. An input with neither is dropped, and only the first
                        // input with a given UniqueTOI is kept.
                        if (io != null || Measurements.TryGetValue(inputAddressing.UniqueTOI, out io))
                        {
                            if (newMeasurementAddressings.ContainsKey(inputAddressing.UniqueTOI) == false)
                            {
                                if (inputAddressing.LinkedIO == null)
                                {
                                    // Writes the found measurement back onto the controller's
                                    // input, so later loads find it without a lookup.
                                    inputAddressing.LinkedIO = io;
                                }

                                var typeTOI = io.GetToiTypeBy(inputAddressing.UniqueTOI);
                                // The constructor uses this name unless it is blank or whitespace,
                                // in which case it falls back to the input's NameView.
                                var addressingName = io.NameBy(typeTOI, true);

                                if (io is IOutputDtu)
                                {
                                    var tuToi = (io as IOutputDtu)?.BaseSourceOff?.GetToi();
                                    var tiToi = (io as IOutputDtu)?.BaseSourceOn?.GetToi();

                                    // Unlike in default tables, the DTU row's own TOI comes from
                                    // the input's UniqueTOI.
                                    var addressingInfo = new MeasurementAddressingInfo(inputAddressing, tuToi, tiToi, addressingName);

                                    newMeasurementAddressings[inputAddressing.UniqueTOI] = addressingInfo;
                                }
                                else
                                {
                                    var addressingInfo = new MeasurementAddressingInfo(inputAddressing, addressingName);

                                    newMeasurementAddressings[inputAddressing.UniqueTOI] = addressingInfo;
                                }
                            }
                        }
                    }
                }

                // Если есть ретранслированные данные - заносим их в таблицу (кроме уже заполненных данных)
                if (tableAddressing.RetransmissionInputs.IsNullOrEmpty() == false)
                {
                    foreach (var riAddressing in tableAddressing.RetransmissionInputs)
                    {
                        // An input and a retransmitted entry with the same TOI yield only the
                        // input's row.
                        if (newMeasurementAddressings.TryGetValue(riAddressing.UniqueTOI, out var tmpAddressingInfo) == false)
                        {
                            var addressingInfo = new MeasurementAddressingInfo(riAddressing);
                            newMeasurementAddressings[riAddressing.UniqueTOI] = addressingInfo;
                        }
                    }
                }

                // When nothing was collected, MeasurementAddressingInfos stays null for this
                // table, unlike default tables, so GetSortedMeasurementAddressingInfos returns
                // null for it.
                if(newMeasurementAddressings.IsNullOrEmpty() == false)
                {
                    // Dictionary value order is unspecified; GetSortedMeasurementAddressingInfos
                    // sorts rows by address when order matters.
                    tableInfo.AddMeasurementAddressings(newMeasurementAddressings.Values);
                }

                // Added only after its rows are filled, in the order of kp.Addressing.Tables.
                Tables.Add(tableInfo);
            }
        }
    }
}
