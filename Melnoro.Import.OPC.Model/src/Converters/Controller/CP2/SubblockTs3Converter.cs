/*
 * Converts a Module_TS3 configuration subblock into one CP2 subblock of class Ts3User, whose
 * inputs come from linked INOUT objects of subtype DIS. Convert validates the pair and yields null
 * on rejection. The overridden AddProperties adds the IQ properties after the inherited ones.
 * AddInputs numbers each input from its ObjectNumber, or 0 when absent, then maps four
 * discrete-form and range values and adds extra properties when the Scada flag is set.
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
    /// Builds a discrete-input subblock of subtype Module_TS3 from linked DIS objects.
    /// </summary>
    class SubblockTs3Converter : SubblockConverterBase, IObjectConverter
    {
        public SubblockTs3Converter(IDictionary dictionary, bool scada)
            : base(dictionary,scada)
        {
        }

        public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject srcSubblock)
        {
            if (!ValidDefinition(controller, srcSubblock, ObjectSubtype.Module_TS3))
            {
                return null;
            }

            OpcObject subblock = CreateObject(ObjectType.TASK_CP2_SUBBLOCK, (short)GblclsNode.Ts3User, (short)srcSubblock.Get(Grid.PropertyType.ObjectNumber, 0));
            AddProperties(subblock, srcSubblock);
            AddInputs(subblock, srcSubblock);
            return new[] { subblock };
        }

        /// <summary>
        /// Because Convert calls AddProperties virtually, this override decides the subblock
        /// properties: the inherited ones first, then the IQ properties.
        /// </summary>
        protected override void AddProperties(OpcObject node, SmallObject subblock)
        {
            base.AddProperties(node, subblock);
            AddPropertiesIQ(node);
        }

        private void AddInputs(OpcObject subblock, SmallObject srcSubblock)
        {
            foreach (var input in srcSubblock.Links.Select(l => l.To))
            {
                // Targets that lack a dictionary definition, or that are of any other type or
                // subtype, produce no input.
                IObjectDefinition def = Dictionary.GetObjectByID(input.DefinitionId);
                if (def != null && def.Type == Grid.ObjectType.INOUT && def.SubType.ID == ObjectSubtype.DIS)
                {
                    OpcObject obj = CreateObject(ObjectType.TASK_CP2_INPUT, (short)GblclsInput.Ts3User,
                        (short)input.Get(Grid.PropertyType.ObjectNumber, 0));
                    AddPropertiesInput(obj, input);
                    AddPropertyMaskGroup(obj, input);
                    AddPropertyMaskCenters(obj, input);

                    // The discrete form is always written as false; INPUT_IS_BITS_NUMBER only
                    // chooses Add when it is set and Replace otherwise.
                    bool isBits = input.Get(PropertyType.INPUT_IS_BITS_NUMBER, false);
                    AddProperty(obj, false, PropertyType.INPUT_CONVERTION_FORM_DISCRET, (isBits) ? ImportAction.Add : ImportAction.Replace);
                    // The source's start, value, two-position and CPU range values are copied to
                    // the TS3 targets with Replace. The range goes to INPUT_CALC_DIAPAZON_RKI_TS3
                    // rather than to the target the TS2 converter uses.
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_FORM_DISCRET_UPR, input[PropertyType.INPUT_CONVERTION_FORM_DISCRET_START], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_FORM_DISCRET_ON, input[PropertyType.INPUT_CONVERTION_FORM_DISCRET_VAL], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_FORM_DOUBLE, input[PropertyType.INPUT_CONVERTION_FORM_DISCRET_2P], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CALC_DIAPAZON_RKI_TS3, input[PropertyType.INPUT_DIAPAZON_RKI_CPU], ImportAction.Replace);

                    // Unlike the TS2 converter, no INPUT_TS_CACHED property is added under the
                    // Scada flag.
                    if (Scada)
                    {
                        AddPropertyTextYesNo(obj, input);
                        AddProperty(obj, PropertyType.INPUT_IS_HARD, ImportAction.Add);
                        AddProperty(obj, PropertyType.INPUT_IS_RESERV, ImportAction.Add);//Версия 6016 2016-07-11
                    }
                    subblock.Add(obj);
                }
            }
        }
    }
}
