/*
 * Holds a read-only snapshot of the naming fields of a MeasurementAddressingInfo. A null source
 * leaves every property at its default, and NameView is rebuilt from Name and Description on each
 * read.
 */
using Melnoro.CfgFiles.Common.Addressing;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;

namespace Melnoro.CfgFiles.RAY.AddressingTableXml
{
    internal class NamesInfo
    {
        public NamesInfo(MeasurementAddressingInfo meas)
        {
            if(meas == null)
            { 
                return;
            }
            TOI = meas.TOI;
            ModuleName = meas.ModuleName;
            Name = meas.Name;
            Description = meas.Description;
        }

        public TOI TOI { get; }

        public string ModuleName { get; }

        public string NameView { get { return ExtensionsModel.NameFully(string.Empty, Name, Description); } }

        public string Name { get; }

        public string Description { get; }
    }
}
