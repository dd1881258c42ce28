/*
 * Turns one source object into OPC import objects. Convert first offers the object to a fixed,
 * ordered list of subblock and module converters, and the first non-empty result is returned. Only
 * when none of them produces anything is the object built here as a whole controller, chosen by
 * its definition id. Each controller builder creates a root object, fills its properties from the
 * source and from the linked center whose number matches the one given at construction, then
 * attaches groups whose presence depends on the source's links and flags. GetCenter throws when no
 * linked center has that number, so every builder that asks for a center fails on such input.
 */
namespace Melnoro.Import.OPC.Model.Converters.Controller
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using Grid;

	using IKPBasis;
	using IKPBasis.CommonExtensions;
	using IKPBasis.Identification;
	using IKPBasis.KP;

	using ImportExport;

	using Model.Converters.Accounting;
	using Model.Converters.Controller.CP2;
	using Model.Converters.Controller.MP;
	using Model.Converters.IU;

	using Melnoro.Model.Iec870;
	using Melnoro.Model.Iec870.Uchet;

	using OPCBase;

	using OpcXml = OPCBase.OpcXml;
	using IDictionary = Grid.IDictionary;
	using ObjectType = OPCBase.ObjectType;
	using PropertyType = OPCBase.PropertyType;
	using GridPropertyType = Grid.PropertyType;

	using NLog;

	using Melnoro.Dictionary;
	using IObject = OPCBase.IObject;

	#endregion

	/// <summary>
	/// Acts as the fallback behind its nested converters. Its own fields are set only in the
	/// constructor, and the center number and Scada flag shape every object it builds.
	/// </summary>
	internal class ControllerConverter : ConverterBase, IObjectConverter
	{
		#region Constants

		private const int CollectOfTMIU_OAS_Index = 2;

		//------------------------------------

		private const string KpNameTemplate = "КП_{0:D2}";

		/// <summary>
		/// Passed as the name of the root object that CreateRayUSPD builds from the file template,
		/// while the other builders pass KpNameTemplate; neither placeholder is filled in this
		/// class.
		/// </summary>
		private const string KprNameTemplate = "КПР_{0:D2}";

		/// <summary>
		/// Name of the single GO_MNEMOSIGNALS group that AddBuiltInKprTS builds to hold one child
		/// per output line.
		/// </summary>
		private const string SignalsOPCObjectName = "Сигналы";

		/// <summary>
		/// Format for each output child's name; {0:D2} pads to two digits, so output number 7 gives
		/// "Выход_07" and 12 gives "Выход_12".
		/// </summary>
		private const string OutputTemplateOPCObjectName = "Выход_{0:D2}";

		#endregion Constants

		#region Fields

		/// <summary>
		/// Picks the matching center in GetCenter, the bit read from the link state and which of
		/// the eight IOA properties is used in AddBuiltInKprTS, where only 0 to 7 are accepted.
		/// </summary>
		private readonly int _centerNumber;

		/// <summary>
		/// Ordered list tried by Convert; the first converter that returns a non-empty sequence
		/// wins, so order decides which one handles an object that several could accept.
		/// </summary>
		private readonly List<IObjectConverter> _converters;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// The subblock converters receive only the dictionary and the Scada flag, while the module
		/// converters also receive the center number.
		/// </summary>
		public ControllerConverter(IDictionary dictionary, int centerNumber, bool scada) : base(dictionary, scada)
		{
			_centerNumber = centerNumber;

			// Subblock converters come before module converters; a converter that returns null or
			// an empty sequence passes the object on to the next one.
			_converters = new List<IObjectConverter>
				{
					new SubblockTiConverter(dictionary, scada),
					new SubblockTii2Converter(dictionary, scada),
					new SubblockTitConverter(dictionary, scada),
					new SubblockTs2Converter(dictionary, scada),
					new SubblockTs3Converter(dictionary, scada),
					new SubblockTUConverter(dictionary, scada),

					// ---------------
					new ModuleTitConverter(dictionary, scada, _centerNumber),
					new ModuleTsConverter(dictionary, scada, _centerNumber),
					new ModuleTUConverter(dictionary, scada, _centerNumber),
					new ModuleUsoConverter(dictionary, scada, _centerNumber)
				};
		}

		#endregion Constructors

		#region Properties

		#endregion Properties

		#region Public methods

		public IEnumerable<OpcObject> Convert(SmallObject controller, SmallObject @object)
		{
			foreach (var converter in _converters)
			{
				var result = converter.Convert(controller, @object);
				// Null and empty both mean "not handled". Any() enumerates the result once here
				// and the same sequence is returned, so a lazy result is enumerated again by the
				// caller.
				if (result != null && result.Any())
				{
					return result;
				}
			}

			// Reached only after every nested converter declined. It yields null for ids outside
			// CreateController's switch and also when CreateRayUSPD cannot find its template file.
			var single = CreateController(@object);

			if (single != null)
			{
				// The single controller is wrapped in an array so both paths return the same
				// sequence type.
				return new[] { single };
			}

			return null;
		}

		/// <summary>
		/// Accepts the same seven definition ids that CreateController dispatches, so true here
		/// means the fallback has a builder for the object. It does not consult the nested
		/// converters, and a null argument throws on the DefinitionId read.
		/// </summary>
		public static bool IsController(SmallObject kpSrc)
		{
			switch (kpSrc.DefinitionId)
			{
				case 200020:
				case 200101:
				case 200102:
				case 200103:
				case 200123: // УСПД-CP2-а
				case 200451: // КПР-01-а
				case 200487:
					return true;
			}

			return false;
		}

		#endregion Public methods

		#region Non-public methods

		/// <summary>
		/// Dispatches by definition id: 200020 goes to the MP04 builder, 200487 to the KPR01M
		/// builder, 200451 to the file-template builder, and the four remaining ids to the CP2
		/// builder. Any other id gives null.
		/// </summary>
		private OpcObject CreateController(SmallObject kpSrc)
		{
			switch (kpSrc.DefinitionId)
			{
				case 200020:
					return CreateMp04(kpSrc);
				case 200487: // КПР-01м
					return CreateKPR01M(kpSrc);

				case 200451: // КПР-а
					return CreateRayUSPD(kpSrc);
				case 200101:
				case 200102:
				case 200103:
				case 200123:
					return CreateUSPD_CP2(kpSrc);
			}

			return null;
		}

		/// <summary>
		/// Builds the object from an XML template rather than in code. It reads the file, copies
		/// the template tree into a new object of the template's type and user id, then writes the
		/// center's ASDU and the first IP address on top. A missing file returns null before any
		/// center lookup is made.
		/// </summary>
		private OpcObject CreateRayUSPD(SmallObject kpSrc)
		{
			// Relative template name; ExtensionMain.GetFilename turns it into the path that is
			// checked below.
			const string filename = @"Прямое_подключение\Прямое_подключение-КПР_01";

			var fn = ExtensionMain.GetFilename(filename);
			if (!File.Exists(fn))
			{
				return null;
			}

			IObject xmlObj;
			// Opened read-only with FileShare.Read so other readers are not blocked. The stream is
			// disposed when the using block ends, so OpcXml.Read must finish reading before it
			// returns.
			using (var fs = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				xmlObj = new OpcXml().Read(fs, Dictionary.PluginsDictionary);
			}

			// The template's UserID is cast to short to match CreateObject's parameter.
			var processedKP = CreateObject(xmlObj.Definition.Type, (short)xmlObj.Definition.UserID, -1, KprNameTemplate);
			
			// The template's children and properties are copied first, so the Replace writes that
			// follow come after the template's own values, which are added with ImportAction.Add.
			CopyObjectRecurcive(processedKP, xmlObj);
			
			// GetCenter throws when no linked center has this converter's number, so a found
			// template still fails without a matching center.
			var center = GetCenter(kpSrc);

			// 743 КПЗТ.
			AddProperty(processedKP, PropertyType.TD_KPZT, center[GridPropertyType.ASDU], ImportAction.Replace);

			// Uses defaultNumber 0, which IsLAN never accepts. Unless the center's interface
			// belongs to the LAN group, no link matches and only the interface-based defaults can
			// come back.
			var ipAddresses = GetIPAddress(kpSrc, center);
			if (ipAddresses.Any())
			{
				// Only the first address is written, even when several are found.
				AddProperty(processedKP, ipAddresses.First(), PropertyType.TD_ADRESSA, ImportAction.Replace);
			}

			return processedKP;
		}

		/// <summary>
		/// Copies depth-first: each child is built, filled from its own subtree and only then added
		/// to its parent, keeping the template's names. After the children, this level's properties
		/// are added with their template values. Recursion depth equals the depth of the template
		/// tree.
		/// </summary>
		private void CopyObjectRecurcive(OpcObject @object, IObject xmlObj)
		{
			foreach (var nestedObj in xmlObj.Children)
			{
				var copyObj = CreateObject(nestedObj.Definition.Type, (short)nestedObj.Definition.UserID, -1, nestedObj.Name);
				CopyObjectRecurcive(copyObj, nestedObj);

				@object.Add(copyObj);
			}

			foreach (var prop in xmlObj.Properties)
			{
				AddProperty(@object, prop.Value, (PropertyType)prop.Definition.ID, ImportAction.Add);
			}
		}

		/// <summary>
		/// Step order sets the order of the root's children: generic group, then an optional
		/// remote-control group, then SOE, accounting, IU and built-in TS groups. Each of the last
		/// four decides for itself whether to add anything.
		/// </summary>
		private OpcObject CreateUSPD_CP2(SmallObject kpSrc)
		{
			// Read before the root object is built; a missing property, one without a bool value,
			// or false all skip the remote-control group.
			var remote = kpSrc[GridPropertyType.TD_SVOIMI_SIL_VKL];

			var processedKP = CreateObject(ObjectType.TMIU, (short)ObjectConsts.TMIU_CP2, -1, KpNameTemplate);
			
			AddUSPD_CP2Properties(processedKP, kpSrc);
			AddMelnoroGroup(processedKP);

			// Only an explicit true value adds the group.
			if (remote != null && remote.BoolValue.HasValue)
			{
				if (remote.BoolValue.Value)
				{
					AddRemoteControlKeyGroup(processedKP);		
				}
			}
			// AddSoevGroup always adds its group, while the three calls after it can add nothing,
			// depending on the links.
			AddSoevGroup(processedKP, kpSrc);
			AddAccountingGroup(processedKP, kpSrc);
			AddIuGroup(processedKP, kpSrc);
			AddBuiltInTs(processedKP, kpSrc);
			
			return processedKP;
		}

		/// <summary>
		/// Unlike the CP2 and MP04 builders, this one adds neither the generic group nor the
		/// remote-control group. Its built-in signals come from AddBuiltInKprTS because
		/// AddBuiltInTs dispatches on id 200487.
		/// </summary>
		private OpcObject CreateKPR01M(SmallObject kpSrc)
		{
			var processedKP = CreateObject(ObjectType.TMIU, (short)ObjectConsts.TMIU_KPMR01, -1, KpNameTemplate);
			AddKPR01MProperties(processedKP, kpSrc);

			AddSoevGroup(processedKP, kpSrc);
			AddAccountingGroup(processedKP, kpSrc);
			AddIuGroup(processedKP, kpSrc);
			AddBuiltInTs(processedKP, kpSrc);

			return processedKP;
		}

        /// <summary>
        /// Follows the CP2 sequence but ends with the hot-reserve group and AddInputTsmp instead of
        /// AddBuiltInTs.
        /// </summary>
        private OpcObject CreateMp04(SmallObject kpSrc)
        {
            var remote = kpSrc[GridPropertyType.TD_SVOIMI_SIL_VKL];

            var processedKP = CreateObject(ObjectType.TMIU, (short)ObjectConsts.TMIU_MP04, -1, KpNameTemplate);
            
            AddMp04Properties(processedKP, kpSrc);
            AddMelnoroGroup(processedKP);

			if (remote != null && remote.BoolValue.HasValue)
			{
				if (remote.BoolValue.Value)
				{
					AddRemoteControlKeyGroup(processedKP);
				}
			}
			AddSoevGroup(processedKP, kpSrc);
            AddAccountingGroup(processedKP, kpSrc);
			AddIuGroup(processedKP, kpSrc);
            AddHotReserveGroup(processedKP, kpSrc);
			AddInputTsmp(processedKP, kpSrc);
           
            return processedKP;
        }

		/// <summary>
		/// Always adds one GO_SOE group and gives a value to every property in the group's
		/// definition, so a property added to that definition later falls through to the default
		/// branch.
		/// </summary>
		private void AddSoevGroup(OpcObject kp, SmallObject kpSrc)
		{
			// A source without TI_SBOP_SOE counts as switched on, because the default passed here
			// is true.
			var useSoe = kpSrc.Get(GridPropertyType.TI_SBOP_SOE, true);

			var soevGo = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_SOE);

			// Iterating the definition, rather than a fixed list, makes sure no defined property
			// is left without a value.
			foreach (var propertyDefinition in soevGo.Definition.Properties)
			{
				switch ((PropertyType)propertyDefinition.ID)
				{
					case PropertyType.TD_WINDOWVISIBLE:
					case PropertyType.TD_WINDOWVISIBLE_ON_R:
					case PropertyType.TD_UPRAVL:
						// When the event log is on, each of these three flags writes true to its
						// own property; when it is off, each gets its default value.
						if (useSoe)
						{
							AddProperty(soevGo, true, (PropertyType)propertyDefinition.ID, ImportAction.Replace);
						}
						else
						{
							AddProperty(soevGo, propertyDefinition.DefaultValue, (PropertyType)propertyDefinition.ID, ImportAction.Add);
						}
						break;
					case PropertyType.TN_STATUS_2:
					case PropertyType.TD_KPR_ADR:
						// A status and an address, not flags: each gets its default value.
						AddProperty(soevGo, propertyDefinition.DefaultValue, (PropertyType)propertyDefinition.ID, ImportAction.Add);
						break;
					case PropertyType.TD_FORMAT_TIME:
						// When switched on, the time format is set to EFormatTime.IEC60870 with
						// Replace; otherwise it gets its definition default, like the other
						// properties.
						if (useSoe)
						{
							AddProperty(soevGo, EFormatTime.IEC60870, PropertyType.TD_FORMAT_TIME, ImportAction.Replace);
						}
						else
						{
							AddProperty(soevGo, propertyDefinition.DefaultValue, (PropertyType)propertyDefinition.ID, ImportAction.Add);
						}
						break;
					//-------------------
					default:
						// Any property not named above gets its definition default with
						// ImportAction.Add.
						AddProperty(soevGo, propertyDefinition.DefaultValue, (PropertyType)propertyDefinition.ID, ImportAction.Add);
						break;
				}
			}

			kp.Add(soevGo);
		}
		
		/// <summary>
		/// Adds six properties by type alone, taking no value from the source, and always attaches
		/// the group; the callers decide whether it is built at all.
		/// </summary>
		private void AddRemoteControlKeyGroup(OpcObject kp)
		{
			var remoteControlKeyGrGo = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_VKL_RIDG);

			AddProperty(remoteControlKeyGrGo, PropertyType.TC_STATUS_12, ImportAction.Add);

			AddProperty(remoteControlKeyGrGo, PropertyType.NI_VKL_RIDG, ImportAction.Add);

			AddProperty(remoteControlKeyGrGo, PropertyType.TN_STATUS_2, ImportAction.Add);

			AddProperty(remoteControlKeyGrGo, PropertyType.TD_WINDOWVISIBLE_ON_R, ImportAction.Add);

			AddProperty(remoteControlKeyGrGo, PropertyType.TD_KPR_ADR, ImportAction.Add);

			AddProperty(remoteControlKeyGrGo, PropertyType.TD_WINDOWVISIBLE, ImportAction.Add);

			kp.Add(remoteControlKeyGrGo);
		}

		/// <summary>
		/// Always adds a one-property group, and both the CP2 and MP04 builders call it
		/// unconditionally.
		/// </summary>
		private void AddMelnoroGroup(OpcObject kp)
		{
			var melnoroGrGo = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_MELNORO_GENERIC);

			AddProperty(melnoroGrGo, PropertyType.TPARAM_TMIU_FACTORY, ImportAction.Add);

			kp.Add(melnoroGrGo);
		}

		/// <summary>
		/// Adds the GO_GORQ_GENERIC group only after four checks pass. The source needs links and
		/// an explicit true TI_OASDU_GORQ, it needs a link to definition 200208, and that first
		/// link's TD_KP_UDP_ADR must be non-blank. Any failed check returns without adding
		/// anything.
		/// </summary>
		private void AddHotReserveGroup(OpcObject kp, SmallObject kpSrc)
		{
			if (kpSrc.Links == null) return;

			var hr = kpSrc[GridPropertyType.TI_OASDU_GORQ];
			if (hr == null || !hr.BoolValue.HasValue || !hr.BoolValue.Value) return;

			// Lazy query; IsNullOrEmpty and First each run it again over the links.
			var hrgoSources = kpSrc.Links.Where(l => l.To.DefinitionId == 200208);

			if (hrgoSources.IsNullOrEmpty()) return;

			// Only the first matching link is read, and any further links to definition 200208 are
			// ignored.
			var firstProperty = hrgoSources.First().To[GridPropertyType.TD_KP_UDP_ADR];

			if (firstProperty == null || string.IsNullOrWhiteSpace(firstProperty.StringValue)) return;
			
			var melnoroGrGo = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_GORQ_GENERIC);

			// The address string is copied as-is into TS_MELNORO_KP_ADDRESSES; the remaining
			// properties are added by type alone.
			AddProperty(melnoroGrGo, firstProperty.StringValue, PropertyType.TS_MELNORO_KP_ADDRESSES, ImportAction.Replace);

			AddProperty(melnoroGrGo, PropertyType.TS_USE_UDP_PROTOCOL, ImportAction.Add);

			AddProperty(melnoroGrGo, PropertyType.TS_SERVER_CALL_TIMEOUT, ImportAction.Add);

			AddProperty(melnoroGrGo, PropertyType.TS_DEVICE_CALL_TIMEOUT, ImportAction.Add);

			AddProperty(melnoroGrGo, PropertyType.TS_INDIVIDUAL_CALL_TIMEOUT, ImportAction.Add);

			AddProperty(melnoroGrGo, PropertyType.TS_SERVER_CALL_TIMEOUT_HOT, ImportAction.Add);

			AddProperty(melnoroGrGo, PropertyType.NI_TU_UDP, ImportAction.Add);

			kp.Add(melnoroGrGo);
		}

		/// <summary>
		/// Adds the GO_KEEPING_TIME_GENERIC group only when at least one link target passes
		/// IuConverter.IsIuDevice. Most properties are added by type, but the clock device comes
		/// from the source, TS_TMIU_OVB_TSV is forced false, TD_UTR_REDUCE is forced to 1 and the
		/// approved server list is built from the centers.
		/// </summary>
		private void AddIuGroup(OpcObject kp, SmallObject kpSrc)
		{
			if (kpSrc.Links == null) return;

			var hasIu = kpSrc.Links.Any(l => IuConverter.IsIuDevice(l.To, Dictionary));
			if (!hasIu) return;

			var iuGrGo = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_KEEPING_TIME_GENERIC);

			// The clock device is copied from the source's TD_IU_CLOCK_DEVICE with Replace.
			AddProperty(iuGrGo, PropertyType.TS_AST_KP, kpSrc[GridPropertyType.TD_IU_CLOCK_DEVICE], ImportAction.Replace);

			AddProperty(iuGrGo, PropertyType.NT_IU_DEVICE, ImportAction.Add);

			AddProperty(iuGrGo, false, PropertyType.TS_TMIU_OVB_TSV, ImportAction.Replace);

			AddProperty(iuGrGo, PropertyType.TD_WINDOWVISIBLE_ON_R, ImportAction.Add);

			AddProperty(iuGrGo, PropertyType.TD_WINDOWVISIBLE, ImportAction.Add);

			AddProperty(iuGrGo, PropertyType.TPARAM_TMIU_FACTORY, ImportAction.Add);

			AddProperty(iuGrGo, PropertyType.TS_USE_IU_FIRST_SYNC, ImportAction.Add);

			AddProperty(iuGrGo, 1, PropertyType.TD_UTR_REDUCE, ImportAction.Replace);

			AddProperty(iuGrGo, PropertyType.NT_LVS_FIRST_SYNC, ImportAction.Add);

			AddProperty(iuGrGo, PropertyType.TD_K1_EC_COUNTED, ImportAction.Add);

			var lvsList = string.Empty;
			// GetCenters is lazy, so the center links are walked only by the loop below.
			var centers = GetCenters(kpSrc);

			// Servers whose TYPE_PU is Nothing, or missing and so defaulted to Nothing, are left
			// out of the list. A server without PROP_Number counts as number 0 and contributes 1.
			foreach (var server in centers.Where(s => s.Get(GridPropertyType.TYPE_PU, TypeServer.Nothing) != TypeServer.Nothing))
			{
				// Each server in use adds its number plus one, so servers with numbers 0 and
				// 2 give ",1,3", and the leading comma is trimmed below to give "1,3"; with no
				// servers the list stays empty.
				lvsList = string.Format("{0},{1}", lvsList, (server.Get(GridPropertyType.PROP_Number, 0) + 1));
			}

			lvsList = lvsList.TrimStart(',');

			// Written with Replace even when no server qualifies and the list is empty.
			AddProperty(iuGrGo, lvsList, PropertyType.NS_APPROVED_LVS_LIST, ImportAction.Replace);

			kp.Add(iuGrGo);
		}
	
		/// <summary>
		/// Id 200123 goes to the USPD variant and 200487 to the KPR variant. Every other id, which
		/// in this class means 200101 to 200103, goes to the CP2 variant.
		/// </summary>
		private void AddBuiltInTs(OpcObject kp, SmallObject kpSrc)
		{
			switch (kpSrc.DefinitionId)
			{
				case 200123:
					AddBuiltInUspdTS(kp, kpSrc);
					break;
				case 200487:
					AddBuiltInKprTS(kp, kpSrc);
					break;
				default:
					AddBuiltInCp2Ts(kp, kpSrc);
					break;
			}
		}

		/// <summary>
		/// Builds one GO_MNEMOSIGNALS group with a GO_OUTPUT child for each link to definition
		/// 200715. The group is added only when at least one such link exists.
		/// </summary>
		private void AddBuiltInKprTS(OpcObject kp, SmallObject kpSrc)
		{
			// The 0 to 7 range matches the bit shift and the eight IOA properties below; any other
			// center number adds nothing.
			if (kpSrc.Links == null || _centerNumber < 0 || _centerNumber > 7) return;

			// Materialized once so that both Any and the loop read the same list.
			var exitLines = kpSrc.Links.Where(l => l.To.DefinitionId == 200715).Select(l => l.To).ToList();

			if (exitLines.Any())
			{
				var smallGoSignals = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_MNEMOSIGNALS, -1, SignalsOPCObjectName);

				// 65 Независимо от квитирования
				AddProperty(smallGoSignals, true, PropertyType.TD_SIGNAL, ImportAction.Replace);

				// 877 Квитировать ТС через
				AddProperty(smallGoSignals, 400, PropertyType.NI_LIMramKV, ImportAction.Replace);

				AddProperty(smallGoSignals, PropertyType.TD_KPR_ADR, ImportAction.Add);

				foreach (var exitLine in exitLines)
				{
					// Исходный индекс выхода
					var nOutput = (short)exitLine.Get(GridPropertyType.ObjectNumber, 0);

					// An output numbered 3 is named "Выход_03"; a line without ObjectNumber
					// becomes output 0, "Выход_00".
					var spaceLineName = string.Format(OutputTemplateOPCObjectName, nOutput);
					var mnemoSignalsOPC = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_OUTPUT, number: nOutput, name: spaceLineName);

					// >> binds tighter than &, so this reads bit _centerNumber of the link state.
					// For a state of 5 (binary 101), center 2 gives 5>>2 = 1 and the line is
					// active, while center 1 gives 2&1 = 0 and it is inactive.
					var activeLine = (exitLine.Get(GridPropertyType.TA_KPR15M_LINK_STATE, (ushort)0) >> _centerNumber & 1) == 1;

					var tdSignal = exitLine.Get(GridPropertyType.TD_WORK, false);

					uint ioa = 0;
					// Center 0 reads TA_KPR15M_IOA_1, center 1 reads IOA_2, and so on up to center
					// 7 reading IOA_8; a missing property yields 0.
					switch (_centerNumber)
					{
						case 0:
							ioa = exitLine.Get(GridPropertyType.TA_KPR15M_IOA_1, 0u);
							break;
						case 1:
							ioa = exitLine.Get(GridPropertyType.TA_KPR15M_IOA_2, 0u);
							break;
						case 2:
							ioa = exitLine.Get(GridPropertyType.TA_KPR15M_IOA_3, 0u);
							break;
						case 3:
							ioa = exitLine.Get(GridPropertyType.TA_KPR15M_IOA_4, 0u);
							break;
						case 4:
							ioa = exitLine.Get(GridPropertyType.TA_KPR15M_IOA_5, 0u);
							break;
						case 5:
							ioa = exitLine.Get(GridPropertyType.TA_KPR15M_IOA_6, 0u);
							break;
						case 6:
							ioa = exitLine.Get(GridPropertyType.TA_KPR15M_IOA_7, 0u);
							break;
						case 7:
							ioa = exitLine.Get(GridPropertyType.TA_KPR15M_IOA_8, 0u);
							break;
					}

					// An IOA of 0 writes neither IOA property. A nonzero one is converted once by
					// IoaCommonLinux.ToShifted and the same shifted value goes into both
					// NI_IOA_SHIFTED and TD_IOA.
					if (ioa != 0)
					{
						var shiftedIoa = IoaCommonLinux.ToShifted((int)ioa);
						AddProperty(mnemoSignalsOPC, shiftedIoa, PropertyType.NI_IOA_SHIFTED, ImportAction.Replace);
						AddProperty(mnemoSignalsOPC, shiftedIoa, PropertyType.TD_IOA, ImportAction.Replace);
					}

					// The signal is on only when the line is marked working and its bit for this
					// center is set.
					AddProperty(mnemoSignalsOPC, tdSignal && activeLine, PropertyType.TD_SIGNAL, ImportAction.Replace);

					AddPropertyDescription(mnemoSignalsOPC, exitLine);

					var inFirstLine = exitLine.Get(GridPropertyType.TD_RESERVE_INPUT_BOOL, false);
					// Here the reserve flag itself is the value written with Replace, whereas the
					// USPD, CP2 and TSMP builders write false and use the flag only to pick the
					// import action.
					AddProperty(mnemoSignalsOPC, inFirstLine, PropertyType.TD_PARAM_GO, ImportAction.Replace);

					AddProperty(mnemoSignalsOPC, PropertyType.BP_COMMAND_BLOCK, ImportAction.Add);
					AddProperty(mnemoSignalsOPC, PropertyType.BP_COMMAND_ON, ImportAction.Add);
					AddProperty(mnemoSignalsOPC, PropertyType.BP_COMMAND_OFF, ImportAction.Add);

					// Tuning is added only in Scada mode, as in the other signal builders.
					if (Scada)
					{
						AddProperty(mnemoSignalsOPC, PropertyType.NT_TUNING, ImportAction.Add);
					}

					smallGoSignals.Add(mnemoSignalsOPC);
				}

				kp.Add(smallGoSignals);
			}
		}

		/// <summary>
		/// Makes two passes over the links. Targets with definition 200257 or 200258 become
		/// GO_SYSTOKEN_DESCRIPTION children of one GO_SYSTOKEN group. Targets with definition
		/// 200127 and no TD_RECLOCKING each become a separate GO_TEXT_SIGNALS object added straight
		/// to the controller.
		/// </summary>
		private void AddBuiltInUspdTS(OpcObject kp, SmallObject kpSrc)
		{
			if (kpSrc.Links == null) return;

			var cp2AIs = kpSrc.Links.Where(l => l.To.DefinitionId == 200258 || l.To.DefinitionId == 200257).Select(l => l.To).ToList();

			if (cp2AIs.Any())
			{
				var systemGo = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_SYSTOKEN);

				foreach (var cp2AI in cp2AIs)
				{
					// Each child is numbered by TS_OUTPUT_ID cast to short, and a missing id gives
					// 0.
					var pod49AI = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_SYSTOKEN_DESCRIPTION, (short)cp2AI.Get(GridPropertyType.TS_OUTPUT_ID, 0) );

					AddProperty(pod49AI, PropertyType.TD_SIGNAL, cp2AI[GridPropertyType.TD_WORK], ImportAction.Replace);
					
					AddPropertyDescription(pod49AI, cp2AI);

					var inFirstLine = cp2AI.Get<bool>(GridPropertyType.TD_RESERVE_INPUT_BOOL, false);
					// The value is always false; a true reserve flag writes it with Replace, and a
					// false one with Add.
					AddProperty(pod49AI, false, PropertyType.TD_PARAM_GO, inFirstLine ? ImportAction.Replace : ImportAction.Add);

					if (Scada)
					{
						AddProperty(pod49AI, PropertyType.NT_TUNING, ImportAction.Add);
					}

					systemGo.Add(pod49AI);
				}

				kp.Add(systemGo);
			}

			// Reuses the variable. A target with TD_RECLOCKING true is excluded, and a missing
			// TD_RECLOCKING counts as false.
			cp2AIs = kpSrc.Links.Where(l => l.To.DefinitionId == 200127 && !l.To.Get<bool>(GridPropertyType.TD_RECLOCKING, false)).Select(l => l.To).ToList();

			if (cp2AIs.Any())
			{
				foreach (var cp2AI in cp2AIs)
				{
					var miuReserWithText = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_TEXT_SIGNALS, (short)cp2AI.Get<int>(GridPropertyType.TS_OUTPUT_ID, 0));

					AddPropertyDescription(miuReserWithText, cp2AI);
					AddPropertyMaskGroup(miuReserWithText, cp2AI);
					AddPropertyMaskCenters(miuReserWithText, cp2AI);

					if (Scada)
					{
						AddProperty(miuReserWithText, PropertyType.NT_TUNING, ImportAction.Add);
					}

					// These text-signal objects are attached to the controller itself, not to a
					// shared group.
					kp.Add(miuReserWithText);
				}
			}
		}

		/// <summary>
		/// Groups every link target with definition 200081 under one GO_RESERV_SIGNALS object,
		/// numbering each child by its ObjectNumber cast to short. With no such target nothing is
		/// added.
		/// </summary>
		private void AddBuiltInCp2Ts(OpcObject kp, SmallObject kpSrc)
		{
			if (kpSrc.Links == null) return;

			var cp2Tss = kpSrc.Links.Where(l => l.To.DefinitionId == 200081).Select(l => l.To).ToList();

			if (!cp2Tss.Any()) return;

			var cp2TsReserv = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_RESERV_SIGNALS);

			foreach (var cp2Ts in cp2Tss)
			{
				var miuReserv = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_RESERV_SIGNALS_DESCRIPTION, (short)cp2Ts.Get(GridPropertyType.ObjectNumber, 0));

				AddProperty(miuReserv, PropertyType.TD_SIGNAL, cp2Ts[GridPropertyType.TD_WORK], ImportAction.Replace);

				AddPropertyDescription(miuReserv, cp2Ts);

				var inFirstLine = cp2Ts.Get(GridPropertyType.TD_RESERVE_INPUT_BOOL, false);
				AddProperty(miuReserv, false, PropertyType.TD_PARAM_GO, inFirstLine ? ImportAction.Replace : ImportAction.Add);

				if (Scada)
				{
					AddProperty(miuReserv, PropertyType.NT_TUNING, ImportAction.Add);
				}

				cp2TsReserv.Add(miuReserv);
			}

			kp.Add(cp2TsReserv);
		}

		/// <summary>
		/// Adds the GO_STK group when any link target is an accounting agent. For id 200123 only, a
		/// link to an accounting TSTII object is also enough.
		/// </summary>
		private void AddAccountingGroup(OpcObject kp, SmallObject kpSrc)
		{
			if (kpSrc.Links == null) return;

			var kpIsUsp = kpSrc.DefinitionId == 200123;

			var hasAccountingAgent = kpSrc.Links.Any(l => AccountingConverter.IsAccountingAgent(l.To, Dictionary));

			if (!hasAccountingAgent)
			{
				// The condition reduces to "not 200123, or 200123 with no TSTII link". A 200101
				// source without an agent returns here, and a 200123 source with only a TSTII link
				// continues.
				if (!kpIsUsp || (kpIsUsp && !kpSrc.Links.Any(l => AccountingConverter.IsAccountingTSTIIObject(l.To)))) return;
			}

			var accountingGrGo = CreateObject(ObjectType.GO, (short)GroupObjectConsts.GO_STK);

			AddProperty(accountingGrGo, PropertyType.TPARAM_TMIU_FACTORY, ImportAction.Add);

			AddProperty(accountingGrGo, PropertyType.TS_AST_KP, kpSrc[GridPropertyType.TD_ADR82], ImportAction.Replace);

			// Missing values default to UchetSpace.LVSFirst. The stored number is capped at 2, so
			// 3 is written as 2 and 1 stays 1.
			var count = kpSrc.Get(GridPropertyType.NI_LVS_ALT_RK, UchetSpace.LVSFirst);
			AddProperty(accountingGrGo, (int)count > 2 ? 2 : (int)count, PropertyType.NS_LVS_ALT_RK, ImportAction.Replace);

			kp.Add(accountingGrGo);
		}

		/// <summary>
		/// Builds one TII_CC reference object with TI and TC set to 0. Each link target with
		/// definition 200080 becomes an ITEM_TII setting item in it, numbered by its ObjectNumber.
		/// With no such target nothing is added.
		/// </summary>
		private void AddInputTsmp(OpcObject kp, SmallObject kpSrc)
		{
			if (kpSrc.Links == null) return;

			var miuInCdUps = kpSrc.Links.Where(l => l.To.DefinitionId == 200080).Select(l => l.To).ToList();

			if (!miuInCdUps.Any()) return;

			var cp2Tii = CreateObject(ObjectType.REFERENCE, (short)ObjectConsts.TII_CC);


			AddProperty(cp2Tii, 0, PropertyType.TI, ImportAction.Replace);
			AddProperty(cp2Tii, 0, PropertyType.TC, ImportAction.Replace);

			foreach (var miuInCdUp in miuInCdUps)
			{
				var sitTii = CreateObject(ObjectType.SETTING_ITEM, (short)ObjectConsts.ITEM_TII, (short)miuInCdUp.Get(GridPropertyType.ObjectNumber, 0));

				AddProperty(sitTii, PropertyType.TD_SIGNAL, miuInCdUp[GridPropertyType.TD_WORK], ImportAction.Replace);
				AddProperty(sitTii, PropertyType.NSM1, miuInCdUp[GridPropertyType.NSM1], ImportAction.Replace);
				AddProperty(sitTii, PropertyType.NSU1, miuInCdUp[GridPropertyType.NSU1], ImportAction.Replace);

				AddPropertyDescription(sitTii, miuInCdUp);

				var inFirstLine = miuInCdUp.Get<bool>(GridPropertyType.TD_RESERVE_INPUT_BOOL, false);
				AddProperty(sitTii, false, PropertyType.TD_PARAM_GO, inFirstLine ? ImportAction.Replace : ImportAction.Add);

				AddPropertyMaskGroup(sitTii, miuInCdUp);
				AddPropertyMaskCenters(sitTii, miuInCdUp);

				AddProperty(sitTii, PropertyType.NC_CHANNEL_NUMBER, miuInCdUp[GridPropertyType.TD_CHANNEL_NUMBER], ImportAction.Replace);

				// The source's TD_PULSE_PER_SECS is multiplied by 1000, so 5 becomes 5000, and a
				// missing value gives 0.
				AddProperty(sitTii, miuInCdUp.Get<int>(GridPropertyType.TD_PULSE_PER_SECS, 0) * 1000, PropertyType.MILLT_INTERVAL, ImportAction.Replace);

				// Scada mode adds the yes/no texts, the block command and tuning to each item.
				if (Scada)
				{
					AddPropertyTextYesNo(sitTii, miuInCdUp);

					AddProperty(sitTii, PropertyType.BP_COMMAND_BLOCK, ImportAction.Add);
					AddProperty(sitTii, PropertyType.NT_TUNING, ImportAction.Add);
				}

				cp2Tii.Add(sitTii);
			}

			kp.Add(cp2Tii);
		}
		
		/// <summary>
		/// Starts with the shared controller properties, then sets the transport type to 0 and adds
		/// the alarm and capability properties. Every id except 200123 also gets a further block,
		/// including NT_INTRANET fixed at 0 and class values copied from the source.
		/// </summary>
		private void AddUSPD_CP2Properties(OpcObject kp, SmallObject kpSrc)
		{
			AddPropertiesController(kp, kpSrc);

			AddProperty(kp, 0, PropertyType.TNI_DEVTRANSTYPE, ImportAction.Replace);
			
			AddProperty(kp, PropertyType.TD_NOM_ALARMBIT, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_NOM_ALARMBITBLAST, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_POSSIBILITES, ImportAction.Add);

			if (kpSrc.DefinitionId != 200123)
			{
				AddProperty(kp, PropertyType.TS_WARNINGBITCOUNTER, ImportAction.Add);
				AddProperty(kp, PropertyType.TS_MODIFICATION_BITS, ImportAction.Add);

				AddProperty(kp, PropertyType.TD_SU_SK_INTERVAL_IC_WORK, ImportAction.Add);
				AddProperty(kp, PropertyType.TD_SU_SK_DEPTH_INFO_SOURSE, ImportAction.Add);
				AddProperty(kp, PropertyType.TD_RESIGHT_MOD_IU89, ImportAction.Add);
				AddProperty(kp, PropertyType.TD_CHANNEL_UDOB, ImportAction.Add);
				AddProperty(kp, PropertyType.TD_NETWORK_LAYERS, ImportAction.Add);
				AddProperty(kp, 0, PropertyType.NT_INTRANET, ImportAction.Replace);
				AddProperty(kp, PropertyType.TD_ASDU_ADDRESS, ImportAction.Add);
				AddProperty(kp, PropertyType.TD_ASDU_COUNT, ImportAction.Add);
				
				AddProperty(kp, PropertyType.NS_SS_CAP_USPD, ImportAction.Add);
				AddProperty(kp, PropertyType.NS_SS_CAP_KP, ImportAction.Add);
				AddProperty(kp, PropertyType.NS_SS_CAP_TMIU, ImportAction.Add);
				
				// The class values are copied from the source's properties of the same names with
				// Replace.
				AddProperty(kp, PropertyType.TS_MIU_CLASS, kpSrc[GridPropertyType.TS_MIU_CLASS], ImportAction.Replace);
				AddProperty(kp, PropertyType.NC_USPD_CLASS, kpSrc[GridPropertyType.NC_USPD_CLASS], ImportAction.Replace);
			}
		}
		
		/// <summary>
		/// Adds the shared controller properties, then sets NT_INTRANET from whether any linked
		/// center has a TYPE_PU other than Nothing. It also reads the module states from the nested
		/// objects 210101 and 210102.
		/// </summary>
		private void AddMp04Properties(OpcObject kp, SmallObject kpSrc)
		{
			var kpCenters = GetCenters(kpSrc).Where(s => s.Get(GridPropertyType.TYPE_PU, TypeServer.Nothing) != TypeServer.Nothing);

			AddPropertiesController(kp, kpSrc);

			// kpCenters is lazy and is evaluated only here; ToInt converts the bool result to the
			// int that is stored.
			AddProperty(kp, kpCenters.Any().ToInt(false), PropertyType.NT_INTRANET, ImportAction.Replace);

			AddProperty(kp, PropertyType.TD_SU_SK_DEPTH_INFO_SOURSE, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_RESIGHT_MOD_IU89, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_SU_SK_INTERVAL_IC_WORK, ImportAction.Add);

			AddProperty(kp, PropertyType.TD_MODULE_21_0_STATE, kpSrc.GetProperty(210101, GridPropertyType.TD_MODULE_STATE), ImportAction.Replace);
			AddProperty(kp, PropertyType.TD_MODULE_21_0_PERSPECT, kpSrc.GetProperty(210102, GridPropertyType.TD_MODULE_STATE), ImportAction.Replace);
			AddProperty(kp, PropertyType.NS_SS_CAP_SERVER, ImportAction.Add);
		}

		/// <summary>
		/// Repeats most of AddPropertiesController but sets no TD_SSI_MELNORO, adds its own extra
		/// fields and passes defaultNumber 1 to GetIPAddress. The center lookup comes first and
		/// throws when no center matches.
		/// </summary>
		private void AddKPR01MProperties(OpcObject kp, SmallObject kpSrc)
		{
			var center = GetCenter(kpSrc);

			AddPropertyStringEmpty(kp, kpSrc, GridPropertyType.TD_KDU_NOM, PropertyType.TD_KPR_ADR);

			// OAS-DU code
			AddProperty(kp, PropertyType.TD_KODOAS_DU, center[GridPropertyType.TPARAM_NOM_KODOAS_DU], ImportAction.None);

            var interface3 = kpSrc[GridPropertyType.TS_KP_UDP_INTERFACE_3];

            // A Linux-based device with the third UDP interface enabled takes its address size
            // from its transport link; every other device takes it from the center.
            if (IsDeviceOnLinux(kpSrc) && interface3.GetValue(false))
            {
                AddProperty(kp, GetAddressSizeIndex(kpSrc), PropertyType.TD_ADDRESS_SIZE, ImportAction.Replace);
            }
            else
            {
                AddProperty(kp, PropertyType.TD_ADDRESS_SIZE, center[GridPropertyType.TPARAM_NOM_SIZE_ADRESS], ImportAction.Replace);
            }

			AddProperty(kp, PropertyType.TD_SSI, center[GridPropertyType.TPARAM_NOM_RRASCOD], ImportAction.Replace);
			AddProperty(kp, PropertyType.TD_SINHRO, center[GridPropertyType.TD_USE_SHIFR], ImportAction.Replace);
			AddProperty(kp, PropertyType.TD_KPZT, center[GridPropertyType.ASDU], ImportAction.Replace);

			// With defaultNumber 1, LAN nodes of the first group can match even when the center's
			// interface is not in the LAN group.
			var ipAddresses = GetIPAddress(kpSrc, center, 1);
			if (ipAddresses.Any())
			{
				// Only the first address is written: with Add when several were found, and with
				// Replace when exactly one was found.
				AddProperty(kp, ipAddresses.First(), PropertyType.TD_ADRESSA, ipAddresses.Count > 1 ? ImportAction.Add : ImportAction.Replace);
			}
			else
			{
				// With no address found, the property is still added, by type alone.
				AddProperty(kp, PropertyType.TD_ADRESSA, ImportAction.Add);
			}

			AddProperty(kp, 0, PropertyType.TD_TP4, ImportAction.Add);
			AddProperty(kp, PropertyType.NS_WorkMode, ImportAction.Add);
			AddProperty(kp, PropertyType.TPARAM_MAX_BASE_G, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_KDB_LIMIT, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_KX, ImportAction.Add);
			AddProperty(kp, PropertyType.NS_A_PORT, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_DIVIDE, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_UDOB, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_SQIC_SHIFT, ImportAction.Add);
			AddProperty(kp, PropertyType.NS_U_RECONNECT, ImportAction.Add);
			AddProperty(kp, PropertyType.NT_TUNING_TIME, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_NOMERLVS, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_UD_LINE_AO1892, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_ADR_IL_AO1892, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_LEV_DETECT, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_MASKSOSBEND, ImportAction.Add);
			AddProperty(kp, PropertyType.NI_OASDU_CODEOASDU_QQ, ImportAction.Add);
			AddProperty(kp, PropertyType.NI_OASDU_GORQ, ImportAction.Add);
			AddProperty(kp, PropertyType.TPARAM_TMIU_FACTORY, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_K1_EC_COUNTED, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_WINDOWVISIBLE, ImportAction.Add);

			if (Scada)
			{
				AddProperty(kp, PropertyType.TD_WINDOWVISIBLE, ImportAction.Add);
				AddProperty(kp, PropertyType.TD_WINDOWVISIBLE_ON_R, ImportAction.Add);
				AddProperty(kp, PropertyType.NT_TUNING, ImportAction.Add);
			}

            AddProperty(kp, PropertyType.TD_SU_SK_DEPTH_INFO_SOURSE, ImportAction.Add);
            AddProperty(kp, PropertyType.TD_RESIGHT_MOD_IU89, ImportAction.Add);
            AddProperty(kp, PropertyType.TD_SU_SK_INTERVAL_IC_WORK, ImportAction.Add);

            AddProperty(kp, PropertyType.TD_MODULE_21_0_STATE, kpSrc.GetProperty(210101, GridPropertyType.TD_MODULE_STATE), ImportAction.Replace);
            AddProperty(kp, PropertyType.TD_MODULE_21_0_PERSPECT, kpSrc.GetProperty(210102, GridPropertyType.TD_MODULE_STATE), ImportAction.Replace);

        }

		/// <summary>
		/// Shared by the CP2 and MP04 builders. It reads the center once and fills the address,
		/// cipher, synchronisation and ASDU values from it, adds the IP address, then fixed values
		/// and many properties by type alone.
		/// </summary>
		private void AddPropertiesController(OpcObject kp, SmallObject kpSrc)
		{
			var center = GetCenter(kpSrc);

			AddPropertyStringEmpty(kp, kpSrc, GridPropertyType.TD_KDU_NOM, PropertyType.TD_KPR_ADR);

			// OAS-DU code
			AddProperty(kp, PropertyType.TD_KODOAS_DU, center[GridPropertyType.TPARAM_NOM_KODOAS_DU], ImportAction.None);

            var interface3 = kpSrc[GridPropertyType.TS_KP_UDP_INTERFACE_3];

            // The address size follows the same rule as in AddKPR01MProperties, so a change to
            // that rule has to be made in both places.
            if (IsDeviceOnLinux(kpSrc) && interface3.GetValue(false))
            {
                AddProperty(kp, GetAddressSizeIndex(kpSrc), PropertyType.TD_ADDRESS_SIZE, ImportAction.Replace);
            }
            else
            {
                AddProperty(kp, PropertyType.TD_ADDRESS_SIZE, center[GridPropertyType.TPARAM_NOM_SIZE_ADRESS], ImportAction.Replace);
            }

			AddProperty(kp, PropertyType.TD_SSI_MELNORO, center[GridPropertyType.TPARAM_NOM_RRASCOD_MELNORO], ImportAction.Replace);
			AddProperty(kp, PropertyType.TD_SSI, center[GridPropertyType.TPARAM_NOM_RRASCOD], ImportAction.Replace);
			AddProperty(kp, PropertyType.TD_SINHRO, center[GridPropertyType.TD_USE_SHIFR], ImportAction.Replace);
			AddProperty(kp, PropertyType.TD_KPZT, center[GridPropertyType.ASDU], ImportAction.Replace);

			// Uses the default number 0, so when the center's interface is not LAN only the
			// interface-based fallback addresses can be found.
			var ipAddresses = GetIPAddress(kpSrc, center);
			if (ipAddresses.Any())
			{
				AddProperty(kp, ipAddresses.First(), PropertyType.TD_ADRESSA, ipAddresses.Count > 1 ? ImportAction.Add : ImportAction.Replace);
			}
			else
			{
				AddProperty(kp, PropertyType.TD_ADRESSA, ImportAction.Add);
			}

			AddProperty(kp, 0, PropertyType.TD_TP4, ImportAction.Add);
			// Fixed values: the line format and network layer are set to 2, the N line format to 0
			// and the UTR reduction to 1, all with Replace.
			AddProperty(kp, 2, PropertyType.NS_UFORMAT_LINE, ImportAction.Replace);
			AddProperty(kp, 2, PropertyType.NS_U_NETWORK_LAYER, ImportAction.Replace);
			AddProperty(kp, 0, PropertyType.TD_NFORMAT_LINE, ImportAction.Replace);
			AddProperty(kp, 1, PropertyType.TD_UTR_REDUCE, ImportAction.Replace);
			AddProperty(kp, PropertyType.TPARAM_MAX_BASE_G, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_TMODV, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_KDB_LIMIT, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_KX, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_KI, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_DIVIDE, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_UDOB, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_SQIC_SHIFT, ImportAction.Add);
            AddProperty(kp, PropertyType.TD_UD_LINE_AO1892, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_ADR_IL_AO1892, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_LEV_DETECT, ImportAction.Add);
            AddProperty(kp, PropertyType.TD_MASKSOSBEND, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_SVOIMI_SIL_VKL, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_PREDACH, ImportAction.Add);
			AddProperty(kp, PropertyType.TI_OASDU_UOAS_RREZ, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_CDU_LINE, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_TWORK_INQUIRY_UPD, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_NREPEAT_INQUIRY_OAS, ImportAction.Add);
			AddProperty(kp, PropertyType.NI_OASDU_CODEOASDU_QQ, ImportAction.Add);
			AddProperty(kp, PropertyType.NI_OASDU_GORQ, ImportAction.Add);
			AddProperty(kp, PropertyType.TPARAM_TMIU_FACTORY, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_FACTORY, ImportAction.Add);
			AddProperty(kp, PropertyType.NT_DA_TONAL, ImportAction.Add);
			AddProperty(kp, PropertyType.TD_K1_EC_COUNTED, ImportAction.Add);

			if (Scada)
			{
				AddProperty(kp, PropertyType.TD_WINDOWVISIBLE, ImportAction.Add);
				AddProperty(kp, PropertyType.TD_WINDOWVISIBLE_ON_R, ImportAction.Add);
				AddProperty(kp, PropertyType.NT_TUNING, ImportAction.Add);
			}
		}

		/// <summary>
		/// A null source gives false. Missing modification or software properties fall back to
		/// NoModif and NoSoftware before Possibility.GetSystem decides whether the system is
		/// Linux-based.
		/// </summary>
		private bool IsDeviceOnLinux(SmallObject kp)
		{
			if (kp == null)
			{
				return false;
			}

			// ДОВ
			var prmodif = kp[GridPropertyType.TD_PRIZNAK_MODIF];

			// НПО
			var csoft = kp[GridPropertyType.TI_NPO_KP];

			var possibilityKp = Possibility.GetSystem(prmodif?.GetValue(KP_Modif.NoModif) ?? KP_Modif.NoModif, csoft?.GetValue(KP_Software.NoSoftware) ?? KP_Software.NoSoftware);

			return possibilityKp.IsLinuxSystem();
		}

		/// <summary>
		/// Collects addresses from LAN nodes linked to the controller and from their 210500
		/// children. Addresses starting with a listed first octet, and any that are not four parts
		/// ending in a nonzero part, are dropped. If nothing is left, the center's interface may
		/// supply a fixed default.
		/// </summary>
		private IList<string> GetIPAddress(SmallObject kp, SmallObject center, int defaultNumber = 0)
		{
			var result = new List<string>();

			if (kp == null || kp.Links.IsNullOrEmpty())
			{
				return result;
			}

			// The caller's default applies unless the center's interface is in the LAN group; then
			// the interface's own number chooses which LAN nodes IsLAN accepts.
			var number = defaultNumber;
			var interf = center.Get(GridPropertyType.TD_INTERFACE_TYPE, KP_Interface.NoInterface);
			if (interf.Group() == KP_InterfaceGroup.LAN)
			{
				number = interf.Number();
			}

			var links = kp.Links.Where(l => IsLAN(l.To, number)).ToList();
			// The copy starts with the LAN nodes themselves, and the loop appends their 210500
			// children, so both levels are read for addresses.
			var lowLevelNodes = links.ToList();

			foreach (var link in links)
			{
				if (link.To.Links != null)
				{
					lowLevelNodes.AddRange(link.To.Links.Where(l => l.To.DefinitionId == 210500));
				}
			}

			foreach (var link in lowLevelNodes)
			{
				var address = link.To.Get(GridPropertyType.TD_IP_ADDR_ITEM, string.Empty);
				var strings = address.Split(new[] { '.' });
				switch (strings[0])
				{
					case "0":
					case "10":
					case "11":
					case "21":
					case "12":
					case "22":
					case "23":
						break;
					default:
						if (strings.Count() == 4 && strings[3] != "0")
						{
							result.Add(address);
						}
						break;
				}
			}

			// No IP addresses found. Trying to set standard addresses to default.
			if (result.IsNullOrEmpty())
			{
				// Only these three interface values have a default, so any other interface leaves
				// the list empty.
				switch (interf)
				{
					case KP_Interface.InterfaceLAN10:
						result.Add("10.0.0.10");
						break;
					case KP_Interface.InterfaceLAN11:
						result.Add("10.1.0.10");
						break;
					case KP_Interface.InterfaceLAN21:
						result.Add("10.2.0.10");
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the address size minus one from the first link to definition 200937, falling
		/// back to 2. With no links or no such link the result is 2; a size of 3 gives 2, 4 gives
		/// 3, and 0 or less gives 2.
		/// </summary>
		private int GetAddressSizeIndex(SmallObject kp)
		{
			const int Default = 2;

			if (kp == null || kp.Links.IsNullOrEmpty())
			{
				return Default;
			}

			var transport = kp.Links.FirstOrDefault(o => o.To.DefinitionId == 200937);
			if (transport == null)
			{
				return Default;
			}

			var addressSize = transport.To.Get(GridPropertyType.TPARAM_NOM_SIZE_ADRESS, 3);
			return addressSize <= 0 ? Default : addressSize - 1;

		}

		/// <summary>
		/// Each known node id belongs to one LAN number from 1 to 4. Unknown ids, or a number
		/// outside that id's group, give false.
		/// </summary>
		private bool IsLAN(SmallObject node, int number)
		{
			switch (node.DefinitionId)
			{
				case 200203:
				case 200204:
				case 200205:
				case 200206:
				case 200413:
				case 200452:
				case 210501:
					return number == 1;
				case 200414:
				case 200453:
				case 210502:
					return number == 2;
				case 200415:
				case 210503:
					return number == 3;
				case 200416:
					return number == 4;
			}

			return false;
		}

		/// <summary>
		/// Lazy iterator over the controller's links that keeps only targets whose dictionary
		/// definition is an ExhibitorDevice with subtype ServersiteAgent. Ids that the dictionary
		/// does not know are skipped.
		/// </summary>
		private IEnumerable<SmallObject> GetCenters(SmallObject kp)
		{
			if (kp.Links == null)
			{
				yield break;
			}

			foreach (var link in kp.Links)
			{
				var definition = Dictionary.GetObjectByID(link.To.DefinitionId);
				if (definition == null || definition.Type != Grid.ObjectType.ExhibitorDevice || definition.SubType.ID != Grid.ObjectSubtype.ServersiteAgent)
				{
					continue;
				}

				// Each centre port (Channels.Logic.CreateAgentServerByType) is expected to have at least one onward link,
				// and its first target is taken as the center; an empty Links list on that node
				// throws rather than being skipped.
				yield return link.To.Links[0].To;
			}
		}

		/// <summary>
		/// Returns the linked center whose number equals this converter's center number; when none
		/// matches it throws, so every caller needs a matching center.
		/// </summary>
		private SmallObject GetCenter(SmallObject kp)
		{
			// The first match is returned, which stops the lazy GetCenters walk. A center without
			// PROP_Number counts as number 0, so it matches center number 0.
			foreach (var center in GetCenters(kp))
			{
				if (center.Get(GridPropertyType.PROP_Number, 0) == _centerNumber)
				{
					return center;
				}
			}

			// ServerObjectIsNotFoundedMsg comes from the base class and is formatted with the
			// center number that was not found.
			throw new InvalidOperationException(string.Format(ServerObjectIsNotFoundedMsg, _centerNumber));
		}

		#endregion
	}
}
