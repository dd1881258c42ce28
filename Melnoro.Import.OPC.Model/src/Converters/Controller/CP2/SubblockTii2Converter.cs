/*
 * Converts a Module_TII configuration subblock under a controller into one CP2 subblock object of
 * the TiiUser node class. The subblock holds one input object for each linked INOUT object of
 * TII_SUBTYPE. Convert checks the definition first, then builds the subblock's properties,
 * including a combined mask bit set, and finally appends the inputs. It yields null when the check
 * fails and otherwise a one-element sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using OPCBase;
using Grid;
using Melnoro.ImportExport;
using PropertyType = OPCBase.PropertyType;
using ObjectType = OPCBase.ObjectType;
using IDictionary = Grid.IDictionary;
using IObjectDefinition = Grid.IObjectDefinition;

namespace Melnoro.Import.OPC.Model.Converters.Controller.CP2
{
    /// <summary>
    /// Builds one integrated-measurement subblock with its inputs from a configuration subblock of
    /// subtype Module_TII.
    /// </summary>
    class SubblockTii2Converter : SubblockConverterBase, IObjectConverter
    {
        public SubblockTii2Converter(IDictionary dictionary, bool scada)
            : base(dictionary,scada)
        {
        }

        /// <summary>
        /// Returns null rather than an empty sequence when ValidDefinition rejects the pair, so
        /// callers must handle null. The subblock number is the source ObjectNumber, or 0 when that
        /// is absent.
        /// </summary>
        public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject srcSubblock)
        {
            if (!ValidDefinition(controller, srcSubblock, ObjectSubtype.Module_TII))
            {
                return null;
            }

            OpcObject subblock = CreateObject(ObjectType.TASK_CP2_SUBBLOCK, (short)GblclsNode.TiiUser, (short)srcSubblock.Get(Grid.PropertyType.ObjectNumber, 0));
            AddProperties(subblock, srcSubblock);
            AddInputs(subblock, srcSubblock);
            return new[] { subblock };
        }

        protected override void AddProperties(OpcObject node, SmallObject subblock)
        {
            base.AddProperties(node, subblock);
            AddPropertiesIQ(node);
            // The mask is the bitwise OR of INPUT_MASK_BIT_NUM_ARRAY over every linked object,
            // whatever its subtype, with 0 for links that lack it. For example, link masks 1 and 4
            // give 5, and with no links the mask stays 0.
            uint mask = 0;
            foreach (SmallLink link in subblock.Links)
            {
                mask |= link.To.Get(PropertyType.INPUT_MASK_BIT_NUM_ARRAY, (uint)0);
            }
            AddProperty(node, MaskToOpcString(mask), PropertyType.SUBBLOCK_MASK_BITS, ImportAction.Replace);
        }

        private void AddInputs(OpcObject subblock, SmallObject srcSubblock)
        {
            // Links whose target has no dictionary definition, is not an INOUT, or is not of
            // TII_SUBTYPE are skipped without error.
            foreach (var input in srcSubblock.Links.Select(l=>l.To))
            {
                IObjectDefinition def = Dictionary.GetObjectByID(input.DefinitionId);
                if (def != null && def.Type == Grid.ObjectType.INOUT && def.SubType.ID == ObjectSubtype.TII_SUBTYPE)
                {
                    // The input number is shifted down by one here, unlike the other converters; a
                    // missing number defaults to 1 and so becomes input 0.
                    OpcObject obj = CreateObject(ObjectType.TASK_CP2_INPUT, (short)GblclsInput.TiiUser, (short)(input.Get(Grid.PropertyType.ObjectNumber, 1) - 1));
                    AddPropertiesInput(obj, input);
                    AddPropertyMaskCenters(obj, input);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_FORM, ImportAction.Add);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_LIMIT_INAC_M, ImportAction.Add);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_DEP, ImportAction.Add);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_FORM_FORMULA, ImportAction.Add);
                    subblock.Add(obj);
                }
            }
        }
    }
}
