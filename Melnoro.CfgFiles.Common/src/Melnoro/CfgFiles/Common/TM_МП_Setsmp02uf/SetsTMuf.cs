/*
 * Converts a UF package, made of binary per-module parts, to and from the in-memory model of an MP
 * controller and its telemetry modules. ToModel orders the package's UfPartMP04 parts by a device
 * list and removes modules the package does not list. It then decodes each part's FileData into
 * the matching module's inputs and outputs as a run of fixed channel records (SETS_CH_TIT,
 * SETS_CH_TS, SETS_CH_TU). FromModel reverses this: it encodes the controller and each module into
 * one part and adds it to the package. Times use a 16-bit format where bit 15 means seconds
 * instead of milliseconds, and analog thresholds are scaled between engineering units and raw
 * codes through SensorXRangeTit16. The class keeps no instance state, but the record order inside
 * each stream must match between writing and reading.
 */
using Melnoro.Common.Maths;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grid;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.CfgFiles.Common.TM_csv_udmp2uf;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles.Common.TM_МП_Setsmp02uf
{
    /// <summary>
    /// Класс для работы с файлом в формате UF из проета TM_МП_Setsmp02
    /// </summary>
    public class SetsTMuf
    {
        

        

        #region Поля и константы

        /// <summary>
        /// Raw code written for a threshold that is not assigned and skipped when reading one back;
        /// it is short.MinValue, one below the lowest xrmin (-32767) in SensorXRangeTit16.
        /// </summary>
        const short EmptyThreshhold = -32768;

        /// <summary>
        /// Диапазоны датчиков для 16-битных входов ТИТ
        /// </summary>
        internal static readonly SensorXRange[] SensorXRangeTit16 = new SensorXRange[]
        {
            new SensorXRange { xmax = 27306, xmin = 0, xnull = 0, xrmax = 32767, xrmin = 0 },
            new SensorXRange { xmax = 27306, xmin = 5461, xnull = 5461, xrmax = 32767, xrmin = 5461 },
            new SensorXRange { xmax = 27306, xmin = 0, xnull = 0, xrmax = 32767, xrmin = 0 },
            new SensorXRange { xmax = 13653, xmin = 0, xnull = 0, xrmax = 32767, xrmin = 0 },
            new SensorXRange { xmax = 27306, xmin = 0, xnull = 0, xrmax = 32767, xrmin = -32767 },
            new SensorXRange { xmax = 27306, xmin = 0, xnull = 13653, xrmax = 32767, xrmin = 0 },
            new SensorXRange { xmax = 27306, xmin = 5461, xnull = 16384, xrmax = 32767, xrmin = 5461 },
            new SensorXRange { xmax = 27306, xmin = 0, xnull = 0, xrmax = 32767, xrmin = -32767 },
            new SensorXRange { xmax = 27306, xmin = -27306, xnull = -27306, xrmax = 32767, xrmin = -32767 },
            new SensorXRange { xmax = 27306, xmin = -27306, xnull = -27306, xrmax = 32767, xrmin = -32767 }
        };

        #endregion

        #region Свойства



        #endregion

        #region Методы

        #region Открытые методы

        /// <summary>
        /// Получить упорядоченный массив данных
        /// </summary>
        /// <param name="data">Данные для упорядочивания</param>
        /// <param name="orderRules">По какому порядку выстраивать</param>
        /// <returns>Упорядоченный массив данных</returns>
        private UfPartMP04[] GetOrderedArrayOfData(IEnumerable<UfPartMP04> data, IEnumerable<DeviceInfoInTOI> orderRules)
        {
            // With nothing to order or no rules, the parts keep their package order.
            if (data.IsNullOrEmpty() || orderRules.IsNullOrEmpty())
            {
                return data.ToArray();
            }

            // result collects parts in rule order, while remainderList holds the parts not yet
            // claimed, so each part is placed at most once even if a rule repeats.
            List<UfPartMP04> result = new List<UfPartMP04>();

            List<UfPartMP04> remainderList = data.ToList();
            foreach (DeviceInfoInTOI orderItem in orderRules)
            {
                // A part matches a rule only when Devnum is equal and the types form one of the
                // five listed ModuleType/EModule pairs; the first such part still unclaimed is
                // taken.
                UfPartMP04 modItem = remainderList.FirstOrDefault(d =>
                    {
                        if (d.Devnum == orderItem.Devnum)
                        {
                            if (d.Type == ModuleType.TS && orderItem.Devtype == ObjId.EModule.ModuleTS)
                            {
                                return true;
                            }

                            if (d.Type == ModuleType.TIT && orderItem.Devtype == ObjId.EModule.ModuleTIT)
                            {
                                return true;
                            }

                            if (d.Type == ModuleType.TU && orderItem.Devtype == ObjId.EModule.ModuleTU)
                            {
                                return true;
                            }

                            if (d.Type == ModuleType.USO && orderItem.Devtype == ObjId.EModule.ModuleUSO)
                            {
                                return true;
                            }

                            if (d.Type == ModuleType.MP04 && orderItem.Devtype == ObjId.EModule.ModuleMP04)
                            {
                                return true;
                            }
                        }

                        return false;
                    });
                // A rule with no matching part adds nothing.
                if (modItem != null)
                {
                    result.Add(modItem);
                    remainderList.Remove(modItem);
                }
            }

            // Parts no rule claimed go at the end in their original relative order; for example
            // parts [TS 2, TIT 1, TU 5] with rules [(1, TIT), (2, TS)] give [TIT 1, TS 2, TU 5].
            if (!remainderList.IsNullOrEmpty())
            {
                result.AddRange(remainderList);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Передаёт модели информацию из контейнера НПП
        /// </summary>
        /// <param name="kp">Модель контроллера</param>
        /// <param name="package">Контейнер данных НПП</param>
        /// <param name="sensors">Список информации из конфигурации на датчики связанные с модулями</param>
        /// <param name="orderDevicesInTOI">Информация по порядку устройств в ТОИ</param>
        public bool ToModel(Controller kp, UfPackage package, IList<Sensor> sensors, IEnumerable<DeviceInfoInTOI> orderDevicesInTOI)
        {
            // Any failure clears result, but the loop goes on, so every part is still applied to
            // the model.
            bool result = true;

            ControllerMP04 mp;
            // A controller that is not an MP controller is left untouched, and the method returns
            // true.
            if (kp.IsMPControllerType(out mp))
            {
                // Only UfPartMP04 parts take part; any other part type in the package is ignored.
                UfPartMP04[] modules =
                    this.GetOrderedArrayOfData(package.Data.OfType<UfPartMP04>().ToArray(), orderDevicesInTOI).ToArray();
                // An empty package changes nothing in the model, so no modules are removed.
                if (modules.Any())
                {
                    // Removal runs before filling, so only modules whose type and Devnum appear in
                    // the package remain in the model.
                    RemoveExcessModules(mp, modules);

                    Melnoro.Model.KP.Task.TM.Modules.TaskModTM tm = mp.TM;
                    foreach (UfPartMP04 mod in modules)
                    {
                        // Each of the four module types is looked up by Devnum and filled; its
                        // continue skips GetDevInfoMp. A null lookup or a failed decode makes the
                        // result false.
                        switch (mod.Type)
                        {
                            case ModuleType.TIT:
                                {
                                    ModuleTIT modTit = tm.ModuleTITbyDevnum(mod.Devnum, true);
                                    if (modTit != null && GetDevInfoTit(modTit, mod, sensors))
                                    {
                                        continue;
                                    }
                                }
                                result = false;
                                continue;
                            case ModuleType.TU:
                                {
                                    ModuleTU modTu = tm.ModuleTUbyDevnum(mod.Devnum, true);
                                    if (modTu != null && GetDevInfoTu(modTu, mod))
                                    {
                                        continue;
                                    }
                                }
                                result = false;
                                continue;
                            case ModuleType.USO:
                                {
                                    ModuleUSO modUso = tm.ModuleUSObyDevnum(mod.Devnum, true);
                                    if (modUso != null && GetDevInfoUso(modUso, mod, sensors))
                                    {
                                        continue;
                                    }
                                }
                                result = false;
                                continue;
                            case ModuleType.TS:
                                {
                                    ModuleTS modTs = tm.ModuleTSbyDevnum(mod.Devnum, true);
                                    if (modTs != null && GetDevInfoTs(modTs, mod))
                                    {
                                        continue;
                                    }
                                }
                                result = false;
                                continue;
                        }

                        // Parts of any other type, such as MP04, are decoded as the controller's
                        // own discrete inputs.
                        if (!GetDevInfoMp(mp, mod))
                        {
                            result = false;
                            // Если произошла хоть какая-нибудь загвоздка в чтении, то конфиг заведомо неправильный
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Удаление лишних модулей из дерева модели контроллера
        /// </summary>
        /// <param name="mp04">Контроллер</param>
        /// <param name="modules">Данные из ufa (какие модули подключены)</param>
        private static void RemoveExcessModules(ControllerMP04 mp04, UfPartMP04[] modules)
        {
            // The agent list starts with every agent of the model. Each distinct type and Devnum
            // in the package takes one matching agent off the list, and the agents left over are
            // removed; for example, with model modules TS 1, TS 2 and TIT 3 and package parts TS 1
            // and TIT 3, only TS 2 is removed.
            List<AgentModule> agents = mp04.TM.GetAgents().ToList();
            if (agents.Any())
            {
                // Grouping Devnums in sets means duplicate parts spare only one agent, and MP04
                // parts, which have no case below, spare none.
                Dictionary<ModuleType, HashSet<int>> devnums = new Dictionary<ModuleType, HashSet<int>>();
                foreach (UfPartMP04 mod in modules)
                {
                    HashSet<int> hash;
                    if (!devnums.TryGetValue(mod.Type, out hash))
                    {
                        devnums[mod.Type] = hash = new HashSet<int>();
                    }

                    hash.Add(mod.Devnum);
                }

                foreach (KeyValuePair<ModuleType, HashSet<int>> pair in devnums)
                {
                    foreach (int devnum in pair.Value)
                    {
                        switch (pair.Key)
                        {
                            case ModuleType.TIT:
                                {
                                    // When no agent matches, FirstOrDefault gives null and
                                    // Remove(null) leaves the list unchanged.
                                    agents.Remove(agents.FirstOrDefault(
                                        m => m.Device is ModuleTIT && m.Device.Devnum == devnum));
                                }
                                break;

                            case ModuleType.TS:
                                {
                                    agents.Remove(agents.FirstOrDefault(
                                        m => m.Device is ModuleTS && m.Device.Devnum == devnum));
                                }
                                break;

                            case ModuleType.TU:
                                {
                                    agents.Remove(agents.FirstOrDefault(
                                        m => m.Device is ModuleTU && m.Device.Devnum == devnum));
                                }
                                break;

                            case ModuleType.USO:
                                {
                                    agents.Remove(agents.FirstOrDefault(
                                        m => m.Device is ModuleUSO && m.Device.Devnum == devnum));
                                }
                                break;
                        }
                    }
                }
            }

            // The loop walks the local copy made by ToList, so whatever Remove does to the model
            // does not disturb it.
            foreach (AgentModule module in agents)
            {
                module.Remove();
            }
        }

        /// <summary>
        /// Получает упакованную в формат uf модель контроллера или какое-то из его устройств
        /// </summary>
        /// <param name="kp">Модель контроллера</param>
        /// <param name="package">Контейнер данных НПП</param>
        public bool FromModel(Controller kp, UfPackage package)
        {
            ControllerMP04 mp;
            // Returns false for a non-MP controller or a null package; otherwise it returns true
            // even if no part was produced.
            if (!kp.IsMPControllerType(out mp) || package == null)
            {
                return false;
            }

            // The controller's own part is added first (it reaches GetPartUfMp04), followed by one
            // part per module in GetModules order.
            UfPartMP04 mpUf = GetModulePartUf(mp);
            if (mpUf != null)
            {
                package.AddFile(mpUf);
            }

            foreach (ModuleBase module in mp.TM.GetModules())
            {
                UfPartMP04 modUf = GetModulePartUf(module);
                // A module of none of the four types gives null from GetModulePartUf and adds no
                // part.
                if (modUf != null)
                {
                    package.AddFile(modUf);
                }
            }

            return true;
        }

        #endregion

        #region Закрытые методы
        /// <summary>
        /// Упаковывает в временную структуру модуль ТИТ
        /// </summary>
        /// <param name="modTit">Модуль ТИТ</param>
        /// <returns></returns>
        private UfPartMP04 GetPartUfTit(ModuleTIT modTit)
        {
            // At most 24 analog records are written. Inputs are looked up by number 1..count, and
            // a number with no input writes no record.
            int inputsTit = Math.Min(24, modTit.AnalogInputs().Count());
            MemoryStream stream = new MemoryStream();
            for (int i = 0; i < inputsTit; i++)
            {
                ModInputTIT modelInput = modTit.AnalogInputByNumber(i + 1);
                if (modelInput != null)
                {
                    SETS_CH_TIT inputUf = GetInputTit(modelInput);
                    // Bit 5 of AI_AlgAction is set when the sensor output range's controller value
                    // is "5", or when no range is given; only TIT modules set this bit, not USO
                    // ones.
                    bool rangeType = true;
                    if (modelInput.Properties.OutputRangeOfSensor != null)
                    {
                        rangeType = modelInput.Properties.OutputRangeOfSensor.GetValueController().Trim().Equals("5");
                    }

                    BitOperations.SetBitValue(ref inputUf.AI_AlgAction, 5, rangeType);
                    inputUf.ToStream(stream);
                }
            }

            return this.NewModule(modTit, ModuleType.TIT, stream);
        }

        /// <summary>
        /// Упаковывает в временную структуру модуль ТС
        /// </summary>
        /// <param name="modTs">Модуль ТС</param>
        /// <returns></returns>
        private UfPartMP04 GetPartUfTs(ModuleTS modTs)
        {
            // A TS module writes at most 24 discrete-input records, looked up by number from 1.
            int inputs = Math.Min(24, modTs.InputsTS().Count());
            MemoryStream stream = new MemoryStream();
            for (int i = 0; i < inputs; i++)
            {
                ModInputTS modelInput = modTs.InputsTSByNumber(i + 1);
                if (modelInput != null)
                {
                    SETS_CH_TS inputUf = GetInputTs(modelInput);
                    inputUf.ToStream(stream);
                }
            }

            return this.NewModule(modTs, ModuleType.TS, stream);
        }

        /// <summary>
        /// Упаковывает в временную структуру модуль ТУ
        /// </summary>
        /// <param name="modTu">Модуль ТУ</param>
        /// <returns></returns>
        private UfPartMP04 GetPartUfTu(ModuleTU modTu)
        {
            // TU layout is up to 18 TS records followed by up to 12 TU records (30 - 18). A module
            // with 20 inputs and 16 outputs writes 18 and 12, matching the counts GetDevInfoTu
            // reads back.
            const int endOfTS = 18;
            const int endOfTU = 30;
            int inputsTs = Math.Min(endOfTS, modTu.InputsTS().Count());
            int outputTu = Math.Min(endOfTU - endOfTS, modTu.OutputsTU().Count());

            MemoryStream stream = new MemoryStream();
            for (int i = 0; i < inputsTs; i++)
            {
                ModInputTS modelInput = modTu.InputsTSByNumber(i + 1);
                if (modelInput != null)
                {
                    SETS_CH_TS inputUf = GetInputTs(modelInput);
                    inputUf.ToStream(stream);
                }
            }

            for (int i = 0; i < outputTu; i++)
            {
                ModOutputTU output = modTu.OutputTUByNumber(i + 1);
                if (output != null)
                {
                    SETS_CH_TU outputUf = GetOutputTu(output);
                    // Bit 7 of every output's DO_Mode carries the module-level ControlWorkTU flag;
                    // GetDevInfoTu and GetDevInfoUso turn it back on if any output record has it.
                    BitOperations.SetBitValue(ref outputUf.DO_Mode, 7, modTu.ControlWorkTU);
                    outputUf.ToStream(stream);
                }
            }

            return this.NewModule(modTu, ModuleType.TU, stream);
        }

        /// <summary>
        /// Упаковывает в временную структуру модуль УСО
        /// </summary>
        /// <param name="modUso">Модуль УСО</param>
        /// <returns></returns>
        private UfPartMP04 GetPartUfUso(ModuleUSO modUso)
        {
            // USO layout is up to 8 TIT, then 8 TS (16 - 8), then 4 TU (20 - 16) records in this
            // order, which GetDevInfoUso reads back in the same sequence from one stream.
            const int endOfTit = 8;
            const int endOfTS = 16;
            const int endOfTU = 20;
            int inputsTit = Math.Min(endOfTit, modUso.AnalogInputs().Count());
            int inputsTs = Math.Min(endOfTS - endOfTit, modUso.InputsTS().Count());
            int outputTu = Math.Min(endOfTU - endOfTS, modUso.OutputsTU().Count());

            MemoryStream stream = new MemoryStream();
            for (int i = 0; i < inputsTit; i++)
            {
                ModInputTIT modelInput = modUso.AnalogInputByNumber(i + 1);
                if (modelInput != null)
                {
                    SETS_CH_TIT inputUf = GetInputTit(modelInput);
                    inputUf.ToStream(stream);
                }
            }

            for (int i = 0; i < inputsTs; i++)
            {
                ModInputTS modelInput = modUso.InputsTSByNumber(i + 1);
                if (modelInput != null)
                {
                    SETS_CH_TS inputUf = GetInputTs(modelInput);
                    inputUf.ToStream(stream);
                }
            }

            for (int i = 0; i < outputTu; i++)
            {
                ModOutputTU output = modUso.OutputTUByNumber(i + 1);
                if (output != null)
                {
                    SETS_CH_TU outputUf = GetOutputTu(output);
                    BitOperations.SetBitValue(ref outputUf.DO_Mode, 7, modUso.ControlWorkTU);
                    outputUf.ToStream(stream);
                }
            }

            return this.NewModule(modUso, ModuleType.USO, stream);
        }

        /// <summary>
        /// Упаковывает в временную структуру модуль МП04
        /// </summary>
        /// <param name="modMp">МП04</param>
        /// <returns></returns>
        private UfPartMP04 GetPartUfMp04(ControllerMP04 modMp)
        {
            // Null comes from GetModulePartUf when the device is none of the known types; no part
            // is produced then.
            if (modMp == null)
            {
                return null;
            }

            const int countInputsMP = 2;

            // At most two controller inputs are written. They are matched by Pinnum counting from
            // 0, not by position, so only pins 0 and 1 can be written.
            int inputs = Math.Min(countInputsMP, modMp.InputsTS_KP().Count());

            MemoryStream stream = new MemoryStream();
            // Нумерация с нуля
            for (int idx = 0; idx < inputs; idx++)
            {
                InputTS_MP modelInput = modMp.InputsTS_KP().FirstOrDefault(io => io.Pinnum == idx);
                if (modelInput != null)
                {
                    SETS_CH_TS inputUf = GetInputTs(modelInput);

                    inputUf.ToStream(stream);
                }
            }

            return this.NewModule(modMp, ModuleType.MP04, stream);
        }

        /// <summary>
        /// Упаковывает в временную структуру модуль
        /// </summary>
        /// <param name="device">Любое устройство</param>
        /// <returns></returns>
        private UfPartMP04 GetModulePartUf(Device device)
        {
            ModuleTIT modTit = device as ModuleTIT;
            if (modTit != null)
            {
                return this.GetPartUfTit(modTit);
            }

            ModuleTS modTs = device as ModuleTS;
            if (modTs != null)
            {
                return this.GetPartUfTs(modTs);
            }

            ModuleTU modTu = device as ModuleTU;
            if (modTu != null)
            {
                return this.GetPartUfTu(modTu);
            }

            ModuleUSO modUso = device as ModuleUSO;
            if (modUso != null)
            {
                return this.GetPartUfUso(modUso);
            }

            return this.GetPartUfMp04(device as ControllerMP04);
        }

        /// <summary>
        /// Создание модуля и заполнение его характерными полями
        /// </summary>
        /// <param name="device">устройство</param>
        /// <param name="typeModule">тип модуля</param>
        /// <param name="stream">Поток данных</param>
        /// <returns></returns>
        private UfPartMP04 NewModule(Device device, ModuleType typeModule, MemoryStream stream)
        {
            // Devnum, Address and CAN are filled only for modules, so the controller's part keeps
            // their default values.
            var result = new UfPartMP04()
                   {
                       Type = typeModule,
                       FileData = stream.ToArray()
                   };

            if (!device.IsMPControllerType())
            {
                result.Devnum = (byte)device.Devnum;
                result.Address = device.DeviceAddressProperty.Get((byte)0);
                // CAN stores the interface as an offset from CAN1 (the interface one step above
                // CAN1 gives 1); reading adds it back with KP_Interface.CAN1 + dev.CAN. Devnum is
                // cast to byte, keeping its low 8 bits.
                result.CAN = (byte)(((ModuleBase)device).SelectInterface - KP_Interface.CAN1);
            }

            return result;
        }
        #region Получение информации от модели устройства



        /// <summary>
        /// Получение из модели ТИТ входа ТИТ для Уф-структуры
        /// </summary>
        /// <param name="model">вход ТИТ из модели</param>
        /// <returns></returns>
        private SETS_CH_TIT GetInputTit(ModInputTIT model)
        {
            // общая настройка входа
            SETS_CH_TIT result = new SETS_CH_TIT();

            // AI_AlgAction bits: 0 means filter on (active and nonzero filter time), 2 means
            // relative deviation, 3 is cleared, 4 means averaging, 6 means activity, and 1 (set
            // below) means thresholds; InputTitToModel and ThresholdTitToModel read these same
            // bits.
            BitOperations.SetBitValue(ref result.AI_AlgAction, 0,
                model.Activity && model.FilterTime != 0);

            if (model.Deviation > 0)
            {
                BitOperations.SetBitValue(ref result.AI_AlgAction, 2, true);
            }
            else
            {
                BitOperations.SetBitValue(ref result.AI_AlgAction, 2, false);
            }

            BitOperations.SetBitValue(ref result.AI_AlgAction, 3, false);

            BitOperations.SetBitValue(ref result.AI_AlgAction, 4,
                model.AveragingTime != 0);

            BitOperations.SetBitValue(ref result.AI_AlgAction, 6,
                model.Activity);


            // The input's own OutputRangeOfSensor picks the scaling range used for all four
            // thresholds.
            SensorXRange curSensorXRange = SensorXRangeTit16[(int)model.OutputRangeOfSensor];

            // Установка порогов
            bool thresholdsIsAssigned = false;
            // An assigned threshold is converted from engineering units with the input's maximum,
            // minimum and coefficient; an unassigned one is written as EmptyThreshhold.
            if (model.Properties.Threshold1.Assigned)
            {
                thresholdsIsAssigned = true;
                result.AI_Threshold1 = SensorXRange.ConversionFromEU(curSensorXRange, model.Threshold1, model.MaximumInput,
                                                                    model.MinimumInput, model.Coefficient);
            }
            else
            {
                result.AI_Threshold1 = EmptyThreshhold;
            }

            if (model.Properties.Threshold2.Assigned)
            {
                thresholdsIsAssigned = true;
                result.AI_Threshold2 = SensorXRange.ConversionFromEU(curSensorXRange, model.Threshold2, model.MaximumInput,
                                                                    model.MinimumInput, model.Coefficient);
            }
            else
            {
                result.AI_Threshold2 = EmptyThreshhold;
            }

            if (model.Properties.Threshold3.Assigned)
            {
                thresholdsIsAssigned = true;
                result.AI_Threshold3 = SensorXRange.ConversionFromEU(curSensorXRange, model.Threshold3, model.MaximumInput,
                                                                    model.MinimumInput, model.Coefficient);
            }
            else
            {
                result.AI_Threshold3 = EmptyThreshhold;
            }

            if (model.Properties.Threshold4.Assigned)
            {
                thresholdsIsAssigned = true;
                result.AI_Threshold4 = SensorXRange.ConversionFromEU(curSensorXRange, model.Threshold4, model.MaximumInput,
                                                                    model.MinimumInput, model.Coefficient);
            }
            else
            {
                result.AI_Threshold4 = EmptyThreshhold;
            }

            // Bit 1 is set when at least one of the four thresholds is assigned.
            if (thresholdsIsAssigned)
            {
                BitOperations.SetBitValue(ref result.AI_AlgAction, 1, true);
            }


            // Time fields go through GetTimePeriod into the 16-bit time format; the periodic
            // sample time is written as 0.
            result.AI_FilterTime = GetTimePeriod(model.FilterTime);

            result.AI_PeriodAverageTime = GetTimePeriod(model.AveragingTime);

            result.AI_PeriodicSampleTime = 0;

            result.AI_ThresholdSupTime = GetTimePeriod(model.TimeSuppressionThreshold);

            result.AI_RelativeDevSupTime = GetTimePeriod(model.TimeSuppressionOfRejection);


            // Deviation is cast to byte, which in the default unchecked context keeps only its low
            // 8 bits (300 becomes 44).
            result.AI_RelativeDevVal = (byte)model.Deviation;

            return result;
        }

        /// <summary>
        /// Получение из модели входа ТС для Уф-структуры
        /// </summary>
        /// <param name="model">вход ТС из модели</param>
        /// <returns></returns>
        private SETS_CH_TS GetInputTs(InputOutput model)
        {
            // Used both for module TS inputs and for the controller's own inputs, since it takes
            // any InputOutput.
            SETS_CH_TS result = new SETS_CH_TS();

            // Bits 0-1 hold activity as 0 or 1, and bit 2 repeats it; on reading, InputTsToModel
            // treats any nonzero value in bits 0-1 as active.
            byte activityDi23 = (byte)model.Activity.ToInt();

            BitOperations.SetBitsValue(ref result.DI_Mode, 0, 2, activityDi23);
            BitOperations.SetBitValue(ref result.DI_Mode, 2, model.Activity);
            // Bit 3 is set when a measurement period greater than zero is configured; it is not
            // read back.
            BitOperations.SetBitValue(ref result.DI_Mode, 3, model.Properties.PeriodMeasure.Get(0) > 0);

            //Обнуление битов 8 - 12, бита 7 в реальных программах не выставляются
            BitOperations.SetBitsValue(ref result.DI_Mode, 6, 10, 0);

            // Switch and hold times are encoded with GetTimePeriod and decoded on reading with
            // TimeMilliSeconds16Bit.
            result.DI_SwitchTime = GetTimePeriod(model.Properties.TimeSwitching.Get(0));
            result.DI_HoldTime = GetTimePeriod(model.Properties.TimeRetention.Get(0));

            return result;
        }

        /// <summary>
        /// Получение из модели выхода ТУ для Уф-структуры
        /// </summary>
        /// <param name="input">выход ТУ из модели</param>
        /// <returns></returns>
        private SETS_CH_TU GetOutputTu(ModOutputTU input)
        { 
            // An inactive output is written with hold time 0 and attempt count 0. On reading,
            // OutputTuToModel takes a count of 0 as inactive.
            SETS_CH_TU result = new SETS_CH_TU()
                                    {
                                        
                                        DO_HoldTime = (ushort)(!input.Activity ? 0 : this.GetTimePeriod(input.HoldTime))
                                    };

            // DO_Mode layout: attempt count in bits 0-2 (0..7), pause between attempts in bits 3-6
            // (0..15), and bit 7 is left for the caller's ControlWorkTU.
            BitOperations.SetBitsValue(ref result.DO_Mode, 0, 3, (ushort)(!input.Activity //Если выход выключен, то считаем, что не используются попытки
                    ? 0
                    : input.CountAttemptsInclude));

            BitOperations.SetBitsValue(ref result.DO_Mode, 3, 4, input.PauseBetweenAttempts);

            return result;

        }


        #endregion

        /// <summary>
        /// Decodes two TS records as the controller's own inputs, matched to record index by
        /// Pinnum. Only switch and hold times are restored, not activity. A missing pin makes the
        /// result false, but the other record is still applied.
        /// </summary>
        private bool GetDevInfoMp(ControllerMP04 mp, UfPartMP04 dev)
        {
            bool result = true;
            InputTS_MP[] inputs = mp.InputsTS_KP().ToArray();

            if (dev.FileData == null)
            {
                result = false;
                return result;
            }


            SETS_CH_TS[] devInfoMpI = SETS_CH_TS.ReadArray(new MemoryStream(dev.FileData), 2);

            for (int idx = 0; idx < devInfoMpI.Count(); idx++)
            { 
                // Нумерация с нуля
                InputTS_MP input = inputs.FirstOrDefault(io => io.Pinnum == idx); //Нумерация входов с 0

                if (input == null)
                {
                    result = false;
                    continue;
                }
                
                    SETS_CH_TS devInfoInput = devInfoMpI[idx];
                    // Times are decoded with TimeMilliSeconds16Bit, so anything over 65535 ms is
                    // capped at 65535.
                    input.TimeSwitching = (int)this.TimeMilliSeconds16Bit(devInfoInput.DI_SwitchTime);
                input.TimeRetention = (int)this.TimeMilliSeconds16Bit(devInfoInput.DI_HoldTime);
            }

            return result;
        }

        /// <summary>
        /// Передача модели информации из uf, модуль ТС
        /// </summary>
        /// <param name="ts">ТС</param>
        /// <param name="dev">Контейнер с данными uf</param>
        private bool GetDevInfoTs(ModuleTS ts, UfPartMP04 dev)
        {
            // The interface and address are restored before the channels; CAN1 plus the stored
            // offset reverses the subtraction in NewModule.
            ts.SelectInterface = KP_Interface.CAN1 + dev.CAN;
            ts.DeviceAddressProperty.Set(dev.Address);

            // A TS module part is read as up to 24 TS records.
            return this.GetInfoTs(ts, new MemoryStream(dev.FileData), 24);
        }

        /// <summary>
        /// Передача модели информации из uf, модуль УСО
        /// </summary>
        /// <param name="uso">УСО</param>
        /// <param name="dev">Контейнер с данными uf</param>
        /// <param name="sensors">Список информации из конфигурации на датчики связанные с модулями</param>
        private bool GetDevInfoUso(ModuleUSO uso, UfPartMP04 dev, IList<Sensor> sensors)
        {
            bool result = true;
            uso.SelectInterface = KP_Interface.CAN1 + dev.CAN;
            uso.DeviceAddressProperty.Set(dev.Address);
            // ControlWorkTU is reset first, then the TU callback turns it on if any output record
            // has DO_Mode bit 7 set, and it stays on once set.
            uso.ControlWorkTU = false;

            // TIT, TS and TU records are read in turn from this one stream, in the order
            // GetPartUfUso writes them; reordering these calls would misalign the records.
            MemoryStream stream = new MemoryStream(dev.FileData);
            const int countTit = 8;
            const int countTs = 8;
            const int countTu = 4;

            if (!this.GetInfoTit(uso, stream, countTit, sensors))
            {
                result = false;
            }

            if (!this.GetInfoTs(uso, stream, countTs))
            {
                result = false;
            }

            if (!this.GetInfoTu(uso, stream, countTu, (mtu, ufTu) =>
                {
                    if (!uso.ControlWorkTU)
                    {
                        uso.ControlWorkTU = ufTu.DO_Mode.BitByOffset(7);
                    }
                }))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Передача модели информации из uf, модуль ТУ
        /// </summary>
        /// <param name="tu">ТУ</param>
        /// <param name="dev">Контейнер с данными uf</param>
        private bool GetDevInfoTu(ModuleTU tu, UfPartMP04 dev)
        {
            bool result = true;
            const int endTs = 18;
            const int endTu = 30;

            tu.SelectInterface = KP_Interface.CAN1 + dev.CAN;
            tu.DeviceAddressProperty.Set(dev.Address);
            tu.ControlWorkTU = false;

            // Reads 18 TS records, then 12 TU records from the same stream, mirroring GetPartUfTu.
            MemoryStream stream = new MemoryStream(dev.FileData);
            if (!this.GetInfoTs(tu, stream, endTs))
            {
                result = false;
            }

            if (!this.GetInfoTu(tu, stream, endTu - endTs, (mtu, ufTu) =>
            {
                if (!tu.ControlWorkTU)
                {
                    tu.ControlWorkTU = ufTu.DO_Mode.BitByOffset(7);
                }
            }))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Передача модели информации из uf, модуль ТИТ
        /// </summary>
        /// <param name="tit">ТИТ</param>
        /// <param name="dev">Контейнер с данными uf</param>
        /// <param name="sensors">Список информации из конфигурации на датчики связанные с модулями</param>
        private bool GetDevInfoTit(ModuleTIT tit, UfPartMP04 dev, IList<Sensor> sensors)
        {
            tit.SelectInterface = KP_Interface.CAN1 + dev.CAN;
            tit.DeviceAddressProperty.Set(dev.Address);

            // A TIT module part is read as up to 24 analog records.
            return this.GetInfoTit(tit, new MemoryStream(dev.FileData), 24, sensors);
        }

        /// <summary>
        /// Передача модели общей информации из uf, модуль ТИТ
        /// </summary>
        /// <param name="module">Модуль модели</param>
        /// <param name="stream">Поток данных</param>
        /// <param name="countInputs">Количество входов ТИТ</param>
        /// <param name="sensors">Список информации из конфигурации на датчики связанные с модулями</param>
        private bool GetInfoTit(ModuleBase module, MemoryStream stream, int countInputs, IList<Sensor> sensors)
        {
            bool result = true;

            // All analog inputs are deactivated first, so any input with no record stays inactive,
            // while inputs with a record take activity from bit 6.
            SETS_CH_TIT[] ufInputs = SETS_CH_TIT.ReadArray(stream, countInputs);
            LimitsTit limTit = new LimitsTit();

            foreach (ModInputTIT inputTit in module.InputOutputs<ModInputTIT>().ToArray())
            {
                inputTit.Activity = false;
            }

            // Limits for filter, suppression and averaging times come from the first channel's
            // object properties and bound the decoded values of every channel.
            ModInputTIT firstCh = module.InputOutputs<ModInputTIT>().FirstOrDefault();
            if (firstCh != null)
            {
                limTit.FilterTime = firstCh.Object[ObjId.P.R];
                limTit.TimeSuppressionOfRejection = firstCh.Object[ObjId.P.S];
                limTit.TimeSuppressionThreshold = firstCh.Object[ObjId.P.T];
                limTit.AveragingTime = firstCh.Object[ObjId.P.AVGTIME];
            }

            // Record k fills model input number k + 1. A missing input makes the result false, but
            // the loop continues.
            for (int k = 0; k < ufInputs.Count(); k++)
            {
                ModInputTIT modInput = module.InputByNumber<ModInputTIT>(k + 1);

                if (modInput == null)
                {
                    result = false;
                }
                else
                {
                    // The sensor is found by module Devnum, module type number and zero-based
                    // channel index. SetSensorInput gets that sensor type's xmax when the type is
                    // in 0..9, and 0 otherwise.
                    Sensor sensor = Sensor.FindSensor(sensors, (int)module.Devnum, module.NumType(), k);
                    modInput.SetSensorInput(sensor, sensor != null && (int)sensor.Type >= 0 && (int)sensor.Type < SensorXRangeTit16.Length ? SensorXRangeTit16[(int)sensor.Type].xmax : 0);
                    // Thresholds come from the sensor configuration when it has them (NaN clears a
                    // slot); otherwise they are decoded from the raw record. The remaining
                    // settings always come from the record.
                    if (sensor == null || !sensor.ExistThresholds())
                    {
                        ThresholdTitToModel(modInput, ufInputs[k]);
                    }
                    else
                    {
                        modInput.Properties.Threshold1.Set(double.IsNaN(sensor.TH1) ? (double?)null : sensor.TH1);
                        modInput.Properties.Threshold2.Set(double.IsNaN(sensor.TH2) ? (double?)null : sensor.TH2);
                        modInput.Properties.Threshold3.Set(double.IsNaN(sensor.TH3) ? (double?)null : sensor.TH3);
                        modInput.Properties.Threshold4.Set(double.IsNaN(sensor.TH4) ? (double?)null : sensor.TH4);
                    }

                    InputTitToModel(modInput, ufInputs[k], limTit);
                }
            }

            return result;
        }

        /// <summary>
        /// Передача модели общей информации из uf, модуль ТС
        /// </summary>
        /// <param name="module">Модуль модели</param>
        /// <param name="stream">Поток данных</param>
        /// <param name="countInputs">Количество входов ТС</param>
        private bool GetInfoTs(ModuleBase module, MemoryStream stream, int countInputs,
                               // ReSharper disable once FunctionComplexityOverflow
                               Action<ModInputTS, SETS_CH_TS> action = null)
        {
            // Same pattern as GetInfoTit: deactivate all TS inputs, then map record k to input k +
            // 1. The optional action runs only for records that found an input.
            bool result = true;

            SETS_CH_TS[] ufInputs = SETS_CH_TS.ReadArray(stream, countInputs);


            foreach (ModInputTS modInput in module.InputOutputs<ModInputTS>().ToArray())
            {
                modInput.Activity = false;
            }

            for (int k = 0; k < ufInputs.Count(); k++)
            {
                ModInputTS modInput = module.InputByNumber<ModInputTS>(k + 1);

                if (modInput == null)
                {
                    result = false;
                    continue;
                }

                SETS_CH_TS ufInput = ufInputs[k];

                InputTsToModel(modInput, ufInput);
                if (action != null)
                {
                    action(modInput, ufInput);
                }
            }

            return result;
        }

        /// <summary>
        /// Передача модели общей информации из uf, модуль ТУ
        /// </summary>
        /// <param name="tu">Модуль модели</param>
        /// <param name="stream">Поток данных</param>
        /// <param name="countOutputs">Количество выходов ТУ</param>
        private bool GetInfoTu(ModuleBase tu, MemoryStream stream, int countOutputs,
                               Action<ModOutputTU, SETS_CH_TU> action = null)
        {
            bool result = true;

            // Record k fills output number k + 1 after all outputs are deactivated. The USO and TU
            // readers pass an action to collect ControlWorkTU.
            SETS_CH_TU[] ufOutputs = SETS_CH_TU.ReadArray(stream, countOutputs);


            foreach (ModOutputTU modOutput in tu.InputOutputs<ModOutputTU>().ToArray())
            {
                modOutput.Activity = false;
            }

            for (int k = 0; k < ufOutputs.Count(); k++)
            {
                ModOutputTU modOutput = tu.InputByNumber<ModOutputTU>(k + 1);

                if (modOutput == null)
                {
                    result = false;
                    continue;
                }

                SETS_CH_TU ufOutput = ufOutputs[k];

                OutputTuToModel(modOutput, ufOutput);

                if (action != null)
                {
                    action(modOutput, ufOutput);
                }
            }

            return result;
        }


        #endregion

        #region Передача данных в модель
        /// <summary>
        /// Передача данных модели входа ТС из UF
        /// </summary>
        /// <param name="modelInput">Вход ТС модели</param>
        /// <param name="ufInput">Вход TС UF</param>
        private void InputTsToModel(ModInputTS modelInput, SETS_CH_TS ufInput)
        {
            // Only switch time, hold time and bits 0-1 are read back; bits 2 and 3 written by
            // GetInputTs are ignored.
            modelInput.TimeSwitching = (int)TimeMilliSeconds16Bit(ufInput.DI_SwitchTime);
            modelInput.TimeRetention = (int)TimeMilliSeconds16Bit(ufInput.DI_HoldTime);

            ushort active = BitOperations.BitsByOffset(ufInput.DI_Mode, 0, 2);
            modelInput.Activity = active != 0;
        }


        /// <summary>
        /// Передача данных модели выхода ТУ из UF
        /// </summary>
        /// <param name="modelOutput">Выход ТУ модели</param>
        /// <param name="ufOutput">Выход TУ UF</param>
        private void OutputTuToModel(ModOutputTU modelOutput, SETS_CH_TU ufOutput)
        {
            // For example, DO_Mode 0x2B gives attempt count 3 (bits 0-2) and pause 5 (bits 3-6). A
            // count of 0 leaves Activity as GetInfoTu reset it (false) and stores count 1.
            modelOutput.HoldTime = (int)TimeMilliSeconds16Bit(ufOutput.DO_HoldTime);
            ushort countAtttempt = BitOperations.BitsByOffset(ufOutput.DO_Mode, 0, 3);
            if (countAtttempt == 0)
            {
                modelOutput.CountAttemptsInclude = 1;
            }
            else
            {
                modelOutput.Activity = true;
                modelOutput.CountAttemptsInclude = countAtttempt;
            }

            modelOutput.PauseBetweenAttempts = BitOperations.BitsByOffset(ufOutput.DO_Mode, 3, 4);
        }

        /// <summary>
        /// Передача данных модели входа ТИТ из UF
        /// </summary>
        /// <param name="model">Вход ТИТ модели</param>
        /// <param name="ufInput">Вход TИТ UF</param>
        /// <param name="limits">Ограничения</param>
        private void InputTitToModel(ModInputTIT model, SETS_CH_TIT ufInput, LimitsTit limits)
        {
            // Filter and averaging times are taken only when their enable bits (0 and 4) are set
            // and are 0 otherwise. The two suppression times are always taken. Each value is
            // bounded by the limits from the first channel.
            model.Activity = BitOperations.BitByOffset(ufInput.AI_AlgAction, 6);

            int cutOFFFilter = ExtensionsModel.BoundedIntValue(BitOperations.BitByOffset(ufInput.AI_AlgAction, 0) ? TimeMilliSeconds(ufInput.AI_FilterTime) : 0, limits.FilterTime);
            model.FilterTime = cutOFFFilter;


            // Deviation is 0 unless bit 2 is set.
            model.Deviation = BitOperations.BitByOffset(ufInput.AI_AlgAction, 2) ? ufInput.AI_RelativeDevVal : 0;

            int cutOFFAveragingTime = ExtensionsModel.BoundedIntValue(BitOperations.BitByOffset(ufInput.AI_AlgAction, 4) ? TimeMilliSeconds(ufInput.AI_PeriodAverageTime) : 0, limits.AveragingTime);
            model.AveragingTime = cutOFFAveragingTime;

            model.TimeSuppressionOfRejection = ExtensionsModel.BoundedIntValue(TimeMilliSeconds(ufInput.AI_RelativeDevSupTime), limits.TimeSuppressionOfRejection);

            model.TimeSuppressionThreshold = ExtensionsModel.BoundedIntValue(TimeMilliSeconds(ufInput.AI_ThresholdSupTime), limits.TimeSuppressionThreshold);

        }

        /// <summary>
        /// Передача данных модели входа ТИТ порогов из UF
        /// </summary>
        /// <param name="model">Вход ТИТ модели</param>
        /// <param name="ufInput">Вход TИТ UF</param>
        // ReSharper disable once FunctionComplexityOverflow
        private void ThresholdTitToModel(ModInputTIT model, SETS_CH_TIT ufInput)
        {
            // Non-empty raw thresholds are gathered in slot order. GroupBy keeps only distinct
            // values in order of first appearance, and they fill Threshold1 onward with no gaps.
            // For example, raw [100, -32768, 100, 200] with bit 1 set gives Threshold1 from 100
            // and Threshold2 from 200, and clears 3 and 4.
            bool isthreshold = BitOperations.BitByOffset(ufInput.AI_AlgAction, 1);
            List<Int16> rthrsholds = new List<short>();
            if (ufInput.AI_Threshold1 != EmptyThreshhold)
            {
                rthrsholds.Add(ufInput.AI_Threshold1);
            }

            if (ufInput.AI_Threshold2 != EmptyThreshhold)
            {
                rthrsholds.Add(ufInput.AI_Threshold2);
            }

            if (ufInput.AI_Threshold3 != EmptyThreshhold)
            {
                rthrsholds.Add(ufInput.AI_Threshold3);
            }

            if (ufInput.AI_Threshold4 != EmptyThreshhold)
            {
                rthrsholds.Add(ufInput.AI_Threshold4);
            }

            int i = 1;
            // With bit 1 clear, no threshold is converted, i stays 1, and the loop below clears
            // all four.
            if (isthreshold)
            {

                SensorXRange curSensorXRange = SensorXRangeTit16[(int)model.OutputRangeOfSensor];
                foreach (var thr in rthrsholds.GroupBy(thr => thr))
                {
                    double thresold = SensorXRange.ConversionToEU(curSensorXRange, thr.Key,
                                                                  model.MaximumInput, model.MinimumInput,
                                                                  model.Coefficient);
                    switch (i++)
                    {
                        case 1:
                            model.Threshold1 = thresold;
                            break;
                        case 2:
                            model.Threshold2 = thresold;
                            break;
                        case 3:
                            model.Threshold3 = thresold;
                            break;
                        case 4:
                            model.Threshold4 = thresold;
                            break;
                    }
                }
            }

            // Every slot after the last one filled is cleared by setting its property to null.
            while (i <= 4)
            {
                switch (i++)
                {
                    case 1:
                        model.Properties.Threshold1.Set(null);
                        break;
                    case 2:
                        model.Properties.Threshold2.Set(null);
                        break;
                    case 3:
                        model.Properties.Threshold3.Set(null);
                        break;
                    case 4:
                        model.Properties.Threshold4.Set(null);
                        break;
                }
            }
        }
        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Up to 32000 ms is stored as is; above that, whole seconds with bit 15 set are stored.
        /// For example, 45500 becomes 45 | 32768 = 32813, which decodes to 45000 ms, losing the 500
        /// ms remainder. Results above 65535 are capped.
        /// </summary>
        ushort GetTimePeriod(int periodMs)
        {
            if (periodMs > 32000)
            {
                periodMs = periodMs / 1000 | 32768;
            }

            if (periodMs > 65535)
            {
                periodMs = 65535;
            }

            return (ushort)periodMs;
        }

        /// <summary>
        /// Получает количество миллисекунд переведённые из 16-ти битного значения
        /// </summary>
        /// <param name="time">Значение 16-ти битового времени</param>
        /// <returns>Значение 16-ти битового времени, переведённое в миллисекунды</returns>
        ushort TimeMilliSeconds16Bit(ushort time)
        {
            // The seconds form can decode past 16 bits (0x8000 | 70 gives 70000 ms), so such
            // values are capped at 65535 ms.
            int ms = this.TimeMilliSeconds(time);

            if (ms >= UInt16.MaxValue)
            {
                return UInt16.MaxValue;
            }

            return (ushort)ms;
        }

        /// <summary>
        /// Перевод времени МП02(У) в миллисекунды
        /// </summary>
        /// <param name="time">Время</param>
        /// <returns>Значение в миллисекундах</returns>
        int TimeMilliSeconds(ushort time)
        {
            // The low 15 bits hold the value, and bit 15 scales it by 1000; the largest result is
            // 32767000 ms, which fits in an int.
            int ms = time & 0x7FFF;
            if ((time & 0x8000) > 0)
            {
                ms *= 1000;
            }
            return ms;
        }
        #endregion
        #endregion
    }
}
