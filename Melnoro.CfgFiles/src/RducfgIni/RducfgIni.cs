/*
 * Converts between the controller model and rducfg.ini data, whose numbered sections 0–7 map each
 * center's internal input/output addresses to object numbers in the device. ToModelAddressing
 * reads raw bytes and builds one addressing table per center section it finds. ToModel reads
 * /TM/rducfg.ini under a directory and writes addresses and active flags straight onto the
 * inputs/outputs. Both read paths parse each key as either a plain integer address or a dotted
 * object identifier, match it against the section's default address map, prefer active inputs when
 * a key is ambiguous, then deactivate whatever no key matched. FromModelOld goes the other way: it
 * builds an IniWrapper from the model's address map, and its overloads return that data as bytes
 * or save it as a file; the logger is the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.TM.Modules;
using Grid;
using Melnoro.Strings;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles.RducfgIni
{
	/// <summary>
    /// КЦ to *.ini - rducfg
    /// </summary>
	public class RducfgIni
	{
		/// <summary>
		/// One logger per instance, shared by the read and write paths; it traces each matched key
		/// and logs an error for each key that is skipped.
		/// </summary>
		private readonly Logger _logger = LogManager.GetCurrentClassLogger ();

        #region Таблица адресации

        /// <summary>
        /// КОНВЕРТИРОВАТЬ ИЗ ПАРАМЕТРОВ УСТРОЙСТВА В МОДЕЛЬ
        /// </summary>
	    public bool ToModelAddressing(Controller kp, byte[] rducfgConfigData)
	    {
            // флаг загрузки данных из ini
	        bool isIniData = false;

            _logger.Trace("Начало обработки данных конфигурации rducfg.ini для таблиц адресации");

	        // The whole conversion runs only when kp.OnLinux() is true; otherwise the model is
	        // left untouched and the method returns false.
	        if (kp.OnLinux())
            {
                // фильтруем физические входы/выходы с адресом по умолчанию 
                var inputOutputs = kp.TotalInputOutputs().Where(i => i as IuIODefCommon == null).ToArray();

                // список с номерами таблицы адресаци, которые нужно заполнить какй таблицы адресации по умолчанию
                var notNumbersAddressingTable = new List<int> {0, 1, 2, 3, 4, 5, 6, 7};

                // таблицы адресации по умолчанию для сеансов связи (если будет отсутствовать секция rducfg.ini)
                var addressingTables = kp.GetAvailableDefaultAddressingTables();

                // *******************************************************************
                // обработка данных конфигурации
                
                // создаем обертку для ini-файла
                var iniFile = new IniWrapper(rducfgConfigData);

                // With empty data no section is read and isIniData stays false, but the
                // default-table pass below still runs, and every center number is still in the
                // list at that point.
                if (!iniFile.IsEmpty())
	            {
                    // перебираем все центры
                    var numbersCenters = kp.Channels.Centers.GetNumbersCenters();
                    // Section numbers run from 0 to MaxChannels()-1, and only numbers that belong
                    // to an existing center are read; a number of 8 or more is not in the default
                    // list, so the Remove below leaves the list unchanged for it.
                    for (int sectionItem = 0; sectionItem < kp.MaxChannels(); sectionItem++)
		            {
                        if (numbersCenters.Contains(sectionItem))
                        {
                            // запись центра
                            ChannelPU center = kp.CenterByNumber(sectionItem);
                            // With no center for this number nothing is read, and the number stays
                            // in the list, so the center falls back to a default table.
                            if (center != null)
                            {
                                // читаем секцию с именем c[n]
                                // объект для представления строки в ini-подобном файле
                                // формат данных - название объекта, индекс данных в устройстве, сами данные
                                Dictionary<string, Tuple<string, string>> section = iniFile.GetSection(sectionItem.ToString());
                                // The section name is the bare number, e.g. "2"; a null result
                                // means the section is absent and the center is handled by the
                                // default pass at the end.
                                if (section != null)
                                {
                                    // Removing the number marks this center as having its own
                                    // table, so the default-table pass skips it.
                                    notNumbersAddressingTable.Remove(sectionItem);

                                    // необходимо добавить новую таблицу адресации
                                    int numberCenter = sectionItem + 1;
                                    // Each section that is present adds a new table to
                                    // kp.Addressing, and the center is pointed at it through the
                                    // table's Identifier.
                                    var addressingTable = kp.Addressing.AddTable();
                                    addressingTable.Name = $"Адресация Центра №{numberCenter}";

                                    // укажем ее для центра
                                    if (center != null) center.AddressingTypeValue = addressingTable.Identifier;

                                    // Заполняем таблицу адресации
                                    var existsIoAdressing = new HashSet<InputOutput>();
                                    // Pairs each filtered input/output with its default address
                                    // for this section; every key below is matched against these
                                    // pairs.
                                    var baseIoAdressing = inputOutputs.GetAllIoaIec870Default(sectionItem);
                                    _logger.Trace(" Секция [{0}]", sectionItem);
                                    foreach (var itemSectionFileRducfg in section)
                                    {
                                        // поиск вход/выход для таблицы адресации: по внешнему адресу необходимо найти привязку
                                        // внешний адрес, например "60903"
                                        string namePad = itemSectionFileRducfg.Key.PadLeft(5);

                                        // Информационный объект устройства
                                        int objKp;
                                        // Item1 of the value is the object number in the device; a
                                        // value that is not a number or is negative is logged and
                                        // skipped, and nothing is added for that key.
                                        if (!int.TryParse(itemSectionFileRducfg.Value.Item1, out objKp) || objKp < 0)
                                        {
                                            _logger.Error("  {0}: Ошибка преобразования внешнего адреса {1}", namePad, itemSectionFileRducfg.Value);
                                            continue;
                                        }

                                        // количество вхождений символов "." для определения строки
                                        var matches = itemSectionFileRducfg.Key.Count(sym => sym == '.');

                                        // внутренний адрес, например "60903" или "MTF.0.0.65.65.0" или "MTF.0.0.65.65.0.0"
                                        KeyValuePair<InputOutput, int>[] matchingInputOutputs;
                                        // The dot count selects the key format: 0 means an integer
                                        // address compared with the default address, 1 or 5 means
                                        // an identifier string compared with GetToi(), and any
                                        // other count is skipped without a log entry.
                                        switch (matches)
                                        {
                                            case 0:
                                                int objCenter;
                                                // For example, key "60903" parses to 60903 and is
                                                // compared with the default addresses, while "12a"
                                                // fails and is logged.
                                                if (!int.TryParse(itemSectionFileRducfg.Key, out objCenter))
                                                {
                                                    _logger.Error("  {0}: Ошибка преобразования внутреннего адреса {1}", namePad, itemSectionFileRducfg.Key);
                                                    continue;
                                                }

                                                var addrToFind = objCenter;
                                                matchingInputOutputs = baseIoAdressing.Where(io => io.Value == addrToFind).ToArray();
                                                break;

                                            case 1:
                                            case 5:
                                                var toi = TObjId.ConvertToToi(itemSectionFileRducfg.Key);
                                                // A null result means the string could not be
                                                // converted, so the key is logged and skipped.
                                                if (toi == null)
                                                {
                                                    _logger.Error("  {0}: Ошибка преобразования внутреннего объекта {1}", namePad, itemSectionFileRducfg.Key);
                                                    continue;
                                                }

                                                // object.Equals is given a non-null toi here, so an
                                                // input/output whose GetToi() returns null never
                                                // matches.
                                                matchingInputOutputs = baseIoAdressing.Where(io => object.Equals(io.Key.GetToi(), toi)).ToArray();
                                                break;

                                            default:
                                                continue;
                                        }

                                        // A key that matches nothing adds no unit; the
                                        // inputs/outputs it might have named stay out of the set
                                        // unless another key matched them.
                                        if (!matchingInputOutputs.Any())
                                        {
                                            _logger.Error("  {0}: Не найден вход", namePad);
                                            continue;
                                        }

                                        // несколько входов/выхов с одинаковым именем (например, DIh в группах 1 и 6):
                                        // пытаемся выйти из этой ситуации, выуживая один из vardesc
                                        var count = matchingInputOutputs.Count();
                                        // When several inputs/outputs match, only the active ones
                                        // are kept; if none is active, all matches stay and each
                                        // gets the same object number.
                                        if (count > 1)
                                        {
                                            var matchInput = matchingInputOutputs.Where(io => io.Key.Activity).ToArray();
                                            if (matchInput.Any())
                                            {
                                                matchingInputOutputs = matchInput;
                                            }
                                        }

                                        foreach (var ioAdressing in matchingInputOutputs)
                                        {
                                            InputOutput inputOutput = ioAdressing.Key;
                                            existsIoAdressing.Add(inputOutput);
                                            _logger.Trace("  {0}: {1}.{2} -> {3}", namePad, inputOutput.Parent.NameView, inputOutput.Name, objKp);
                                            // objKp is known to be non-negative from the check
                                            // above, so the cast to uint keeps its value.
                                            var addressingUnit = (AddressingUnit) addressingTable.AddInputOutput(inputOutput);
                                            addressingUnit.AddressObjInf = (uint) objKp;
                                        }
                                    }

                                    // деактивация входов/выходов, не фигурирующих в таблицах адресации для текущего центра
                                    foreach (var inputOutput in inputOutputs)
                                    {
                                        // Every filtered input/output gets its active flag for
                                        // this section: true only if some key matched it. For
                                        // example, if keys match 3 of 10 inputs/outputs, the other
                                        // 7 are deactivated for this center.
                                        inputOutput.SetActive(sectionItem, existsIoAdressing.Contains(inputOutput));
                                    }
                                }
                            }
                        }
		            }

                    // проставляем признаки того, что данные из ini
                    isIniData = true;
	            }

                // заполняем оставшиеся центры стандартными таблицами адресации
                if (!addressingTables.IsNullOrEmpty())
                {
                    // Default pass: each center whose section number is still in the list gets the
                    // first available default table; this runs only when such tables exist.
                    foreach (ChannelPU center in kp.Channels.Centers)
                    {
                        int numbersCenter = center.NumberSection;
                        if (notNumbersAddressingTable.Contains(numbersCenter))
                            center.AddressingTypeValue = (int)addressingTables.First();
                    }
                }
            }

            _logger.Trace("Завершение обработки данных конфигурации rducfg.ini для таблиц адресации");

	        // True whenever the data was non-empty, even if no key matched anything.
	        return isIniData;
	    }

	    #endregion

	    #region преобразование в текущей модели

        /// <summary>
        /// КОНВЕРТИРОВАТЬ ИЗ ПАРАМЕТРОВ УСТРОЙСТВА В МОДЕЛЬ
        /// </summary>
        public bool ToModel(Controller kp, string dir, bool isNewRduCfg = false)
        {
            // флаг загрузки данных из ini
            bool isIniData = false;

            _logger.Trace("Начало обработки");

            // Only controllers where IsNewQnxVersion14() holds are processed; otherwise nothing
            // changes and false is returned.
            if (kp.IsNewQnxVersion14())
            {
                // фильтруем физические входы/выходы с адресом по умолчанию 
                var inputOutputs = kp.TotalInputOutputs().Where(i => i as IuIODefCommon == null).ToArray();

                // список с номерами секций, у которые нужно заполнить адреса значениями по умолчанию
                var notNumbersSection = new List<int> {0, 1, 2, 3, 4, 5, 6, 7};

                // *******************************************************************
                // обработка данных конфигурации

                // полный путь до файла конфигурации
                string fileName = dir.CombineWin(@"/TM/rducfg.ini");

                // создаем обертку для ini-файла
                var iniFile = new IniWrapper(fileName);

                // If loading fails, no section is read, but the pass over centers below still
                // resets every center, since all numbers 0–7 are still in the list.
                if (iniFile.LoadFile())
                {
                    // перебираем все центры
                    var numbersCenters = kp.Channels.Centers.GetNumbersCenters();
                    for (int sectionItem = 0; sectionItem < kp.MaxChannels(); sectionItem++)
                    {
                        if (numbersCenters.Contains(sectionItem))
                        {
                            // читаем секцию с именем c[n]
                            // объект для представления строки в ini-подобном файле
                            // формат данных - название объекта, индекс данных в устройстве, сами данные
                            Dictionary<string, Tuple<string, string>> section = iniFile.GetSection(sectionItem.ToString());
                            if (section != null)
                            {
                                // Removing the number excludes this center from the reset pass
                                // after the loop.
                                notNumbersSection.Remove(sectionItem);

                                // заполнение только тех входов/выходов, для которых указаны адреса
                                var existsIo = new HashSet<InputOutput>();
                                // The default addresses for this section; keys are matched against
                                // them, and the stored address is derived from them below.
                                var baseIo = inputOutputs.GetAllIoaIec870Default(sectionItem);
                                _logger.Trace(" Секция [{0}]", sectionItem);
                                foreach (var itemSectionFileRducfg in section)
                                {
                                    // поиск вход/выход для таблицы адресации: по внешнему адресу необходимо найти привязку
                                    // внешний адрес, например "60903"
                                    var namePad = itemSectionFileRducfg.Key.PadLeft(5);
                                    
                                    // привязка - номер объекта в устройстве
                                    int objKp;
                                    // Item1 is the object number; an entry that is not a number or
                                    // is negative is logged and skipped.
                                    if (!int.TryParse(itemSectionFileRducfg.Value.Item1, out objKp) || objKp < 0)
                                    {
                                        _logger.Error("  {0}: Ошибка преобразования внешнего адреса {1}", namePad, itemSectionFileRducfg.Value);
                                        continue;
                                    }

                                    // количество вхождений символов "." для определения строки
                                    var matches = itemSectionFileRducfg.Key.Count(sym => sym == '.');

                                    // внутренний адрес, например "60903" или "MTF.0.0.65.65.0" или "MTF.0.0.65.65.0.0"
                                    KeyValuePair<InputOutput, int>[] matchingInputOutputs;
                                    // Dispatch on the dot count is the same as in
                                    // ToModelAddressing: 0 means an integer address, 1 or 5 means
                                    // an identifier, and anything else is skipped silently.
                                    switch (matches)
                                    {
                                        case 0:
                                            int objCenter;
                                            if (!int.TryParse(itemSectionFileRducfg.Key, out objCenter))
                                            {
                                                _logger.Error("  {0}: Ошибка преобразования внутреннего адреса {1}", namePad, itemSectionFileRducfg.Key);
                                                continue;
                                            }

                                            int addrToFind = objCenter;
                                            matchingInputOutputs = baseIo.Where(io => io.Value == addrToFind).ToArray();
                                            break;

                                        case 1:
                                        case 5:
                                            var toi = TObjId.ConvertToToi(itemSectionFileRducfg.Key);
                                            if (toi == null)
                                            {
                                                _logger.Error("  {0}: Ошибка преобразования внутреннего объекта {1}", namePad, itemSectionFileRducfg.Key);
                                                continue;
                                            }

                                            matchingInputOutputs = baseIo.Where(io => object.Equals(io.Key.GetToi(), toi)).ToArray();
                                            break;

                                        default:
                                            continue;
                                    }

                                    // With no match the key is dropped; the inputs/outputs it
                                    // might have named are reset later unless another key hit
                                    // them.
                                    if (!matchingInputOutputs.Any())
                                    {
                                        _logger.Error("  {0}: Не найден вход", namePad);
                                        continue;
                                    }

                                    // несколько входов/выхов с одинаковым именем (например, DIh в группах 1 и 6):
                                    // пытаемся выйти из этой ситуации, выуживая один из vardesc
                                    var count = matchingInputOutputs.Count();
                                    // When several inputs/outputs match, the active ones are
                                    // preferred; if none is active, all of them take the address.
                                    if (count > 1)
                                    {
                                        var matchInput = matchingInputOutputs.Where((io) => io.Key.Activity).ToArray();
                                        if (matchInput.Any())
                                        {
                                            matchingInputOutputs = matchInput;
                                        }
                                    }

                                    foreach (var ioAdressing in matchingInputOutputs)
                                    {
                                        // привязка указана со смещением (по умолчанию совпадает с внутренним адресом)
                                        InputOutput inputOutput = ioAdressing.Key;
                                        existsIo.Add(inputOutput);
                                        _logger.Trace("  {0}: {1}.{2} -> {3}", namePad, inputOutput.Parent.NameView, inputOutput.Name, objKp);
                                        // The stored address is 0 when the object number equals
                                        // the default address, and the object number otherwise.
                                        // For example, with default 60903, objKp 60903 stores 0
                                        // and objKp 100 stores 100, so 0 keeps the default.
                                        inputOutput.SetAddress(sectionItem, ioAdressing.Value == objKp ? 0 : objKp);
                                    }
                                }

                                // деактивация/сброс входов/выходов, не фигурирующих в секциях
                                foreach (var inputOutput in inputOutputs)
                                {
                                    // Unmatched inputs/outputs are deactivated and their address
                                    // is reset to 0 for this section; matched ones are made
                                    // active.
                                    if (!existsIo.Contains(inputOutput))
                                    {
                                        inputOutput.SetActive(sectionItem, false);
                                        inputOutput.SetAddress(sectionItem, 0);
                                    }
                                    else
                                    {
                                        inputOutput.SetActive(sectionItem, true);
                                    }
                                }
                            }
                        }
                    }

                    // проставляем признаки того, что данные из ini
                    isIniData = true;
                }

                // Centers with no section read get every address reset to 0; only centers of the
                // slave server type also have every input/output activated, and the others keep
                // their current flags.
                foreach (var center in kp.Channels.Centers)
                {
                    var numbersCenter = center.NumberSection;
                    if (notNumbersSection.Contains(numbersCenter))
                    {
                        var serverSlave = (center.TypeServer == TypeServer.slave);
                        foreach (var input in inputOutputs)
                        {
                            input.SetAddress(numbersCenter, 0);
                            if (serverSlave)
                            {
                                input.SetActive(numbersCenter, true);
                            }
                        }
                    }
                }
            }

            _logger.Trace("Завершение обработки");

            return isIniData;
        }

        #endregion

        #region преобразование из текущей модели в формат целевого устройства

        /// <summary>
        /// ИЗ ТЕКУЩЕЙ МОДЕЛИ В ПАРАМЕТРЫ УСТРОЙСТВА
        /// </summary>
        public byte[] GetDataFromModelOld(Controller kp, bool orderByValue, bool isNewRduCfg = false)
        {
            // Returns null when there is no wrapper or it holds no sections; otherwise it returns
            // the serialized data.
            var iniFileWrapper = FromModelOld(kp, orderByValue, isNewRduCfg);
            return iniFileWrapper == null || !iniFileWrapper.Sections().Any() ? null : iniFileWrapper.GetFileData();
        }

        /// <summary>
        /// ИЗ ТЕКУЩЕЙ МОДЕЛИ В ПАРАМЕТРЫ УСТРОЙСТВА
        /// </summary>
        public IniWrapper FromModelOld(Controller kp, bool orderByValue, bool isNewRduCfg = false)
        {
            // первый индекс: 0, 1, 2, 3, 4, 5, 6, 7 - групповой сбор при опросе в режиме ABSOLUTE
            // второй индекс: Группа по типу сигнала - 1, 3, 5, 7, 9, 11, 13, 16
            // список: входы/выходы для привязки
            var mapIoaIec870 = kp.GetMapIoaIec870(IoaStorage.ModeMap.ForRducfgIni);
            
			// объекты работы с файлами конфигураций
            var iniFileWrapper = new IniWrapper (orderByValue ? 
                IniWrapper.TypeSort.ByValueNumber : 
                isNewRduCfg ? IniWrapper.TypeSort.ByParamString : IniWrapper.TypeSort.None);

            // The service section is written before the address sections, so it is part of the
            // wrapper whatever the map holds.
            AddServiceInfo (iniFileWrapper);

            // Exactly 8 centers are walked, so the map must have an entry for each index 0–7; the
            // index also becomes the section name.
            for (int i = 0; i < 8; i++)
            {
                // перебираем все адреса по конкретному центру
                foreach (var dic in mapIoaIec870[i])
                {
                    // адрес в таблице центра
                    int adrTable = dic.Key;
                    
                    // первый объект в параметре
                    var io = dic.Value.FirstOrDefault();

                    // выход или вход
                    var port = io as InputOutput;
                    // The first object's type picks the output: an input/output, an IoaMapRecord,
                    // a string, or anything else, which is written without a comment.
                    if (port != null)
                    {
                        // адрес входа/выхода по умолчанию
                        int ioaCommon = port.GetIoaCommonDefault(i);
                        // An input/output with no default address for this center is warned about
                        // and skipped, along with all of its bits.
                        if (ioaCommon == 0)
                        {
                            _logger.Warn("  [{0}] Нет адреса по умолчанию: {1}", i, port.NameFully());
                            continue;
                        }

                        var measureDts = io as ModInputDTS;
                        if (measureDts != null)
                        {
                            var toi = measureDts.GetToi();
                            if (toi == null)
                            {
                                _logger.Warn("Не найден универсальный идентификатор для измерения ДТС: {0}", port.FullName());
                            }
                            else
                            {
                                // A DTS measurement yields a single line, with its numeric
                                // identifier string as the key and adrTable as the value.
                                iniFileWrapper.WriteValueAndComment(i.ToString(), toi.ToStringNumericTObjId(), adrTable, port.NameFully());
                            }
                        }
                        else
                        {
                            // по каждому биту
                            TOI toi = port.GetToi();
                            if (toi == null)
                            {
                                _logger.Warn("Не найден универсальный идентификатор для измерения ДТУ: {0}", port.FullName());
                            }
                            else
                            {
                                // One line per pin. With capacity 3, the passes see bits = 2, 1,
                                // 0: adrTable a, a+1 and a+2 map to Pinnum+2, Pinnum+1 and Pinnum
                                // for ToProgBit, or to ioaCommon, +1 and +2 otherwise. Only the
                                // first pass passes 3 to NameFully; the others pass -1.
                                int bits = port.CapacityPins();
                                while (bits-- > 0)
                                {
                                    switch (toi.Module)
                                    {
                                        case EModule.ToProgBit:
                                            iniFileWrapper.WriteValueAndComment(i.ToString(),
                                                toi.Devnum + "." + (toi.Pinnum + bits),
                                                adrTable, port.NameFully(bits > 1 ? bits + 1 : -1));
                                            break;

                                        default:
                                            iniFileWrapper.WriteValueAndComment(i.ToString(),
                                                ioaCommon.ToString(),
                                                adrTable, port.NameFully(bits > 1 ? bits + 1 : -1));
                                            break;
                                    }

                                    // Both counters advance together, so consecutive table
                                    // addresses line up with consecutive default addresses.
                                    ioaCommon++;
                                    adrTable++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A map record writes its table address as both key and value, with the
                        // device and signal names as the comment.
                        if (io is IoaStorage.IoaMapRecord)
                        {
                            var record = (IoaStorage.IoaMapRecord) io;
                            // дополнительные ассоциации: название устройства и название сигнала
                            iniFileWrapper.WriteValueAndComment(i.ToString(), adrTable.ToString(), adrTable,
                                record.Device + "." + record.Name);
                        }
                        else
                        {
                            string name = io as string;
                            if (name != null)
                            {
                                // A string object writes the table address as both key and value,
                                // with the string itself as the comment.
                                iniFileWrapper.WriteValueAndComment(i.ToString(), adrTable.ToString(), adrTable, io.ToString());
                            }
                            else
                            {
                                // пока без комментария
                                iniFileWrapper.WriteValue(i.ToString(), adrTable.ToString(), adrTable);
                            }
                        }
                    }
                }
            }

            return iniFileWrapper;
        }

        /// <summary>
        /// ИЗ ТЕКУЩЕЙ МОДЕЛИ В ПАРАМЕТРЫ УСТРОЙСТВА
        /// </summary>
        public IEnumerable<string> FromModelOld(Controller kp, string dir, bool orderByValue, bool isNewRduCfg = false)
        {
            const string fileRducfg = "/TM/rducfg.ini";
            _logger.Info("Формируем файл " + fileRducfg);

            // объекты работы с файлами конфигурации
            var iniFile = FromModelOld(kp, orderByValue, isNewRduCfg);

            // полный путь до файла конфигурации
            string fileName = dir.CombineWin(fileRducfg);
            // The file name is set on the built wrapper before saving, since FromModelOld(kp, …)
            // creates it without a path.
            iniFile.SetFileName(fileName);

            // сохранение конфигурации в файл
	        if (iniFile != null && iniFile.Sections().Any())
	        {
                iniFile.SaveFile();
	            _logger.Trace("Завершение обработки. OK");
                return new []{fileRducfg};
	        }

            _logger.Trace("Завершение обработки. Empty");
	        // An empty sequence tells the caller that no file was produced.
	        return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Добавление информации для сервисных целей
        /// </summary>
        /// <param name="iniFile"></param>
        private void AddServiceInfo(IniWrapper iniFile)
        {
            // A null wrapper is ignored; otherwise the Version key is written into the "Melnoro"
            // section.
            if (iniFile == null)
                return;

            // вставляем его в параметры из текущей модели
            iniFile.WriteValue("Melnoro", "Version", KP_ConfigurationSourceExtension.GetMelnoroVersion());
        }

        #endregion
    }
}
