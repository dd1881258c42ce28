/*
 * Loads Modbus settings from a text file with one setting per line. Each line is parsed with
 * ModbusSetting.FromString under the requested version, and the results are collected into a
 * ModbusSets that carries that version, even when the file is missing or empty.
 */
using System.IO;
using System.Text;

namespace Melnoro.CfgFiles.RAY.CommonConf.ModbusConf
{
    public class ModbusCsv
    {
        private readonly Encoding _encoding;

        public ModbusCsv(Encoding encoding)
        {
            _encoding = encoding;
        }

        public ModbusSets FromFile(string filePath, ModbusSetsVersion version)
        {
            var modbusSets = new ModbusSets();
            modbusSets.Version = version;
            if (!File.Exists(filePath))
                return modbusSets;
            var strings = File.ReadAllLines(filePath, _encoding);
            if (strings.Length == 0)
                return modbusSets;
            foreach (var valueString in strings)
            {
                var setting = new ModbusSetting();
                setting.FromString(valueString, modbusSets.Version);
                // A line that is blank, too short or has a non-numeric second field leaves
                // IUNumber at its default 0, so such lines are dropped together with real zero
                // entries.
                if (setting.IUNumber == 0)
                    continue;
                modbusSets.AddSetting(setting);
            }
            return modbusSets;
        }
    }
}
