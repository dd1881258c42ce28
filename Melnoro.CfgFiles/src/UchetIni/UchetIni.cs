/*
 * Reads controller facts from the Main section of TM/uchet.ini into public fields. It also copies
 * the MAC address into the model when the model has none. ToModel loads the file, runs ReadParams
 * for the text and modification values, then reads the memory and disk sizes. Several values fall
 * back through alternative key names. The controller type depends on the modification read before
 * it, so the steps in ReadParams keep their order. DefaultNameSysinit is virtual, so a derived
 * class can supply another fallback initializer name.
 */
using System;
using System.Linq;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.UchetIni
{
    public class UchetIni
    {
        /// <summary>
		/// Модификация
		/// </summary>
		public int Modification;

        /// <summary>
		/// Тип контроллера
		/// </summary>
        public string TypeController;

        /// <summary>
		/// Тип диска
		/// </summary>
        public string TypeDisk;

        /// <summary>
		/// Полный размер диска в Кб
		/// </summary>
        public int TotalSizeKb;

        /// <summary>
		/// Полный размер памяти в Кб
		/// </summary>
        public int TotalMemoryKb;

        /// <summary>
        /// Размер RAM-диска в Кб
        /// </summary>
        public int TotalRamDiskKb;

        /// <summary>
		/// MAC-адрес
		/// </summary>
        protected string _mac;

        /// <summary>
        /// название считанного из ini-файла файла-инициализатора
        /// </summary>
        protected string NameSysinit;

        #region .ini Строки/Файлы
        /// <summary>
        /// секция "Main" конфигурационного файла uchet.ini ini-формата
        /// </summary>
        protected const string SectionMain = "Main";
        #endregion

        #region Взаимодействие с моделью

        public bool ToModel(Controller kp, string dir)
        {
            IniWrapper iniWrapper = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/uchet.ini"), IniWrapper.TypeSort.None);

            if (iniWrapper.LoadFile())
            {
                try
                {
                    // int.Parse on the PLIS field can throw FormatException, and the method then
                    // returns false. Fields that ReadParams set before the throw, such as the MAC
                    // and the initializer name, keep their new values.
                    ReadParams(iniWrapper);
                }
                catch (FormatException)
                {
                    return false;
                }
                // Each size is -1 when its key is absent.
                TotalMemoryKb = iniWrapper.ReadValue(SectionMain, "TotalRAM", -1);
                TotalSizeKb = iniWrapper.ReadValue(SectionMain, "TotalDisk", -1);
                TotalRamDiskKb = iniWrapper.ReadValue(SectionMain, "TotalRAMDisk", -1);

                // A MAC already present in the model takes precedence over the file value.
                if (String.IsNullOrWhiteSpace(kp.Config.MACAddress))
                {
                    kp.Config.MACAddress = _mac;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Получить имя файла инициализации "по умолчанию", если в uchet.ini нет записей об этом
        /// </summary>
        /// <returns></returns>
        protected virtual string DefaultNameSysinit()
        {
            return "sysinit.1";
        }

        protected void ReadParams(IniWrapper iniFile)
        {
            _mac = iniFile.ReadValue(SectionMain, "MAC", string.Empty);
            NameSysinit = iniFile.ReadValue(SectionMain, "Sysinit", string.Empty);
            if (String.IsNullOrWhiteSpace(NameSysinit))
            {
                NameSysinit = iniFile.ReadValue(SectionMain, "name_sysinit", string.Empty);
            }
            if (String.IsNullOrWhiteSpace(NameSysinit))
            {
                NameSysinit = DefaultNameSysinit();
            }
            // PLIS is split on '|', so "a|3" gives Modification 3 from the second part. An empty
            // value, or one without '|', yields one part, so Modif is read instead; its default
            // 255, like an explicit 255, ends as 0.
            string[] plis = iniFile.ReadValue(SectionMain, "PLIS", string.Empty).Split('|');
            Modification = plis.Count() >= 2 ? int.Parse(plis[1]) : iniFile.ReadValue(SectionMain, "Modif", 255);
            if (Modification == 255)
            {
                Modification = 0;
            }
            TypeController = iniFile.ReadValue(SectionMain, "THard", string.Empty);
            if (String.IsNullOrWhiteSpace(TypeController))
            {
                TypeController = iniFile.ReadValue(SectionMain, "HardType", string.Empty);
            }
            // Must run after Modification is set, because an MP-04 type is replaced by the name
            // GetMPModifName derives from it. A type containing "Unknow" is cleared to empty.
            if (TypeController.Contains("Unknow"))
            {
                TypeController = string.Empty;
            }
            else if (TypeController.Contains("MP-04"))
            {
                TypeController = KP_ModifConsts.GetMPModifName(Modification);
            }
            TypeDisk = iniFile.ReadValue(SectionMain, "TDisk", string.Empty);
            if (String.IsNullOrWhiteSpace(TypeDisk))
            {
                TypeDisk = iniFile.ReadValue(SectionMain, "TypeDisk", string.Empty);
            }
        }
        #endregion
    }
}
