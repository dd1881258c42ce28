/*
 * Gathers static helpers over the controller model: null-safe tag checks, service-locator
 * shortcuts, classification of nodes by controller type and operating system, capability and
 * feature gates, collection and naming of measurements, lookup of device templates and generation
 * of DHCP host names. Most helpers are extension methods on Base, Controller, InputOutput or
 * IObjectBase and read only what they are given, while Workspace, AddressSpace, RightLogic and
 * Dictionary resolve shared services from ServiceLocator.Current on every call. The Support* gates
 * are built from a few primitives, chiefly IsController, the Is*ControllerType checks, OnLinux and
 * IsSupportKPCapability, so a change to one primitive shifts many answers at once. Template lookup
 * runs through TemplateByManySimilarity, which narrows a candidate list one filter at a time.
 */
using Grid;
using Grid.Commands;
using Grid.Logic;
using CommonServiceLocator;
using Melnoro.Common.Maths;
using Melnoro.Dictionary;
using Melnoro.Features;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.Channels;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using CEE = Melnoro.IKPBasis.CEE;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Расширения
    /// </summary>
    public static class ExtensionsModel
    {
        /// <summary>
        /// Upper limit on a generated DHCP name; RefreshDHCPName cuts the suffix so that prefix,
        /// dash and suffix together fit within it.
        /// </summary>
        public const int DHCPNameLength = 15;
        /// <summary>
        /// Number of trailing serial-number characters used as the extra DNS name part; a serial of
        /// this length or shorter yields an empty part.
        /// </summary>
        public const int SecondPartOfDHCPNameLength = 8;
        /// <summary>
        /// SupportDebug casts this value to TagID, so here it serves as a tag identifier.
        /// </summary>
        public const int FirstPinIED = 30;
        public const int DelimPinsIED = 32;

        /// <summary>
        /// Used by InfoPins.ToString when Capacity is at most 1: {1} is the capacity and {2} the
        /// single pin number.
        /// </summary>
        private const string InfoPinsCapacityTemplate = "{0}: pin[{1}]={2}";
        /// <summary>
        /// Used by InfoPins.ToString for Capacity above 1: {2} is the first pin and {3} the last
        /// pin of the range.
        /// </summary>
        private const string InfoPinsCapacityExtendedTemplate = "{0}: pin[{1}]={2}..{3}";

        /// <summary>
        /// Twelve zeros: the form a zero MAC takes once its delimiters are removed, which
        /// IsEqualMac treats as no address.
        /// </summary>
        private const string EmptyMac = "000000000000";
        /// <summary>
        /// Only this delimiter is stripped before MACs are compared; any other separator remains
        /// part of the string.
        /// </summary>
        private const string MacDelimeter = ":";

        /// <summary>
        /// Parent and IO name joined by NameFully, e.g. "KP: TS1".
        /// </summary>
        private const string InputOutputNameTemplate = "{0}: {1}";
        /// <summary>
        /// Parent and IO name joined by FullName, e.g. "KP.TS1".
        /// </summary>
        private const string InputOutputFullNameTemplate = "{0}.{1}";

        /// <summary>
        /// ("{0} ({1})"), где {1} - индекс
        /// </summary>
        public const string NameWithIndexTemplate = "{0} ({1})";
        /// <summary>
        /// Name followed by a description, used by NameFully when there is no index.
        /// </summary>
        private const string NameWithDescriptionTemplate = "{0} - {1}";

        /// <summary>
        /// ("{0} ({1}) - {2}"), где {1} - индекс, {2} - описание
        /// </summary>
        private const string NameWithIndexDescriptionTemplate = "{0} ({1}) - {2}";

        /// <summary>
        /// Prefix of template XML names for which TemplateIUByTemplateXml returns no template.
        /// </summary>
        private const string StartNameOfTemplateXmlFiles = "templates";

        private const char DivisionSign = '/';
        /// <summary>
        /// GetNameAndDescription splits a title at the first occurrence of this character.
        /// </summary>
        private const char StartOfDescriptionSign = '(';
        /// <summary>
        /// A title must end with this for GetNameAndDescription to split a description off.
        /// </summary>
        private const string EndOfDescriptionSign = ")";
        /// <summary>
        /// Separates the addresses in the PROPERTY_ADRHIADR value that CountPairsIzm counts.
        /// </summary>
        private const char AddressDelimeter = ',';
        
        /// <summary>
        /// DHCP name built as prefix, dash, suffix.
        /// </summary>
        private const string DHCPNameTemplate = "{0}-{1}";
        /// <summary>
        /// Prefix chosen by RefreshDHCPName from the controller object's subtype; this and the next
        /// three are the only prefixes, so other subtypes get no name.
        /// </summary>
        private const string DHCPNameKPR = "kpr";
        private const string DHCPNameMP = "mp";
        private const string DHCPNameUSPD = "uspd";
        private const string DHCPNameCP = "cp";

        /// <summary>
        /// Removed from a new GUID so that RefreshDHCPName gets a suffix made only of hex digits.
        /// </summary>
        private const string GUIDDelimeter = "-";

        /// <summary>
        /// Returns false when the relation or its object is missing, so callers can test tags on
        /// optional relations without their own null checks; otherwise the object's own CheckTag
        /// decides.
        /// </summary>
        public static bool CheckTag(this IObjectRelation relation, TagID tag)
        {
            if (relation?.Object == null)
            {
                return false;
            }

            return relation.Object.CheckTag(tag);
        }


        /// <summary>
        /// Same null-safe pattern for model nodes: a null node or a node without an object never
        /// carries any tag.
        /// </summary>
        public static bool CheckTag(this Base node, TagID tag)
        {
            if (node?.Object == null)
            {
                return false;
            }

            return node.Object.CheckTag(tag);
        }

        /// <summary>
        /// Декрементирует значение (нижняя граница - 0)
        /// </summary>
        public static int DecPlusValue(this int value)
        {
            // Example: 5 gives 4 and 0 stays 0; a negative input such as -3 is returned unchanged
            // rather than raised to 0.
            if (value > 0)
            {
                return value-1;
            }
            return value;
        }

        /// <summary>
        /// Clamps val into the property definition's MinValue..MaxValue, casting the limit to int;
        /// with limits 1 and 10, 0 becomes 1, 12 becomes 10 and 5 stays 5. Property and its
        /// Definition must be non-null.
        /// </summary>
        public static int BoundedIntValue(int val, IPropertyBase property)
        {
            if (val < property.Definition.MinValue)
            {
                val = (int)property.Definition.MinValue;
            }
            else if (val > property.Definition.MaxValue)
            {
                val = (int)property.Definition.MaxValue;
            }
            return val;
        }

        public static bool IsEqualMac(this string mac1, string mac2)
        {
            // A blank value on either side is never a match, so two blank MACs do not count as
            // equal.
            if (string.IsNullOrWhiteSpace(mac1) || string.IsNullOrWhiteSpace(mac2))
            {
                return false;
            }

            var str1 = mac1.Replace(MacDelimeter, string.Empty);
            // A zero first MAC never matches: "00:00:00:00:00:00" loses its colons, equals
            // EmptyMac and also parses as 0. The numeric parse succeeds only for all-digit
            // strings, so a MAC with hex letters relies on the string comparison alone.
            if ((long.TryParse(str1, out long result) && result == 0) || str1.Equals(EmptyMac))
            {
                return false;
            }

            var str2 = mac2.Replace(MacDelimeter, string.Empty);
            // string.Equals is ordinal and case-sensitive, so "aa11..." and "AA11..." are treated
            // as different MACs.
            return str1.Equals(str2);
        }

        public static bool AlreadyCompletedFirstLaunch()
        {
            // Uses the presence of an ICommandManager in the service locator as the sign that the
            // first launch has completed.
            return ServiceLocator.Current.GetInstance<ICommandManager>() != null;
        }

        /// <summary>
        /// Resolved from ServiceLocator.Current on every call, so the service must be registered
        /// before any helper that uses it runs; Move, AddIfNotExistAllObjects and the template
        /// lookups depend on these accessors.
        /// </summary>
        public static Workspace Workspace()
        {
            return ServiceLocator.Current.GetInstance<Workspace>();
        }

        public static IRightLogic RightLogic()
        {
            return ServiceLocator.Current.GetInstance<IRightLogic>();
        }

        public static IAddressSpace AddressSpace()
        {
            return ServiceLocator.Current.GetInstance<IAddressSpace>();
        }

        public static IDictionary Dictionary()
        {
            return ServiceLocator.Current.GetInstance<IDictionary>();
        }

        /// <summary>
        /// Заполняет устройство по шаблону: свойства и дочерние объекты шаблона переносятся в устройство, имя берется из шаблона
        /// </summary>
        /// <param name="space">Адресное пространство</param>
        /// <param name="device">Устройство</param>
        /// <param name="template">Шаблон устройства из библиотеки шаблонов</param>
        public static void DeviceAsTemplate(this IAddressSpace space, IObjectBase device, IObjectBase template)
        {
            // Copies the template's properties and children into the device through CopyObjects;
            // the device object is changed in place.
            CopyObjects.CopyFullObject(space, device, template);
        }

        public static IObjectBase MelnoroTemplates(this IAddressSpace space)
        {
            // Walks from the template root object to its MelnoroTemplates child; TemplatesMeters
            // and CompatableDevices start their searches here.
            return space.Root(ObjectConsts.TemplateRoot).ChildOfType(ObjectConsts.MelnoroTemplates, space);
        }

        public static IEnumerable<RetransmissionInputOutputAddressing> GetUniqueRelayObjects(this Controller controller, KP_AddresingProtocol protocol, bool onlyUsedTables = false)
        {
            // Keyed by UniqueTOI so that each retransmitted signal is returned once even when
            // several tables carry it.
            var dictionaryIO = new Dictionary<TOI, RetransmissionInputOutputAddressing>();
            // Default tables come before user tables in this list, so the first table holding a
            // TOI supplies the entry that is kept.
            var tablesAddressing = controller.AddressingTablesByProtocol(protocol, onlyUsedTables);
            if (tablesAddressing.IsNullOrEmpty())
            {
                return dictionaryIO.Values;
            }

            foreach (var table in tablesAddressing)
            {
                foreach (var input in table.RetransmissionInputs)
                {
                    // Only the first entry for a TOI is stored; later entries with the same
                    // UniqueTOI from other tables are ignored.
                    if (!dictionaryIO.TryGetValue(input.UniqueTOI, out var foundInput))
                    {
                        dictionaryIO[input.UniqueTOI] = input;
                    }
                }
            }

            return dictionaryIO.Values;
        }

        public static IEnumerable<InputOutputAddressing> GetUniqueInputOutputAddressing(this Controller controller, KP_AddresingProtocol protocol, bool onlyUsedTables = false)
        {
            // Same first-wins deduplication as GetUniqueRelayObjects, applied to the tables'
            // ordinary Inputs instead of their retransmission inputs.
            var dictionaryIO = new Dictionary<TOI, InputOutputAddressing>();
            var tablesAddressing = controller.AddressingTablesByProtocol(protocol, onlyUsedTables);
            if (tablesAddressing.IsNullOrEmpty())
            {
                return dictionaryIO.Values;
            }

            foreach (var table in tablesAddressing)
            {
                foreach (var input in table.Inputs)
                {
                    if (!dictionaryIO.TryGetValue(input.UniqueTOI, out var foundInput))
                    {
                        dictionaryIO[input.UniqueTOI] = input;
                    }
                }
            }

            return dictionaryIO.Values;
        }

        public static IEnumerable<TableAddressing> AddressingTablesByProtocol(this Controller controller, KP_AddresingProtocol protocol, bool onlyUsed = false)
        {
            // Null controller, missing Addressing or no tables leave this list empty, so callers
            // always get a sequence, never null.
            var tables = new List<TableAddressing>();

            if (controller != null &&
                controller.Addressing != null && 
                !controller.Addressing.DefaultTables.IsNullOrEmpty())
            {
                // Default tables are added first, then the user Tables below; a table of the wrong
                // protocol is dropped in both lists.
                tables.AddRange(controller.Addressing.DefaultTables.Where(t => {
                    if (t.TypeProtocol != protocol)
                    {
                        return false;
                    }
                    if (!onlyUsed)
                    {
                        // With onlyUsed false this returns true, so every table of the protocol is
                        // kept.
                        return !onlyUsed;
                    }
                    // With onlyUsed set, a table is kept only when some center channel's
                    // AddressingTypeValue equals the table's Identifier, i.e. the table is
                    // assigned to a channel.
                    return controller.Channels.Centers.Any(c => c.AddressingTypeValue == t.Identifier);
                }));
            }

            if (controller != null &&
                controller.Addressing != null &&
                !controller.Addressing.Tables.IsNullOrEmpty())
            {
                tables.AddRange(controller.Addressing.Tables.Where(t => {
                    if (t.TypeProtocol != protocol) 
                    {
                        return false;
                    }
                    if (!onlyUsed)
                    {
                        return !onlyUsed;
                    }
                    return controller.Channels.Centers.Any(c => c.AddressingTypeValue == t.Identifier);
                }));
            }

            return tables;
        }

        public static IEnumerable<RetransmissionInputOutputAddressing> GetUniqueAddressingRelayObjects(this Controller controller)
        {
            // Missing controller or addressing yields an empty list instead of null.
            if (controller?.Addressing == null)
            {
                return new List<RetransmissionInputOutputAddressing>();
            }

            return controller.Addressing.GetUniqueRelayObjects();
        }

        public static IEnumerable<T> GetManyIOCenterIED<T>(this IEnumerable<Base> device, bool sortByID = false) where T : InputOutput
        {
            // Prefers AgentDevice items, listing each agent's IOs of type T sorted by name.
            var toReturn = device.OfType<AgentDevice>().SelectMany(a => a.InputOutputs<T>().OrderBy(i => i.Name)).ToList();
            // Falls back when none of the items are AgentDevice or those agents have no IOs of
            // type T; sortByID affects only this fallback path.
            if (!toReturn.Any())
            {
                toReturn = device.OfType<Device>().Select(dev => dev.Agent).SelectMany(a =>
                {
                    if (!sortByID)
                    {
                        return a.InputOutputs<T>().OrderBy(i => i.Name);
                    }
                    // With sortByID, IOs are ordered by MeasurementID instead of name within each
                    // agent.
                    return a.InputOutputs<T>().OrderBy(i => i.MeasurementID);
                }).ToList();
            }
            return toReturn;
        }

        public static IEnumerable<T> GetManyIOFromController<T>(this IEnumerable<Base> device) where T : InputOutput
        {
            // Only AgentController items contribute; every controller's IOs of type T are sorted
            // by name and the results are concatenated.
            return device.OfType<AgentController>().SelectMany(a => a.InputOutputs<T>().OrderBy(i => i.Name)).ToList();
        }

        public static IEnumerable<InputOutput> GetAllMeasurements(this Controller kp)
        {
            // A null controller gives an empty list.
            var toReturn = new List<InputOutput>();
            if (kp == null)
            {
                return toReturn;
            }
            // Collected in a fixed order: the controller's own measurements first, then module,
            // subblock and meter measurements; duplicates are not removed.
            var measurementsMpKpr = kp.InputOutputs<InputOutput>()?.Where(i => i.IsControllerMeasurement());
            if (!measurementsMpKpr.IsNullOrEmpty())
            {
                toReturn.AddRange(measurementsMpKpr);
            }

            var moduls = kp.Devices().Where(dev => dev is ModuleBase);
            if (!moduls.IsNullOrEmpty())
            {
                // IsModules keeps only the module IO types whose parent is a ModuleBase, so other
                // IOs under a module are not returned.
                var allMod = moduls.SelectMany(ag => ag.InputOutputs()).Where(IsModules);
                if (!allMod.IsNullOrEmpty())
                {
                    toReturn.AddRange(allMod);
                }
            }
            var subblocs = kp.Devices().Where(dev => dev is SubblocBase);
            if (!subblocs.IsNullOrEmpty())
            {
                // IsSubblocs applies the same rule for subblocks, with SubblocBase as the required
                // parent.
                var allsub=subblocs.SelectMany(ag => ag.InputOutputs()).Where(IsSubblocs);
                if (!allsub.IsNullOrEmpty())
                {
                    toReturn.AddRange(allsub);
                }
            }
            // Meters contribute through their agents, with IOs sorted by name within each agent by
            // GetManyIOCenterIED.
            var meters = kp.Devices().Where(dev => dev is Meter).Select(m => m.Agent);
            if (!meters.IsNullOrEmpty())
            {
                var allIedMeter = meters.GetManyIOCenterIED<InputOutput>();
                if (!allIedMeter.IsNullOrEmpty())
                {
                    toReturn.AddRange(allIedMeter);
                }

            }
            return toReturn;
        }

        public static Dictionary<TOI, InputOutput> GetAllMeasurementsDic(this Controller kp, bool onlyActive = false, bool onlyDisabled = false, bool allAnyTypes = false)
        {
            // Each kept measurement is stored under up to three keys (TOI, unique command TOI and,
            // with allAnyTypes, the alternate TOI); a later measurement with the same key
            // overwrites the earlier one.
            var allMeasurementsDic = new Dictionary<TOI, InputOutput>();
            // Despite its name, this set receives the TOIs of active measurements met while
            // onlyDisabled is set, and those TOIs are then kept out of the result.
            var disabaledTois = new HashSet<TOI>();
            var allMeasurements = kp.GetAllMeasurements();
            if (allMeasurements.IsNullOrEmpty())
            {
                return allMeasurementsDic;
            }

            foreach (var inOut in allMeasurements)
            {
                var toi = inOut.GetToi();
                // With onlyDisabled, an active measurement or one whose TOI is already blocked is
                // skipped. Trace: inactive A with TOI X is stored under X; active B with X blocks
                // X and removes A's entry; a later inactive C with X is skipped. So a TOI stays
                // only when no measurement carrying it is active.
                if ((onlyActive && !inOut.Activity) || (onlyDisabled && (inOut.Activity || disabaledTois.Contains(toi))))
                {
                    if (onlyDisabled && !disabaledTois.Contains(toi) && toi != null)
                    {
                        disabaledTois.Add(toi);
                        if (allMeasurementsDic.ContainsKey(toi))
                        {
                            // Only the plain TOI key is removed here; any unique command or
                            // alternate TOI keys stored earlier for that measurement stay in the
                            // dictionary.
                            allMeasurementsDic.Remove(toi);
                        }
                    }
                    continue;
                }
                if (toi != null)
                {
                    allMeasurementsDic[toi] = inOut;
                }

                // The unique command TOI adds a second key, so the same measurement can be looked
                // up by either TOI.
                var uniqueToi = inOut.GetUniqueToiCommand();
                if (uniqueToi != null)
                {
                    allMeasurementsDic[uniqueToi] = inOut;
                }

                if (allAnyTypes)
                {
                    var anotherToi = toi.GetAnotherTOI();
                    if (anotherToi != null)
                    {
                        allMeasurementsDic[anotherToi] = inOut;
                    }
                }
                
            }

            return allMeasurementsDic;
        }

        public static IEnumerable<InputOutput> GetAnyMeasurements(this Controller kp, bool onlyUnique = false, bool onlyActive = false)
        {
           
            // Both filters below start from the full GetAllMeasurements list.
            var toReturn = GetAllMeasurements(kp);

            if (toReturn.IsNullOrEmpty())
            {
                return toReturn;
            }

            if (onlyUnique && !toReturn.IsNullOrEmpty())
            {

                var notUniqueTOIs = new List<TOI>();

                // Only active measurements are grouped, so a TOI is a duplicate when two or more
                // active measurements share it; inactive ones never make a TOI non-unique.
                foreach (var group in toReturn.Where(io=>io.Activity).GroupBy(i => i.GetToi(), i => i))
                {
                    if (group.Count() > 1)
                    {
                        notUniqueTOIs.Add(group.Key);
                    }
                }
                if (!notUniqueTOIs.IsNullOrEmpty())
                {
                    // Applied only when duplicates were found. With onlyActive, items whose TOI is
                    // duplicated are dropped and the rest kept only if active; without onlyActive
                    // every item passes, duplicates included.
                    return toReturn.Where(i =>
                    {
                        if (!notUniqueTOIs.Any(toi => toi.Equals(i.GetToi())) && onlyActive)
                        {
                            return i.Activity;
                        }
                        return !onlyActive;
                    });
                }
            }

            // Reached when onlyUnique is off or no duplicates exist; only the activity filter then
            // applies.
            if (!onlyActive)
            {
                return toReturn;
            }
            return toReturn.Where(io=>io.Activity);

        }

        public static bool IsActive(this InputOutput inputOutput)
        {
            // The measurement's own Activity flag counts only when its parent device is in a mode
            // that uses it.
            var activityBase = false;
            if (inputOutput.Parent is Device device)
            {
                // Controllers always qualify; other devices qualify when they use telemechanics.
                if (device is Controller ||
                    device.UseTelemechanics)
                {
                    activityBase = true;
                }
                else if (device is Meter meter &&
                    meter.UseAccounting)
                {
                    // A meter that only does accounting makes its IO count only when the IO's TOI
                    // belongs to the CurrentAccounting module; a null TOI leaves it inactive.
                    var toi = inputOutput.GetToi();
                    if (toi != null)
                    {
                        activityBase = toi.Module == EModule.CurrentAccounting;
                    }
                }
            }

            return activityBase && inputOutput.Activity;
        }

        public static bool IsAnyMeasurement(this InputOutput inputOutput)
        {
            // Checked in this order, and the first matching family wins: controller, IU, module,
            // subblock.
            if (inputOutput.IsControllerMeasurement())
            {
                return true;
            }
            if (inputOutput.IsIUMeasurement())
            {
                return true;
            }
            if (inputOutput.IsModules())
            {
                return true;
            }
            if (inputOutput.IsSubblocs())
            {
                return true;
            }
            return false;
        }

        public static bool IsIUMeasurement(this InputOutput io)
        {
            // Accepts any Device parent, whereas the IsIU*Measurement checks below require a Meter
            // parent and a non-null Object.
            if (io == null || !(io.Parent is Device))
            {
                return false;
            }

            return io is Melnoro.Model.KP.Task.Common.IuIODefCommon ||
                   io is IuAnalogInput || io is IuDiscreteInput ||
                   io is IuOutputTU || io is IuOutputDTU ||
                   io is IuState || io is IuInOutBase;
        }

        public static DefaultProtoAddresing IntendedAddressing(this Base node)
        {
            // Non-controller nodes have no intended addressing table.
            if (!node.IsController(out var kp))
            {
                return DefaultProtoAddresing.Unknown;
            }

            // && binds before ||: a KPR controller on any system, or an MP controller on Linux
            // without an IEC agent, uses the Kpr table.
            if (kp.IsKPRControllerType() ||
                kp.IsMPControllerType() && kp.OnLinuxWithOPCChannel())
            {
                return DefaultProtoAddresing.Kpr;
            }
            // Any other MP controller, such as one on Linux with an IEC agent or one not on Linux,
            // uses the Mp table.
            if(kp.IsMPControllerType())
            {
                return DefaultProtoAddresing.Mp;
            }
            return DefaultProtoAddresing.Unknown;
        }

        public static bool SupportTableAddressing(this InputOutput io, ExtensionsIoa.TOIType type, DefaultProtoAddresing table)
        {
            // An address of 0 means the IO has no address in that table.
            return io.GetIoaByTypeAddressing(type, table) != 0;
        }

        public static bool IsIUDiscreteMeasurement(this InputOutput io)
        {
            // Needs a Meter parent and a non-null Object; an IuDiscreteInput under any other
            // device is not counted.
            if (io == null || io.Object == null || !(io.Parent is Meter))
            {
                return false;
            }

            return io is IuDiscreteInput;
        }
        
        public static bool IsIUOutputTUMeasurement(this InputOutput inputOutput)
        {
            if (inputOutput == null || inputOutput.Object == null || !(inputOutput.Parent is Meter))
            {
                return false;
            }
            return inputOutput is IuOutputTU;
        }

        public static bool IsIUOutputDTUMeasurement(this InputOutput inputOutput)
        {
            if (inputOutput == null || inputOutput.Object == null || !(inputOutput.Parent is Meter))
            {
                return false;
            }
            return inputOutput is IuOutputDTU;
        }

        public static bool IsControllerMeasurement(this InputOutput inputOutput)
        {
            // The parent must be a Controller; IOs under modules, subblocks or meters are
            // classified by the other checks.
            if (inputOutput == null || inputOutput.Object == null || !(inputOutput.Parent is Controller))
            {
                return false;
            }

            return ((inputOutput is InputTIT_KPR) ||
                (inputOutput is InputTITNumbered_KPR) ||
                (inputOutput is InputTS_KPR) ||
                (inputOutput is InputDTS_KPR) ||
                (inputOutput is OutputTU_KPR) ||
                (inputOutput is InputMeasurement_TIT) ||
                (inputOutput is InputMeasurement_TS) ||
                (inputOutput is InputTS_MP) ||
                (inputOutput is OutputTU_MP) ||
                (inputOutput is InputTS_CTS) ||
                (inputOutput is InputTSTII_USPD) ||
                (inputOutput is InputTS_CP2) ||
                (inputOutput is InputTS_Special) ||
                (inputOutput is InputTIT_Special) ||
                (inputOutput is Input_MeterTI) ||
                (inputOutput is IOControllerTIT));
        }

        public static bool IsModules(this InputOutput inputOutput)
        {
            if (inputOutput == null || inputOutput.Object == null || !(inputOutput.Parent is ModuleBase))
            {
                return false;
            }

            // DevState appears here and in IsSubblocs; the parent's type decides which check
            // claims it.
            return (inputOutput is ModInputTIT || inputOutput is ModInputTS || inputOutput is ModInputDTS ||
                    inputOutput is ModOutputDTU || inputOutput is ModOutputTU || inputOutput is ModStateTU||inputOutput is DevState);
        }

        public static bool IsSubblocs(this InputOutput inputOutput)
        {
            if (inputOutput == null || inputOutput.Object == null || !(inputOutput.Parent is SubblocBase))
            {
                return false;
            }

            return (inputOutput is SubInputTIT || inputOutput is SubInputTS2 || inputOutput is SubInputTS3
              || inputOutput is SubOutputTU || inputOutput is SubStateTU || inputOutput is SubOutputDTU
              || inputOutput is SubInputTI || inputOutput is SubInputTII || inputOutput is DevState);
        }
        
        public static string ParentName(this InputOutput inOut, bool useLocalName = false)
        {
            string name;
            // For a controller, useLocalName picks NameView over Name; other devices always use
            // NameView.
            var controller = inOut.Parent as Controller;
            if (controller != null)
            {
                name = useLocalName ? controller.NameView : controller.Name;
            }
            else
            {
                var device = inOut.Parent as Device;
                // A parent that is not a Device starts with an empty name and so falls through to
                // the definition name below.
                name = device != null ? device.NameView : string.Empty;
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                // A blank name falls back to the parent object's definition name; if that is
                // missing too, the blank or empty name is returned.
                var definition = inOut?.Parent?.Object?.Definition;
                if (definition != null)
                {
                    name = definition.Name;
                }
            }
            return name;
        }

        /// <summary>
        /// ("{0}.{1}"), где {0} - имя родителя, {1} - имя объекта
        /// </summary>
        public static string FullName(this InputOutput inOut)
        {
            if (inOut == null)
            {
                return string.Empty;
            }
            var name = inOut.Name;
            // ParentName is called with useLocalName false, so a controller parent contributes its
            // Name, not its NameView.
            var parentName = inOut.ParentName();
            if (string.IsNullOrWhiteSpace(parentName))
            {
                return name;
            }
            // Example: parent "KP1" and IO "TS5" give "KP1.TS5"; with a blank parent name only
            // "TS5" is returned.
            return string.Format(InputOutputFullNameTemplate, parentName, name);
        }

        public static string NameFully(this string parentName, string ioName, string ioDescription, int index = -1)
        {
            // A blank parent name leaves just the IO name. Examples: ("KP", "TS", "Door", 2) gives
            // "KP: TS (2) - Door"; ("KP", "TS", "", 2) gives "KP: TS (2)"; ("", "TS", "Door")
            // gives "TS - Door".
            var rez = !string.IsNullOrWhiteSpace(parentName) ? string.Format(InputOutputNameTemplate, parentName, ioName) : ioName;
            // An index of -1, the default, means no index; 0 is a real index and appears as "(0)".
            if (index >= 0 && !string.IsNullOrWhiteSpace(ioDescription))
            {
                return string.Format(NameWithIndexDescriptionTemplate, rez, index, ioDescription);
            }
            if (index >= 0)
            {
                return string.Format(NameWithIndexTemplate, rez, index);
            }
            if (!string.IsNullOrWhiteSpace(ioDescription))
            {
                return string.Format(NameWithDescriptionTemplate, rez, ioDescription);
            }
            return rez;
        }

        public static string NameFully(this InputOutputAddressing ioAddr, int index = -1)
        {
            if (ioAddr == null)
            {
                return string.Empty;
            }
            // Names from the addressing entry itself (ParentDeviceName, NameView, Description), so
            // no model node is needed.
            return NameFully(ioAddr.ParentDeviceName, ioAddr.NameView, ioAddr.Description, index);
        }

        /// <summary>
        /// ("{0}: {1} ({2}) - {3}"), где {2} - индекс, {3} - описание
        /// </summary>
        public static string NameFully(this InputOutput inOut, int index = -1)
        {
            if (inOut == null)
            {
                return string.Empty;
            }
            // The parent part comes only from a Device's NameView; for any other parent the bare
            // IO name is used.
            var parent = (inOut.Parent as Device)?.NameView;
            return NameFully(parent, inOut.NameView, inOut.Description, index);
        }

        /// <summary>
        /// Создает словарь резервных каналов и рабочих. Ключом для словаря выступает резервный канал, а значением рабочий
        /// </summary>
        public static Dictionary<AgentMeter, AgentMeter> PairAgentReserveChannel(this IEnumerable<AgentMeter> modules)
        {
            // Each key maps to its partner channel or to null when it has none; in the code the
            // agent flagged IsReserveAgent ends up as the value and its partner as the key.
            var pairAgentReserve = new Dictionary<AgentMeter, AgentMeter>();
            foreach (var module in modules)
            {
                // An agent already placed as key or value is skipped, so each pair is recorded
                // once even though both partners are visited.
                if (pairAgentReserve.ContainsKey(module) || pairAgentReserve.ContainsValue(module))
                {
                    continue;
                }

                var secondChannel = module.SecondAgentChannel;
                if (secondChannel != null)
                {
                    // The partner must be another item in the same sequence; modules is enumerated
                    // again for every item, so it needs to be a repeatable sequence.
                    var packetChannel = modules.FirstOrDefault(m => m != module && m == secondChannel);
                    if (packetChannel != null)
                    {
                        if (module.IsReserveAgent)
                        {
                            pairAgentReserve[packetChannel] = module;
                        }
                        else
                        {
                            pairAgentReserve[module] = packetChannel;
                        }
                        continue;
                    }
                }

                // Agents without a second channel, or whose partner is not in the sequence, are
                // recorded with a null value.
                pairAgentReserve[module] = null;
            }
            return pairAgentReserve;
        }

        /// <summary>
        /// Возвращает устройства подходящие под заданные настройки
        /// </summary>
        public static IEnumerable<IObjectBase> CompatableDevices(this TypeIU typeIu, InterfaceKP iface)
        {
            // Device definitions allowed by the interface's definition through DEVICE_IU
            // relations, ordered by name. As an iterator, nothing here runs until the result is
            // enumerated.
            var devices = iface.Object.Definition.Relations.Where(r => r.CheckTag(TagID.DEVICE_IU))
                .Select(r => r.Object).OrderBy(o => o.Name).ToArray();

            var space = AddressSpace();
            var templates = space.MelnoroTemplates();
            // The device template group object is always the first element returned, before any
            // matching template.
            yield return templates.ChildOfType(ObjectConsts.DeviceTemplatesGroup, null);
            foreach (var dev in TemplatesDeviceIU(templates))
            {
                foreach (var gdev in devices)
                {
                    // A template without TypeBMRZ reads as -1 and so never equals a real typeIu;
                    // its definition must also be one of the allowed device definitions.
                    if (gdev != dev.Definition || dev.Get(PropertyType.TypeBMRZ,
                            unchecked((TypeIU)(-1))) != typeIu)
                    {
                        continue;
                    }

                    var ranges = SupportedInterfaces(gdev)?.Ranges;
                    // The interface's SelectInterface value must fall inside some supported range,
                    // with both ends inclusive; e.g. ranges 1..3 and 10..12 accept 2 and 10 but
                    // not 5.
                    if (ranges == null || !ranges.Any(r => (int)iface.SelectInterface >= r.Min &&
                                                           (int)iface.SelectInterface <= r.Max))
                    {
                        continue;
                    }

                    yield return dev;
                }
            }
        }

        public static IEnumerable<IObjectBase> TemplatesDeviceIU(this IObjectBase templates, Func<IObjectBase, bool> selectorGroup = null)
        {
            // Only groups tagged as IU template groups are searched, and selectorGroup, when
            // given, can exclude whole groups.
            foreach (var group in templates.ChildrenWithTag(TagID.MelnoroGroupTemplatesIu))
            {
                if (selectorGroup != null && !selectorGroup(group))
                {
                    continue;
                }

                // Yields only the children tagged as IU XML templates; other children of a group
                // are skipped.
                foreach (var objectDevice in group.ChildrenWithTag(TagID.MelnoroTemplateIuXml))
                {
                    yield return objectDevice;
                }
            }
        }

        public static IEnumerable<IObjectBase> TemplatesMeters(this IAddressSpace space, bool createIfAbsent = false)
        {
            var templates = space.MelnoroTemplates();
            // ToList makes a separate list so the USPD group can be added without touching the tag
            // query.
            var groups = templates.ChildrenWithTag(TagID.MelnoroGroupTemplatesIu).ToList();
            var metersGroup = templates.Child(ObjectConsts.GroupUso);
            if (metersGroup == null)
            {
                // The USPD group is created when it is missing even if createIfAbsent is false;
                // since this is an iterator, that happens on first enumeration.
                metersGroup = space.AddObject(templates, ObjectConsts.GroupUso);
            }
            groups.Add(metersGroup);

            foreach (var group in groups)
            {
                if (createIfAbsent)
                {
                    // With createIfAbsent, each definition the group allows, other than
                    // XML-template ones, gets a child object unless a link already points to an
                    // object of that definition.
                    foreach (var rel in group.Definition.Relations.Where(r => !r.CheckTag(TagID.MelnoroTemplateIuXml)))
                    {
                        if (group.Links.All(l => l.To.Definition != rel.Object))
                        {
                            space.AddObject(group, rel.Object);
                        }
                    }
                }
                // Yields every linked object of the group, including any objects just added above.
                foreach (var dev in group.Links)
                {
                    yield return dev.To;
                }
            }
        }

        public static IObjectBase TemplateByManySimilarity(IEnumerable<IObjectBase> templatesDevice, Func<IObjectBase, bool> similarity1, Func<IObjectBase, bool> similarity2, Func<IObjectBase, bool> similarity3, Func<IObjectBase, bool> similarity4)
        {
            // Filters are applied in order, each to the survivors of the previous one. Trace: five
            // templates, three pass similarity1, one of those passes similarity2: that one is
            // returned. Exactly one survivor returns it at once; no survivors returns null.
            if (templatesDevice.IsNullOrEmpty() || similarity1 == null)
            {
                return null;
            }
            IEnumerable<IObjectBase> suitableTemplates = templatesDevice.Where(similarity1);
            if (suitableTemplates.IsNullOrEmpty())
            {
                return null;
            }
            var templates = suitableTemplates.ToArray();
            if (templates.Length == 1)
            {
                return templates.First();
            }
            if (templates.Length < 1)
            {
                return null;
            }


            // Several candidates left but no further filter: null, so an ambiguous match is never
            // returned.
            if (similarity2 == null)
            {
                return null;
            }
            IEnumerable<IObjectBase> suitableTemplates2 = templates.Where(similarity2);
            if (suitableTemplates2.IsNullOrEmpty())
            {
                return null;
            }
            var templates2 = suitableTemplates2.ToArray();
            if (templates2.Length == 1)
            {
                return templates2.First();
            }

            if (templates2.Length < 1)
            {
                return null;
            }

            if (similarity3 == null)
            {
                return null;
            }
            IEnumerable<IObjectBase> suitableTemplates3 = templates2.Where(similarity3);
            if (suitableTemplates3.IsNullOrEmpty())
            {
                return null;
            }

            var templates3 = suitableTemplates3.ToArray();
            if (templates3.Length == 1)
            {
                return templates3.First();
            }

            if (templates3.Length < 1)
            {
                return null;
            }

            if (similarity4 == null)
            {
                return null;
            }

            IEnumerable<IObjectBase> suitableTemplates4 = templates3.Where(similarity4);
            if (suitableTemplates4.IsNullOrEmpty())
            {
                return null;
            }
            var templates4 = suitableTemplates4.ToArray();
            if (templates4.Length == 1)
            {
                return templates4.First();
            }

            if (templates4.Length < 1)
            {
                return null;
            }
            // Several candidates still pass the fourth filter, so no single template is chosen and
            // null is returned.
            return null;
        }

        public static IObjectBase TemplateIUByTemplateCsv(this IEnumerable<IObjectBase> templatesDevice, string templateCsv)
        {
            // A blank name yields null; otherwise the first template whose TemplateCsv matches,
            // ignoring case under the current culture.
            if (!string.IsNullOrWhiteSpace(templateCsv))
            {
                return templatesDevice.FirstOrDefault(dev => string.Equals(
                    dev.Get(PropertyType.TemplateCsv, string.Empty), templateCsv,
                    StringComparison.CurrentCultureIgnoreCase));
            }

            return null;
        }

        public static IObjectBase TemplateIUByTypeMeter(this IEnumerable<IObjectBase> templatesDevice, string templateCsv, TypeIU devType, int devMod, bool countable = false, bool cee = false)
        {
            // Without a CSV name the cascade is type, modification, then capabilities, with no
            // fourth filter.
            if (string.IsNullOrWhiteSpace(templateCsv))
            {
                return TemplateByManySimilarity(templatesDevice, dev => dev.Get(PropertyType.TypeBMRZ, unchecked((TypeIU)(-1))) == devType, dev => dev.Get(PropertyType.MODIFICATION, -1) == devMod, dev =>
                {
                    // countable requires the Asutp capability and cee requires Accounting; e.g.
                    // countable true and cee false accepts a template with Asutp only, and with
                    // both flags false any template passes.
                    IU_Capabilities capabilities = dev.Get(PropertyType.Capabilities, IU_Capabilities.None);
                    if (countable && !capabilities.HasFlag(IU_Capabilities.Asutp))
                    {
                        return false;
                    }
                    return !cee || capabilities.HasFlag(IU_Capabilities.Accounting);
                }, null);
            }
            // With a CSV name, that name is the first filter, followed by type, modification and
            // the same capabilities rule.
            return TemplateByManySimilarity(templatesDevice, dev => string.Equals(
                dev.Get(PropertyType.TemplateCsv, string.Empty), templateCsv,
                StringComparison.CurrentCultureIgnoreCase), dev => dev.Get(PropertyType.TypeBMRZ, unchecked((TypeIU)(-1))) == devType, dev => dev.Get(PropertyType.MODIFICATION, -1) == devMod, dev =>
            {
                IU_Capabilities capabilities = dev.Get(PropertyType.Capabilities, IU_Capabilities.None);
                if (countable && !capabilities.HasFlag(IU_Capabilities.Asutp))
                {
                    return false;
                }
                return !cee || capabilities.HasFlag(IU_Capabilities.Accounting);
            });
        }

        public static IObjectBase TemplateCeeByTypeMeter(this IObjectBase[] templatesDevice, string templateCsv, TypeCEE typeCee, int subTypeCee)
        {
            // Four stages: CSV name, CEE type, CEE subtype, then the Accounting capability.
            return TemplateByManySimilarity(templatesDevice, dev => string.Equals(
                dev.Get(PropertyType.TemplateCsv, string.Empty), templateCsv,
                StringComparison.CurrentCultureIgnoreCase), delegate (IObjectBase dev)
            {
                // The static TypeCEE property is preferred; when it is EMPTY, the type is derived
                // from the template's CSV name.
                TypeCEE typeCEE = dev.GetPropStatic(PropertyType.TypeCEE, TypeCEE.EMPTY);
                if (typeCEE == TypeCEE.EMPTY)
                {
                    typeCEE = dev.Get(PropertyType.TemplateCsv, string.Empty).TypeCeeByTemplateCsv();
                }
                return typeCEE == typeCee;
            }, delegate (IObjectBase dev)
            {
                // A subtype of -1 or lower counts as unset and is derived from the CSV name
                // instead.
                int num = dev.GetPropStatic(PropertyType.SubtypeDeviceUchet, -1);
                if (num <= -1)
                {
                    num = dev.Get(PropertyType.TemplateCsv, string.Empty).SubTypeCeeByTemplateCsv();
                }
                return num == subTypeCee;
            }, dev => dev.Get(PropertyType.Capabilities, IU_Capabilities.None).HasFlag(IU_Capabilities.Accounting));
        }

        public static IObjectBase TemplateIUByTemplateXml(IEnumerable<IObjectBase> templatesDevice, string templateXml)
        {
            // Names beginning with "templates" never match a template.
            if (templateXml.StartsWith(StartNameOfTemplateXmlFiles))
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(templateXml))
            {
                // Exact, case-sensitive comparison against the template's FileName property; the
                // first match wins.
                return templatesDevice.FirstOrDefault(dev => dev.Get(PropertyType.FileName, string.Empty) == templateXml);
            }

            return null;
        }

        /// <summary>
        /// Needs the address space's Dictionary to be a DictionaryMelnoro, whose Templates store
        /// receives the CSV template names loaded for filename.
        /// </summary>
        public static void PrepareTemplatesCsv(string filename, IEnumerable<string> templatesCsv)
        {
            (AddressSpace().Dictionary as DictionaryMelnoro).Templates.LoadTemplates(filename, templatesCsv);
        }

        public static bool IsLocationInfoName(this string locationName)
        {
            // True only for these two literal location names; any other text, including blank, is
            // false.
            return !string.IsNullOrWhiteSpace(locationName) && (locationName == "Из дистрибутива" || locationName == "Пользовательский");
        }

        public static int[] GetNumbersCenters(this IEnumerable<ChannelPU> centers, bool? isReserve = null)
        {
            // A null isReserve takes every center; otherwise only centers whose IsReserve equals
            // it. Section numbers are deduplicated, e.g. sections 1, 1, 2 give [1, 2].
            var toReturn = (isReserve == null ? centers : centers.Where(ch => ch.IsReserve == isReserve.Value))
                .Select(ch => ch.NumberSection).Distinct().ToArray();

            return toReturn;
        }

        public static ChannelPU CenterByNumber(this Controller kp, int centerNumber)
        {
            // A null controller, missing channels or no centers yields null rather than throwing.
            var centers = kp?.Channels?.Centers;
            if (centers.IsNullOrEmpty())
            {
                return null;
            }

            // The first center whose NumberSection equals the requested number is returned.
            return centers.FirstOrDefault(c => c.NumberSection == centerNumber);
        }

        public static float CoefficientAsFloat(string coef)
        {
            const char sign = '/';

            // "1/3" gives 1 divided by 3, about 0.333; "2" gives 2.0; "1/2/3" uses only the first
            // two parts and gives 0.5. float.Parse uses the current culture and throws on text
            // that is not a number.
            var numbers = coef.Split(sign);
            if (numbers.Count() >= 2)
            {
                return float.Parse(numbers[0].Trim()) / float.Parse(numbers[1].Trim());
            }

            return float.Parse(coef);
        }

        public static string GetNameAndDescription(string title, ref string description)
        {
            if (!string.IsNullOrEmpty(title))
            {
                // The title is trimmed first, so trailing spaces after ")" do not block the split.
                title = title.Trim();
                if (title.EndsWith(EndOfDescriptionSign))
                {
                    var indexStartDescription = title.IndexOf(StartOfDescriptionSign);
                    // Example: "Pump (main)" has "(" at index 5, so the description is "main" (4
                    // characters from index 6) and the title becomes "Pump". A title beginning
                    // with "(" is left whole, and description is changed only when a split
                    // happens.
                    if (indexStartDescription > 0)
                    {
                        description = title.Substring(indexStartDescription + 1, title.Length - indexStartDescription - 2).Trim();
                        title = title.Substring(0, indexStartDescription).TrimEnd();
                    }
                }


            }

            return title;
        }

        /// <summary>
        /// Вычисляет индекс, для указания на строку таблицы адресации или заполняемый банк
        /// </summary>
        public static int IndexCenter(this IO_CenterBase input)
        {
            // Numbers 1..8 map to indexes 0..7; any other number, such as 0 or 9, falls back to 0.
            var index = input.Number - 1;
            if (index >= 0 && index < 8)
            {
                return index;
            }
            return 0;
        }

        public static bool IsHarmonics(this InputOutput input)
        {
            // && binds before ||: either a harmonics-capable template with the harmonic-29 object,
            // or the Harmonics tag on its own.
            return input.SupportHarmonics() && input.Object.Is(ObjectConsts.MelnoroHarmonic29) ||
                input.CheckTag(TagID.Harmonics);
        }

        public static bool IsPairsMeasurements(this InputOutput input)
        {
            // An IO is paired either by its directory tag or, for supported templates, when its
            // AdrHiadr address is marked as a pair.
            return input.IsPairsMeasurementsFromDirectory() || (input.SupportPairsAddrHiAddr() && AdrHiadr.HiAdrIsPair(input.AdrHiadr()));
        }

        public static bool IsPairsMeasurementsFromDirectory(this InputOutput input)
        {
            return input.CheckTag(TagID.MelnoroIzmPairs);
        }

        public static int CountPairsIzm(this InputOutput input)
        {
            if (input.IsPairsMeasurementsFromDirectory())
            {
                // A directory-tagged pair counts as 2 only under a meter that uses IU
                // telemechanics; otherwise the result is 1.
                if (input.Parent is Meter meter && meter.UseTelemechanicsIU())
                {
                    return 2;
                }
            }
            else if (input.SupportPairsAddrHiAddr())
            {
                var strAdrHiAddr = input.GetParameter(PropertyType.PROPERTY_ADRHIADR, TypeTransformOfValue.Default)
                    .Get(string.Empty);
                if (!string.IsNullOrEmpty(strAdrHiAddr))
                {
                    // Counts the addresses in PROPERTY_ADRHIADR: "10,11" gives 2 and "10,11,12"
                    // gives 3; "10," or ",11" has an empty part and gives 1.
                    var str = strAdrHiAddr.Split(AddressDelimeter);
                    if (str.Count() > 1 && !str[0].IsNullOrEmpty() && !str[1].IsNullOrEmpty())
                    {
                        return str.Count();
                    }
                }
            }
            return 1;
        }

        public static byte MaskCenters(this Controller kp)
        {
            // Starts from an empty mask and updates it with each center's section number.
            byte toReturn = 0;
            foreach (var center in kp.Centers)
            {
                // The flag passed for each section is true only when its number lies in
                // 0..MaxChannels-1, so out-of-range sections do not enable a bit.
                BitOperations.UpdateMaskByValue(ref toReturn, center.NumberSection, center.NumberSection >= 0 && center.NumberSection < kp.MaxChannels());
            }
            return toReturn;
        }

        public static TypeStation GetTypeStation(this Base node)
        {
            // For a meter agent the station type comes from its meter device.
            if (node is AgentDevice agentDevice && agentDevice?.Device is Meter meter)
            {
                return meter.TypeStation;
            }
            if (node is Device device && device is Meter meter2)
            {
                return meter2.TypeStation;
            }
            // -1 marks a node that is neither a meter nor a meter agent.
            return (TypeStation)(-1);
        }

        public static IEnumerable<InputOutput> InputOutputs(this Device meter)
        {
            return meter.InputOutputs();
        }

        public static IEnumerable<InputOutput> InputOutputs(this AgentMeter meter)
        {
            // The agent overloads forward to the agent's Device, so both forms give the same IOs.
            return InputOutputs(meter.Device);
        }

        public static IEnumerable<InputOutput> InputOutputsActivity(this Device meter)
        {
            // Filters on the IO's own Activity flag only; the parent's mode is not checked, unlike
            // IsActive.
            return meter.InputOutputs().Where(i => i.Activity);
        }

        public static IEnumerable<InputOutput> InputOutputsActivity(this AgentMeter meter)
        {
            return InputOutputsActivity(meter.Device);
        }

        public static IEnumerable<InputOutput> OutputsDTUActivity(this Controller kp)
        {
            var measurements = new List<InputOutput>();
            // Only meters reached through the controller's IU are searched; ToArray takes a
            // snapshot of them before their IOs are read.
            foreach (var meter in kp.IU.AllMeters().ToArray())
            {
                // Keeps IOs that implement IOutputDtu and are active.
                var measures = meter.InputOutputs().Where(i => i is IOutputDtu && i.Activity);
                measurements.AddRange(measures);
            }

            return measurements;
        }

        public static bool SupportTM(this Base node)
        {
            // Controllers always support telemechanics.
            if (node is Controller)
            {
                return true;
            }
            if (node is Device)
            {
                // A device needs a UseTelemechanicsParameter and either the FunctionTM or
                // GalaktikaUseTM tag on its object.
                return ((Device)node).UseTelemechanicsParameter != null &&
                       node.Object.CheckAnyTags(TagID.FunctionTM, TagID.GalaktikaUseTM);
            }
            if (node is AgentDevice)
            {
                AgentDevice agentDevice = (AgentDevice)node;
                // An agent answers for its device; an agent without a device does not support it.
                return agentDevice.Device != null && agentDevice.Device.SupportTM();
            }
            if (node.IsInterfaceKP())
            {
                // An interface supports telemechanics when at least one of its agents does.
                return ((InterfaceKP)node).Agents().Any(a => a.SupportTM());
            }
            return false;
        }
        
        public static bool SupportDebug(this Base node)
        {
            // Checks the tag whose id equals FirstPinIED, first on the node itself, then for a
            // meter agent on its device.
            if (node.CheckTag((TagID)FirstPinIED))
            {
                return true;
            }

            return node is AgentMeter agentMeter && agentMeter.Device.CheckTag((TagID)FirstPinIED);
        }

        public static bool IsOldApplicationSoftware(this Base node)
        {
            // Only controllers running K102 software count; other nodes are false.
            return node.IsController(out var controller) &&
                   controller.SoftwareType == KP_Software.K102;
        }

        public static ushort DefaultOrSelectedTCPIPPort(this Base node,
            KP_EthernetConnectionType connectionType = KP_EthernetConnectionType.TCPIP)
        {
            // Non-controllers have no port and get 0.
            if (!node.IsController(out var kp))
            {
                return 0;
            }

            // Trace: an MP on Linux whose agent uses TCPIP gets 2400 and Telnet gets 23; a KPR on
            // Linux whose agent is not IEC101_104 gets 2404; other cases keep the agent's own
            // port. Asking for IEC101_104 off Linux leaves no agent, so connType is TCPIP and an
            // MP gets 2400, a KPR 2404, anything else 0.
            if (kp.OnLinux(out var agentIEC) || connectionType == KP_EthernetConnectionType.IEC101_104)
            {
                // Without an IEC agent both the port and the connection type fall back to
                // defaults.
                ushort port = agentIEC?.TCPIPPortParam.Get<ushort>(0) ?? 0;
                var connType = agentIEC?.ConnectionType ?? KP_EthernetConnectionType.TCPIP;
                if (kp.IsMPControllerType())
                {
                    switch (connType)
                    {
                        case KP_EthernetConnectionType.TCPIP:
                            port = 2400;
                            break;
                        case KP_EthernetConnectionType.Telnet:
                            port = 23;
                            break;
                    }
                }
                else if (kp.IsKPRControllerType() && connType != KP_EthernetConnectionType.IEC101_104)
                {
                    port = 2404;
                }

                return port;
            }

            // A QNX controller always uses 23, whatever connectionType was requested.
            if (kp.OnQNX())
            {
                return 23;
            }

            return 0;
        }

        public static bool IsSelectedConfigurationChannel(this Base node)
        {
            // Tied to the MP default of 2400 set in DefaultOrSelectedTCPIPPort: the configuration
            // channel counts as selected when the IEC agent uses that port.
            return node.IsMPControllerType() && node.OnLinux(out var agentIEC) &&
                   agentIEC?.TCPIPPort == 2400;
        }

        public static bool IsInterfaceKP(this Base node)
        {
            return node is InterfaceKP;
        }

        public static bool IsInterfaceKP(this Base node, out InterfaceKP @interface)
        {
            // The out value is null whenever the method returns false.
            @interface = null;
            if (!(node is InterfaceKP it))
            {
                return false;
            }
            @interface = it;
            return true;
        }

        public static bool IsController(this Base node)
        {
            return node.IsController(out _);
        }

        public static bool IsController(this Base node, out Controller kp)
        {
            // AgentController nodes count as controllers and are resolved to their Physical
            // controller.
            var b = node is Controller || node is AgentController;
            kp = null;
            if (b)
            {
                // If an AgentController has no Physical, this still returns true with kp null, so
                // callers must handle that.
                kp = (node as AgentController)?.Physical ?? node as Controller;
            }
            return b;
        }

        public static bool IsControllerWithDirectChannel(this Base node)
        {
            if (node.IsController(out var controller))
            {
                // The channel type is read from the definition of the object above the
                // controller's agent; any missing link on that chain gives false.
                return controller?.Agent?.Parent?.Object?.Definition?.Is(ObjectConsts.MelnoroDirectConnect) ??
                       false;
            }
            return false;
        }


        public static bool IsControllerWithOPCChannel(this Base node)
        {
            // True for either OPC channel kind.
            return node.IsControllerWithOPC3Channel() || node.IsControllerWithOPC5Channel();
            
        }

        public static bool IsControllerWithOPC3Channel(this Base node)
        {
            if (node.IsController(out var controller))
            {
                return controller?.Agent?.Parent?.Object?.Definition?.Is(ObjectConsts.MelnoroOpc3Connect) ??
                       false;
            }
            return false;
        }

        public static bool IsControllerWithOPC5Channel(this Base node)
        {
            if (node.IsController(out var controller))
            {
                return controller?.Agent?.Parent?.Object?.Definition?.Is(ObjectConsts.MelnoroOpc5Connect) ??
                       false;
            }
            return false;
        }

        public static bool IsUSPDControllerType(this Base node)
        {
            return node.IsUSPDControllerType(out _);
        }

        public static bool IsUSPDControllerType(this Base node, out ControllerUSPD uspd)
        {
            // Same pattern as IsController: the node itself or an agent's Physical is checked, and
            // the out value is null when false; the CP, MP and KPR checks below work the same way.
            var b = node is ControllerUSPD || (node as AgentController)?.Physical is ControllerUSPD;
            uspd = null;
            if (b)
            {
                uspd = (node as AgentController)?.Physical as ControllerUSPD ?? node as ControllerUSPD;
            }
            return b;
        }

        public static bool IsCPControllerType(this Base node)
        {
            return node.IsCPControllerType(out _);
        }

        public static bool IsCPControllerType(this Base node, out ControllerCP2 cp)
        {
            var b = node is ControllerCP2 || (node as AgentController)?.Physical is ControllerCP2;
            cp = null;
            if (b)
            {
                cp = (node as AgentController)?.Physical as ControllerCP2 ?? node as ControllerCP2;
            }
            return b;
        }

        public static bool IsMPControllerType(this Base node)
        {
            return node.IsMPControllerType(out _);
        }

        public static bool IsMPControllerType(this Base node, out ControllerMP04 mp)
        {
            var b = node is ControllerMP04 || (node as AgentController)?.Physical is ControllerMP04;
            mp = null;
            if (b)
            {
                mp = (node as AgentController)?.Physical as ControllerMP04 ?? node as ControllerMP04;
            }
            return b;
        }

        public static bool IsKPRControllerType(this Base node)
        {
            return node.IsKPRControllerType(out _);
        }

        public static bool IsKPRControllerType(this Base node, out ControllerKPR01M kpr)
        {
            var b = node is ControllerKPR01M || (node as AgentController)?.Physical is ControllerKPR01M;
            kpr = null;
            if (b)
            {
                kpr = (node as AgentController)?.Physical as ControllerKPR01M ?? node as ControllerKPR01M;
            }
            return b;
        }

        public static KP_Capabilities GetKPCapabilities(this Base node)
        {
            // Capabilities are read from the stored set of a controller or of an agent's Physical
            // controller; other nodes get None.
            if (node is Controller kp)
            {
                return kp.GetStoredCapabilities();
            }

            if (node is AgentController agent && agent.Physical != null)
            {
                return agent.Physical.GetStoredCapabilities();
            }

            return KP_Capabilities.None;
        }

        public static bool IsSupportKPCapability(this Base node, KP_Capabilities flag)
        {
            // Either a controller or an agent with a Physical controller may supply the flag.
            if (node is Controller kp && kp.IsSupportCapability(flag))
            {
                return true;
            }

            return node is AgentController agent && agent.Physical != null && agent.Physical.IsSupportCapability(flag);
        }

        public static bool IsSupportCommonStatusKP(this Base node)
        {
            // Common KP status is available only for MP controllers on Linux.
            return node.IsMPControllerType() && node.OnLinux();
        }

        public static bool OnQNX(this Base node)
        {
            // Any controller-like node not detected as Linux is treated as QNX; non-controllers
            // are neither.
            return (node is Controller || node is AgentController) && !node.OnLinux();
        }

        public static bool OnLinuxWithOPCChannel(this Base node)
        {
            // On Linux, no IEC agent means the controller is reached over OPC.
            return node.OnLinux(out var agentIEC) && agentIEC == null;
        }

        public static bool OnLinuxWithDirectChannel(this Base node)
        {
            // On Linux, an IEC agent means a direct channel.
            return node.OnLinux(out var agentIEC) && agentIEC != null;
        }

        public static CH_Types ConnectionChannelType(this Base node)
        {
            if (!node.IsController(out var kp))
            {
                return CH_Types.Unknown;
            }

            // Channel kind follows the definition ID of the controller object's logical channel;
            // missing channels or other IDs give Unknown.
            var channel = kp.Object.GetLogicalChannel();
            if (channel == null)
            {
                return CH_Types.Unknown;
            }

            switch ((ObjectConsts)channel.Definition.ID)
            {
                case ObjectConsts.MelnoroDirectConnect:
                    return CH_Types.Direct;
                case ObjectConsts.MelnoroOpc3Connect:
                    return CH_Types.OPC3;
                case ObjectConsts.MelnoroOpc5Connect:
                    return CH_Types.OPC5;
                default:
                    return CH_Types.Unknown;
            }
        }

        public static bool OnLinux(this Base node)
        {
            return node.OnLinux(out _);
        }

        public static bool OnLinux(this Base node, out AgentControllerIEC agentIEC)
        {
            // Cleared first so the out value is null whenever neither branch matches.
            agentIEC = null;

            // Controllers are checked before agents; a node on Linux may still return a null
            // agentIEC, which the OPC and direct checks above rely on.
            if (node is Controller controller && controller.IsDeviceOnLinux(out agentIEC))
            {
                return true;
            }

            if (node is AgentController { } agent && agent.IsDeviceOnLinux(out agentIEC))
            {
                return true;
            }
            return false;
        }

        public static bool SupportSerialNumber(this Base node)
        {
            // Serial numbers are supported on Linux for every controller type except MP.
            return node.OnLinux() && !node.IsMPControllerType();
        }

        public static bool SupportConnectionState(this Base node)
        {
            // True when the node is an AgentServer or AgentDevice whose controller runs QNX;
            // otherwise only a Device whose controller runs QNX qualifies.
            if ((!(node is AgentServer agentServer) || !agentServer.Controller.OnQNX()) &&
                (!(node is AgentDevice agentDevice) || !agentDevice.Controller.OnQNX()))
            {
                return node is Device device && device.Controller.OnQNX();
            }
            return true;

        }

        public static bool SupportFunctionTraffic(this Base node)
        {
            return (node) switch
            {
                AgentServer agentServer => agentServer.Controller.OnQNX() && node.CheckTag(TagID.FunctionTraffic),
                _ => node.CheckTag(TagID.FunctionTraffic)
            };
        }

        public static bool SupportGSMModule(this Base node)
        {
            return node.IsKPRControllerType() && node.IsSupportKPCapability(KP_Capabilities.ModuleGSM);
        }

        public static bool SupportSettingUpCommunicationChannelDLMS(this Base node)
        {
            // Holds for every node; the argument is not read.
            return true;
        }

        public static bool SupportModuleADE(this Base node)
        {
            return node.OnLinux() && node.IsSupportKPCapability(KP_Capabilities.ModuleADE);
        }

        public static bool SupportRingMode(this Base node)
        {
            // Ring mode needs a KPR whose probed capabilities report at least two Ethernet TX
            // ports.
            return (node.IsKPRControllerType(out var kpr)) && 
                   (kpr.ProbeCapabilities().TotalEthernetTX() >= 2);
        }

        public static bool SupportOscillograms(this Base node)
        {
            // Needs the oscillogram feature switch, the ADE module capability and Linux all at
            // once.
            return ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.OscillogramInComtrade) && node.IsSupportKPCapability(KP_Capabilities.ModuleADE) && node.OnLinux();
        }

        public static bool SupportRetransmissionInAddressingTables(this Base node)
        {
            // Retransmission in tables requires table support itself plus its own feature switch.
            return node.SupportAddressingTables() && ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.AddressingTableRetransmission);
        }

        public static bool SupportAddressingTables(this Base node)
        {
            // Addressing tables need the feature switch, Linux and the controller's
            // ADDRESSING_TABLE capability.
            return ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.AddressingTable) && node.OnLinux() && node.IsSupportKPCapability(KP_Capabilities.ADDRESSING_TABLE);
        }

        public static bool SupportSoftwareUpdateWithCheck(this Base node)
        {
            return ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.SoftwareUpdateWithCheck) && node.IsSupportKPCapability(KP_Capabilities.CAP_UPDATE_WITH_CHECK);
        }

        public static bool SupportConfigJson(this Base node)
        {
            // An MP controller on Linux supports JSON configuration even without the feature
            // switch or capability.
            return (ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.CommonConfigJson) &&
                    node.IsSupportKPCapability(KP_Capabilities.CONFIG_JSON)) ||
                   node.IsMPControllerType() && node.OnLinux();
        }

        public static bool SupportNetConfiguration(this Base node)
        {
            // Network configuration on Linux is offered for MP controllers or for KPR controllers
            // with a GSM module.
            return node.OnLinux() && (node.IsMPControllerType() || node.SupportGSMModule());
        }
        
        public static bool AccountingForKPEnabled(this Base kpNode)
        {
            // Accounting is enabled only when it is supported and the controller's mode is not
            // Disabled.
            return kpNode.SupportAccountingForKP() && kpNode.IsController(out var kp) &&
                   kp.Accounting.AccountingMode != CEE_Mode.Disabled;
        }

        public static bool SupportAccountingForKP(this Base kpNode)
        {
            // Requires the node to be a controller and SupportAccounting to hold for the node
            // itself.
            return kpNode.IsController(out var kp) && 
                   kpNode.SupportAccounting() && 
                   (!kp.IsMPControllerType() || !kp.OnLinux() || 
                    (kp.IsMPControllerType(out var mp) && kp.OnLinux()));
        }

        public static bool SupportAccountingModeOnLinux(this Base node)
        {

            return ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.AccountingModeOnLinux) &&
                           node.OnLinux();
        }

        public static bool SupportIUMeasurements(this Base node)
        {
            return node.SupportIUMeasurementsAndGetTemplateCsv(out _);
        }

        public static bool SupportIUMeasurementsAndGetTemplateCsv(this Base node, out string TemplateCsv)
        {
            TemplateCsv = string.Empty;
            // The meter comes either from the node itself or from the parent of an IO node.
            Meter meter = null;
            if (node is Meter ownMeter)
            {
                meter = ownMeter;
            }

            if (node is InputOutput io && io.Parent is Meter ownerMeter)
            {
                meter = ownerMeter;
            }

            if (meter == null)
            {
                return false;
            }

            // TemplateCsv is set from the meter even when the result is false because the meter
            // lacks IU support.
            TemplateCsv = meter.TemplateCsv;
            return !string.IsNullOrWhiteSpace(TemplateCsv) && meter.SupportIU;
        }

        public static bool SupportHarmonics(this Base node)
        {
            var result = node.SupportIUMeasurementsAndGetTemplateCsv(out var tmplCsv);
            if(!result)
            {
                return false;
            }
            // ToUpper uses the current culture; only these two template names allow harmonics.
            var tmpl = tmplCsv.ToUpper();
            return tmpl == "КПР_01_МЭК104" || tmpl == "КПР_01";
        }

        public static bool SupportPairsAddrHiAddr(this Base node)
        {
            var result = node.SupportIUMeasurementsAndGetTemplateCsv(out var tmplCsv);
            if (!result)
            {
                return false;
            }
            // Only these five template names, compared upper-cased, allow paired AdrHiadr
            // addresses.
            var tmpl = tmplCsv.ToUpper();
            return tmpl == "МИР_С01" || tmpl == "МИР_С02" || tmpl == "МИР_С03" || tmpl == "МИР_С07" || tmpl == "АИИС_МИР_С07";
        }
        
        public static bool SupportCollectionAnyDiagnostics()
        {
            return ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.CollectionAnyDiagnostics);
        }

        public static bool SupportDLMSConfig(this Base node)
        {
            // DLMS configuration needs Linux plus its feature switch.
            return node.OnLinux() && ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.DLMSConfigOnLinux);
        }

        public static bool SupportCredentialArchiveViewer(this Base node)
        {
            // The credential archive viewer is tied to QNX controllers and its feature switch.
            return ConfiguratorFeatures.IsFeatureUsed(ConfiguratorFeature.CredentialArchiveViewer) &&
                   node.OnQNX();
        }
        
        public static bool SupportAccounting(this Base node)
        {
            // The SoftwareAccounting tag grants accounting to any node, before any type check.
            if (node.CheckTag(TagID.SoftwareAccounting))
            {
                return true;
            }
            
            if (node is Meter meter)
            {
                if (meter.IsSupportCapability(IU_Capabilities.Accounting))
                {
                    return true;
                }
            }

            // A meter agent first checks its meter's Accounting capability directly.
            if (node is AgentMeter agentMeter && agentMeter.Device is Meter meter2)
            {
                if (meter2.IsSupportCapability(IU_Capabilities.Accounting))
                {
                    return true;
                }

                KP_InterfaceGroup group = agentMeter.SelectInterface.Group();
                // For interface groups 200 and 400 the meter is checked again through the Meter
                // branch, which here only adds the SoftwareAccounting tag test, because the
                // capability was already found missing.
                if ((int)group == 200 || (int)group == 400)
                {
                    return meter2.SupportAccounting();
                }
            }

            return false;
        }

        public static bool SupportIU(this Base node)
        {
            // The SoftwareIU tag grants IU support to any node, before any type check.
            if (node.CheckTag(TagID.SoftwareIU))
            {
                return true;
            }

            // A meter with the Asutp capability supports IU even without the tag.
            if (node is Meter meter && meter.IsSupportCapability(IU_Capabilities.Asutp))
            {
                return true;
            }

            if (node is AgentMeter agentMeter && agentMeter.Device is Meter meter2)
            {
                // The second check on the meter adds the SoftwareIU tag test to the capability
                // test.
                return meter2.IsSupportCapability(IU_Capabilities.Asutp) || meter2.SupportIU();
            }

            return false;
        }

        public static bool SupportEventsIVKEOnLinux(this Base node)
        {
            return node.OnLinux() && node.IsSupportKPCapability(KP_Capabilities.CAP_SUPPORT_NEW_EVENT_GENERATOR);
        }

        public static bool IsHotReserveActive(this Base node)
        {
            // Active hot reserve requires support plus the controller's HotReserveActive flag.
            return node.SupportHotReserve() && node.IsController(out var kp) && kp.HotReserveActive;
        }

        public static bool SupportHotReserve(this Base node)
        {
            return node.SupportHotReserveOnQNX() || node.SupportHotReserveOnLinux();
        }
        
        public static bool SupportHotReserveOnQNX(this Base node)
        {
            // On QNX every MP modification except MP_04_03 supports hot reserve.
            return node.IsMPControllerType(out var mp) && 
                   mp.ModificationType != KP_Modif.MP_04_03 && !node.OnLinux();
        }

        public static bool SupportHotReserveOnLinux(this Base node)
        {
            // On Linux the same MP modifications also need the HOT_STANDBY capability.
            return node.IsMPControllerType(out var mp) && 
                   mp.ModificationType != KP_Modif.MP_04_03 &&
                   node.OnLinux() &&
                   node.IsSupportKPCapability(KP_Capabilities.HOT_STANDBY);
        }

        public static bool SupportGateawaysByInterfaces(this Base node)
        {
            // Gateways by interfaces follow the operating system only.
            return node.OnLinux();
        }
      
        public static bool SupportQueryOnLinux(this Base node)
        {
            // Returns false for every node; the argument is not read.
            return false;
        }

        public static IPropertyDefinition SupportedInterfaces(this Device device)
        {
            // A device without an object or definition yields null.
            return SupportedInterfaces(device?.Object?.Definition);
        }

        public static IPropertyDefinition SupportedInterfaces(IObjectDefinition device)
        {
            // Reads the static AllowedCommunicationInterfaces definition, whose ranges
            // CompatableDevices checks.
            return device?.PropertyStaticByType(PropertyType.AllowedCommunicationInterfaces);
        }

        /// <summary>
        /// условие, когда может существовать резерв
        /// </summary>
        public static bool HotReserveAvailable(this Base node)
        {
            return node.HotReserveAvailable(out _);
        }

        /// <summary>
        /// условие, когда может существовать резерв
        /// </summary>
        public static bool HotReserveAvailable(this Base node, out HotReserveConfig hotReserve)
        {
            // Availability simply means HotReserve returned a config; the out value carries it.
            hotReserve = node.HotReserve();
            return hotReserve != null;
        }

        /// <summary>
        /// условие, когда может существовать резерв
        /// </summary>
        public static HotReserveConfig HotReserve(this Base node)
        {
            // Only MP controllers, or agents of them, have a hot reserve config.
            if (!node.IsMPControllerType(out var mp))
            {
                return null;
            }

            return mp.HotReserve;
        }

        public static bool IsObjectForTreeViewKPInterfaces(this Base node)
        {
            // Configs, devices, IOs and module-controller agents are excluded from the interfaces
            // tree; every other node type is shown.
            return !(node is BaseConfig) && !(node is Device) && !(node is InputOutput) && !(node is AgentModuleController);
        }

        public static bool IsAncestorOf(this Base ancestor, Base descendant)
        {
            // Walks up from descendant through Parent links; a node counts as its own ancestor.
            if (ancestor == null)
            {
                return false;
            }
            if (ancestor == descendant)
            {
                return true;
            }
            // Stops at the root, where Parent is null, without finding the ancestor.
            var parent = descendant;
            while (parent != null)
            {
                if (parent == ancestor)
                {
                    return true;
                }

                parent = parent.Parent;
            }

            return false;
        }

        public static bool IsDescendantOf(this Base descendant, Base ancestor)
        {
            if (descendant == null)
            {
                return false;
            }

            if (ancestor == null)
            {
                return false;
            }

            // A node counts as its own descendant.
            if (descendant == ancestor)
            {
                return true;
            }

            // Searches down from ancestor, recursing into each child until descendant is met; the
            // whole subtree may be visited.
            return ancestor.Children.Any(descendant.IsDescendantOf);
        }

        public static T ChildOfType<T>(this Base model) where T : Base
        {
            // The first child of type T is returned, or null when none matches.
            return model.Children.FirstOrDefault(m => m is T) as T;
        }

        public static T ChildByObject<T>(this Base model, IObjectBase @object) where T : Base
        {
            // Returns null when the child is missing or not of type T.
            return model.ChildByObject(@object) as T;
        }

        public static IEnumerable<Base> ChildrenByObject(this Base model, IObjectBase @object)
        {
            // Reference equality on the object, so several children sharing one object are all
            // returned.
            return model.Children.Where(m => m.Object == @object);
        }

        public static IEnumerable<T> ChildrenOfType<T>(this Base model)
        {
            return model.Children.OfType<T>();
        }

        public static Base ModelByObject(this IEnumerable<Base> collection, IObjectBase @object)
        {
            // The first model in the collection that wraps the given object, or null.
            return collection.FirstOrDefault(m => m.Object == @object);
        }

        public static IEnumerable<T> ModelsOfType<T>(this IEnumerable<Base> collection)
        {
            return collection.OfType<T>();
        }

        public static void Move(this Base node, Base destination)
        {
            // The move goes through the resolved Workspace service.
            Workspace().Move(node, destination);
        }

        public static void UpdateAvailableObjects(this Base node, ObjectConsts definitionID, bool mustExist)
        {
            node.UpdateAvailableObjects((int)definitionID, mustExist);
        }

        public static void UpdateAvailableObjects(this Base node, int definitionID, bool mustExist)
        {
            // mustExist true ensures objects of the definition exist; false removes every such
            // child.
            if (mustExist)
            {
                AddIfNotExistAllObjects(node, definitionID);
            }
            else
            {
                RemoveIfExistAllObjects(node, definitionID);
            }
        }

        public static void AddIfNotExistAllObjects(this Base node, int definitionID)
        {
            if (node == null)
            {
                return;
            }
            // The workspace adds the objects only if they are not already present, so repeated
            // calls do not duplicate them.
            Workspace().AddIfNotExistAvailableObjectsByDefinitionID(node.Object, definitionID);
        }

        public static void RemoveIfExistAllObjects(this Base node, int definitionID)
        {
            if (node == null)
            {
                return;
            }
            // The child lookup is repeated after each removal until no object of the definition
            // remains.
            var childObject = node.Object.ChildOfType(definitionID);
            while (childObject != null)
            {
                node.RemoveObject(childObject);
                childObject = node.Object.ChildOfType(definitionID);
            }
        }

        public static void RemoveFromParent(this Base node)
        {
            // The node's Parent must be non-null.
            node.Parent.RemoveChild(node);
        }

        public struct InfoPins
        {
            /// <summary>
            /// Object is printed as the label before the pin info.
            /// </summary>
            public object Object;
            public int Pinnum;
            public int Capacity;

            public override string ToString()
            {
                if (Capacity <= 1)
                {
                    // Capacity appears in brackets and the first pin after "="; e.g. Object "X",
                    // Pinnum 5, Capacity 1 gives "X: pin[1]=5".
                    return string.Format(InfoPinsCapacityTemplate, Object, Capacity, Pinnum);
                }
                // The last pin is Pinnum + Capacity - 1; e.g. Pinnum 5, Capacity 4 gives "X:
                // pin[4]=5..8".
                return string.Format(InfoPinsCapacityExtendedTemplate, Object, Capacity, Pinnum, Pinnum + Capacity - 1);
            }
        }

        public static string GetAdditionalPartOfDNSNameBy(this Controller kp, KitNumber kit)
        {
            if (kp == null)
            {
                return string.Empty;
            }

            // The second kit uses SerialNumberSecond; every other kit uses SerialNumber.
            if (!kit.IsSecond())
            {
                return GetAdditionalPartOfDNSNameFromSerialNumber(kp.SerialNumber);
            }

            return GetAdditionalPartOfDNSNameFromSerialNumber(kp.SerialNumberSecond);
        }

        public static string GetAdditionalPartOfDNSNameFromSerialNumber(string serialNumber)
        {
            // Example: "1234567890" yields "34567890"; a serial of eight characters or fewer gives
            // an empty string.
            if (serialNumber.Length <= SecondPartOfDHCPNameLength)
            {
                return string.Empty;
            }

            return serialNumber.Substring(serialNumber.Length - SecondPartOfDHCPNameLength);
        }

        public static void RefreshDHCPName(this IObjectBase controllerObj)
        {
            RefreshDHCPName(controllerObj, controllerObj, string.Empty);
        }

        public static void RefreshDHCPName(this IObjectBase controllerObj, IObjectBase withHostNameObj, string additionalName)
        {
            // Only DeviceGroup controller objects get a DHCP name; the property is looked for on
            // withHostNameObj, which may differ from controllerObj.
            if (controllerObj == null || withHostNameObj == null || controllerObj.Definition.Type != ObjectType.DeviceGroup)
            {
                return;
            }
            string dhcpName = string.Empty;
            if (controllerObj.Definition.SubType.ID == ObjectSubtype.KPR)
            {
                dhcpName = DHCPNameKPR;
            }
            else if (controllerObj.Definition.SubType.ID == ObjectSubtype.MP04 || controllerObj.Definition.SubType.ID == ObjectSubtype.MP04_PlusPlus ||
                controllerObj.Definition.SubType.ID == ObjectSubtype.MP404)
            {
                dhcpName = DHCPNameMP;
            }
            else if (controllerObj.Definition.SubType.ID == ObjectSubtype.USPD)
            {
                dhcpName = DHCPNameUSPD;
            }
            else if (controllerObj.Definition.SubType.ID == ObjectSubtype.KP_CP_Simple ||
                     controllerObj.Definition.SubType.ID == ObjectSubtype.KP_CP_IU ||
                     controllerObj.Definition.SubType.ID == ObjectSubtype.KP_CP_IU_MULTICEE)
            {
                dhcpName = DHCPNameCP;
            }

            // Subtypes without a prefix get no name.
            if (string.IsNullOrWhiteSpace(dhcpName))
            {
                return;
            }
            // Only the first dhcp_name property is used.
            var properties = withHostNameObj.Properties.Where(p => p.IsType(PropertyType.dhcp_name)).ToList();
            if (properties == null || properties.Count() == 0)
            {
                return;
            }
            var property = properties.FirstOrDefault();
            // An existing non-blank name is kept, so the name is generated once and not
            // overwritten.
            if (!string.IsNullOrWhiteSpace(property.Get(string.Empty)))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(additionalName))
            {
                // Without an extra name, a GUID with its dashes removed gives 32 hex characters as
                // the suffix.
                additionalName = Guid.NewGuid().ToString().Replace(GUIDDelimeter, string.Empty);
            }
            // Example: prefix "kpr" leaves 15 - 3 - 1 = 11 suffix characters, so the name is at
            // most 15 characters; "uspd" leaves 10 and "mp" or "cp" leave 12.
            var maxCountExceptDHCPName = DHCPNameLength - dhcpName.Length - 1;
            if (additionalName.Length > maxCountExceptDHCPName)
            {
                additionalName = additionalName.Substring(0, maxCountExceptDHCPName);
            }
            var resulName = string.Format(DHCPNameTemplate, dhcpName, additionalName);
            property.Set(resulName);
        }

        public static IEnumerable<IPropertyBase> FindPropertiesByNameProtocol(this IObjectBase node, string protocolName, bool findInParent = true)
        {
            // A null node yields null, not an empty list.
            if (node == null)
            {
                return null;
            }

            var properties = new List<IPropertyBase>();
            // Keeps properties whose definition lists a specification for the given protocol name.
            var props = node.Properties.Where(p => p.Definition.ProtocolSpecifications.Any(spec => spec.Protocol == protocolName));
            properties.AddRange(props);

            // Only the direct parent is searched, and its matches follow the node's own in the
            // list.
            var parent = node.Parent();
            if (parent == null || !findInParent)
            {
                return properties;
            }
            var parentProps = parent.Properties.Where(p => p.Definition.ProtocolSpecifications.Any(spec => spec.Protocol == protocolName));
            properties.AddRange(parentProps);

            return properties;
        }
    }
}
