using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers.Csv;
using Melnoro.Common.ExtMath;
using Melnoro.Dictionary;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Exceptions;
using Melnoro.Model.KP;
using Melnoro.Model.Iec870;
using Melnoro.Model.KP.Iec101;
using Melnoro.Strings;
using Grid;
using CommonServiceLocator;
using Melnoro.Logic.KP;
using Melnoro.Model.KP.Factories;

namespace Melnoro.CfgFiles.RAY.ModbusConf
{
    /// <summary>
    /// Holds no state or behaviour; only the parameterless constructor exists.
    /// </summary>
    public class ModbusCsv
    {
        public ModbusCsv()
        {
        }
    }
}
