/*
 * Exports a controller's object tree to the archive TM/config.dat.arh under a target directory,
 * and imports such an archive back into the model. Export passes the controller object and its
 * center mask to TreeConverter and saves the result as an archive. Import loads the archive's root
 * and adds a new object of that definition under the agent's object. It copies the root's name and
 * properties, then walks the archive's links depth-first, reusing matching existing children or
 * creating new ones. After the tree is built, incoming links are moved to the new root, the old
 * controller is removed and meter capabilities are recalculated.
 */
using System;
using System.IO;
using System.Linq;
using Grid;
using Grid.Logic;
using CommonServiceLocator;
using NLog;
using Melnoro.ImportExport;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Dictionary;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.ConfigDat
{
	public class ConfigDat
	{
		public const string FileConfigDat = "config.dat";
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Returns the archive path relative to dir, not the full path. The target directory is
		/// created if absent so SaveToArchive can write there, and PrepareToSave runs before
		/// conversion only when requested.
		/// </summary>
		public string FromModel(Controller kp, string dir, bool isNecessaryPrepareKP = false)
		{
			var node = kp.Object;
			var file = "/TM/config.dat.arh";
			
			_logger.Trace("Формирование дерева, объекта: {0}", node.Name);
			_logger.Trace("  [Маска={0}]", kp.MaskCenters);
			_logger.Info("Формируем файл " + file);
			if (isNecessaryPrepareKP)
				kp.PrepareToSave();

			var d = ServiceLocator.Current.GetInstance<IDictionary>();
			var root = TreeConverter.Convert(node, kp.MaskCenters, false, d);

			var sss = ExtensionsPath.CombineWin(dir, file);
			var tunDir = Path.GetDirectoryName(sss);
			if (!Directory.Exists(tunDir))
				Directory.CreateDirectory(tunDir);

			TreeConverter.SaveToArchive(root, Path.GetFileNameWithoutExtension(file), sss);

			_logger.Trace("Завершение формирования дерева, объекта: {0}", node.Name);
			return file;
		}

		public bool ToModel(Controller kp, string dir)
		{
			byte[] version;
			var controller = TreeConverter.LoadFromArchiveFile(
				ExtensionsPath.CombineWin(dir, "/TM/config.dat.arh"), out version, false);
			return ToModel(kp, DeleteController, controller);
		}

		private static void DeleteController(Controller controller)
		{
			if (controller == null) return;
			controller.Remove();
		}

		/// <summary>
		/// Returns false if nothing was loaded, if the controller has no agent, or if any step
		/// throws, in which case the exception is logged. Pass a null deleteController to keep the
		/// old controller.
		/// </summary>
		public bool ToModel(Controller kp, Action<Controller> deleteController, SmallObject controller)
		{
			if (controller == null)
				return false;

			var agent = kp.Agent;
			if (agent == null)
				return false;

			var node = agent.Object;
			var space = ServiceLocator.Current.GetInstance<Workspace>().AddressSpace;
			var definition = space.Dictionary.GetObjectByID(controller.DefinitionId);
			var root = space.AddObject(node, definition);

			try
			{
				SetupObject(root, controller);
				SetProperties(root, controller);
				agent.Name = root.Name;

				// Maps each archived object to the model object chosen for it. An object reached
				// through several links is therefore created once and only linked on later visits.
				var cacheObj = new System.Collections.Generic.Dictionary<SmallObject, IObjectBase>();
				foreach (var nodeLink in controller.Links)
					CreateChildren(root, nodeLink, space, cacheObj);

				// Re-points links that other objects held to the old controller onto the new root.
				// The link from the agent's own object is skipped, since root was just added under
				// that object.
				foreach (var incomingLink in kp.Object.IncomingLinks)
				{
					if (!ReferenceEquals(incomingLink.From, node))
						space.AddLink(incomingLink.From, root, incomingLink.Relation).K = incomingLink.K;
				}

				if (deleteController != null)
					deleteController(kp);

				ExtensionsModel.Workspace().RefreshAgentController(agent);
				agent.Name = root.Name;

				// Для перерасчета маски capabilities. Это не проверка!
				foreach (var dev in agent.Physical.Devices())
				{
					var meter = dev as Meter;
					if (meter != null)
						meter.Capabilities = meter.Capabilities.SetCapabilities(meter.TemplateCsv);
				}
				return true;
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				return false;
			} 
		}

		/// <summary>
		/// Prefers idTemplateObjectName over Name. A blank result leaves the existing name
		/// unchanged.
		/// </summary>
		private static void SetupObject(IObjectBase node, SmallObject controller)
		{
			// The export (TreeConverter) writes an object's name as idTemplateObjectName.
			var name = controller.Get(PropertyType.idTemplateObjectName, controller.Get(PropertyType.Name, string.Empty));
			if (!string.IsNullOrWhiteSpace(name))
				node.Name = name;
		}

		/// <summary>
		/// A child whose definition is not among the owner definition's relations is skipped
		/// together with its whole subtree.
		/// </summary>
		private void CreateChildren(IObjectBase owner, SmallLink link, IAddressSpace space, System.Collections.Generic.Dictionary<SmallObject, IObjectBase> cacheObj)
		{
			var obj = link.To;
			IObjectBase result;
			if (cacheObj.TryGetValue(obj, out result))
			{
				space.AddLink(owner, result, link.Type).K = link.K;
				return;
			}

			var definition = space.Dictionary.GetObjectByID(obj.DefinitionId);
			if (definition == null || owner.Definition.Relations.All(rel => rel.Object != definition))
				return;

			var k = obj.Get(PropertyType.Addr, -1);

			// A tagged object is matched to an existing child by its AddHiAdr and NumberInput
			// pair, but only when AddHiAdr is set and is not "-1|-1" and NumberInput is set.
			// Otherwise it is matched by name.
			if (definition.CheckTag(TagID.NoCloneOnPaste))
			{
				var numberInput = obj.Get(PropertyType.NumberInput, -1);
				var addHiAdr = obj.Get(PropertyType.AddHiAdr, string.Empty);

				if (!string.IsNullOrWhiteSpace(addHiAdr) && addHiAdr != "-1|-1" && numberInput != -1)
				{
					result = owner.FindChild(o => o.Get(PropertyType.AddHiAdr, string.Empty) == addHiAdr &&
						o.Get(PropertyType.NumberInput, -1) == numberInput);
				}
				else
				{
					var name = obj.Get(PropertyType.Name, string.Empty);
					if (!string.IsNullOrWhiteSpace(name))
						result = owner.FindChild(o => o.Name == name);
				}
			}
			// Специалльно для ФНко и для пространства AddvalAddr,
			// т.к. вдруг в пространстве AddvalAddr два одинаковых имени.
			else if (!definition.CheckTag(TagID.DifJk))
			{
				// В пространстве для аналоговых объектов один тип + адрес.
				if (definition.Type != ObjectType.AddvalAddr)
					result = link.Type != Relation.Contains ? owner.Children(link.Type).FirstOrDefault(o => o.Definition == definition && !cacheObj.ContainsValue(o)) : owner.FindAnalog(definition, 
                        obj.Get(PropertyType.Addr, -1), 
                        obj.Get(PropertyType.Name, string.Empty));

				// A match is dropped when both sides have an address that differs, or both have an
				// input number that differs; -1 counts as unset. For example, archived Addr 5
				// against existing Addr 7 gives null, so a new object is created at address 5.
				var numberInput = obj.Get(PropertyType.InputNumber, -1);
				if (result != null)
				{
					var k1 = result.Get(PropertyType.Addr, -1);
					var input = result.Get(PropertyType.InputNumber, -1);
					if (k != -1 && k1 != -1 && k != k1 || numberInput != -1 && input != -1 && numberInput != input)
						result = null;
				}
			}

			// SmallCoefCount objects are only ever matched to existing ones, never created.
			if (result == null && definition.Type != ObjectType.SmallCoefCount)
				result = ServiceLocator.Current.GetInstance<IRightLogic>().AddObject(owner, definition, k);

			if (result == null)
				return;

			cacheObj[obj] = result;

			SetupObject(result, obj);
			SetProperties(result, obj);
			if (obj.Links != null)
			{
				foreach (var l in obj.Links)
					CreateChildren(result, l, space, cacheObj);
			}
		}

		/// <summary>
		/// Negative values of address properties that have a default are stored as 0, so -1 becomes
		/// 0. ThreadRa is never copied, and every other property is copied as its raw value.
		/// </summary>
		private void SetProperties(IObjectBase owner, SmallObject obj)
		{
			if (obj.Properties == null) return;

			foreach (var prop in obj.Properties)
			{
				if (prop.Type.IsAddressWithDefValue() && prop.GetValue(0) < 0)
					owner.Set(prop.Type, 0);
				else if (prop.Type != PropertyType.ThreadRa) 
					owner.Set(prop.Type, prop.GetRawValue());
			}
		}
	}
}
