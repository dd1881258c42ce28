/*
 * Converts a Module_TS configuration subblock into one CP2 subblock of class Ts2User, holding one
 * Ts2User input for each linked INOUT object of TS_SUBTYPE. Convert validates first and yields
 * null on rejection, and the subblock gets only the inherited properties. Each input takes its
 * number from ObjectNumber, or 0 when absent, then receives a fixed set of discrete-conversion
 * properties plus extras that apply only under the Scada flag.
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
    /// Builds a discrete-input subblock of subtype Module_TS; only linked TS_SUBTYPE objects become
    /// inputs.
    /// </summary>
    class SubblockTs2Converter : SubblockConverterBase, IObjectConverter
    {
        public SubblockTs2Converter(IDictionary dictionary, bool scada)
            : base(dictionary,scada)
        {
        }

        public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject srcSubblock)
        {
            if (!ValidDefinition(controller, srcSubblock, ObjectSubtype.Module_TS))
            {
                return null;
            }

            OpcObject subblock = CreateObject(ObjectType.TASK_CP2_SUBBLOCK, (short)GblclsNode.Ts2User, (short)srcSubblock.Get(Grid.PropertyType.ObjectNumber, 0));
            // Unlike the TII and TS3 converters, no IQ properties are added here; the inherited
            // AddProperties is the only subblock-level step.
            AddProperties(subblock, srcSubblock);
            AddInputs(subblock, srcSubblock);
            return new [] { subblock };
        }

        private void AddInputs(OpcObject subblock, SmallObject srcSubblock)
        {
            foreach (var input in srcSubblock.Links.Select(l => l.To))
            {
                IObjectDefinition def = Dictionary.GetObjectByID(input.DefinitionId);
                if (def != null && def.Type == Grid.ObjectType.INOUT && def.SubType.ID == ObjectSubtype.TS_SUBTYPE)
                {
                    OpcObject obj = CreateObject(ObjectType.TASK_CP2_INPUT, (short)GblclsInput.Ts2User,
                        (short)input.Get(Grid.PropertyType.ObjectNumber, 0));
                    AddPropertiesInput(obj, input);
                    AddPropertyMaskGroup(obj, input);
                    AddPropertyMaskCenters(obj, input);
                    

                    // INPUT_IS_BITS_NUMBER, false when absent, only picks the import action for
                    // the discrete-form property, whose value is false either way: Add when it is
                    // set and Replace otherwise.
                    bool isBits = input.Get(PropertyType.INPUT_IS_BITS_NUMBER, false);
                    AddProperty(obj, false, PropertyType.INPUT_CONVERTION_FORM_DISCRET, (isBits) ? ImportAction.Add : ImportAction.Replace);
                    // The source's start value and CPU range are copied into the calculated-form
                    // and calculated-range properties, replacing any existing values.
                    AddProperty(obj, PropertyType.INPUT_CALC_CONVERTION_FORM, input[PropertyType.INPUT_CONVERTION_FORM_DISCRET_START], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CALC_DIAPAZON_RKI, input[PropertyType.INPUT_DIAPAZON_RKI_CPU], ImportAction.Replace);

                    // With the Scada flag set, the yes/no text and three further properties are
                    // added.
                    if (Scada)
                    {
                        AddPropertyTextYesNo(obj, input);
                        AddProperty(obj, PropertyType.INPUT_TS_CACHED, ImportAction.Add);
                        AddProperty(obj, PropertyType.INPUT_IS_HARD, ImportAction.Add);//Версия 6016 2016-07-11
                        AddProperty(obj, PropertyType.INPUT_IS_RESERV, ImportAction.Add);//Версия 6016 2016-07-11
                    }
                    subblock.Add(obj);
                }
            }
        }
    }
}
