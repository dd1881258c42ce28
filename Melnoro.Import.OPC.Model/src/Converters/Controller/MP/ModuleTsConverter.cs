/*
 * Converts a USISignal module under an IEC870_5 controller into a Module node with definition 18
 * and TS input children. It also builds a separate DTS module from the same source through
 * CreateDTSModule. Both nodes are returned as siblings, and any other pair returns null.
 */
using System.Collections.Generic;
using Grid;
using Melnoro.ImportExport;
using OPCBase;
using PropertyType = OPCBase.PropertyType;
using ObjectType = OPCBase.ObjectType;
using IDictionary = Grid.IDictionary;

namespace Melnoro.Import.OPC.Model.Converters.Controller.MP
{
    internal class ModuleTsConverter : ModuleConverterBase, IObjectConverter
    {
        /// <summary>
        /// Separate from the base's private constant of the same name; this one is what the TypeID
        /// override returns for DTS closing numbers.
        /// </summary>
        private const int ModuleType = 0;//mtUsoUsTree - тип модуля для ТС/ТИТ блоков
    
        public ModuleTsConverter(IDictionary dictionary, bool scada, int centerNumber)
            : base(dictionary, scada, centerNumber)
        { }

        #region Implementation of IObjectConverter

        public IEnumerable<OpcObject> Convert(SmallObject kp, SmallObject srcObj)
        {
            if (!ValidDefinition(kp, srcObj, ObjectConsts.prmUSISignal))
                return null;
            int positionIndex = srcObj.Get(Grid.PropertyType.prpPosition, 0);
            OpcObject module = CreateObject(ObjectType.Module, 18, (short)positionIndex);
            AddProperty(module, positionIndex, PropertyType.prpUseExFlags, ImportAction.None);
            AddProperties(module, srcObj);
            AddTsInputs(module, srcObj);
            // This call cannot return null here, because the USISignal pair has just passed the
            // same controller and definition check.
            OpcObject dtsModule = CreateDTSModule(kp, srcObj);

            return new[] { module, dtsModule };
        }

        #endregion

        /// <summary>
        /// Adds settings from prpUskor and the module's open level, and zeroes the two filter
        /// properties, after the shared MP properties.
        /// </summary>
        protected override void AddProperties(OpcObject module, SmallObject moduleSrc)
        {
            base.AddProperties(module, moduleSrc);
            AddProperty(module, PropertyType.prpSettings, moduleSrc[Grid.PropertyType.prpUskor], ImportAction.Replace);
            AddProperty(module, PropertyType.prpOpenLevel, moduleSrc[Grid.PropertyType.prpValueOpen], ImportAction.Replace);
            AddProperty(module, 0, PropertyType.prpWTRelayMinY, ImportAction.Replace);
            AddProperty(module, 0, PropertyType.prpkmFilterPops, ImportAction.Replace);
        }

        /// <summary>
        /// Returns 0, so DTS inputs from TS modules get closing number 0.
        /// </summary>
        protected override int TypeID
        {
            get
            {
                return ModuleType;
            }
        }
        
    }
}
