/*
 * Keeps the version of a Modbus configuration together with its ordered list of settings.
 * ModbusCsv fills it line by line through AddSetting, which ignores null.
 */
using System.Collections.Generic;
using System.Linq;
using lib60870.Extensions.EnumerableExtensions;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.CfgFiles.RAY.CommonConf.ModbusConf
{
    public class ModbusSets
    {
        public ModbusSets()
        {
            ModbusSettings = new List<ModbusSetting>();
        } 

        public ModbusSetsVersion Version { get; set; }

        public List<ModbusSetting> ModbusSettings { get; set; }

        public void AddSetting(ModbusSetting setting)
        {
            if (setting == null)
                return;
            ModbusSettings.Add(setting);
        }

        public void DeleteSettingByAddress(int modbusAddress)
        {
            if (ModbusSettings.IsNullOrEmpty())
                return;
            // Removes every non-null setting whose Address matches. Indexes are gathered from the
            // end backwards, so removal runs in descending order and never shifts an index still
            // pending. For matches at 1 and 4, index 4 goes first and 1 still points at its item.
            var indexes = new List<int>(); 
            for (var i = ModbusSettings.Count - 1; i >= 0; i --) {
                var setting = ModbusSettings.ElementAt(i);
                if (setting == null)
                    continue;
                if (setting.Address != modbusAddress)
                    continue;
                indexes.Add(i);
            }
            foreach (var index in indexes)
                ModbusSettings.RemoveAt(index);
        }
    }
}
