/*
 * Base for the CP2 subblock converters. It checks that a controller and a subblock form an
 * accepted pair, and it fills the properties that every subblock node and input node share. A
 * converter calls ValidDefinition first and stops on false. It then calls AddProperties for the
 * module-level node and AddPropertiesInput for each child input. AddPropertiesIQ appends a fixed
 * group of IQ and connection properties with ImportAction.Add and reads no values from the source.
 */
using System;
using System.Collections.Generic;
using Grid;
using OPCBase;
using Melnoro.ImportExport;
using PropertyType = OPCBase.PropertyType;
using ObjectType = OPCBase.ObjectType;
using IDictionary = Grid.IDictionary;

namespace Melnoro.Import.OPC.Model.Converters.Controller.CP2
{
    internal abstract class SubblockConverterBase : ConverterBase
    {
        protected SubblockConverterBase(IDictionary dictionary, bool scada)
            : base(dictionary, scada)
        { }

        /// <summary>
        /// Returns true only when three checks pass. The controller's definition must be one of the
        /// three listed constants. The subblock's definition must resolve in the dictionary to a
        /// Device. That Device's subtype ID must equal typeSubblock. An unknown definition ID makes
        /// the lookup return null, which yields false rather than an exception.
        /// </summary>
        protected bool ValidDefinition(SmallObject controller, SmallObject srcSubblock, ObjectSubtype typeSubblock)
        {
            var kpDefinition = (ObjectConsts)controller.DefinitionId;
            if (kpDefinition != ObjectConsts.MelnoroControllerCP201 && 
                kpDefinition != ObjectConsts.prmMR_UPTZP_CP2 &&
                kpDefinition != ObjectConsts.prmMP)
                return false;

            // Unlike the controller, the subblock is matched through its dictionary definition's
            // type and subtype, not by comparing the raw definition ID.
            var subblock = this.Dictionary.GetObjectByID(srcSubblock.DefinitionId);
            if (subblock == null || subblock.Type != Grid.ObjectType.Device)
                return false;
            return subblock.SubType.ID == typeSubblock;
        }
        
        protected void AddPropertiesInput(OpcObject input, SmallObject srcInput)
        {
            // The description comes from the source's group-item relay parameter and replaces any
            // existing value. AddPropertyDescription runs afterwards, so whatever it writes is
            // applied after this value.
            AddProperty(input, PropertyType.Description, srcInput[Grid.PropertyType.prpParam_GroupItemRelay], ImportAction.Replace);            
            AddPropertyDescription(input, srcInput);
        }

        protected virtual void AddProperties(OpcObject node, SmallObject subblock)
        {
            // The subblock's Name becomes the node Description. Module type and creation mask are
            // forced to 0 with Replace. The last three properties are only added, with no value
            // taken from the source.
            AddProperty(node, PropertyType.Description, subblock[Grid.PropertyType.Name], ImportAction.Replace);            
            AddProperty(node, 0, PropertyType.prpPKRelaySJ_module_type, ImportAction.Replace);
            AddProperty(node, 0, PropertyType.prpCreationMask, ImportAction.Replace);
            AddProperty(node, PropertyType.prpRelayCP1_min_y, ImportAction.Add);
            AddProperty(node, PropertyType.prpDataMapping, ImportAction.Add);
            AddProperty(node, PropertyType.prpTemplate, ImportAction.Add);
        }

        protected void AddPropertiesIQ(OpcObject node)
        {
            AddProperty(node, PropertyType.prpIQ, ImportAction.Add);  
            AddProperty(node, PropertyType.prpIQ_Creation, ImportAction.Add);  
            AddProperty(node, PropertyType.prpIQ_Copy, ImportAction.Add);  
            AddProperty(node, PropertyType.prpController, ImportAction.Add);  
            AddProperty(node, PropertyType.prpTable, ImportAction.Add);
            AddProperty(node, PropertyType.prpPrev_Connection, ImportAction.Add);
            AddProperty(node, PropertyType.prpNext_Connection, ImportAction.Add);
        }
    }
}
