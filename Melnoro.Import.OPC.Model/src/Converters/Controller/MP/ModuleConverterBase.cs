/*
 * Base for the MP module converters. It works only under a controller whose definition is
 * prmKP_IEC870_5. It supplies the pair check, the module-level properties shared by all MP
 * modules, and builders for four kinds of child node: DTS inputs, TS inputs, TIT inputs and TU
 * outputs. Each builder keeps only those links whose target definition is an Input with one
 * specific subtype, so a single link becomes at most one kind of child. The center number given at
 * construction selects which alarm mask property DTS inputs read and the state indicator they
 * carry. Subclasses override AddProperties and TypeID and choose which builders to call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grid;
using Melnoro.ImportExport;
using OPCBase;
using PropertyType = OPCBase.PropertyType;
using ObjectType = OPCBase.ObjectType;

namespace Melnoro.Import.OPC.Model.Converters.Controller.MP
{
    internal class ModuleConverterBase : ConverterBase
    {
        /// <summary>
        /// Offset from prpIMP_Alarm1Mask in the Grid property enum, plus one for the DTS state
        /// indicator. With centerNumber 2, DTS inputs read the property two places after
        /// prpIMP_Alarm1Mask and get prpStateIndic_MP = 3.
        /// </summary>
        private int _centerNumber;// номер центра

        /// <summary>
        /// Value that TypeID returns unless a subclass overrides it.
        /// </summary>
        private const int ModuleType = 0;//тип для только ТС/ТИТ блоков
        
        protected ModuleConverterBase(Grid.IDictionary dictionary, bool scada, int centerNumber)
            : base(dictionary, scada)
        {
            _centerNumber = centerNumber;
        }

        /// <summary>
        /// Matches the module by an exact definition-ID comparison, with no dictionary lookup. Any
        /// other controller definition rejects the pair whatever the module is.
        /// </summary>
        protected bool ValidDefinition(SmallObject controller,
            SmallObject srcModule, ObjectConsts definitionId)
        {
            if (controller.DefinitionId != (int)ObjectConsts.prmKP_IEC870_5)
                return false;
            return srcModule.DefinitionId == (int)definitionId;
        }

        /// <summary>
        /// Written into prpPKRelaySJ_ClosingNumber on every DTS input, so a subclass's override
        /// changes that value for all DTS inputs it builds.
        /// </summary>
        protected virtual int TypeID
        {
            get { return ModuleType; }
        }

        /// <summary>
        /// The protocol type 870 is passed with ImportAction.None. The link node number is the
        /// module's NumberInterface result minus one, so interface 1 gives node 0. The remaining
        /// properties copy the group-item description and Name, or are zeroed or added empty.
        /// </summary>
        protected virtual void AddProperties(OpcObject node, SmallObject module)
        {            
            AddProperty(node, 870, PropertyType.prpProtocolType, ImportAction.None);                     
            int slot = module.NumberInterface();
            AddProperty(node, slot - 1, PropertyType.prpLINK_NET_NODE_number, ImportAction.Replace);  
            AddProperty(node, PropertyType.prpOwnObjects, module[Grid.PropertyType.prpDesc_GroupItemRelay], ImportAction.Replace);
            AddProperty(node, PropertyType.Description, module[Grid.PropertyType.Name], ImportAction.Replace);
            AddProperty(node, 0, PropertyType.prpPKRelaySJ_module_type, ImportAction.Replace);
            AddProperty(node, PropertyType.prpRelayCP1_min_y, ImportAction.Add);
            AddProperty(node, PropertyType.prpDataMapping, ImportAction.Add);
            AddProperty(node, PropertyType.prpTemplate, ImportAction.Add);
            AddProperty(node, PropertyType.prpController, ImportAction.Add);
            AddProperty(node, PropertyType.prpTable, ImportAction.Add);
        }

        /// <summary>
        /// Builds a standalone otDts node with definition 859 and number -1, or returns null unless
        /// the module is a USISignal or USPD under an IEC870_5 controller. The digi table, creation
        /// mask, debounce time and update mask are reset to empty or 0 before the module's DTS
        /// inputs are attached.
        /// </summary>
        protected OpcObject CreateDTSModule(SmallObject kp, SmallObject srcObj)
        {
            if (!ValidDefinition(kp, srcObj, ObjectConsts.prmUSISignal) &&
                !ValidDefinition(kp, srcObj, ObjectConsts.prmUSPD))
            {
                return null;
            }

            OpcObject node = CreateObject(ObjectType.otDts, 859, -1);
            // 0U keeps these values unsigned, unlike the plain int 0 used for other zeroed
            // properties.
            AddProperty(node, string.Empty, PropertyType.prpDigiTable, ImportAction.Replace);
            AddProperty(node, 0U, PropertyType.prpCreationMask, ImportAction.Replace);
            AddProperty(node, 0U, PropertyType.prpDebounce_T, ImportAction.Replace);
            AddProperty(node, 0U, PropertyType.prpMaskUpdate, ImportAction.Replace);
            AddDTSInputs(node, srcObj);
            return node;
        }

        /// <summary>
        /// Turns each link whose target has an InputUSO definition into an otDts child node with
        /// definition 860, numbered from that input's prpSmvOutord.
        /// </summary>
        protected void AddDTSInputs(OpcObject module, SmallObject srcModule)
        {
            const short objType = 860;
            // The alarm mask property is chosen by enum arithmetic, so every DTS input reads the
            // mask of the same center.
            Grid.PropertyType centerAlarmPropertyType = Grid.PropertyType.prpIMP_Alarm1Mask + _centerNumber;
            int indCenter = _centerNumber + 1;//сдвиг на единицу
            var digiInputs = srcModule.Links.Where(l => IsDTSInput(l.To)).Select(l => l.To);//список входов дтс
            foreach (var digiInput in digiInputs)//добавляем дтс входы
            {
                // For example, prpSmvOutord 4 gives slot 5; a missing value gives slot 1.
                short slot = (short)(digiInput.Get<int>(Grid.PropertyType.prpSmvOutord, 0) + 1);//слот сдвиг на еденицу
                
                OpcObject input = CreateObject(ObjectType.otDts, objType, slot);
                AddProperty(input, PropertyType.Description, digiInput[Grid.PropertyType.prpParam_GroupItemRelay], ImportAction.Replace);
                // Only the configured center's alarm mask is copied; the masks of other centers
                // are not read.
                AddProperty(input, PropertyType.prpIMPAlarmMask, digiInput[centerAlarmPropertyType], ImportAction.Replace);
                AddProperty(input, PropertyType.prpCreationFlag, ImportAction.Add);
                AddProperty(input, PropertyType.prpMaskUpdate, ImportAction.Add);
                AddProperty(input, PropertyType.prpDebounce_T, ImportAction.Add);
                AddProperty(input, indCenter, PropertyType.prpStateIndic_MP, ImportAction.Replace);
                AddProperty(input, PropertyType.prpOpenDur, digiInput[Grid.PropertyType.prpAlarmLevel], ImportAction.Replace);
                AddProperty(input, PropertyType.prpCloseDur, digiInput[Grid.PropertyType.prpDestinationMask], ImportAction.Replace);
                // The parent DTS node's Number is copied into each input as its outord value.
                AddProperty(input, module.Number, PropertyType.prpUso_outord, ImportAction.Replace);
                AddProperty(input, PropertyType.prpStateInit, ImportAction.Add);                
                AddProperty(input, PropertyType.prpDigiTable, digiInput[Grid.PropertyType.prpObject_name], ImportAction.Replace);

                AddProperty(input, PropertyType.prpStateNBD, ImportAction.Add);
                AddProperty(input, PropertyType.prpBounce_T, ImportAction.Add);
                AddProperty(input, PropertyType.prpDebounce_T0, ImportAction.Add);
                AddProperty(input, PropertyType.prpPKRelaySJ_OpenNumber, ImportAction.Add);
                // Uses the virtual TypeID, so the value depends on which subclass is running: 0
                // for TS modules and 1 for USO modules.
                AddProperty(input, TypeID, PropertyType.prpPKRelaySJ_ClosingNumber, ImportAction.Replace);
                AddProperty(input, PropertyType.prpStateIndicEnabled, ImportAction.Add);
                

                module.Add(input);
            }
        }

        /// <summary>
        /// Creates one Input child per link whose target definition has the Input_TS subtype. The
        /// child's definition is picked from the parent module's definition UserID: 19 gives 59, 18
        /// gives 52, and anything else gives 55. The node number is the input's prpPosition, or 0
        /// when that is missing.
        /// </summary>
        protected void AddTsInputs(OpcObject module, SmallObject srcModule)
        {
            var tsObjects = srcModule.Links.Where(l => IsTsInput(l.To)).Select(l => l.To);
            foreach (var ts in tsObjects)
            {
                short subType;
                if (module.Definition.UserID == 19) // UsoIOdigiTUTITree
                    subType = 59;
                else if (module.Definition.UserID == 18) // UsoTSignTree
                    subType = 52;
                else // 55 UsoIOdigiTree
                    subType = 55;

                OpcObject input = CreateObject(ObjectType.Input, subType, (short)ts.Get<int>(Grid.PropertyType.prpPosition, 0));
                AddProperty(input, PropertyType.Description, ts[Grid.PropertyType.prpParam_GroupItemRelay], ImportAction.Replace);
                AddProperty(input, PropertyType.prpAlarmMask, ts[Grid.PropertyType.prpAlarm], ImportAction.Replace);
                AddProperty(input, PropertyType.prpSimpleAlarmMask, ts[Grid.PropertyType.prpAL_priznak], ImportAction.Replace);
                AddProperty(input, 0, PropertyType.pIOState, ImportAction.Replace);

                bool ckbZero = ts.Get<bool>(Grid.PropertyType.prpNonZero, false);
                // The presence flag is added as false when prpNonZero is set; otherwise an
                // existing flag is removed.
                AddProperty(input, false, PropertyType.prpTypeMeasurePresence, ckbZero ? ImportAction.Add : ImportAction.Remove);

                AddPropertyMaskGroup(input, ts);//group
                AddPropertyMaskCenters(input, ts);//ank23alarm

                AddPropertyDescription(input, ts);//оп
                // The open level is read from the source module, not from the input, so all TS
                // inputs of one module get the same value.
                AddProperty(input, PropertyType.prpOpenLevel, srcModule[Grid.PropertyType.prpValueOpen], ImportAction.Replace);
                
                AddProperty(input, PropertyType.prpPKPreDiagnNumberSTC, ts[Grid.PropertyType.prpNumberPeriod], ImportAction.Replace);               
                if (Scada)
                {
                    // Yes/no texts, the state indicator and the initial state exist only in SCADA
                    // imports.
                    AddPropertyTextYesNo(input, ts);
                    AddProperty(input, PropertyType.prpStateIndicEnabled, ImportAction.Add);
                    AddProperty(input, 0, PropertyType.prpStateInit, ImportAction.Add);
                }
                module.Add(input);
            }
        }

        /// <summary>
        /// Creates one Input child per link with the INPUT_TIT subtype. The child's definition is
        /// 53 when the parent's definition UserID is 20 and 56 otherwise, and the node is numbered
        /// from prpPosition.
        /// </summary>
        protected void AddTitInputs(OpcObject module, SmallObject srcModule)
        {
            var titObjects = srcModule.Links.Where(l => IsTitInput(l.To)).Select(l => l.To);
            foreach (var tit in titObjects)
            {
                short subType;
                if (module.Definition.UserID == 20) // UsoIOAnalogTUTITree
                    subType = 53;
                else //56 UsoIOAnalogTree
                    subType = 56;

                OpcObject input = CreateObject(ObjectType.Input, subType, (short)tit.Get<int>(Grid.PropertyType.prpPosition, 0));
                
                AddProperty(input, PropertyType.Description, tit[Grid.PropertyType.prpParam_GroupItemRelay], ImportAction.Replace);
                AddProperty(input, PropertyType.prpLOlimitValue, tit[Grid.PropertyType.prpVardlazn], ImportAction.Replace);
                AddProperty(input, PropertyType.prpLowLowLimitValue, tit[Grid.PropertyType.prpAknpazlim], ImportAction.Replace);
                AddProperty(input, PropertyType.prpHIlimitValue, tit[Grid.PropertyType.prpVverhdlazn], ImportAction.Replace);
                AddProperty(input, PropertyType.prpPre_mesureUnitTheor2, tit[Grid.PropertyType.prpDescribed], ImportAction.Replace);

                AddPropertyMeasureUnit(input, tit);
               
                AddProperty(input, PropertyType.prpHIHIlimitValue, tit[Grid.PropertyType.prpAvarvverh], ImportAction.Replace);
                AddProperty(input, PropertyType.prpZero_Y, tit[Grid.PropertyType.prpValueOutZero], ImportAction.Replace);

                AddPropertyMaskGroup(input, tit);
                AddPropertyMaskCenters(input, tit);

                AddProperty(input, PropertyType.prpY0ypravl, tit[Grid.PropertyType.prpAlarmsMaskus], ImportAction.Replace);
                AddPropertyDescription(input, tit);

                AddProperty(input, PropertyType.prp_ANK_Prav, tit[Grid.PropertyType.prpValueOutMaximum], ImportAction.Replace);
                // The time pulse comes from the source module and is shared by all of its TIT
                // inputs.
                AddProperty(input, PropertyType.prpTimePulse, srcModule[Grid.PropertyType.prpTimePulse], ImportAction.Replace);

                // The period is multiplied by 1000, so prpNumberPeriod 5 gives 5000, and a missing
                // period gives 0.
                AddProperty(input, tit.Get<int>(Grid.PropertyType.prpNumberPeriod, 0) * 1000, PropertyType.prpPeriodQueryValue, ImportAction.Replace);
               
                AddProperty(input, PropertyType.pdKby, tit[Grid.PropertyType.prpDoverit], ImportAction.Replace);
                AddProperty(input, PropertyType.prpAlarmBand, tit[Grid.PropertyType.prpAlarmDuplicatingToleranceSETTINGS], ImportAction.Replace);
                AddProperty(input, PropertyType.pdZTI, tit[Grid.PropertyType.prpSensValue], ImportAction.Replace);
                AddProperty(input, PropertyType.prpDeadBand, tit[Grid.PropertyType.prpPlot], ImportAction.Replace);
                AddProperty(input, PropertyType.prpOWEN_SENSOR_CODE, tit[Grid.PropertyType.prpOWEN_SENSOR_CODE], ImportAction.Replace);

                bool fto = tit.Get<bool>(Grid.PropertyType.prpFTO, false);
                // prpPreFtoSp is added as false when prpFTO is set and removed otherwise. The TI
                // subblock converter, by contrast, always adds it as true.
                AddProperty(input, false, PropertyType.prpPreFtoSp, fto ? ImportAction.Add : ImportAction.Remove);//гист

                bool ckbZero = tit.Get<bool>(Grid.PropertyType.prpNonZero, false);
                AddProperty(input, false, PropertyType.prpTypeMeasurePresence, ckbZero ? ImportAction.Add : ImportAction.Remove);//№

                if (Scada)
                {
                    AddProperty(input, PropertyType.prpStateIndicEnabled, ImportAction.Add);
                    AddProperty(input, PropertyType.prpUpdateObjectNumber, ImportAction.Add);
                }
                // The import string is added to every TIT input, whether or not this is a SCADA
                // import.
                AddProperty(input, PropertyType.prpImportString, ImportAction.Add);
                module.Add(input);
            }
        }

        /// <summary>
        /// Creates one child per link with the OutputTU subtype. The child is created with
        /// ObjectType.Input, and its definition is 58 when the parent's UserID is 19 and 57
        /// otherwise.
        /// </summary>
        protected void AddTuOutputs(OpcObject module, SmallObject srcModule)
        {
            var tuObjects = srcModule.Links.Where(l => IsTUOutput(l.To)).Select(l => l.To);
            foreach (var tu in tuObjects)
            {
                short subType;
                if (module.Definition.UserID == 19) // UsoIOdigiTUTITree
                    subType = 58;
                else //57 UsoIOdigiTUTree
                    subType = 57;

                OpcObject output = CreateObject(ObjectType.Input, subType, (short)tu.Get<int>(Grid.PropertyType.prpPosition, 0));
                AddProperty(output, PropertyType.Description, tu[Grid.PropertyType.prpParam_GroupItemRelay], ImportAction.Replace);
                AddProperty(output, PropertyType.State, tu[Grid.PropertyType.prpLogicDigiSignalTDU], ImportAction.Replace);
                AddPropertyMaskGroup(output, tu);
                AddPropertyMaskCenters(output, tu);
                AddPropertyDescription(output, tu);//оп
                // The logic command line comes from the source module, so every TU output of a
                // module carries the same command.
                AddProperty(output, PropertyType.prpLogicCommand, srcModule[Grid.PropertyType.prpCommandLineTDU], ImportAction.Replace);
                AddProperty(output, PropertyType.prpQueryValue, tu[Grid.PropertyType.prpValOutTDU], ImportAction.Replace);
                AddProperty(output, PropertyType.prpControlSuccessOutput, ImportAction.Add);
                AddProperty(output, PropertyType.prpQueryParam, ImportAction.Add);
                AddProperty(output, PropertyType.prpOpNamingSignal, tu[Grid.PropertyType.prpQueryState], ImportAction.Replace);

                if (Scada)
                    AddProperty(output, PropertyType.prpStateIndicEnabled, ImportAction.Add);
                module.Add(output);
            }
        }
        
        /// <summary>
        /// The link's definition must resolve in the dictionary and be of type Input. A null lookup
        /// or any other type returns false, so the link gets no DTS child.
        /// </summary>
        protected bool IsDTSInput(SmallObject smallObject)
        {
            var input = this.Dictionary.GetObjectByID(smallObject.DefinitionId);
            if (input == null || input.Type != Grid.ObjectType.Input)
                return false;
            return input.SubType.ID == ObjectSubtype.InputUSO;
        }

        /// <summary>
        /// Same lookup as IsDTSInput; only the required subtype differs.
        /// </summary>
        private bool IsTsInput(SmallObject smallObject)
        {
            var input = this.Dictionary.GetObjectByID(smallObject.DefinitionId);
            if (input == null || input.Type != Grid.ObjectType.Input)
                return false;
            return input.SubType.ID == ObjectSubtype.Input_TS;
        }

        /// <summary>
        /// A link cannot pass both this check and the TS check, because each definition has a
        /// single subtype.
        /// </summary>
        private bool IsTitInput(SmallObject smallObject)
        {
            var input = this.Dictionary.GetObjectByID(smallObject.DefinitionId);
            if (input == null || input.Type != Grid.ObjectType.Input)
                return false;
            return input.SubType.ID == ObjectSubtype.INPUT_TIT;
        }
        /// <summary>
        /// TU outputs are still required to have a definition of type Input; only the subtype marks
        /// them as outputs.
        /// </summary>
        private bool IsTUOutput(SmallObject smallObject)
        {
            var input = this.Dictionary.GetObjectByID(smallObject.DefinitionId);
            if (input == null || input.Type != Grid.ObjectType.Input)
                return false;
            return input.SubType.ID == ObjectSubtype.OutputTU;
        }        
    }
}
