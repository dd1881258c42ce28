/*
 * Converts a USIAnalog module under an IEC870_5 controller into one Module node with definition
 * 20, numbered from prpPosition, and attaches TIT input children to it. Any other pair returns
 * null.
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
    internal class ModuleTitConverter : ModuleConverterBase, IObjectConverter
    {
        public ModuleTitConverter(IDictionary dictionary, bool scada, int centerNumber)
            : base(dictionary, scada, centerNumber)
        { }

        #region Implementation of IObjectConverter

        public IEnumerable<OpcObject> Convert(SmallObject kp, SmallObject srcObj)
        {
            if (!ValidDefinition(kp, srcObj, ObjectConsts.prmUSIAnalog))
                return null;
            int positionIndex = srcObj.Get(Grid.PropertyType.prpPosition, 0);
            OpcObject module = CreateObject(ObjectType.Module, 20, (short)positionIndex);                        
            // The same position is stored again in prpUseExFlags, with ImportAction.None.
            AddProperty(module, positionIndex, PropertyType.prpUseExFlags, ImportAction.None);
            AddProperties(module, srcObj);
            AddTitInputs(module, srcObj);
            return new OpcObject[] { module };
        }

        #endregion

        /// <summary>
        /// Adds a zero creation mask, settings taken from prpUskor, and the module's time pulse on
        /// top of the shared MP properties. TypeID is not overridden, but no DTS inputs are built
        /// here, so it is never read.
        /// </summary>
        protected override void AddProperties(OpcObject module, SmallObject moduleSrc)
        {
            base.AddProperties(module, moduleSrc);
            AddProperty(module, 0, PropertyType.prpCreationMask, ImportAction.Replace);
            AddProperty(module, PropertyType.prpSettings, moduleSrc[Grid.PropertyType.prpUskor], ImportAction.Replace);            
            AddProperty(module, PropertyType.prpTimePulse, moduleSrc[Grid.PropertyType.prpTimePulse], ImportAction.Replace);            
        }       
    }
}
