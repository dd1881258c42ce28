/*
 * Converts a Module_TU configuration subblock into one TASK_CP2_SUBBLOCK object of class TuUser,
 * with one TASK_CP2_INPUT child for each linked INOUT object of TU_SUBTYPE. Convert validates
 * first, then copies the subblock properties, then builds the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;
using Grid;
using OPCBase;
using Melnoro.ImportExport;
using PropertyType = OPCBase.PropertyType;
using ObjectType = OPCBase.ObjectType;
using IDictionary = Grid.IDictionary;
using IObjectDefinition = Grid.IObjectDefinition;

namespace Melnoro.Import.OPC.Model.Converters.Controller.CP2
{
    /// <summary>
    /// Builds a control-command subblock of subtype Module_TU from linked TU_SUBTYPE objects.
    /// </summary>
    class SubblockTUConverter : SubblockConverterBase, IObjectConverter
    {

        public SubblockTUConverter(IDictionary dictionary, bool scada)
            : base(dictionary,scada)
        {
        }

        public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject srcSubblock)
        {
            if (!ValidDefinition(controller, srcSubblock, ObjectSubtype.Module_TU))
            {
                // Returns null rather than an empty sequence when ValidDefinition rejects the
                // controller and subblock pair.
                return null;
            }

            // The subblock number is the source ObjectNumber, or 0 when that property is absent.
            OpcObject subblock = CreateObject(ObjectType.TASK_CP2_SUBBLOCK, (short)GblclsNode.TuUser, (short)srcSubblock.Get(Grid.PropertyType.ObjectNumber, 0));
            AddProperties(subblock, srcSubblock);
            AddInputs(subblock, srcSubblock);
            return new[] { subblock };
        }

        private void AddInputs(OpcObject subblock, SmallObject srcSubblock)
        {
            // Only the link targets are visited; the links themselves carry nothing used here.
            foreach (var input in srcSubblock.Links.Select(l => l.To))
            {
                IObjectDefinition def = Dictionary.GetObjectByID(input.DefinitionId);
                // Links whose definition is missing, or that point to any other type or subtype,
                // are skipped without error.
                if (def != null && def.Type == Grid.ObjectType.INOUT && def.SubType.ID == ObjectSubtype.TU_SUBTYPE)
                {
                    // Unlike the TII converter, the ObjectNumber is used as the input number
                    // without shifting, and defaults to 0.
                    OpcObject obj = CreateObject(ObjectType.TASK_CP2_INPUT, (short)GblclsInput.TuUser,
                        (short)input.Get(Grid.PropertyType.ObjectNumber, 0));
                    AddPropertiesInput(obj, input);

                    // The input's value is exported as its UI identifier, replacing any existing
                    // one.
                    AddProperty(obj, PropertyType.INPUT_UI_ID, input[PropertyType.InputValue], ImportAction.Replace);
                    AddPropertyMaskGroup(obj, input);
                    AddPropertyMaskCenters(obj, input);
                    AddProperty(obj, PropertyType.INPUT_CALC_DIFFERENTATOR_TU, ImportAction.Add);
                    
                    // Yes/no text and the reserve flag are exported only for SCADA targets.
                    if (Scada)
                    {
                        AddPropertyTextYesNo(obj, input);
                        AddProperty(obj, PropertyType.INPUT_IS_RESERV, ImportAction.Add);//Версия 6016 2016-07-11
                    }
                    // A subblock with no matching links is still returned, with no inputs.
                    subblock.Add(obj);
                }
            }
        }
    }
}
