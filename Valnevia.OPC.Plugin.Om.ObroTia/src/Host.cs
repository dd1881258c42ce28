/*
 * Host bridges a tree of objects and properties to the native driver exposed by ValneviaDrvImport
 * and turns the driver's callbacks into .NET events. SetSpace must be called first: it groups the
 * flat descriptor arrays into an ObjectHandler/PropertyHandler tree, fills the id maps, opens the
 * driver and creates every object in it parent-first. After that, Run registers the lookup
 * handlers and the data callback, Prepare registers properties in a polling group, and
 * SetProperties writes values. Incoming data callbacks are raised as PropertyCallbackRecieved.
 * Stop coordinates with a running callback through _stop, _canProcessCallback and _canStop before
 * detaching and closing the driver.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Valnevia.OPC.Core;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;
using NLog;
using Thread.Utils;
using Valnevia.Interop.Utils;
using ObjectType = OPCBase.ObjectType;
using PropertyType = OPCBase.PropertyType;
using System.Threading;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
    public class Host
    {

        /// <summary>
        /// Serializes Run, Prepare, Stop and the driver-loading part of SetSpace; SetProperties,
        /// SetDicProperties and the driver callbacks do not take it.
        /// </summary>
        private readonly object _guard;
        /// <summary>
        /// Set by StopCallback and Stop, checked twice by DataCallback, and only set to false in
        /// the constructor.
        /// </summary>
        private bool _stop;
        /// <summary>
        /// Maps property type id to property name; GetObjectHandleByIDString uses it to match a
        /// path segment to a property of the current object.
        /// </summary>
        private Dictionary<int, string> _dicProperties;
        private Logger _logger;

        /// <summary>
        /// Tree root built from the first descriptor whose ParentId is -1; it is never created in
        /// the driver, and its direct children are created with owner handle 0.
        /// </summary>
        private ObjectHandler _root;

        //Карта объектов
        private Dictionary<int, ObjectHandler> _objectsMap;

        //Карта свойств
        private Dictionary<int, PropertyHandler> _propertiesMap;

        // Делегаты

        private DataCallback _dataCallbackDelegate;
        /// <summary>
        /// Each delegate passed to the driver is held in a field, so the same instance stays
        /// reachable for as long as the Host lives instead of being a temporary that the garbage
        /// collector could reclaim.
        /// </summary>
        private GetObjectHandleByIDString _getObjectHandleByIDStringDelegate;
        private GetRealObjectHandleForRef _getRealObjectHandleForRefDelegate;
        private ObjectDataHandler _objectDataHandlerDelegate;
        private SelfDiagnosticEvent _diagnosticEventDelegate;
        /// <summary>
        /// Source and sink for the raw object data that the driver reads and writes through
        /// ObjectDataHandler.
        /// </summary>
        private readonly IHostUtils _utils;

        // Не дает завершить работу Стоп до окончания
        // работы функции, которая проверяет _stop
        private ManualResetEvent _canStop;

        // Не дает оработать колллбэку, если в текущий момент
        // выполняется стоп
        private ManualResetEvent _canProcessCallback;

        // Id для хоста дисп в ValneviaDrv
        private int _idHost;

        /// <summary>
        /// Both events start signaled, so Stop does not block and callbacks run normally until a
        /// stop begins; _idHost stays 0 until SetSpace assigns it.
        /// </summary>
        public Host(IHostUtils utils)
        {
            _guard = new object();
            _utils = utils;

            //делегаты
            _dataCallbackDelegate = DataCallback;
            _getObjectHandleByIDStringDelegate = GetObjectHandleByIDString;
            _getRealObjectHandleForRefDelegate = GetRealObjectHandleForRef;
            _diagnosticEventDelegate = DiagnosticEventHandler;
            _objectDataHandlerDelegate = ObjectDataHandler;
            _dicProperties = new Dictionary<int, string>();
            _stop = false;
            _canStop = new ManualResetEvent(true);
            _canProcessCallback = new ManualResetEvent(true);

            _logger = MyLogger.Get();
        }

        /// <summary>
        /// The path-lookup and reference-lookup handlers are registered before Start, and the data
        /// callback only after Start returns.
        /// </summary>
        public void Run()
        {
            lock (_guard)
            {
                _logger.Trace("{0}: Запуск!!!", _idHost);
                ValneviaDrvImport.SetGetObjectHandle(_getObjectHandleByIDStringDelegate);
                ValneviaDrvImport.SetGetObjectHandleForRef(_getRealObjectHandleForRefDelegate);
                // Any exception from registering the diagnostics handler is swallowed, and in that
                // case DiagnosticEventRecieved is never raised.
                try
                {
                    // Для версий dll > 4.2.7.2
                    ValneviaDrvImport.SetSelfDiagnosticEventHandler(_diagnosticEventDelegate, 60);
                }
                catch
                {
                }
                
                ValneviaDrvImport.Start();
                ValneviaDrvImport.SetCallback(_dataCallbackDelegate);
            }
        }

        /// <summary>
        /// Each id found in _propertiesMap is marshalled as a PropertyParam into its own unmanaged
        /// buffer, and a PrepareParam pointing at that buffer and at the owner object handle is
        /// added; ids not in the map are skipped. The buffers are freed in the finally, so the
        /// pointers are valid only until PrepareGroup returns.
        /// </summary>
        public void Prepare(int[] properties)
        {
            lock (_guard)
            {
                _logger.Trace("{0}: Prepare() count={1}", _idHost, properties.Length);
                // An empty array returns at once; a null array throws at Length before anything is
                // done.
                if (properties.Length == 0)
                {
                    return;
                }

                var bufs = new List<SmartBuffer>();
                var prepareParams = new List<PrepareParam>();
                try
                {
                    foreach (var id in properties)
                    {
                        // A buffer is allocated before the lookup, so unknown ids also get one; it
                        // is still tracked in bufs and freed with the rest.
                        var buf = new SmartBuffer(typeof (PropertyParam));
                        bufs.Add(buf);

                        PropertyHandler prop;
                        if (_propertiesMap.TryGetValue(id, out prop))
                        {
                            // The buffer is freshly allocated, so fDeleteOld is false and there is
                            // no old content to release.
                            Marshal.StructureToPtr(new PropertyParam
                            {
                                m_Handle = prop.desc.Id,
                                m_PropertyID = prop.desc.TypeId,
                                m_Value = prop.desc.Value,
                                m_Quality = prop.desc.Quality,
                                m_TimeStamp = prop.desc.Timestamp.ToOADate(),
                                m_Season = (short) prop.desc.Season,
                                m_Updated = (short)(prop.desc.Updated ? 1 : 0)
                            }, buf.Ptr, false);

                            prepareParams.Add(new PrepareParam
                            {
                                CurrGroup = true,
                                hObject = prop.desc.OwnerId,
                                pProperty = buf.Ptr,
                                Rate = 20
                            });
                        }
                    }

                    // When no id matched there is nothing to send; the finally still frees every
                    // buffer allocated above.
                    if (prepareParams.Count == 0)
                    {
                        return;
                    }
                    // Passed by ref to the driver; the value it holds after the call is not used
                    // here.
                    var rate = 20; // 20ms
                    var sw = Stopwatch.StartNew();
                    _logger.Trace("{0}: Подготовка групп в ValneviaDrv, свойств {1}...", _idHost, prepareParams.Count);
                    PrepareGroup(ref rate, prepareParams);
                    _logger.Trace("{0}: Out Подготовка групп в ValneviaDrv за {1} ms", _idHost, sw.ElapsedMilliseconds.ToString());
                }
                finally
                {
                    foreach (var buf in bufs) buf.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns one code per input, in input order: 1 when the property or its owner is unknown,
        /// otherwise the SetDataEx result. For example, with three inputs where the second id is
        /// unknown, the result is [r1, 1, r3]. The input is enumerated twice, once by Count and
        /// once by foreach.
        /// </summary>
        public int[] SetProperties(IEnumerable<SetPropertyData> properties)
        {
            int[] ret = Enumerable.Repeat(-1, properties.Count()).ToArray();
            int i = 0;
            foreach (var propertyData in properties)
            {
                PropertyHandler prop;
                
                if (!_propertiesMap.TryGetValue(propertyData.Id, out prop))
                {
                    ret[i++] = 1;
                    continue;
                }

                ObjectHandler o;
                if (!_objectsMap.TryGetValue(prop.desc.OwnerId, out o))
                {
                    ret[i++] = 1;
                    continue;
                }

                // A local copy is passed by ref; anything the driver writes back into it is
                // discarded.
                var val = propertyData.Value;

                try
                {
                    // The index is evaluated, and i incremented, before SetDataEx runs, so when
                    // the call throws that slot keeps its initial -1 and later results stay
                    // aligned.
                    ret[i++] = ValneviaDrvImport.SetDataEx((short)o.Descriptor.ObjectType, o.Descriptor.Id,
                        prop.desc.TypeId, ref val, propertyData.Timestamp, propertyData.Quality);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Сбой при записи в ValneviaDrv.dll PropId={0}", prop.desc.TypeId);
                }
            }
            return ret;
        }

        /// <summary>
        /// Only raises the flag: later DataCallback calls return 1 without raising events, but the
        /// driver stays open and the callback stays registered.
        /// </summary>
        public void StopCallback()
        {
            _stop = true;
        }

        /// <summary>
        /// The order matters: the flag is raised, _canProcessCallback is reset so new callbacks
        /// wait before raising, and WaitOne on _canStop lets a callback already raising its event
        /// finish. Only then is the driver detached and closed under the lock. The finally releases
        /// any waiting callbacks, which then see _stop and return 1.
        /// </summary>
        public void Stop()
        {
            _stop = true;
            _canProcessCallback.Reset();
            _canStop.WaitOne();
            try
            {
                lock (_guard)
                {
                    _logger.Trace("{0}: Остановка драйверов...", _idHost);
                    try
                    {
                        // The callback is cleared before Close, so the driver has no managed
                        // callback left while it shuts down.
                        ValneviaDrvImport.SetCallback(null);
                        ValneviaDrvImport.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.Trace("{0}: Исключение при остановке драйверов: {1}", _idHost, ex.Message);
                    }
                    _logger.Trace("{0}: Драйверы остановлены", _idHost);
                }
            }
            finally
            {
                _canProcessCallback.Set();
            }
        }

        /// <summary>
        /// Picks the smallest Number among descriptors with ObjectType 0; for example, numbers 5
        /// and 3 give 3, and no such descriptor gives 0.
        /// </summary>
        private int GetIdForValneviaDrv(ObjectDescriptor[] objects)
        {
            var dic = objects.Where(o => o.ObjectType == 0).OrderBy(o => o.Number);
            if (!dic.Any()) // по какой-либо ошибке или проблемной ситуации  даже сам объект диспетчера не найден
                return 0;
            return dic.First().Number;
        }

        // Полная инициализация хоста драйвера ValneviaDrv
        // Принимает кол-во объектов диспетчера для идентификации хоста
        // Отсылаемые объекты базы группируются по родителю
        public int[] SetSpace(ObjectDescriptor[] objects,       // перечень объектов
                              PropertyDescriptor[] properties,  // перичень свойств
                              DateTime startTime,               // время запуска (для корректного определения папок с логами)
                                                                // пользовательские формулы для объектов и свойств
                              int idHost = 0,
                              bool formulasInHost = true
             )
        {
            // At least one descriptor must have ParentId -1, otherwise objs[-1] throws
            // KeyNotFoundException before the driver is opened. Only the first of those becomes
            // the root, so any other ParentId -1 descriptors and their subtrees are left out of
            // the tree.
            _idHost = idHost;
            // группировка объектов по родителю
            var objs = objects.GroupBy(o => o.ParentId).ToDictionary(g => g.Key, g => g.ToArray());
            var rootIds = objs[-1];
            //  Создаем корневой объект (он не будет обрабатывать свойства) 
            _root = new ObjectHandler(null, rootIds.First());

            var props = properties.GroupBy(p => p.OwnerId).ToDictionary(g => g.Key, g => g.ToArray());

            // Both maps are recreated on every call, replacing anything built by an earlier
            // SetSpace; the root is added so lookups by its id succeed.
            _objectsMap = new Dictionary<int, ObjectHandler>();
            _propertiesMap = new Dictionary<int, PropertyHandler>();

            var curObject = _root; // начальный объект
            _objectsMap.Add(curObject.Descriptor.Id, curObject);

            Stopwatch sw;

            var notCreated =  new List<int>();

            lock (_guard) //  без проверки на _stop
            {
                var idm = GetIdForValneviaDrv(objects); // Id для отлаживаемого объекта (диспетчера)
                // The folder name comes from startTime with dots in the time part, so it contains
                // no colons.
                var debugPath = System.IO.Path.Combine(Interfaces.Utilities.GetValneviaDrvLogsPath(), "DebugValneviaDrv",
                    startTime.ToString("yyyy-MM-dd HH.mm.ss"));
                _logger.Info("{0}: Id для хоста = {1}, папка отладки = {2}", idHost, idm, debugPath);
                // A failure to open the driver is only logged; the handler registration and the
                // tree loading below still run.
                try
                {
                    ValneviaDrvImport.OpenEx1(debugPath, idm, formulasInHost);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "{0}: Ошибка при открытии драйвера OpenEx1(): ", idHost);
                }

                ValneviaDrvImport.SetObjectDataHandler(_objectDataHandlerDelegate);
                _logger.Trace("{0}: Open & SetObjectDataHandler - OK", idHost);

                sw = Stopwatch.StartNew();
                try
                {
                    // If building throws, the tree is left partly built, and that partial tree is
                    // still loaded into the driver below.
                    AddChilds(curObject, objs, props);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "{0}: Ошибка при построении адресного пространства: ", idHost);
                }
                _logger.Info("{0}: Закончено построение адресного пространства - {1} ms", idHost, sw.ElapsedMilliseconds.ToString());
                
                sw = Stopwatch.StartNew();

                try
                {
                    // Objects that fail to be created, together with all their descendants, are
                    // collected in notCreated.
                    LoadChildsToValneviaDrv(_root, notCreated);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "{0}: Ошибка при загрузке АП в ValneviaDrv: ", idHost);
                    NLog.LogManager.Flush();
                }
            }

            // sw is assigned inside the lock on every path, so the elapsed time measured here
            // covers only the driver loading.
            _logger.Info("{0}: Закончена загрузка адресного пространства в ValneviaDrv - {1} ms", idHost, sw.ElapsedMilliseconds.ToString());
            return notCreated.ToArray();
        }

        /// <summary>
        /// Clears first, so the result reflects only the latest array; if an id appears twice, the
        /// later name wins.
        /// </summary>
        public void SetDicProperties(DicProperty[] properties)
        {
            _dicProperties.Clear();
            for (var i = 0; i < properties.Length; ++i)
                _dicProperties[properties[i].id] = properties[i].name;
        }

        /// <summary>
        /// These events are raised on the driver's callback threads, not on the caller's thread.
        /// </summary>
        public event EventHandler<ObjectCallbackEventArgs> ObjectCallbackRecieved;

        public event EventHandler<PropertyCallbackEventArgs> PropertyCallbackRecieved;

        public event EventHandler<DiagnosticEventArgs> DiagnosticEventRecieved;

        #region boolean Method(int, int, ... ) - импорт из библиотеки


        #region Add object & property 

        /// <summary>
        /// Создание объекта в БП
        /// </summary>
        /// <remarks>
        /// После создания объект находится в состоянии OM_OBJ_STATE_INIT (неинициалтзированный)
        /// Для окончательного создания необходимо провести фазу синхронизации с просроченными вычислениями (PrepareLates)
        /// (сделать свойства просроченными)
        /// и инициалтзации объектов-атрибутов (InitObjectAttrubites).
        /// hObjOwner - ссылка на родительский объект
        /// hObjRef, pObjParam - ссылка на xcъект и его параметры соотвественно
        /// nProperties, pProperties - кол-во свойств и массив дескрипторов соотвественно
        /// </remarks>
        private bool CreateObject(int hown, int h, ObjectParam obj, string name, List<PropertyParam> props)
        {
            bool res;

            // Each PropertyParam gets its own buffer, and propsbuf holds an array of pointers to
            // them, with pointer i at byte offset i * IntPtr.Size. For example, three properties
            // in a 64-bit process give a 24-byte array with pointers at offsets 0, 8 and 16. The
            // call counts as a success only when CreateObjectEx returns 0.
            using (var buf = new SmartBuffer(typeof(ObjectParam)))
            {
                Marshal.StructureToPtr(obj, buf.Ptr, false);
                using (var propsbuf = new SmartBuffer(props.Count * Marshal.SizeOf(typeof(IntPtr))))
                {
                    var offset = 0;
                    var propBufs = new List<SmartBuffer>();
                    foreach (var pp in props)
                    {
                        var b = new SmartBuffer(typeof(PropertyParam));
                        propBufs.Add(b);
                        Marshal.StructureToPtr(pp, b.Ptr, false);
                        Marshal.WriteIntPtr(propsbuf.Ptr + (offset * Marshal.SizeOf(typeof(IntPtr))), b.Ptr);
                        ++offset;
                    }
                    res = (ValneviaDrvImport.CreateObjectEx(hown, h, buf.Ptr, props.Count, propsbuf.Ptr, name) == 0);
                    foreach (var pb in propBufs) pb.Dispose();
                }
            }

            return res;
        }

        #endregion

        #endregion

        #region PrepareGroup(ref int,PARAM_PREPARE_GROUP[])

        /// <summary>
        /// Добавление свойство в группу для синхронных запросов  
        /// </summary>
        private void PrepareGroup(ref int rate, List<PrepareParam> pparam)
        {
            // The list is copied to an array for the native call; rate is passed by ref.
            ValneviaDrvImport.PrepareGroup(ref rate, pparam.Count, pparam.ToArray());
        }
        #endregion



        #region DataCallback

        /// <summary>
        /// Колбэк
        /// </summary>
        /// <param name="count"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private int DataCallback(int count, IntPtr data)
        {
            // Checked first, so after StopCallback or Stop the data pointer is not read at all.
            if (_stop)
                return 1;

            // data points to an array of count pointers, each pointing to one CallbackData
            // structure.
            var ptrs = new IntPtr[count];
            Marshal.Copy(data, ptrs, 0, count);

            // With no subscriber the callback returns 0 without reading the structures.
            if (PropertyCallbackRecieved == null) return 0;

            var pcds = new PropertyCallback[count];
            var ocds = new ObjectCallback[count];

            for (var i = 0; i < count; ++i)
            {
                var cbData =
                    (CallbackData)Marshal.PtrToStructure(ptrs[i], typeof(CallbackData));
                switch (cbData.type)
                {
                    // Object entries get Id -1 in the property array so subscribers can tell them
                    // apart from property entries; any other type leaves both entries at their
                    // default values.
                    case CallbackType.ctObject:
                        ocds[i].Flags = cbData.flags;
                        pcds[i].Flags = 0;
                        pcds[i].Id = -1;
                        break;
                    case CallbackType.ctProperty:
                        ocds[i].Flags = 0;
                        ocds[i].Id = -1;
                        pcds[i].Flags = cbData.flags;
                        pcds[i].Id = cbData.propertyParam.m_Handle;
                        pcds[i].Quality = cbData.propertyParam.m_Quality;
                        // Reverses the ToOADate conversion used when properties are sent to the
                        // driver.
                        pcds[i].Timestamp = DateTime.FromOADate(cbData.propertyParam.m_TimeStamp);
                        pcds[i].Season = cbData.propertyParam.m_Season;
                        pcds[i].Updated = (cbData.propertyParam.m_Updated != 0);
                        pcds[i].Value = cbData.propertyParam.m_Value;
                        break;
                }
            }

            // _canStop is reset after the wait on _canProcessCallback, so a Stop that has reset
            // _canProcessCallback is not kept waiting by a callback held here; a Stop arriving
            // after the reset blocks in WaitOne until the event is raised or skipped and _canStop
            // is set again.
            _canProcessCallback.WaitOne();
            _canStop.Reset();
            try
            {
                // Checked again because Stop may have started while this thread waited on
                // _canProcessCallback; in that case the event is not raised.
                if (_stop)
                {
                    return 1;
                }

                // The event is raised while _canStop is reset, so Stop waits until every handler
                // has returned.
                new PropertyCallbackEventArgs(pcds).Raise(this, ref PropertyCallbackRecieved);
            }
            finally
            {
                _canStop.Set();
            }
            return 0;

        }

        #endregion

        #region GetObjectHandleByIDString

        /// <summary>
        /// Splits the path on '.' and walks down from _root. Each segment is tried first as a child
        /// of the current object and otherwise as a property name, with prop cleared on every step
        /// into a child. A segment matching neither leaves the current object unchanged. For
        /// example, "A.B.Speed", where A and B are objects and Speed is a property of B, gives hObj
        /// = B's id and propID = Speed's TypeId.
        /// </summary>
        private int GetObjectHandleByIDString(string idStr, out int hObj, out int propID)
        {
            hObj = 0;
            propID = 0;
            // An empty string yields one empty segment, which is then looked up like any other.
            var ids = idStr.Split('.');
            var curObject = _root;
            PropertyHandler prop = null;
            var i = 0;
            for (; i < ids.Length; ++i)
            {
                var o = curObject.FindChild(ids[i]);
                if (o != null)
                {
                    curObject = o;
                    prop = null;
                }
                else if (_dicProperties != null)
                {
                    prop = curObject.FindProperty(ids[i], _dicProperties);
                }
            }
            if (i != ids.Length || curObject == null)
            {
                _logger.Trace("{0}: Запрос объекта по полному пути {1} - ничего не нашел", _idHost, idStr);
                return 1;
            }
            hObj = curObject.Descriptor.Id;
            if (prop != null)
                propID = prop.desc.TypeId;
            _logger.Trace("{0}: Запрос объекта по полному пути {1} - hobj={2}, propId={3}", _idHost, idStr, hObj.ToString(), propID.ToString());
            return 0;
        }

        #endregion

        #region ObjectDataHandler

        /// <summary>
        /// On write, the incoming data must be a byte array, which is passed to _utils. On read,
        /// the array from _utils replaces data. Any exception, including a failed cast, is logged
        /// and reported as 1.
        /// </summary>
        private int ObjectDataHandler(int id, bool isWrite, ref object data)
        {
            _logger.Trace("{0}: In ObjectDataRWHandler() isWrite={1}...", _idHost, isWrite.ToString());
            var ret = 0;
            try
            {
                if (isWrite)
                {
                    var rdData = (byte[])data;
                    ret = _utils.WriteObjectData(id, rdData);
                }
                else
                {
                    byte[] r;
                    ret = _utils.ReadObjectData(id, out r);
                    data = r;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("{0}: Исключение в ObjectDataRWHandler: ", _idHost));
                ret = 1;
            }

            _logger.Trace("{0}: ObjectDataRWHandler() return {1}", _idHost, ret.ToString());
            return ret;
        }


        #endregion

        #region GetRealObjectHandleForRef

        private int GetRealObjectHandleForRef(int hRefObj, out int hRealObj)
        {
            ObjectHandler o;
            if (_objectsMap.TryGetValue(hRefObj, out o))
            {
                // Non-positive RealId values map to 0; for example, RealId -1 returns hRealObj 0
                // with result 0. An unknown handle returns 1.
                hRealObj = o.Descriptor.RealId > 0 ? o.Descriptor.RealId : 0;
                _logger.Trace("{0}: Запрос реального объекта по ссылке {1} = {2}", _idHost, o.GetFullName(), hRealObj);
                return 0;
            }
            hRealObj = 0;
            return 1;
        }

        #endregion GetRealObjectHandleForRef

        #region DiagnosticEventHandler

        private int DiagnosticEventHandler(IntPtr data)
        {
            // The structure is copied out of native memory before the event is raised; the handler
            // returns 0 whatever the subscribers do.
            var diagnosticData = (SelfDiagnosticData)Marshal.PtrToStructure(data, typeof(SelfDiagnosticData));
            _logger.Trace("{0}: Получен DiagnosticEvent: {1}", _idHost, diagnosticData);
            RaiseDiagnosticEvent(diagnosticData);
            return 0;
        }

#endregion

        #region Utils

        private void RaiseDiagnosticEvent(SelfDiagnosticData data)
        {
            new DiagnosticEventArgs(data).Raise(this, ref DiagnosticEventRecieved);
        }

        //Обавляет детей объекту
        private bool AddChilds(ObjectHandler obj, Dictionary<int, ObjectDescriptor[]> dic, Dictionary<int, PropertyDescriptor[]> dicProps)
        {

            // Depth-first: each child gets its properties and is attached to its parent and
            // registered in the map before its own children are built, so recursion depth follows
            // tree depth. The method returns true on every path.
            ObjectDescriptor[] childs;
            if (!dic.TryGetValue(obj.Descriptor.Id, out childs))
            {
                return true;
            }
            //создаем всех детей
            foreach (var d in childs)
            {
                var o = new ObjectHandler(obj, d);

                //Добавляем атрибуты
                PropertyDescriptor[] arrProp;
                if (dicProps.TryGetValue(o.Descriptor.Id, out arrProp))
                {
                    foreach (var p in arrProp)
                    {
                        var prop = new PropertyHandler(p);
                        
                        o.AddProperty(prop);
                        
                        try
                        {
                            // Dictionary.Add throws on a duplicate id; the error is logged, the
                            // first property keeps the map entry, and the duplicate stays attached
                            // to its object.
                            _propertiesMap.Add(prop.desc.Id, prop);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "{0}: Исключение при добавлении в _propertiesMap свойства id={1} typeId={2} объекта {3}",
                                            _idHost, prop.desc.Id, prop.desc.TypeId, o.Descriptor.Name);
                        }                      
                    }
                }

                //добавляем ребенка к родителю
                obj.AddChild(o);

                try
                {       
                    // A duplicate object id is logged the same way; the object is still in the
                    // tree and its children are still built.
                    _objectsMap.Add(o.Descriptor.Id, o);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "{0}: Исключение при добавлении в _objectsMap объекта id={1} {2} родитель - {3}",
                                    _idHost, o.Descriptor.Id, o.Descriptor.Name, obj.Descriptor.Name);
                }

                //продолжаем разборку детей нового объекта
                AddChilds(o, dic, dicProps);
            }

            return true;
        }

        //Загружает объекты в ValneviaDrv
        private bool LoadChildsToValneviaDrv(ObjectHandler obj, List<int> notCreated, bool fNotCreated = false)
        {
            // Parents are created before their children. Once an object fails, fNotCreated is true
            // for its whole subtree, so its descendants are added to notCreated without calling
            // the driver. For example, if A fails and has children B and C, notCreated gets A, B
            // and C. The root itself is never loaded.
            foreach (var o in obj.Children)
            {
                if (fNotCreated || !LoadToValneviaDrv(o))
                {
                    notCreated.Add(o.Descriptor.Id);
                    LoadChildsToValneviaDrv(o, notCreated, true);
                    //при неудачном создании никого не создаем - списком обычно мусор
                }
                else
                {
                    LoadChildsToValneviaDrv(o, notCreated);
                }
            }
            return true;
        }

//Создает объект и его свойства
        private bool LoadToValneviaDrv(ObjectHandler obj)
        {
            // Only these descriptor fields reach the driver; the name is passed to CreateObject
            // separately.
            var dopobj = new ObjectParam
            {
                m_Number = obj.Descriptor.Number,
                m_ObjectType = obj.Descriptor.ObjectType,
                m_Type = obj.Descriptor.Type,
                m_Updated = obj.Descriptor.Updated
            };

            var props = new List<PropertyParam>();
            foreach (var p in obj.Properties)
            {
                props.Add(new PropertyParam
                {
                    m_Handle = p.desc.Id,
                    m_PropertyID = p.desc.TypeId,
                    m_Value = p.desc.Value,
                    m_Quality = p.desc.Quality,
                    m_TimeStamp = p.desc.Timestamp.ToOADate(),
                    m_Season = (short)p.desc.Season,
                    m_Updated = (short)(p.desc.Updated ? 1 : 0)
                });
            }

            try
            {
                // Children of the root are created with owner 0 and all others with their parent's
                // id. An exception is logged and reported as false, so the caller skips the
                // object's subtree.
                return CreateObject(obj.Owner == _root ? 0 : obj.Owner.Descriptor.Id, obj.Descriptor.Id, dopobj, obj.Descriptor.Name, props);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "{0}: Ошибка при создании объекта {1}", _idHost, obj.GetFullName());
                return false;
            }
        }

        /// <summary>
        /// The idHost value passed to SetSpace, or 0 before SetSpace is called.
        /// </summary>
        public int HostId
        {
            get { return _idHost; }
        }

#endregion

    }


}
