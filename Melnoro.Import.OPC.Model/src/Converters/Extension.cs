/*
 * Converts a controller import object into an OPC object in several steps. An OpcTreeBuilder runs
 * over the controller using the CSV templates taken from the address space. The resulting tree is
 * serialized against the ASUTP.xml base file in the configured folder beside the executing
 * assembly. Existing OPC XML files are then merged into two containers of that controller element:
 * device objects matched by one file pattern and meter objects matched by another. The objects the
 * builder set aside as template matches feed both merges, and the merged element is converted back
 * into an OPC object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Grid;

using Melnoro.Function.KP;
using Melnoro.IKPBasis.KP;
using Melnoro.Import.OPC.Model.Converters.Accounting;
using Melnoro.Import.OPC.Model.Properties;

using ExtensionsKP = Melnoro.IKPBasis.KP.ExtensionsKP;

namespace Melnoro.Import.OPC.Model.Converters
{
	public static class Extension
	{
		/// <summary>
		/// This is a plain cast with no range check, so an int outside the enum's named values
		/// still converts.
		/// </summary>
		public static PropertyType ToType(this int value) {
			return (PropertyType)value;
		}
		/// <summary>
		/// Membership is plain equality, so an interface belongs only to the group value equal to
		/// itself.
		/// </summary>
		public static bool IsInGroup(this KP_Interface group, KP_Interface @interface) {
			return @interface == group;
		}
		public static KP_InterfaceGroup GroupInterface(this Melnoro.ImportExport.SmallObject obj) {
			return ExtensionsKP.Group(SelectedInterface(obj));
		}
		public static int NumberInterface(this Melnoro.ImportExport.SmallObject obj) {
			return ExtensionsKP.Number(SelectedInterface(obj));
		}
		/// <summary>
		/// Reads the interface property and falls back to the enum's zero value when the property
		/// is absent. GroupInterface and NumberInterface both derive their results from this value.
		/// </summary>
		public static KP_Interface SelectedInterface(this Melnoro.ImportExport.SmallObject obj) {
			return obj.Get<KP_Interface>(PropertyType.OPL_Interface, (KP_Interface)0);
		}

		public static Melnoro.ImportExport.SmallObject Child(this Melnoro.ImportExport.SmallObject obj, ObjectConsts definitionId) {
			// Returns the target of the first link whose target has the given definition id. It
			// returns null when the object has no links or when no link matches.
			return obj.Links?.FirstOrDefault((Melnoro.ImportExport.SmallLink c) => c.To.DefinitionId == (int)definitionId)?.To;
		}

		public static OpcObject CreateOpcObjectFromSmallObject(this Melnoro.ImportExport.SmallObject controller, int centerIndex, IDictionary dictionary, IAddressSpace addressSpace) {
			var builder = new OpcTreeBuilder(controller, dictionary, centerIndex);
			var list1 = ConverterUtils.GetListTemplateCsv(addressSpace).ToList();
			builder.AddDefaultTemplatesCsv(list1);
			var treeResult = builder.Run();

			// Paths are resolved from the folder that holds the executing assembly, not from the
			// working directory.
			var asTutpBasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var xmlOpcBasePath = Path.Combine(asTutpBasePath, Settings.Default.XmlBaseFolder);

			var opcBaseFile = Path.Combine(asTutpBasePath, Settings.Default.XmlBaseFolder, Settings.Default.BaseFolder, "ASUTP.xml");

			//Информация о ТУ и ТС контроллера
			var xController = ConverterUtils.ToXElem(treeResult, dictionary, opcBaseFile);

			//Информация об создаваемых объектах
			var createObjects = builder.SmallObjectsFromTemplates();

			// This definition ID marks edit mode, which drops the device container's children
			// instead of merging files and enters the meter branch whenever meter files exist.
			var isEditMode = controller.DefinitionId == 200123;

			#region AI

			// The last device number stored in the controller element is read before any merging
			// and is handed to the update builder.
			var lastNumberIu = ConverterUtils.LoadLastNumberIUFromControllerElem(xController);

			//Информация о существующих объектах ИУ в ОПС
			var aiOldOpcObjectsFiles = Directory.Exists(xmlOpcBasePath) ? Directory.GetFiles(xmlOpcBasePath, Settings.Default.PatternXml) : null;

			//Контейнер для объектов ИУ
			var xIuContainer = ConverterUtils.GetChildByDicID(xController, 157);

			var aiObjects = ConverterUtils.GetObjectsForAsutp(createObjects);

			// When the OPC folder does not exist, the file list passed here is null. Only the
			// created objects that GetObjectsForAsutp selects are looked up in the old files.
			var aiObjectElementList = ConverterUtils.LoadXMLObjectForSmallObjects(aiOldOpcObjectsFiles, opcBaseFile, aiObjects.ToList());

			var opcFileAiBuilder = new Converters.IU.OpcFileUpdateIUBuilder(controller, dictionary, centerIndex, aiObjectElementList, xIuContainer, lastNumberIu);

			var xNewOpcAiList = opcFileAiBuilder.Run();

			// In edit mode the device container is emptied and the newly built list is discarded.
			// Otherwise that list is added into the container with the same dictionary id.
			if (isEditMode)
				ConverterUtils.RemoveChildsByDicID(xController, 157);
			else
				ConverterUtils.AddListXMLObjectsToObjectByDicIDInXMLFile(xController, xNewOpcAiList, 157);

			#endregion AI

			#region Счетчик

			//Информация о существующих объектах ИУ в ОПС
			var aiOldOpcAccountingFiles = Directory.Exists(xmlOpcBasePath) ? Directory.GetFiles(xmlOpcBasePath, Settings.Default.PatternCEE_XML) : null;

			//Контейнер для объектов ИУ
			var xAccountingContainer = ConverterUtils.GetChildByDicID(xController, 392);

			// Meter files are merged only when such files exist and either the controller has a meter
			// container or edit mode is on.
			if (aiOldOpcAccountingFiles?.Count() > 0 && (xAccountingContainer != null || isEditMode)) {
				// The meter numbering counterpart of the device number read above.
				var lastNumberAccoounting = ConverterUtils.LoadLastNumberCEEFromControllerElem(xController);

				// Only the first matching meter file is read. The full list of template objects is
				// passed here, not the ASUTP subset used for devices.
				var xAccountingObjectElementList =
					ConverterUtils.LoadXMLObjectForAccountingSmallObjects(aiOldOpcAccountingFiles.First(), dictionary, opcBaseFile,
						createObjects.ToList(), true);

				var opcFileAccountingBuilder =
					new OpcFileUpdateAccountingBuilder(controller, dictionary, centerIndex, xAccountingObjectElementList, xAccountingContainer,
						lastNumberAccoounting);

				var xNewOpcAccountingList = opcFileAccountingBuilder.Run();

				ConverterUtils.AddListXMLObjectsToObjectByDicIDInXMLFile(xController, xNewOpcAccountingList,
					392);
			}

			#endregion Счетчик

			// The controller element, merged where the conditions above held, becomes the returned
			// object.
			return ConverterUtils.ToOpcObjectKP(xController, dictionary);
		}
	}
}
