/*
 * Converts a Module_TIT configuration subblock into one CP2 subblock, choosing between the TitUser
 * and Tit2User node classes from its TIT_Modification property. Both branches share
 * AddTitProperties and AddTitInputs, and the Tit2User branch also sets five conversion-form flags
 * from the subblock's VersionTIT. Each branch passes its matching input class to AddTitInputs so
 * that the subblock and its inputs agree. Inputs are built only from linked TIT_SUBTYPE objects
 * whose number fits the plugin dictionary's limit for that input class.
 */
using System.Collections.Generic;
using System.Linq;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Model.KP.Task.TM.Subblocks;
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
    class SubblockTitConverter : SubblockConverterBase, IObjectConverter
    {
        public SubblockTitConverter(IDictionary dictionary, bool scada)
            : base(dictionary,scada)
        {
        }


        /// <summary>
        /// Yields null when ValidDefinition rejects the source, and otherwise a one-element
        /// sequence.
        /// </summary>
        public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject srcSubblock)
        {
            if (!ValidDefinition(controller, srcSubblock, ObjectSubtype.Module_TIT))
            {
                return null;
            }

            OpcObject subblock;
            // Any value other than TIT, including a missing property read as 0, takes the TIT2
            // branch.
            if (srcSubblock.Get(Grid.PropertyType.TIT_Modification, TITModification.TIT) == TITModification.TIT)
            {
                subblock = CreateObject(ObjectType.TASK_CP2_SUBBLOCK, (short)GblclsNode.TitUser, (short)srcSubblock.Get(Grid.PropertyType.ObjectNumber, 0));
                AddTitProperties(subblock, srcSubblock);
                AddTitInputs(subblock, srcSubblock, (short)GblclsInput.TitUser);
            }
            else
            {
                subblock = CreateObject(ObjectType.TASK_CP2_SUBBLOCK, (short)GblclsNode.Tit2User, (short)srcSubblock.Get(Grid.PropertyType.ObjectNumber, 0));
                AddTit2Properties(subblock, srcSubblock);
                AddTitInputs(subblock, srcSubblock, (short)GblclsInput.Tit2User);
            }

            return new[] { subblock };
        }

        /// <summary>
        /// titUserId must be the input class matching the subblock's node class, because it selects
        /// both the plugin definition used for the range check and the class of every created
        /// input.
        /// </summary>
        private void AddTitInputs(OpcObject subblock, SmallObject srcSubblock, short titUserId)
        {
            foreach (var input in srcSubblock.Links.Select(l => l.To))
            {
                IObjectDefinition def = Dictionary.GetObjectByID(input.DefinitionId);
                if (def != null && def.Type == Grid.ObjectType.INOUT && def.SubType.ID == ObjectSubtype.TIT_SUBTYPE)
                {
                    // The input's ObjectNumber is used as the input number unchanged, defaulting to 0 when
                    // absent.
                    var objectNum = (short)input.Get(Grid.PropertyType.ObjectNumber, 0);
                    // A missing plugin definition or a number above its MaxNum drops the input
                    // silently, while a number equal to MaxNum is kept. For example, with MaxNum
                    // 15, inputs numbered 0 to 15 are kept and input 16 is skipped.
                    var objDefinition = Dictionary.PluginsDictionary.GetObjectByType(ObjectType.TASK_CP2_INPUT, titUserId);
                    if (objDefinition == null || objectNum > objDefinition.MaxNum)
                    {
                        continue;
                    }
                    OpcObject obj = CreateObject(ObjectType.TASK_CP2_INPUT, titUserId, objectNum);
                    AddPropertiesInput(obj, input);
                    AddPropertyMeasureUnit(obj, input);
                    AddPropertyMaskGroup(obj, input);
                    AddPropertyMaskCenters(obj, input);
                    AddProperty(obj, true, PropertyType.INPUT_IS_TIT_SKO, ImportAction.Add);
                    // Each following step copies a source INPUT_TIT_* value into a conversion or
                    // range property of the new input, replacing any existing value. Mind the
                    // crossed names: source *_KP values go to the unsuffixed CONVERTION targets,
                    // source *_CPU values go to the CONVERTION *_KP targets, HARD values go to
                    // DIAPAZON_RKI targets, and HARD *_CPU values go to DIAPAZON_RKI_M targets.
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_MIN, input[PropertyType.INPUT_TIT_MIN_KP], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_MAX, input[PropertyType.INPUT_TIT_MAX_KP], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_MIN_PROM, input[PropertyType.INPUT_TIT_MIN_PROM], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_MIN_TS, input[PropertyType.INPUT_TIT_MIN_TECH], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_MAX_PROM, input[PropertyType.INPUT_TIT_MAX_PROM], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_MIN_KP, input[PropertyType.INPUT_TIT_MIN_CPU], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_DIAPAZON_RKI, input[PropertyType.INPUT_TIT_HARD_MIN], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_DIAPAZON_RKI_M, input[PropertyType.INPUT_TIT_HARD_MIN_CPU], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_MAX_KP, input[PropertyType.INPUT_TIT_MAX_CPU], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_DIAPAZON_RKI_MAX, input[PropertyType.INPUT_TIT_HARD_MAX], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_DIAPAZON_RKI_M_MAX, input[PropertyType.INPUT_TIT_HARD_MAX_CPU], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_LOW_KP, input[PropertyType.INPUT_TIT_LOW_CPU], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_DIAPAZON_RKI_LOW, input[PropertyType.INPUT_TIT_HARD_LOW], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_DIAPAZON_RKI_M_LOW, input[PropertyType.INPUT_TIT_HARD_LOW_CPU], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_HIGH_KP, input[PropertyType.INPUT_TIT_HIGH_CPU], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_DIAPAZON_RKI_HIGH, input[PropertyType.INPUT_TIT_HARD_HIGH], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_DIAPAZON_RKI_M_HIGH, input[PropertyType.INPUT_TIT_HARD_HIGH_CPU], ImportAction.Replace);
                    AddProperty(obj, PropertyType.INPUT_CONVERTION_MIN_FORMULA, ImportAction.Add);
                    // These two properties are added only when the Scada flag passed to the
                    // constructor is set.
                    if (Scada)
                    {
                        AddProperty(obj, PropertyType.INPUT_IS_RESERV, ImportAction.Add);//Версия 6016 2016-07-11
                        AddProperty(obj, PropertyType.INPUT_TIT_DIFF_STATE, ImportAction.Add); //Версия 6016 2016-07-11
                    }
                    subblock.Add(obj);
                }
            }
        }

        /// <summary>
        /// Runs the inherited AddProperties, since this class does not override it, then adds the
        /// IQ properties and seven conversion-form properties, all with the Add action.
        /// </summary>
        private void AddTitProperties(OpcObject node, SmallObject subblock)
        {
            AddProperties(node, subblock);
            AddPropertiesIQ(node);
            AddProperty(node, PropertyType.SUBBLOCK_CONVERTION_FORM_F, ImportAction.Add);
            AddProperty(node, PropertyType.SUBBLOCK_CONVERTION_FORM_I, ImportAction.Add);
            AddProperty(node, PropertyType.SUBBLOCK_CONVERTION_FORM_C, ImportAction.Add);
            AddProperty(node, PropertyType.SUBBLOCK_CONVERTION_FORM_S, ImportAction.Add);
            AddProperty(node, PropertyType.SUBBLOCK_CONVERTION_FORM_INTERNAL, ImportAction.Add);
            AddProperty(node, PropertyType.SUBBLOCK_CONVERTION_FORM_EXTERNAL, ImportAction.Add);
            AddProperty(node, PropertyType.SUBBLOCK_CONVERTION_FORM_LIMIT, ImportAction.Add);
        }


        /// <summary>
        /// Builds on the full TIT property set, then replaces five form flags with the result of
        /// ToInt on comparisons against VersionTIT, which is read as 0 when absent.
        /// </summary>
        private void AddTit2Properties(OpcObject subblock, SmallObject srcSubblock)
        {
            AddTitProperties(subblock, srcSubblock);
            int ver = srcSubblock.Get(Grid.PropertyType.VersionTIT, 0);
            // Traced for version 72: U, E, N and BOARD_L get the true result and BOARD_U gets the
            // false one. For version 71, N also gets false, and for a missing version or one below
            // 71, all five get false.
            AddProperty(subblock, (ver >= 71).ToInt(), PropertyType.SUBBLOCK_CONVERTION_FORM_U, ImportAction.Replace);
            AddProperty(subblock, (ver >= 71).ToInt(), PropertyType.SUBBLOCK_CONVERTION_FORM_E, ImportAction.Replace);
            AddProperty(subblock, (ver >= 72).ToInt(), PropertyType.SUBBLOCK_CONVERTION_FORM_N, ImportAction.Replace);
            AddProperty(subblock, (ver >= 71).ToInt(), PropertyType.SUBBLOCK_CONVERTION_FORM_BOARD_L, ImportAction.Replace);
            AddProperty(subblock, (ver >= 73).ToInt(), PropertyType.SUBBLOCK_CONVERTION_FORM_BOARD_U, ImportAction.Replace);
        }

    }
}
