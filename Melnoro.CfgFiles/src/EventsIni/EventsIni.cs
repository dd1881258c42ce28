/*
 * Maps the TM/events.ini storage settings to and from the controller model. ToModel loads the file
 * and copies each key into kp.Log and kp.Storage, and FromModel writes the same keys back and
 * saves. Sizes are held in the file in bytes and in the model divided by 1024, so the two methods
 * convert in opposite directions with the same constant.
 */
using System.Collections.Generic;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.EventsIni
{
    public class EventsIni
    {
        #region Задание настроек памяти базы КП\events.ini
        private const string fieldBaseSize = "BaseSize";
        private const string fieldFilesystemDisabled = "FilesystemDisabled";

        /// <summary>
        /// Divisor between the byte counts in the file and the model units. Integer division
        /// truncates: the default 100000 becomes 97 in the model and is written back as 97*1024 =
        /// 99328.
        /// </summary>
        const int DelimKByte = 1024;
        private const string SectionMain = "Main";
        private const string SectionQE0 = "QE0";
        private const string SectionQE1 = "QE1";
        private const string SectionQM0 = "QM0";
        private const string SectionQM1 = "QM1";
        #endregion

        /// <summary>
        /// Заполнение основной модели из файлов конфигурации
        /// </summary>
        /// <returns>получилось\нет заполнить</returns>
        public bool ToModel(Controller kp, string dir)
        {
            IniWrapper ini = new IniWrapper(ExtensionsPath.CombineWin(dir, "/TM/events.ini"), IniWrapper.TypeSort.None);
            // If loading fails, no model field is changed and false is returned.
            if (!ini.LoadFile())
            {
                return false;//неудача чтения файла буфера и т.д.
            }

            kp.Log.LevelDebugQueue = ini.ReadValue(SectionMain, "WriteDebug", 0);
            kp.Storage.PathEvent = ini.ReadValue(SectionMain, "PathEvent", "base/");
            kp.Storage.MaxMemAlloc = ini.ReadValue(SectionMain, "MAX_MEM_ALLOC", 10000) / DelimKByte;
            // The Main base size is read raw, before division, because it is the fallback for each
            // queue section below. A QE0 section without BaseSize takes the Main byte value, which
            // is then divided like the rest.
            int size = ini.ReadValue(SectionMain, fieldBaseSize, 100000);
            kp.Storage.BaseSize = size / DelimKByte;
            kp.Storage.BaseSizeQE0 = ini.ReadValue(SectionQE0, fieldBaseSize, size) / DelimKByte;
            kp.Storage.BaseSizeQE1 = ini.ReadValue(SectionQE1, fieldBaseSize, size) / DelimKByte;
            kp.Storage.BaseSizeQM0 = ini.ReadValue(SectionQM0, fieldBaseSize, size) / DelimKByte;
            kp.Storage.MeasurementStorageType = ini.ReadValue(SectionQM0, fieldFilesystemDisabled, 0);
            kp.Storage.BaseSizeQM1 = ini.ReadValue(SectionQM1, fieldBaseSize, size) / DelimKByte;
            kp.Storage.MeasurementStorageType = ini.ReadValue(SectionQM1, fieldFilesystemDisabled, 0);
            return true;
        }

        /// <summary>
        /// Заполнение данными
        /// </summary>
        /// <returns>список файлов с данными(ini/cfg)</returns>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            const string fileName = "/TM/events.ini";
            NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);
            IniWrapper ini = new IniWrapper(ExtensionsPath.CombineWin(dir, fileName), IniWrapper.TypeSort.None);

            ini.WriteValue(SectionMain, "WriteDebug", kp.Log.LevelDebugQueue);
            ini.WriteValue(SectionMain, "PathEvent", kp.Storage.PathEvent);
            // Multiplying by 1024 restores bytes, but the value matches the source file only when
            // that value was a multiple of 1024.
            ini.WriteValue(SectionMain, "MAX_MEM_ALLOC", kp.Storage.MaxMemAlloc * DelimKByte);

            ini.WriteValue(SectionMain, fieldBaseSize, kp.Storage.BaseSize * DelimKByte);

            ini.WriteValue(SectionQE0, fieldBaseSize, kp.Storage.BaseSizeQE0 * DelimKByte);
            ini.WriteValue(SectionQE1, fieldBaseSize, kp.Storage.BaseSizeQE1 * DelimKByte);
            ini.WriteValue(SectionQM0, fieldBaseSize, kp.Storage.BaseSizeQM0 * DelimKByte);
            ini.WriteValue(SectionQM0, fieldFilesystemDisabled, kp.Storage.MeasurementStorageType);
            ini.WriteValue(SectionQM1, fieldBaseSize, kp.Storage.BaseSizeQM1 * DelimKByte);
            ini.WriteValue(SectionQM1, fieldFilesystemDisabled, kp.Storage.MeasurementStorageType);
            // The returned list holds the single relative name that was written.
            ini.SaveFile();
            return new[] { fileName };
        }
    }
}
