/*
 * Converts a controller and every object reachable through its links into a tree of OPC objects.
 * Build first walks the link graph depth-first and collects, per source object, whatever each
 * registered converter produces. A device with a request task whose CSV template is in the loaded
 * list is recorded instead of converted, and links to it are cut from its parents. The converted
 * objects are then attached under ancestors whose definitions accept them as children, siblings
 * sharing type, number and name are collapsed, and ports are stripped from IP address values.
 * Callers load templates with AddDefaultTemplatesCsv before Run and read SmallObjectsFromTemplates
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Grid;

using NLog;

using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.ImportExport;
using Melnoro.Import.OPC.Model.Converters.Accounting;
using Melnoro.Import.OPC.Model.Converters.Controller;
using Melnoro.Import.OPC.Model.Converters.IU;

using OPCBase;

using PropertyType = Grid.PropertyType;
using IDictionary = Grid.IDictionary;

namespace Melnoro.Import.OPC.Model.Converters
{
	public class OpcTreeBuilder
	{
		/// <summary>
		/// LinkNodes compares converted object names with this literal before attaching them
		/// directly to an ancestor.
		/// </summary>
		private const string DTS_string = "Двухпозиционные_ТС";

		private readonly IDictionary _dictionary;

		private readonly SmallObject _controller;

		/// <summary>
		/// Every converter is tried for every object in registration order. Each non-null result is
		/// appended to that object's list, so one source object can map to several OPC objects.
		/// </summary>
		private readonly List<IObjectConverter> _converters;

		/// <summary>
		/// Only Build assigns this, and only when it finishes without cancellation. A cancelled run
		/// therefore leaves whatever an earlier run stored, or null.
		/// </summary>
		private OpcObject _resultTree;

		private CancellationTokenSource _cancelationToken;

		private bool _scada;

		private int _centerIndex = 0;

		private List<string> _allTemplatesCsv;

		/// <summary>
		/// Holds the devices skipped because their template is already loaded. It is cleared at the
		/// start of each Build, and SmallObjectsFromTemplates returns this same list instance.
		/// </summary>
		private List<SmallObject> _alreadyExistInTemplates;

		private readonly SameTypeAndNumberComparer _sameTypeAndNumberComparer;

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The given object is replaced by the result of GetController, and a null result is
		/// reported as a null controller.
		/// </summary>
		public OpcTreeBuilder(SmallObject controller, IDictionary dictionary, int centerIndex) {
			if (dictionary == null)
				throw new ArgumentNullException("dictionary");

			controller = controller.GetController();
			if (controller == null)
				throw new ArgumentNullException("controller");

			_dictionary = dictionary;
			_controller = controller;
			_centerIndex = centerIndex;
			_converters = new List<IObjectConverter>();
			_sameTypeAndNumberComparer = new SameTypeAndNumberComparer();

			// SCADA mode is off for all three converters registered below.
			_scada = false;

			_allTemplatesCsv = new List<string>();

			AddConverter(new AccountingConverter(_dictionary, _scada));
			AddConverter(new ControllerConverter(_dictionary, _centerIndex, _scada));
			AddConverter(new IuConverter(_dictionary, _centerIndex, _scada));
		}

		/// <summary>
		/// Returns at once. The tree appears in _resultTree only when the background build
		/// completes, and Stop can cancel it through the stored token source.
		/// </summary>
		public void RunAsync() {
			if (!_converters.Any())
				throw new InvalidOperationException("Не добавлены конвертеры объектов");

			_cancelationToken = new CancellationTokenSource();
			var token = _cancelationToken.Token;
			Task.Factory.StartNew(() => { Build(token); }, token);
		}

		public OpcObject Run() {
			if (!_converters.Any())
				throw new InvalidOperationException("Не добавлены конвертеры объектов");

			_cancelationToken = new CancellationTokenSource();
			var token = _cancelationToken.Token;
			// Blocks until Build finishes. An exception raised inside the build reaches the caller
			// wrapped in an AggregateException thrown by Wait.
			Task.Factory.StartNew(() => { Build(token); }, token).Wait();
			return _resultTree;
		}

		/// <summary>
		/// Cancellation is cooperative. Build polls the token between objects and converters, so
		/// the step already running still completes.
		/// </summary>
		public void Stop() {
			if (_cancelationToken == null)
				return;

			_cancelationToken.Cancel();
			_cancelationToken = null;
		}

		/// <summary>
		/// The new list replaces the old one rather than adding to it. Matching in
		/// ExistInDefaultTemplateCsv ignores case because both sides are upper-cased.
		/// </summary>
		public void AddDefaultTemplatesCsv(List<string> templatesCsv) {
			if (_allTemplatesCsv == null)
				_allTemplatesCsv = new List<string>();
			else _allTemplatesCsv.Clear();

			_allTemplatesCsv.AddRange(templatesCsv);
		}

		public IEnumerable<SmallObject> SmallObjectsFromTemplates() {
			return _alreadyExistInTemplates;
		}

		/// <summary>
		/// A converter already in the list, judged by its Equals, is not added a second time.
		/// </summary>
		private void AddConverter(IObjectConverter converter) {
			if (_converters.Contains(converter))
				return;

			_converters.Add(converter);
		}

		private void Build(CancellationToken cancelationToken) {
			#region Local variables
			// Maps each source object to the OPC objects produced for it. The controller must get
			// an entry here, because BuildFinalTree reads the first element of that entry.
			var convertedObjects = new Dictionary<SmallObject, List<OpcObject>>();
			var processedObjects = new HashSet<SmallObject>();

			if (_alreadyExistInTemplates == null)
				_alreadyExistInTemplates = new List<SmallObject>();
			else _alreadyExistInTemplates.Clear();
			#endregion

			try {
				#region Картографирование объектов в соответствии с правилами
				ConvertObject(_controller, convertedObjects, processedObjects, cancelationToken);
				if (cancelationToken.IsCancellationRequested)
					return;
				#endregion

				_resultTree = BuildFinalTree(convertedObjects, cancelationToken);
			}
			catch (Exception ex) {
				throw ex;
			}
		}

		/// <summary>
		/// Строим дерево из полученных объектов с помощью подключения дочерних объектов к их родителям по настройкам XML
		/// </summary>
		/// <param name="objectsMap"></param>
		/// <param name="cancelationToken"></param>
		/// <returns></returns>
		private OpcObject BuildFinalTree(Dictionary<SmallObject, List<OpcObject>> objectsMap, CancellationToken cancelationToken) {
			// The first object converted from the controller becomes the root. This lookup throws
			// if no converter produced anything for the controller.
			OpcObject result = objectsMap[_controller][0];
			if (_controller.Links != null) {
				// The ancestor chain starts at the controller, and a new visited set is used that
				// is separate from the one used during conversion.
				var parents = new List<SmallObject> { _controller };
				var processedLinkObjects = new HashSet<SmallObject>();
				foreach (var link in _controller.Links) {
					LinkNodes(parents, link.To, objectsMap, cancelationToken, processedLinkObjects);
				}
			}

			// Duplicates are collapsed across the whole tree before addresses are cleaned up.
			RemoveOrMergeDuplicates(result);

			PrepareTree(result);

			return result;
		}

		/// <summary>
		/// Подготавливаем дерево для импорта
		/// </summary>
		/// <param name="root">Корневой элемент дерева</param>
		private void PrepareTree(OpcObject root) {
			if (root == null)
				return;

			foreach (var property in root.Properties) {
				if (property != null && property.Definition.ID == 742) //IP адрес Адрес устройства
				{
					// Only string values are rewritten; values of any other type are left
					// unchanged.
					if (property.Value is string value) {
						property.Value = FunctionNetwork.GetOnlyIpAddress(value); //Убираем номер порта
					}
				}
			}

			foreach (var child in root.Children) {
				PrepareTree(child);
			}
		}

		/// <summary>
		/// Удаление или слияние дуюликатов в дереве объектов
		/// </summary>
		/// <param name="root"></param>
		private void RemoveOrMergeDuplicates(OpcObject root) {
			//Если параметры у объекта одни то же самое и они сгруппированы, то мы оставляем только один объект
			var children = root.Children.ToArray();
			// Distinct keeps the first object of each equal group in sibling order, so later
			// siblings are the ones removed. Children numbered -1 never compare equal, so all of
			// them survive.
			var uniqueChildren = children.Distinct(_sameTypeAndNumberComparer).ToArray();
			if (children.Length != uniqueChildren.Length) {
				// Contains uses default equality rather than the type-and-number comparer, so only
				// the instances that Distinct dropped are selected.
				foreach (var duplicate in children.Where(c => !uniqueChildren.Contains(c))) {
					if (_logger.IsInfoEnabled) {
						_logger.Info("Удаляем дубликат {0}, {1}.{2}.{3}", duplicate.Name, duplicate.Definition.Type,
							duplicate.Definition.UserID, duplicate.Number);
					}

					// A merge source is another sibling with the same name, parent, number and
					// definition, and the first such sibling receives the duplicate's children.
					// When no source exists, the duplicate is removed together with its children.
					var srcs = children.Where(c =>
											c.Name == duplicate.Name
										 && c.Parent == duplicate.Parent
										 && c.Number == duplicate.Number
										 && c.Definition == duplicate.Definition && !c.Equals(duplicate));

					if (!srcs.IsNullOrEmpty()) {
						var src = srcs.First();
						MergeItems(src, duplicate);
					}

					root.Remove(duplicate);
				}
			}

			// The recursion runs after removals, so only the surviving children are processed.
			foreach (var child in root.Children) {
				RemoveOrMergeDuplicates(child);
			}
		}

		/// <summary>
		/// Объединение двух одинаковых объектов в дереве (в случае конфликта - оставляем объект из src - основной)
		/// </summary>
		/// <param name="srcItem"></param>
		/// <param name="duplicateItem"></param>
		private void MergeItems(OpcObject srcItem, OpcObject duplicateItem) {
			// These checks repeat the caller's filter, so a pair that does not match does nothing.
			if (srcItem.Name != duplicateItem.Name
				|| srcItem.Parent != duplicateItem.Parent
				|| srcItem.Number != duplicateItem.Number
				|| srcItem.Definition != duplicateItem.Definition
				|| duplicateItem.Equals(srcItem)) {
				return;
			}

			// A child is moved only when its number is not already used among the source's
			// children, so on a clash the source's child wins. Example: source children 1 and 2
			// with duplicate children 2 and 3 leave the source holding 1, 2 and 3.
			foreach (var child in duplicateItem.Children) {
				if (!srcItem.Children.Any(s => s.Number == child.Number)) {
					srcItem.Add(child);
				}
			}
		}

		/// <summary>
		/// Строим дерево
		/// </summary>
		/// <param name="parents"></param>
		/// <param name="object"></param>
		/// <param name="objectsMap"></param>
		/// <param name="cancelationToken"></param>
		/// <param name="processedObjects"></param>
		private void LinkNodes(List<SmallObject> parents, SmallObject @object, Dictionary<SmallObject, List<OpcObject>> objectsMap,
			CancellationToken cancelationToken, HashSet<SmallObject> processedObjects) {

			// The visited set stops link cycles from recursing forever and attaches an object's
			// results only once, even when the object is reachable by several paths.
			if (cancelationToken.IsCancellationRequested) return;

			if (processedObjects.Contains(@object))
				return;
			processedObjects.Add(@object);

			if (objectsMap.TryGetValue(@object, out List<OpcObject> children)) {

				foreach (var child in children) {
					bool linked = false;

					// Ancestors are tried starting from the controller, in the order they were
					// pushed. An ancestor with no converted objects is skipped.
					foreach (var opcObjects in parents.Select(parent => objectsMap.TryGetValue(parent, out List<OpcObject> parentObjects) ? parentObjects : null)) {
						if (opcObjects == null) continue;

						foreach (var parentUnitObject in opcObjects)
						{
							// A direct fit ends the search inside this ancestor's objects. A fit
							// one level lower breaks only the innermost loop, so the rest of the
							// same ancestor's objects are still examined before the outer loop
							// stops.
							if (parentUnitObject.Definition.Children.Contains(child.Definition))
							{
								// Если название объекта не "Двухпозиционные_ТС", то добавляем в любом случае (при дальнейшем слиянии одинаковых объектов добавится объект типа "Двухпозиционные_ТС")
								if (child.Name != DTS_string)
									parentUnitObject.Add(child);

								// The child is marked as linked even when its name kept it from
								// being added, so no later ancestor receives it.
								linked = true;
								break;
							}

							foreach (var parentUnitChild in parentUnitObject.Children) {
								if (parentUnitChild.Definition.Children.Contains(child.Definition)) {
									parentUnitChild.Add(child);
									linked = true;
									break;
								}
							}
						}

						if (linked) {
							break;
						}
					}
				}
			}

			// The object is treated as an ancestor only while its own descendants are walked and
			// is removed afterwards, which keeps the list a path from the controller.
			if (@object.Links != null) {
				parents.Add(@object);
				foreach (var link in @object.Links) {
					LinkNodes(parents, link.To, objectsMap, cancelationToken, processedObjects);
				}
				parents.RemoveAt(parents.Count - 1);
			}
		}

		/// <summary>
		/// Определяем наличие объекта в шаблоне
		/// </summary>
		/// <param name="octect"></param>
		/// <returns></returns>
		private bool ExistInDefaultTemplateCsv(SmallObject octect) {
			// A null object, or a template list that is empty or missing, means there is no match.
			// A blank template string never matches.
			if (octect == null || _allTemplatesCsv.IsNullOrEmpty()) return false;
			string csv = ConverterUtils.GetTemplateCsv(octect);

			return
				!String.IsNullOrWhiteSpace(csv) &&
				_allTemplatesCsv.Any(t => t.ToUpper() == csv.ToUpper());
		}

		/// <summary>
		/// Проверка наличия параметров oDTS.oAI.oDO.nOFDO.nOREQ или  oDTS.oAI.oDO.nOFPRD.nOREQ наличия задач (для объектов "Устройства")
		/// </summary>
		/// <param name="object"></param>
		/// <returns></returns>
		private bool IsTemplateDeviceWithAnyTask(SmallObject @object) {
			// Objects that are not devices never qualify. A missing capability reads as None, and
			// a missing station type defaults to ASDU.
			if (@object.DefinitionId != (int)ObjectConsts.CH_Device) return false;

			var capabilities = @object.Get(PropertyType.Capabilities, IU_Capabilities.None);
			var typeController = @object.Get(PropertyType.TypeStation, TypeStation.ASDU);

			return capabilities.HasFlag(IU_Capabilities.Request) && typeController == TypeStation.ASDU //oDTS.oAI.oDO.nOFDO.nOREQ
				|| capabilities.HasFlag(IU_Capabilities.PeriodicRequest) && typeController == TypeStation.ASCUE; //oDTS.oAI.oDO.nOFPRD.nOREQ
		}

		/// <summary>
		/// Определяем наличие объекта в шаблоне
		/// </summary>
		/// <param name="object"></param>
		/// <returns></returns>
		private bool ExistInTemplates(SmallObject @object) {
			// Both conditions must hold. A match is recorded once, and ConvertObject later uses
			// the recorded list to cut links.
			bool result =
				IsTemplateDeviceWithAnyTask(@object)
				&& ExistInDefaultTemplateCsv(@object);

			if (result) {
				if (!_alreadyExistInTemplates.Any(t => t == @object)) {
					_alreadyExistInTemplates.Add(@object);
				}
			}

			return result;
		}

		/// <summary>
		/// Конвертация объекта
		/// </summary>
		/// <param name="object"></param>
		/// <param name="objectsMap"></param>
		/// <param name="processedObjects"></param>
		/// <param name="cancelationToken"></param>
		/// <exception cref="Exception"></exception>
		private void ConvertObject(SmallObject @object, Dictionary<SmallObject, List<OpcObject>> objectsMap, HashSet<SmallObject> processedObjects, CancellationToken cancelationToken) {
			// A device matched to a template is neither converted nor descended into. For a TS
			// group, the linked objects are checked only so they get recorded, and the results are
			// ignored.
			if (ExistInTemplates(@object)) return;
			//Если объект ТС группы, то проверяем еще и Устройство, которое для этой группы ТС является родителем
			if (@object.DefinitionId == (int)ObjectConsts.CH_TS_GROUP) {
				foreach (var link in @object.Links) {
					ExistInTemplates(link.To);
				}
			}

			// Links from this object to any recorded template object are removed before recursion,
			// so those devices are not reached through this object later.
			@object.RemoveChildLinksToTemplate(_alreadyExistInTemplates);


			// The visited check comes after template handling, so a revisited object still has its
			// links pruned against templates recorded since its last visit.
			if (processedObjects.Contains(@object))
				return;

			if (cancelationToken.IsCancellationRequested) return;

			processedObjects.Add(@object);
			#region Конвертация в соответствии с правилами
			foreach (var converter in _converters) {
				if (cancelationToken.IsCancellationRequested) return;
				//Для объектов счетчиков и КП пропускаем проверку наличия в шаблонах
				bool isAccounting = AccountingConverter.IsAccountingDevice(@object, _dictionary, true);
				bool isController = ControllerConverter.IsController(@object);
				bool isTemplate = ExistInDefaultTemplateCsv(@object);

				// An object whose template is loaded is converted only when it is a meter or a
				// controller. An object without a loaded template is always converted.
				if ((isAccounting || isController) || !isTemplate) {
					//Преобразуем объект используя все конвертеры
					var createdObjects = converter.Convert(_controller, @object);
					// A null result adds nothing and creates no map entry, while an empty result
					// still creates an entry.
					if (createdObjects != null) {
						if (!objectsMap.TryGetValue(@object, out var children)) {
							children = new List<OpcObject>();
							objectsMap[@object] = children;
						}

						children.AddRange(createdObjects);
					}
				}
			}
			#endregion

			//Иначе выбираем для копирования все связанные объекты и обрабатываем их рекурсивно
			if (@object.Links != null) {
				foreach (var link in @object.Links) {
					if (cancelationToken.IsCancellationRequested)
						return;

					ConvertObject(link.To, objectsMap, processedObjects, cancelationToken);
				}
			}
		}
	}

	/// <summary>
	/// Решение проблемы зацикливания объектов дерева при слиянии 2-х деревьев
	/// </summary>
	internal class SameTypeAndNumberComparer : IEqualityComparer<OpcObject> {
		/// <summary>
		/// Objects numbered -1 are never equal to anything, not even to themselves, so Distinct
		/// keeps every one of them.
		/// </summary>
		public bool Equals(OpcObject x, OpcObject y) {
			if (x.Number == -1) return false;
			if (y.Number == -1) return false;

			return x.Definition.UserID == y.Definition.UserID
				   && x.Definition.Type == y.Definition.Type
				   && x.Number == y.Number
				   && x.Name == y.Name;
		}

		/// <summary>
		/// The hash combines the same four fields that Equals compares, so equal objects produce
		/// equal hashes.
		/// </summary>
		public int GetHashCode(OpcObject obj) {
			return (obj.Definition.UserID.GetHashCode()
					^ obj.Definition.Type.GetHashCode())
				   ^ obj.Number.GetHashCode()
				   ^ obj.Name.GetHashCode();
		}
	}
}
