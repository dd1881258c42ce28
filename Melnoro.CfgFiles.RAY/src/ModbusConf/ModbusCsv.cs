/*
 * Declares a class whose only member is a parameterless constructor with an empty body, so an
 * instance holds no state and does no work.
 */
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.Dictionary;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Iec870;
using Melnoro.Strings;
using Grid;
using CommonServiceLocator;
using Melnoro.Logic.KP;

namespace Melnoro.CfgFiles.RAY.ModbusConf
{
    public class ModbusCsv
    {
        public ModbusCsv()
        {
        }
    }
}
