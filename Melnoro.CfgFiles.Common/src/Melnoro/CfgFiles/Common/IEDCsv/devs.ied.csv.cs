/*
 * Reads and writes the device table devs.ied.csv. Each data row describes one device: its
 * template, its two identifiers, its name, its reserve device and its second-port kind. Row 0
 * holds the column type codes. LoadInfoDevices parses rows from a package into InfoDevice objects.
 * Both FromModel overloads first call FillCsvFromModel, which clears and refills the shared _csv
 * instance from the controller's AgentMeter agents. One overload then stores the bytes in a
 * package; the other writes them under the TM subfolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Task;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Common.IEDCsv
{
    /// <summary>
    /// Класс: работа с файлом  devs.ied.csv
    /// Конфигурация устройств ИУ
    /// </summary>
    public class IEDDeviceCsv
    {
        #region Fields

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by loading and by both export paths. FillCsvFromModel clears it before refilling,
        /// so the last call decides what it holds.
        /// </summary>
        private readonly CsvSets _csv = new CsvSets();

        #endregion // Fields

        /// <summary>
        /// Загрузка списка устройств ИУ
        /// </summary>
        /// <param name="package">подключенный пакет конфигурации</param>
        /// <returns>список устройств</returns>
        public List<InfoDevice> LoadInfoDevices(IPackage package)
        {
            var listDev = new List<InfoDevice>();

            // When FromArray reports failure, the empty list is returned.
            if (_csv.FromArray(package.GetFile("devs.ied.csv")))
            {
                // Rows start at 1 because row 0 holds the type codes that FillCsvFromModel writes.
                for (int index = 1; index <= _csv.CountRows(); ++index)
                {
                    var infoDevice = new InfoDevice();

                    // Upper-cased, like the TemplateCsvUpper value written on export, so templates
                    // compare the same after a round trip.
                    infoDevice.TemplateCsv = _csv.GetCellValue(index, "6010", String.Empty).ToUpper();
                    // The writer leaves DevID and CeeID unset for negative identifiers. The -1
                    // default therefore reads back as "not assigned".
                    infoDevice.ID_IED = _csv.GetCellValue(index, "DevID", -1, false);
                    infoDevice.ID_CEE = _csv.GetCellValue(index, "CeeID", -1, false);
                    infoDevice.Name = _csv.GetCellValue(index, "Name", String.Empty);
                    infoDevice.DeviceReserve = _csv.GetCellValue(index, "DevReserve", 0, false);
                    // A C# enum cast does not check the number, so an unknown SecondPortKind value
                    // passes through as an undefined TypeReserveIED.
                    infoDevice.TypeReserve = (TypeReserveIED)_csv.GetCellValue(index, "SecondPortKind", 0, false);

                    listDev.Add(infoDevice);
                }
            }

            return listDev;
        }
        

        #region Functions

        /// <summary>
        /// Builds row 0 and one data row per usable AgentMeter. Every path returns true.
        /// </summary>
        private bool FillCsvFromModel(Controller kp)
        {
            var agentMeters = kp.Agents<AgentMeter>();

            _logger.Trace("Начало обработки: Устройств всего={0}", agentMeters.Count());
            _csv.Clear();
            // Starts at 1 so that row 0 is left for the type codes.
            int index = 1;
            foreach (var agentMeter in agentMeters)
            {
                var device = agentMeter.Device as Meter;
                if (device == null)
                {
                    _logger.Error("Отсутствует устройство: " + agentMeter.NameView);
                    // A skipped agent does not advance index, so the data rows stay contiguous.
                    continue;
                }

                _csv.SetCellValue(index, "6010", device.TemplateCsvUpper);
                // A negative identifier leaves the cell empty; LoadInfoDevices then reads it back
                // as -1.
                if (agentMeter.ID_IED >= 0)
                    _csv.SetCellValue(index, "DevID", agentMeter.ID_IED);
                if (agentMeter.ID_CEE >= 0)
                    _csv.SetCellValue(index, "CeeID", agentMeter.ID_CEE);
                _csv.SetCellValue(index, "Name", agentMeter.Name);
                var agentReserve = agentMeter.SecondAgentChannel as AgentMeter;
                
                // только для агента с реальным частным портом
                if (agentReserve != null)
                    _csv.SetCellValue(index, "DevReserve", agentReserve.ID_IED);
                var channelSecond = agentMeter.Channel as ChannelIU;
                // A missing ChannelIU is only logged. The row is still written, without
                // SecondPortKind.
                if (channelSecond == null)
                {
                    _logger.Error("Отсутствует канал: " + agentMeter.NameView);
                }
                else
                {
                    _csv.SetCellValue(index, "SecondPortKind", (int)channelSecond.TypeReserve);
                }

                index++;
            }
            // The type row is written only when at least one data row exists, so an empty model
            // leaves the table empty.
            if (_csv.CountRows() >= 1)
            {
                _csv.SetCellValue(0, "6010", "STR");
                _csv.SetCellValue(0, "DevID", "I2");
                _csv.SetCellValue(0, "CeeID", "I2");
                _csv.SetCellValue(0, "Name", "STR");
                _csv.SetCellValue(0, "DevReserve", "I2");
                _csv.SetCellValue(0, "SecondPortKind", "U1");
            }

            _logger.Trace("Завершение обработки");

            return true;
        }

        /// <summary>
        /// Загрузка файла из модели
        /// </summary>
        /// <param name="kp">контроллер</param>
        /// <param name="package">пакет конфигурации</param>
        /// <returns>признак успешного формирования</returns>
        public bool FromModel(Controller kp, IPackage package)
        {
            if (!FillCsvFromModel(kp))
                return false;

            
            // With no rows, no file is added to the package, yet the call still reports success.
            if (_csv.CountRows() >= 1)
            {
                LogManager.GetCurrentClassLogger().Info("Формируем файл devs.ied.csv");
                package.AddFile("devs.ied.csv", _csv.ToArray(false));
            }
            return true;
        }
        
        /// <summary>
        /// Запись конфигурации Iu в каталог
        /// </summary>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            var lstFile = new List<string>();
            if (!FillCsvFromModel(kp))
                return lstFile;

            string pathTM = ExtensionsPath.CombineWin(dir, @"/TM/");
            string fullName = ExtensionsPath.CombineWin(pathTM, @"devs.ied.csv");

            // проверка каталога
            if (!Directory.Exists(pathTM))
                Directory.CreateDirectory(pathTM);
            // Unlike the package overload, this writes the file even when the table has no rows.
            File.WriteAllBytes(fullName, _csv.ToArray(false));
            lstFile.Add(fullName);

            return lstFile;
        }

        #endregion // Functions

        #region Internal types

        /// <summary>
        /// Класс для хранения информации об устройстве
        /// </summary>
        public class InfoDevice
        {
            #region Fields

            public string TemplateCsv;
            public int ID_IED;
            public int ID_CEE;
            public string Name;
            internal int DeviceReserve; // Идентификатор устройства, ид ИУ частного порта устройства ИУ
            /// <summary>
            /// Filled from the SecondPortKind column.
            /// </summary>
            internal TypeReserveIED TypeReserve;

            #endregion // Fields

            #region Functions

            /// <inheritdoc />
            public override string ToString()
            {
                // For example, Name "M1", template "X", identifiers 5 and 2 give "M1: (X) IdIu(5)
                // IdCee(2)".
                return Name + ": (" + TemplateCsv + ") IdIu(" + ID_IED + ") IdCee(" + ID_CEE + ")";
            }

            #endregion // Functions
        }

        #endregion // Internal types
    }
}
