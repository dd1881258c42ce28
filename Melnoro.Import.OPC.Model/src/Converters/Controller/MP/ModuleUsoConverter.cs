/*
 * Converts a USPD module under an IEC870_5 controller into a Module node with definition 21. TU
 * outputs, TS inputs and TIT inputs are attached to it, in that order. A separate DTS module is
 * built from the same source, and both nodes are returned; any other pair returns null.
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
    internal class ModuleUsoConverter : ModuleConverterBase, IObjectConverter
    {
        /// <summary>
        /// Makes DTS inputs of USO modules carry closing number 1, where TS modules give 0.
        /// </summary>
        private const int ModuleType = 1;//тип для модулей с дискретными входами и выходами
    
        public ModuleUsoConverter(IDictionary dictionary, bool scada, int centerNumber)
            : base(dictionary, scada, centerNumber)
        { }

        #region Implementation of IObjectConverter

        public IEnumerable<OpcObject> Convert(SmallObject kp, SmallObject srcObj)
        {
            if (!ValidDefinition(kp, srcObj, ObjectConsts.prmUSPD))
                return null;
            int positionIndex = srcObj.Get(Grid.PropertyType.prpPosition, 0);
            OpcObject module = CreateObject(ObjectType.Module, 21, (short)positionIndex);
            AddProperty(module, positionIndex, PropertyType.prpUseExFlags, ImportAction.None);
            AddProperties(module, srcObj);
            // Each builder filters the links by a different subtype, so each linked object yields
            // at most one child. The children keep the builders' call order.
            AddTuOutputs(module, srcObj);
            AddTsInputs(module, srcObj);
            AddTitInputs(module, srcObj);
            // This call cannot return null here, since USPD is one of the two definitions
            // CreateDTSModule accepts and the pair is already validated.
            OpcObject dtsModule = CreateDTSModule(kp, srcObj);

            return new[] { module, dtsModule };
        }

        #endregion

        /// <summary>
        /// Copies the time pulse, open level, command line, settings and hex print setting from the
        /// source module, and forces four counters and filters to 0 with Replace.
        /// </summary>
        protected override void AddProperties(OpcObject module, SmallObject moduleSrc)
        {
            base.AddProperties(module, moduleSrc);
            AddProperty(module, PropertyType.prpTimePulse, moduleSrc[Grid.PropertyType.prpTimePulse], ImportAction.Replace);
            AddProperty(module, PropertyType.prpOpenLevel, moduleSrc[Grid.PropertyType.prpValueOpen], ImportAction.Replace);
            AddProperty(module, PropertyType.prpLogicCommand, moduleSrc[Grid.PropertyType.prpCommandLineTDU], ImportAction.Replace);
            AddProperty(module, PropertyType.prpSettings, moduleSrc[Grid.PropertyType.prpUskor], ImportAction.Replace);
            AddProperty(module, PropertyType.prpPKRelaySJ_hex_print, moduleSrc[Grid.PropertyType.prpString16to10], ImportAction.Replace);
            AddProperty(module, 0, PropertyType.prpkmFilterTs, ImportAction.Replace);            
            AddProperty(module, 0, PropertyType.prpWTRelayMinY, ImportAction.Replace);
            AddProperty(module, 0, PropertyType.prpLife_z, ImportAction.Replace);
            AddProperty(module, 0, PropertyType.prpIntAkkum, ImportAction.Replace);
        }

        protected override int TypeID
        {
            get
            {
                return ModuleType;
            }
        }
    }
}
