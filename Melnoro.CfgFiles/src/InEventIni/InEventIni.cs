/*
 * Maps TM/in_event.ini, which ties the reserve power module and the lid and door events to
 * discrete inputs. It applies only to MP controllers; other types get false from ToModel and no
 * file from FromModel. ToModel reads the reserve settings, clears the event type of every
 * controller input, then marks the inputs named in the lid and door sections. FromModel does the
 * reverse: it finds the first input of each event type and writes 0 when there is none, which
 * ToModel treats as no input.
 */
using System.Collections.Generic;
using System.Linq;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.TM;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.InEventIni
{
    public class InEventIni
    {
        #region Подключение входов модуля резервного питания в файле in_event.ini
        private const string ParamInput = "input";
        private const string ParamInverse = "inverse";
        private const string SectionReserve = "reserve";
        /// <summary>
        /// Св-во UZInput содержит две секции - события о крышке и открывании двери
        /// </summary>
        private const string SectionLid = "lid";
        private const string SectionDoor = "door";
        #endregion

        /// <summary>
        /// Заполнение основной модели из файлов конфигурации
        /// </summary>
        /// <returns>получилось\нет заполнить</returns>
        public bool ToModel(Controller kp, string dir)
        {
            ControllerMP04 kpMp;//Конкретно для Мастер-пакет
            if (kp.IsMPControllerType(out kpMp))
            {
                IniWrapper ini = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/in_event.ini"), IniWrapper.TypeSort.None);
                if (!ini.LoadFile())
                {
                    return false;//неудача чтения файла буфера и т.д.
                }
                //секция резерва всегда должна быть
                kpMp.ReserveModule = ini.ReadValue(SectionReserve, "module", -1);
                // The input array is taken once and shared by the local functions below, so Reset
                // and ReadSection act on the same objects.
                var ts = kpMp.InputsTS_KP().ToArray();
                kpMp.Config.ReservePowerTC = ini.ReadValue(SectionReserve, ParamInput, 1);
                kpMp.ReserveInverse = ini.ReadValue(SectionReserve, ParamInverse, false);
                // Reset must run before the sections are read. Otherwise an input marked as lid or
                // door earlier would keep that type when the file no longer names it.
                Reset();
                ReadSection(SectionLid, ETypeEvent.Lid);
                // Door is read after lid, so if both sections name the same input, it ends up as
                // Door with the door section's inversion.
                ReadSection(SectionDoor, ETypeEvent.Door);
                return true;

                void Reset()
                {
                    foreach (var ts1 in ts)
                    {
                        ts1.TypeEvent= (int) ETypeEvent.None;
                    }
                }

                void ReadSection(string sectionName, ETypeEvent typeEvent)
                {
                    // Only inputs 1 and 2 are accepted. A 0, which is written when no input is
                    // assigned, or any other number leaves every input at None. A number with no
                    // matching input is ignored.
                    int numberInput = ini.ReadValue(sectionName, ParamInput, 0);
                    //могут быть только два типа
                    if (numberInput == 1 || numberInput == 2)
                    {
                        InputTS_MP find = ts.FirstOrDefault(i => i.Number == numberInput);
                        if (find != null)
                        {
                            find.Inversion = ini.ReadValue(sectionName, ParamInverse, false);
                            find.TypeEvent = (int)typeEvent;
                        }
                    }
                }
            }
            // Reached only for non-MP controllers.
            return false;
        }

        /// <summary>
        /// Заполнение данными
        /// </summary>
        /// <returns>список файлов с данными(ini/cfg)</returns>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            ControllerMP04 kpMp;//Конкретно для Мастер-пакет задано
            if (kp.IsMPControllerType(out kpMp))
            {
                const string fileName = "/TM/in_event.ini";

                NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);

                IniWrapper ini = new IniWrapper(ExtensionsPath.CombineWin(dir, fileName), IniWrapper.TypeSort.None);
                var ts = kpMp.InputsTS_KP().ToArray();
                string mask()
                {
                    string result = kpMp.Name;
                    // A null ReserveModule becomes 0 here, which skips the lookup; 0 is also the
                    // value written to the file.
                    int moduleAdr = kpMp.ReserveModule.GetValueOrDefault();
                    if (moduleAdr != 0)
                    {
                        // The comment text is the module's NameView when a module with that device
                        // address exists, and otherwise the controller name. For example, address
                        // 5 with no module at 5 falls back to kpMp.Name.
                        ModuleBase module = kpMp.TM.GetModules().FirstOrDefault(m => m.DeviceAddress == moduleAdr);
                        if (module != null)
                        {
                            result = module.NameView;
                        }
                    }

                    return result;
                }

                ini.WriteValueAndComment(SectionReserve, "module", kpMp.ReserveModule.GetValueOrDefault(), mask());
                ini.WriteValue(SectionReserve, ParamInput, kpMp.Config.ReservePowerTC);
                ini.WriteValue(SectionReserve, ParamInverse, kpMp.ReserveInverse);
                // Only the first input typed Lid is written; ToModel marks at most one input per
                // section anyway.
                var inLid = ts.FirstOrDefault(i => i.TypeEvent == (int)ETypeEvent.Lid);
                if (inLid != null)
                {
                    ini.WriteValueAndComment(SectionLid, ParamInput, inLid.Number, inLid.NameFully());
                    ini.WriteValue(SectionLid, ParamInverse, inLid.Inversion);
                }
                else
                {
                    // Input 0 with inverse false marks the section as unassigned, and ToModel's
                    // 1-or-2 check then leaves all inputs at None.
                    ini.WriteValue(SectionLid, ParamInput, 0);
                    ini.WriteValue(SectionLid, ParamInverse, false);
                }

                var inDoor = ts.FirstOrDefault(i => i.TypeEvent == (int)ETypeEvent.Door);
                if (inDoor != null)
                {
                    ini.WriteValueAndComment(SectionDoor, ParamInput, inDoor.Number, inDoor.NameFully());
                    ini.WriteValue(SectionDoor, ParamInverse, inDoor.Inversion);
                }
                else
                {
                    ini.WriteValue(SectionDoor, ParamInput, 0);
                    ini.WriteValue(SectionDoor, ParamInverse, false);
                }

                ini.SaveFile();
                return new[] { fileName };
            }

            return Enumerable.Empty<string>();
        }
    }
}
