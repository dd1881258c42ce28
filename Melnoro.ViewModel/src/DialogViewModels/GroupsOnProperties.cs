/*
 * Sorts the objects returned by a callback into named groups according to a chosen grouping
 * property. UpdateGroups reads GroupedBy and builds buckets through GetAllNodesByProperty, which
 * hands IsFilteredInKP to GetAllNodesByFilteredGroupProperty. It then fills Groups in a fixed
 * order: single simple objects first, then one preferred default group, then the remaining buckets
 * sorted by key. The result is cached per grouping property in Cache, so later builds for that
 * property do not call the callback again. Group names are matched with CompareName, which ignores
 * case and quote characters, so spellings that differ only in these merge under the first one
 * seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis.ASUTP;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class GroupsOnProperties
    {
        #region Константы

        /// <summary>
        /// A value outside the named members, handled in GetAllNodesByProperty by keying each
        /// object on its TemplateGroupObject name instead of on a stored property.
        /// </summary>
        public const PropertyType UserGroupProperty = (PropertyType)(-1);

        /// <summary>
        /// Equal to IsFilteredInKP, which GetAllNodesByProperty routes to
        /// GetAllNodesByFilteredGroupProperty.
        /// </summary>
        public const PropertyType FilteredGroupProperty = PropertyType.IsFilteredInKP;

        /// <summary>
        /// Called on every build that misses the cache, never on a cache hit.
        /// </summary>
        readonly Func<IEnumerable<ObjectTemplate>> _getAllObjects;

        List<Tuple<string, PropertyType, Type, object>> _groupingOptions;

        readonly IObjectBase _selectedForAddObject;

        private const string defStringOther = "Прочие";
        public const string DefStringFactoryValnevia = "ООО НПО МИР";
        public const string DefStringGrpValnevia = "МИР";
        public const string DefStringDeviceValnevia = "Устройства НПО МИР";
        public const string DefStringIU = "ИУ";
        public const string DefStringCEE = "СЭЭ";
        public const string DefStringServer = "Сервер";

        /// <summary>
        /// Holds one finished Groups dictionary per GroupedBy value; nothing in this class removes
        /// entries.
        /// </summary>
        readonly Dictionary<PropertyType, Dictionary<string, List<ObjectTemplate>>> Cache;

        #endregion

        public GroupsOnProperties(Func<IEnumerable<ObjectTemplate>> getObjectGroups, IObjectBase selectedForAddObject = null,
            PropertyType groupBy = UserGroupProperty)
        {
            _selectedForAddObject = selectedForAddObject;
            _getAllObjects = getObjectGroups;
            GroupedBy = groupBy;
            Cache = new Dictionary<PropertyType, Dictionary<string, List<ObjectTemplate>>>();
        }

        /// <summary>
        /// Pairs an object with the group object it came from; IsObjectSimple sends it into its
        /// group's name bucket instead of a property-based one.
        /// </summary>
        public class ObjectTemplate
        {
            public IObjectBase TemplateGroupObject;
            public IObjectBase TemplateObject;
            public bool IsObjectSimple;

            public string Name
            {
                // Null when TemplateObject is null.
                get { return TemplateObject?.Name; }
            }
        }

        #region Опции группировки

        /// <summary>
        /// Built on first access. Item1 is the display label, Item2 the property, Item3 the value
        /// type and Item4 the fallback value that GetAllNodesByProperty converts when the real key
        /// throws ArgumentException.
        /// </summary>
        public IEnumerable<Tuple<string, PropertyType, Type, object>> GroupingOptions
        {
            get
            {
                if (_groupingOptions == null)
                {
                    _groupingOptions = new List<Tuple<string, PropertyType, Type, object>>
                    {
                        new Tuple<string, PropertyType, Type, object>("Фильтр", PropertyType.IsFilteredInKP, typeof(string),
                        defStringOther),
                        new Tuple<string, PropertyType, Type, object>("Пользовательская", UserGroupProperty, typeof(string),
                        defStringOther),
                        new Tuple<string, PropertyType, Type, object>("Предприятия", PropertyType.EnterpriseName, typeof(string),
                        defStringOther),
                        new Tuple<string, PropertyType, Type, object>("Название групп", PropertyType.NameGroup, typeof(string),
                        defStringOther),
                    };
                }
                return _groupingOptions;
            }
        }

        /// <summary>
        /// Returns null for a property not in the four options; UpdateGroups reads Item4 from the
        /// result, so GroupedBy must be one of them.
        /// </summary>
        private Tuple<string, PropertyType, Type, object> Find(PropertyType propertyType)
        {
            return (from g in GroupingOptions where g.Item2 == propertyType select g).FirstOrDefault();
        }

        #endregion

        #region Свойства

        public PropertyType GroupedBy { get; set; }

        public Dictionary<string, List<ObjectTemplate>> Groups { get; private set; }

        #endregion

        #region Методы

        /// <summary>
        /// Rebuilds Groups for the current GroupedBy, or reuses the cached dictionary instance if
        /// that property was grouped before.
        /// </summary>
        public void UpdateGroups()
        {
            if (Cache.ContainsKey(GroupedBy))
            {
                Groups = Cache[GroupedBy];
                return;
            }

            // Создание групп
            Groups = new Dictionary<string, List<ObjectTemplate>>();

            // Turns a raw property value into a group key; by default the key is the value's text.
            Func<object, string> performKeysFunction = o =>  o.ToString();

            if (GroupedBy == PropertyType.TypeIU)
            {
                // For TypeIU, the text is parsed as an enum member name and replaced by its
                // description. A name that does not parse throws ArgumentException, which
                // GetAllNodesByProperty catches before retrying with the fallback value.
                performKeysFunction = o => ((TypeIU)Enum.Parse(typeof(TypeIU), o.ToString())).DescriptionExt();
            }

            var allNodes = GetAllNodesByProperty(GroupedBy, performKeysFunction, Find(GroupedBy).Item4).ToArray();

            // A bucket counts as simple only if it holds exactly one object and that object is
            // marked simple. The query is lazy and is evaluated again each time it is used below.
            var simpleObj = allNodes.Where(s => (s.Value.Count == 1) && s.Value.First().IsObjectSimple);

            if (simpleObj.Any())
            {
                // просто объекты без группы
                foreach (var grp in simpleObj.OrderBy(g => g.Key))
                {
                    // Simple single buckets are inserted first and ordered by key, so they come
                    // before every other group in Groups.
                    Groups[grp.Key] = grp.Value.OrderBy(o => o.TemplateObject.Name).ToList();
                }
            }

            // Cортируем в первую очередь
            var defGroups = allNodes.FirstOrDefault(s => CompareName(s.Key, DefStringFactoryValnevia));
            // FirstOrDefault on key/value pairs yields a pair with a null Key when nothing
            // matches. The preferred group is therefore searched for as the factory name, then the
            // group name, then the device name.
            if (defGroups.Key == null)
            {
                defGroups = allNodes.FirstOrDefault(s => CompareName(s.Key, DefStringGrpValnevia));
            }
            if (defGroups.Key == null)
            {
                defGroups = allNodes.FirstOrDefault(s => CompareName(s.Key, DefStringDeviceValnevia));
            }
            if (defGroups.Key != null)
            {
                // The preferred group is inserted right after the simple buckets.
                Groups[defGroups.Key] = defGroups.Value.OrderBy(o => o.TemplateObject.Name).ToList();
            }
            foreach (var grp in allNodes.OrderBy(g => g.Key))
            {
                // Skips the preferred group and the simple buckets, which are already in Groups.
                if (grp.Key != defGroups.Key && !simpleObj.Any(s => s.Key == grp.Key))
                {
                    // Objects that have a TemplateObject are sorted by name, and those without one
                    // are appended after them. Union also drops repeated references to the same
                    // object.
                    Groups[grp.Key] = (from o in grp.Value where o.TemplateObject != null orderby o.TemplateObject.Name select o)
                        .Union(from o in grp.Value where o.TemplateObject == null select o).ToList();
                }
            }
            // Add rather than an indexer assignment is used; a cache hit returns early above, so
            // the key is new here.
            Cache.Add(GroupedBy, Groups);
        }

        /// <summary>
        /// Builds at most four buckets: device, server, IU and CEE. Objects tagged USOIKKP_INFO or
        /// marked simple go to device or server. Objects with an empty TemplateCsv are dropped.
        /// Objects whose NameGroup equals DefStringGrpValnevia go to device. The rest go to IU,
        /// CEE, both or neither, depending on their tags and capability flags.
        /// </summary>
        Dictionary<string, List<ObjectTemplate>> GetAllNodesByFilteredGroupProperty(Func<object, string> performKeysFunction, object defVal)
        {
            var groupOnProperties = new Dictionary<string, List<ObjectTemplate>>();

            foreach (ObjectTemplate obj in _getAllObjects())
            {

                if (obj.TemplateObject.CheckTag(TagConstants.USOIKKP_INFO) || obj.IsObjectSimple)
                {
                    // выбор группы
                    var selectedNameGroup = DefStringDeviceValnevia;
                    // Servers get their own bucket instead of the device one.
                    if (obj.TemplateObject.Definition.Type == ObjectType.Server)
                        selectedNameGroup = DefStringServer;
                    // Reuses an existing key that matches by CompareName, so a name that differs
                    // only in case or quotes adds no second bucket.
                    var key = groupOnProperties.Keys.FirstOrDefault(k => CompareName(k, selectedNameGroup));
                    if (key == null)
                    {
                        key = selectedNameGroup;
                        groupOnProperties.Add(key, new List<ObjectTemplate>());
                    }
                    // A bucket keeps only the first object of each Definition, except KP_OBJ
                    // objects, which are all added.
                    List<ObjectTemplate> g = groupOnProperties[key];
                    // other group
                    if (obj.TemplateObject == null ||
                        obj.TemplateObject.Definition.ID == DefinitionsID.KP_OBJ ||
                        g.FirstOrDefault(g1 => g1.TemplateObject.Definition == obj.TemplateObject.Definition) == null)
                    {

                        g.Add(obj);
                    }
                    continue;
                }
                // отсечение групп
                if(string.IsNullOrWhiteSpace(obj.TemplateObject.Get(PropertyType.TemplateCsv, string.Empty)))
                    continue;
                // Reached only by objects with a non-blank TemplateCsv.
                if (obj.TemplateObject.Get(PropertyType.NameGroup, string.Empty) == DefStringGrpValnevia)
                {
                    // выбор группы
                    var selectedNameGroup = DefStringDeviceValnevia;
                    var key = groupOnProperties.Keys.FirstOrDefault(k => CompareName(k, selectedNameGroup));
                    if (key == null)
                    {
                        key = selectedNameGroup;
                        groupOnProperties.Add(key, new List<ObjectTemplate>());
                    }
                    List<ObjectTemplate> g = groupOnProperties[key];
                    // other group
                    if (obj.TemplateObject == null ||
                        obj.TemplateObject.Definition.ID == DefinitionsID.KP_OBJ ||
                        g.FirstOrDefault(g1 => g1.TemplateObject.Definition == obj.TemplateObject.Definition) == null)
                    {

                        g.Add(obj);
                    }
                    continue;
                }
                // Objects without the Capabilities property are treated as having no flags.
                IU_Capabilities capabilities = obj.TemplateObject.Get(PropertyType.Capabilities, IU_Capabilities.None);

                // Adds the object to the IU bucket. There is no continue here, so the same object
                // can also reach the CEE check below.
                if (obj.TemplateObject.CheckTag(TagConstants.MODBUS_VALNEVIA_DEVICE) || capabilities.HasFlag(IU_Capabilities.Asutp))
                {

                    var selectedNameGroup = DefStringIU;
                    var key = groupOnProperties.Keys.FirstOrDefault(k => CompareName(k, selectedNameGroup));
                    if (key == null)
                    {
                        key = selectedNameGroup;
                        groupOnProperties.Add(key, new List<ObjectTemplate>());
                    }
                    List<ObjectTemplate> g = groupOnProperties[key];
                    if (obj.TemplateObject == null ||
                        obj.TemplateObject.Definition.ID == DefinitionsID.KP_OBJ ||
                        g.FirstOrDefault(g1 => g1.TemplateObject.Definition == obj.TemplateObject.Definition) == null)
                    {

                        g.Add(obj);
                    }
                }
                // An object that matches neither this check nor the IU one ends up in no bucket.
                if (obj.TemplateObject.CheckTag(TagConstants.ASUTP) || capabilities.HasFlag(IU_Capabilities.Accounting))
                {

                    var selectedNameGroup = DefStringCEE;
                    var key = groupOnProperties.Keys.FirstOrDefault(k => CompareName(k, selectedNameGroup));
                    if (key == null)
                    {
                        key = selectedNameGroup;
                        groupOnProperties.Add(key, new List<ObjectTemplate>());
                    }
                    List<ObjectTemplate> g = groupOnProperties[key];
                    if (obj.TemplateObject == null ||
                        obj.TemplateObject.Definition.ID == DefinitionsID.KP_OBJ ||
                        g.FirstOrDefault(g1 => g1.TemplateObject.Definition == obj.TemplateObject.Definition) == null)
                    {

                        g.Add(obj);
                    }
                }
            }

            return groupOnProperties;
        }

        /// <summary>
        /// Derives one key per object, merges keys that match by CompareName and applies the same
        /// per-Definition filtering as the filtered variant.
        /// </summary>
        private Dictionary<string, List<ObjectTemplate>> GetAllNodesByProperty(PropertyType propertyType, Func<object, string> performKeysFunction, object defVal)
        {
            if (propertyType == PropertyType.IsFilteredInKP)
            {
                return GetAllNodesByFilteredGroupProperty(performKeysFunction, defVal);
            }

            var groupOnProperties = new Dictionary<string, List<ObjectTemplate>>();


            foreach (ObjectTemplate obj in _getAllObjects())
            {
                var selectNameGroup = defStringOther;
                // USOIKKP_INFO objects get a fixed name for each grouping property instead of the
                // default fallback.
                if (obj.TemplateObject.CheckTag(TagConstants.USOIKKP_INFO))
                {
                    switch (propertyType)
                    {
                        case UserGroupProperty:
                        case PropertyType.IsFilteredInKP:
                            selectNameGroup = DefStringDeviceValnevia;
                            break;
                        case PropertyType.EnterpriseName:
                            selectNameGroup = DefStringFactoryValnevia;
                            break;
                        case PropertyType.NameGroup:
                            selectNameGroup = DefStringGrpValnevia;
                            break;
                    }
                    
                }
                // Присвоение значения группе
                if (propertyType == UserGroupProperty || obj.IsObjectSimple)
                {
                    // Under user grouping, and for simple objects, the key is the group object's
                    // name, unless the object is tagged USOIKKP_INFO, in which case the fixed name
                    // chosen above is kept.
                    selectNameGroup =
                        obj.TemplateObject.CheckTag(TagConstants.USOIKKP_INFO) ? selectNameGroup :
                        obj.TemplateGroupObject.Name;

                }
                else
                {
                    // Saves the fallback name chosen above for when the property value is blank.
                    var defaultNameGroup = selectNameGroup;
                    selectNameGroup = obj.TemplateObject.Get(propertyType, string.Empty);
                    if (propertyType == PropertyType.EnterpriseName)
                    {
                        // Подменяем название предприятия на сокращение
                        if (obj.TemplateObject.CheckTag(TagConstants.ASUTP))
                        {
                            // Uses the name of the first definition tag whose numeric ID lies
                            // between 19000 and 19999, inclusive.
                            ITag shortName = obj.TemplateObject.Definition.Tags.FirstOrDefault(t => (int)t.ID >= 19000 && (int)t.ID <= 19999);
                            if (shortName != null)
                            {
                                selectNameGroup = shortName.Name;
                            }
                        }
                        // В случае отсутсвия сокращения
                        if (string.IsNullOrWhiteSpace(selectNameGroup))
                        {
                            // Without a short name or enterprise value, the object's NameGroup is
                            // used instead.
                            selectNameGroup = obj.TemplateObject.Get(PropertyType.NameGroup, string.Empty);
                        }
                    }
                    // A blank value falls back, for example to defStringOther for an untagged
                    // object with no enterprise or group name.
                    selectNameGroup = string.IsNullOrWhiteSpace(selectNameGroup) ? defaultNameGroup : selectNameGroup;

                    try
                    {
                        // A key that fails conversion is replaced by the converted fallback value
                        // from the grouping option.
                        selectNameGroup = performKeysFunction(selectNameGroup);
                    }
                    catch (ArgumentException)
                    {
                        selectNameGroup = performKeysFunction(defVal);
                    }
                }

                // The first spelling of a name becomes the key; later variants that match by
                // CompareName join it.
                var name = groupOnProperties.Keys.FirstOrDefault(k => CompareName(k, selectNameGroup));
                if (name == null)
                {
                    name = selectNameGroup;
                    groupOnProperties.Add(name, new List<ObjectTemplate>());
                }
                List<ObjectTemplate> g1 = groupOnProperties[name];
                // Same rule as the filtered variant: one object per Definition in each bucket,
                // except KP_OBJ.
                if (obj.TemplateObject == null ||
                    obj.TemplateObject.Definition.ID == DefinitionsID.KP_OBJ ||
                    g1.FirstOrDefault(g => g.TemplateObject.Definition == obj.TemplateObject.Definition) == null)
                {

                    g1.Add(obj);
                }
            }
            return groupOnProperties;
        }
        /// <summary>
        /// Strips straight double quotes and both guillemets, so a quoted name and the bare name
        /// compare equal.
        /// </summary>
        private static string DeleteSpecialCharacter(string res)
        {
            res = res.Replace("\"", string.Empty);
            res = res.Replace("«", string.Empty);
            res = res.Replace("»", string.Empty);
            return res;
        }
        /// <summary>
        /// For example, «Abc» and "abc" compare equal, because quotes are removed and the
        /// comparison ignores case.
        /// </summary>
        public static bool CompareName(string str1, string str2)
        {
            return (string.Compare(DeleteSpecialCharacter(str1), DeleteSpecialCharacter(str2),
                StringComparison.InvariantCultureIgnoreCase) == 0);
        }
        #endregion Методы
    }
}
