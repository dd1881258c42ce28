/*
 * Converts a TU device module of an IEC 870-5 controller into one module node with UserID 19.
 * Convert checks the definitions, creates the node at the module's position, and writes the shared
 * module settings plus TU-specific ones. It then adds the TU outputs and the TS inputs, which both
 * read that UserID to choose subtypes 58 and 59.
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
    /// <summary>
    /// TU module with UserID 19: adds outputs first and then TS inputs, which get subtype 59
    /// because of the UserID check in AddTsInputs.
    /// </summary>
    internal class ModuleTUConverter : ModuleConverterBase, IObjectConverter
    {
        /// <summary>
        /// Passed to the DTS inputs through TypeID, but this converter never creates a DTS module.
        /// </summary>
        private const int ModuleType = 2;//тип для ду
    
        public ModuleTUConverter(IDictionary dictionary, bool scada, int centerNumber)
            : base(dictionary, scada, centerNumber)
        { }

        #region Implementation of IObjectConverter

        public IEnumerable<OpcObject> Convert(SmallObject kp, SmallObject srcObj)
        {
            // Any other controller or module definition gives null, not an empty sequence.
            if (!ValidDefinition(kp, srcObj, ObjectConsts.prmUSTDevice))
                return null;
            // A missing position gives 0; the same value becomes the node number and
            // prpUseExFlags.
            int positionIndex = srcObj.Get(Grid.PropertyType.prpPosition, 0);
            // The UserID must be 19 before the outputs and inputs are added, since their subtypes
            // are chosen from it.
            OpcObject module = CreateObject(ObjectType.Module, 19, (short)positionIndex);
            AddProperty(module, positionIndex, PropertyType.prpUseExFlags, ImportAction.None);
            AddProperties(module, srcObj);
            AddTuOutputs(module, srcObj);
            AddTsInputs(module, srcObj);
            return new[] { module };
        }

        #endregion

        protected override void AddProperties(OpcObject module, SmallObject moduleSrc)
        {
            base.AddProperties(module, moduleSrc);
            AddProperty(module, PropertyType.prpPKRelaySJ_hex_print, moduleSrc[Grid.PropertyType.prpString16to10], ImportAction.Replace);
            AddProperty(module, PropertyType.prpOpenLevel, moduleSrc[Grid.PropertyType.prpValueOpen], ImportAction.Replace);
            // AddTuOutputs also copies this command line onto every output, so the module and its
            // outputs carry the same value.
            AddProperty(module, PropertyType.prpLogicCommand, moduleSrc[Grid.PropertyType.prpCommandLineTDU], ImportAction.Replace);
            // These three settings always start at 0, whatever the source holds.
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
