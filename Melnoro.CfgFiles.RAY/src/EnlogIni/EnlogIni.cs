using System;
using System.Collections.Generic;

using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.RAY.EnlogIni
{
    /// <summary>
    /// Writes enlog.ini. Loading reads the file but keeps nothing in the model.
    /// </summary>
    public class EnlogIni
    {
        /// <summary>
        /// The format is level:destination. "0:0" means logging is off and output goes nowhere.
        /// </summary>
        private const string DisabledDebug = "0:0";

        #region ToModel

        /// <summary>
        /// Загрузка из RAY.
        /// </summary>
        /// <param name="kp">Модель КП.</param>
        /// <param name="dir">Путь к устройству.</param>
        public bool ToModel(Controller kp, string dir)
        {
            // Путь к конфигурации
            string path = dir.CombineWin("/KPR/enlog.ini");

            var iniFile = new IniLinesWrapper();
            // The result of the load is ignored, and the method always reports success.
            iniFile.LoadFile(path);

            return true;
        }

        #endregion

        #region FromModel

        /// <summary>
        /// Сохранение в RAY.
        /// </summary>
        /// <param name="kp">Модель КП.</param>
        /// <param name="dir">Путь к устройству.</param>
        /// <returns>Список изменённых файлов.</returns>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            // Путь к конфигурации
            string path = dir.CombineWin("/KPR/enlog.ini");

            // Built from scratch, so any existing enlog.ini is overwritten. For other software
            // types the file is saved with no entries.
            var iniFile = new IniLinesWrapper();
            
            // Значения отладки по умолчанию.
            if(kp.SoftwareType == KP_Software.RAY)
            {
                // The legend line is written as a key with an empty value, so it documents the
                // level:destination format inside the file itself.
                iniFile.WriteValue("# {task}={0 off, 1 errlog, 2 writelog, 3 debug}:{0 off, 1 (or f) file, 2 (or c) console, 3 (or b) both}", string.Empty);
                // Чтобы не было варнингов
                iniFile.WriteValue("kpr", DisabledDebug);
                iniFile.WriteValue("kpr_modbus", DisabledDebug);
                iniFile.WriteValue("kpr_ch0", DisabledDebug);
                iniFile.WriteValue("kpr_ch1", DisabledDebug);
                iniFile.WriteValue("vm", DisabledDebug);
                iniFile.WriteValue("vm_dio_1", DisabledDebug);
                iniFile.WriteValue("vm_dio_2", DisabledDebug);
                iniFile.WriteValue("iu", DisabledDebug);
            }

            iniFile.SaveFile(path);

            return new string[] { @"/KPR/enlog.ini" };
        }

        #endregion

        #region Вспомагательные методы
        /// <summary>
        /// Преобразовать состояние логирования.
        /// </summary>
        /// <param name="debug">Состояние логирования.</param>
        /// <returns>Строка уровня отладки.</returns>
        private string ToLevelDebug(bool debug)
        {
            // true becomes "1:1" and false becomes "0:0".
            return ToLevelDebug(debug.ToInt());
        }

        /// <summary>
        /// Преобразовать состояние логирования.
        /// </summary>
        /// <param name="debug">Состояние логирования.</param>
        /// <returns>Строка уровня отладки.</returns>
        private string ToLevelDebug(int debug)
        {
            // 0 - выключить отладку
            if (debug <= 0)
            {
                return DisabledDebug;
            }

            // 1 - в файл с максимальным уровнем детализации
            return debug.ToString() + ":1";
        }

        /// <summary>
        /// Конвертация параметров логирования.
        /// </summary>
        /// <param name="debug">параметр в конфигурационном файле.</param>
        /// <returns>Уровень логирования.</returns>
        private short FromLevelDebug(string debug)
        {
            // A destination of 0 or less means logging is off, whatever the level, so 3:0 gives 0.
            Tuple<short, short> LevelDebug = GetLevelDebug(debug);
            // Лог выключен.
            if (LevelDebug.Item2 <= 0)
            {
                return 0;
            }

            return LevelDebug.Item1;
        }

        /// <summary>
        /// Конвертация параметров логирования.
        /// </summary>
        /// <param name="debug">параметр в конфигурационном файле.</param>
        /// <returns>Уровень логирования.</returns>
        private Tuple<short, short> GetLevelDebug(string debug)
        {
            // A value with no colon gets destination 0. A non-numeric part makes short.Parse
            // throw.
            string[] param = debug.Split(':');
            short level = short.Parse(param[0]);
            short dest = (short)(param.Length > 1 ? short.Parse(param[1]) : 0);
            return new Tuple<short,short>(level, dest);
        }
        #endregion
    }
}
