/*
 * Keeps a one-shot, in-memory cache of the address-space graph. LoadToCache follows outgoing links
 * from the start objects until no new objects turn up, using the storage's batch queries. For
 * every object reached it then loads incoming links, the object record and its properties. The Get
 * methods each remove what they return, so each cached entry is handed out at most once, and later
 * requests go to storage. LoadToCache must run before the Get methods for them to hit the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Grid
{
    using NLog;

    using ObjectInfo = AddressSpaceStorage.ObjectInfo;
    using ObjectProperty = AddressSpaceStorage.ObjectProperty;
    using LinkObjectInfo = AddressSpaceStorage.LinkObjectInfo;
    using LinkObjectFullInfo = AddressSpaceStorage.LinkObjectFullInfo;

    internal class AddressSpaceCache
    {
        private readonly IAddressSpaceStorage _storage;
        /// <summary>
        /// Shared empty result, returned when an object has no cached links or no new ids were
        /// given.
        /// </summary>
        private readonly LinkObjectInfo[] _emptyLinksArray = new LinkObjectInfo[0];
        /// <summary>
        /// Ids whose outgoing links have already been requested. This set stops the recursive walk
        /// on cycles, and lets GetLinksFrom answer "no links" for an id it has seen.
        /// </summary>
        private readonly HashSet<int> _proccessedOutLinksObjectsIds = new HashSet<int>();
        /// <summary>
        /// Ids whose incoming links were requested, whether or not storage returned any for them.
        /// </summary>
        private readonly HashSet<int> _proccessedInLinksObjectsIds = new HashSet<int>();

        /// <summary>
        /// Outgoing links keyed by FromId; _cachedLinksTo holds incoming links, keyed the same way.
        /// </summary>
        private ConcurrentDictionary<int, LinkObjectInfo[]> _cachedLinks = new ConcurrentDictionary<int, LinkObjectInfo[]>();
        private ConcurrentDictionary<int, LinkObjectInfo[]> _cachedLinksTo = new ConcurrentDictionary<int, LinkObjectInfo[]>();
        private ConcurrentDictionary<int, ObjectInfo> _cachedObjects = new ConcurrentDictionary<int, ObjectInfo>();
        private ConcurrentDictionary<int, ObjectProperty[]> _cachedProperties = new ConcurrentDictionary<int, ObjectProperty[]>();

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public AddressSpaceCache(IAddressSpaceStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// The order matters: the walk fills _proccessedOutLinksObjectsIds, and the three loads
        /// that follow each use that set as their id list.
        /// </summary>
        public void LoadToCache(IEnumerable<IObjectBase> startNodes)
        {
            var watch = new Stopwatch();
            watch.Start();

            // рекурсивно загружает исходящие связи от стартовых узлов
            LoadLinksR(startNodes.Select(node => node.Id));
            _logger.Info($"Загрузка связей завершена за {watch.ElapsedMilliseconds} мс.");

            // ID всех объектов, у которых есть загруженные исходящие связи. Только их надо загружать, чтобы они задублировали исходящи связи
            var processedObjectsWithLinksFrom = _proccessedOutLinksObjectsIds;
            // This is the live set, not a copy. It is empty only when startNodes yields no ids.
            if (processedObjectsWithLinksFrom == null || !processedObjectsWithLinksFrom.Any())
                return;

            watch.Restart();
            LoadLinksTo(processedObjectsWithLinksFrom);
            _logger.Info($"Загрузка входящих связей завершена за {watch.ElapsedMilliseconds} мс.");

            watch.Restart();
            LoadObjects(processedObjectsWithLinksFrom);
            _logger.Info($"Загрузка объектов завершена за {watch.ElapsedMilliseconds} мс.");

            watch.Restart();
            LoadProperties(processedObjectsWithLinksFrom);
            _logger.Info($"Загрузка свойств завершена за {watch.ElapsedMilliseconds} мс.");

            watch.Stop();
        }

        /// <summary>
        /// Returns true when this cache can answer for objectId, either from a cached entry or
        /// because the id was requested with no links found. False tells the caller to ask storage.
        /// A hit removes the entry, so a second call for the same id returns true with an empty
        /// result.
        /// </summary>
        public bool GetLinksTo(int objectId, out IEnumerable<LinkObjectInfo> links)
        {
            LinkObjectInfo[] linksToArray;
            links = _emptyLinksArray;
            if (_cachedLinksTo.TryRemove(objectId, out linksToArray) || _proccessedInLinksObjectsIds.Contains(objectId))
            {
                if (linksToArray != null)
                {
                    // Links with a TimeUninstall value are left out. An entry whose links all
                    // carry one yields an empty array but still returns true.
                    links = linksToArray.Where(l => !l.TimeUninstall.HasValue).ToArray();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns true. Cache hits are removed and every miss is fetched in one storage
        /// call. Unlike GetObject, this does not filter out deleted objects from storage. If
        /// objectIds holds an id twice, the first copy takes the cached object, the second is sent
        /// to storage, and Dictionary.Add throws on the repeat key.
        /// </summary>
        public bool GetObjects(IEnumerable<int> objectIds, out Dictionary<int, ObjectInfo> objects)
        {
            objects = new Dictionary<int, ObjectInfo>(objectIds.Count());
            var idsToLoad = new HashSet<int>();
            
            foreach (var id in objectIds)
            {
                ObjectInfo cachedObject;
                if (_cachedObjects.TryRemove(id, out cachedObject))
                {
                    objects.Add(id, cachedObject);
                }
                else
                {
                    idsToLoad.Add(id);
                }
            }
            if (idsToLoad.Any())
            {
                // Only the ids that missed the cache reach storage; each fetched object is logged.
                foreach (var newObject in _storage.GetObjects(idsToLoad))
                {
                    objects.Add(newObject.Id, newObject);
                    _logger.Info($"Не найден в кэше и загружен из базы объект Id={newObject.Id} Name={newObject.Name}");
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null when storage has no live object for id. The IsDeleted filter applies only
        /// to objects read from storage, not to cached ones.
        /// </summary>
        public ObjectInfo GetObject(int id)
        {
            ObjectInfo obj = null;
            if (!_cachedObjects.TryRemove(id, out obj))
            {
                obj = _storage.GetObjects(new[] {id}).Where(o => !o.IsDeleted).FirstOrDefault();
                if (obj == null)
                {
                    return null;
                }
                _logger.Info($"Не найден в кэше и загружен из базы объект Id={obj.Id} Name={obj.Name}");
            }
            return obj;
        }

        /// <summary>
        /// On a miss, properties is null and the result is false. An object with no property rows
        /// never gets an entry, so it also reports false, even when it was loaded.
        /// </summary>
        public bool GetProperties(int objectId, out IEnumerable<ObjectProperty> properties)
        {
            ObjectProperty[] propertiesArray;
            var exists = _cachedProperties.TryRemove(objectId, out propertiesArray);
            properties = propertiesArray;
            return exists;
        }

        /// <summary>
        /// Drops the four dictionaries. The processed-id sets are kept.
        /// </summary>
        public void ClearCache()
        {
            _cachedLinks = null;
            _cachedLinksTo = null;
            _cachedObjects = null;
            _cachedProperties = null;
        }

        /// <summary>
        /// Загрузка связей рекурсивно
        /// </summary>
        /// <param name="idObjects"></param>
        private void LoadLinksR(IEnumerable<int> idObjects)
        {
            // The recursion ends when a round yields no links.
            if (idObjects == null || !idObjects.Any())
                return;
            var links = LoadLinks(idObjects);
            // Each round follows the links found to their targets (ObjectId). Example with A→B and
            // B→A: round {A} loads A→B, round {B} loads B→A, round {A} finds A already processed,
            // returns nothing, and the walk stops.
            LoadLinksR(links.Select(l => l.ObjectId).ToArray());
        }

        private IEnumerable<LinkObjectInfo> LoadLinks(IEnumerable<int> objectIdsFrom)
        {
            var newObjectIdsToProccess = new List<int>();
            foreach (var objectId in objectIdsFrom)
            {
                // надо пометить, что по этому объекту уже загружены все связи
                if (_proccessedOutLinksObjectsIds.Add(objectId))
                {
                    // Only ids that were not yet in the processed set are queried, so no object's
                    // outgoing links are loaded twice.
                    newObjectIdsToProccess.Add(objectId);
                }
            }
            if (newObjectIdsToProccess.Count == 0)
                return _emptyLinksArray;

            // Null is passed as the relations argument.
            var links = _storage.GetLinks(newObjectIdsToProccess, null);

            var groupedLinks = links.GroupBy(l => l.FromId);
            foreach (var g in groupedLinks)
            {
                // Each id is queried at most once, so each key gets a single group here.
                _cachedLinks.TryAdd(g.Key, g.ToArray());
            }
            return links;
        }

        private void LoadLinksTo(IEnumerable<int> objectIdsTo)
        {
            // Null is passed for relations; all requested ids go in one batch call.
            var links = _storage.GetLinksTo(objectIdsTo, null);

            foreach (var id in objectIdsTo)
            {
                // The keys are the requested target ids, whether or not storage returned links for them.
                _proccessedInLinksObjectsIds.Add(id);
            }

            // FromId is the requested target the link was read for; ObjectId is its source.
            var groupedLinks = links.GroupBy(l => l.FromId);
            foreach (var g in groupedLinks)
            {
                _cachedLinksTo.TryAdd(g.Key, g.ToArray());
            }
        }

        /// <summary>
        /// Objects are cached as storage returns them, with no IsDeleted check.
        /// </summary>
        private void LoadObjects(IEnumerable<int> objectIds)
        {
            foreach (var obj in _storage.GetObjects(objectIds))
            {
                _cachedObjects.TryAdd(obj.Id, obj);
                _logger.Info($"Добавлен объект Id={obj.Id} Name={obj.Name}");
            }
        }

        private void LoadProperties(IEnumerable<int> objectIds)
        {
            var properties = _storage.GetProperties(objectIds);

            // Properties are grouped by owning object id. An object without properties gets no
            // entry.
            var grouped = properties.GroupBy(p => p.OwnerId);
            foreach (var g in grouped)
            {
                _cachedProperties.TryAdd(g.Key, g.ToArray());
            }
        }

        /// <summary>
        /// Works like GetLinksTo, but on outgoing links and the processed-out set.
        /// </summary>
        public bool GetLinksFrom(int objectId, out IEnumerable<LinkObjectInfo> links)
        {
            LinkObjectInfo[] linksArray;
            links = _emptyLinksArray;
            if (_cachedLinks.TryRemove(objectId, out linksArray) || _proccessedOutLinksObjectsIds.Contains(objectId))
            {
                if (linksArray != null)
                {
                    links = linksArray.Where(l => !l.TimeUninstall.HasValue).ToArray();
                }
                return true;
            }
            return false;
        }
    }
}
