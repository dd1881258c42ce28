/*
 * Converts one CP2 TI subblock into a single Module node whose children are Input nodes. Convert
 * validates the pair against the Module_TI subtype and numbers the module from the subblock's
 * ObjectNumber. The overridden AddProperties adds the base properties and then folds the group
 * masks and alarm-center bits of all linked objects into two module properties. AddInputs turns
 * each linked INOUT definition with the VI_SUBTYPE subtype into a child Input node. An invalid
 * pair returns null; a valid one returns a one-element array.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using OPCBase;
using Melnoro.ImportExport;
using PropertyType = OPCBase.PropertyType;
using ObjectType = OPCBase.ObjectType;

namespace Melnoro.Import.OPC.Model.Converters.Controller.CP2
{
    internal class SubblockTiConverter : SubblockConverterBase, IObjectConverter
    {
        public SubblockTiConverter(Grid.IDictionary dictionary, bool scada)
            : base(dictionary, scada)
        { }

        #region Implementation of IObjectConverter

        public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject srcSubblock)
        {
            // Null, not an empty sequence, signals a subblock that this converter does not handle,
            // so callers must check for null.
            if (!ValidDefinition(controller, srcSubblock, ObjectSubtype.Module_TI))
                return null;
            // The node number is the subblock's ObjectNumber, not its position; a missing
            // value gives 0.
            OpcObject node = CreateObject(ObjectType.Module, 1, (short)srcSubblock.Get(Grid.PropertyType.ObjectNumber, 0));            
            AddProperties(node, srcSubblock);
            AddInputs(node, srcSubblock);
            return new[] { node };
        }

        #endregion

        /// <summary>
        /// ORs the masks of every linked object, including links that AddInputs later skips. For
        /// example, group masks 0x1 and 0x4 on two inputs give 0x5.
        /// </summary>
        protected override void AddProperties(OpcObject node, SmallObject subblock)
        {
            base.AddProperties(node, subblock);
            uint maskGroup = 0;
            uint ank23Alarm = 0;
            foreach (var input in subblock.Links)
            {
                // A linked object without the property contributes 0, which leaves the accumulated
                // mask unchanged.
                maskGroup |= input.To.Get<uint>(Grid.PropertyType.prpGroupMask, 0);
                ank23Alarm |= input.To.Get<uint>(Grid.PropertyType.prpAlarmCenter23, 0); // AlarmCenter23
            }            

            // Both accumulated masks replace any existing values. They are first turned into OPC
            // strings by the base class helpers.
            AddProperty(node, MaskGroupToOpcString(maskGroup), PropertyType.pdSettings6, ImportAction.Replace);
            AddProperty(node, MaskToOpcString(ank23Alarm, 1), PropertyType.prpStateIndic_MP, ImportAction.Replace); 
        }

        /// <summary>
        /// Builds the child Input nodes in the order of the subblock's Links and attaches each one
        /// to the module node passed in as subblock.
        /// </summary>
        private void AddInputs(OpcObject subblock, SmallObject srcSubblock)
        {
            // Links whose definition is unknown or is not an INOUT are skipped.
            var inputs = srcSubblock.Links.Select(l => l.To);
            foreach (var input in inputs)
            {
                var define = this.Dictionary.GetObjectByID(input.DefinitionId);
                if (define == null || define.Type != Grid.ObjectType.INOUT)
                    continue;

                // The input must carry the TI subblock input subtype (VI_SUBTYPE, as Workspace makes a
                // SubInputTI of it).
                if (define.SubType.ID != ObjectSubtype.VI_SUBTYPE)
                    continue;
                
                // The input's ObjectNumber is one-based and the node number is zero-based; a missing
                // number is taken as 1 and becomes node 0.
                OpcObject node = CreateObject(ObjectType.Input, 1, (short)(input.Get(Grid.PropertyType.ObjectNumber, 1) - 1));
                AddPropertiesInput(node, input);
                AddPropertyMeasureUnit(node, input);
                // prpPreFtoSp is always added as true for TI inputs, whatever the source holds.
                AddProperty(node, true, PropertyType.prpPreFtoSp, ImportAction.Add);
                // Each of the following lines copies a single source property onto a differently
                // named OPC property, replacing any existing value.
                AddProperty(node, PropertyType.prpHIHIlimitValue, input[Grid.PropertyType.prpAvarvverh], ImportAction.Replace);
                AddProperty(node, PropertyType.prpZero_Y, input[Grid.PropertyType.prpValueOutZero], ImportAction.Replace);
                AddProperty(node, PropertyType.prpY0ypravl, input[Grid.PropertyType.prpAlarmsMaskus], ImportAction.Replace);
                AddProperty(node, PropertyType.pdKby, input[Grid.PropertyType.prpDoverit], ImportAction.Replace);
                AddProperty(node, PropertyType.prpAlarmBand, input[Grid.PropertyType.prpAlarmDuplicatingToleranceSETTINGS], ImportAction.Replace);
                AddProperty(node, PropertyType.pdZTI, input[Grid.PropertyType.prpSensValue], ImportAction.Replace);
                AddProperty(node, PropertyType.prpDeadBand, input[Grid.PropertyType.prpPlot], ImportAction.Replace);
                AddProperty(node, PropertyType.prpScaleLow, input[Grid.PropertyType.prpScaleLow], ImportAction.Replace);
                AddProperty(node, PropertyType.prpScaleHigh, input[Grid.PropertyType.prpScaleHigh], ImportAction.Replace);
                // The state-indicator and update-object-number properties are added only when the
                // converter was built for SCADA.
                if (Scada)
                {
                    AddProperty(node, PropertyType.prpStateIndicEnabled, ImportAction.Add);
                    AddProperty(node, PropertyType.prpUpdateObjectNumber, ImportAction.Add);
                }
                // The input is attached only after all its properties are set.
                subblock.Add(node);
            }
        }
    }
}
