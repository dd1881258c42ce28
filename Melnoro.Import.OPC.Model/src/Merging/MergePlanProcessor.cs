/*
 * Applies a built MergePlan to the live OPC server through an OPCRuntime created for each apply.
 * When the plan's Level is UnsafeChanges, the server's drivers are stopped first and started again
 * in a finally block. ImportObject walks the plan tree depth-first: each object is deleted, added
 * or has its properties updated according to its Action, and for objects not being removed,
 * children marked Remove go before the others. Failures of single objects or properties are
 * reported to the IListener and make the result false without stopping the walk, while
 * cancellation is checked before each object. Numeric object ids are cached by item id for the
 * processor's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;
using OPCServerEx;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Properties;

namespace Melnoro.Import.OPC.Model.Merging
{
    public class MergePlanProcessor
    {
        /// <summary>
        /// Receives stage text, progress counts and error messages; OnError gets a null exception
        /// when the server returned an error string or code rather than throwing.
        /// </summary>
        public interface IListener
        {
            void OnStateChanged(string state);

            void OnProgressChanged(int objectsProcessed, int objectsCount);

            void OnError(string message, Exception e);
        }

        private readonly CancellationToken _cancellation;
        private readonly IListener _progressListener;
        private readonly Logger _logger;
        /// <summary>
        /// Maps a full item id to the server's numeric object id; entries are added on the first
        /// successful lookup and never removed.
        /// </summary>
        private readonly Dictionary<string, int> _itemIdCache; 

        /// <summary>
        /// _objectsCount is computed once per ApplyPlan before the walk; _objectsProcessed is reset
        /// to zero then and increases by one per object visited.
        /// </summary>
        private int _objectsCount;
        private int _objectsProcessed;

        public MergePlanProcessor(CancellationToken cancellation, IListener progressListener)
        {
            if (progressListener == null)
                throw new ArgumentNullException("progressListener");

            _cancellation = cancellation;
            _progressListener = progressListener;
            _logger = LogManager.GetCurrentClassLogger();
            _itemIdCache = new Dictionary<string, int>();
        }

        /// <summary>
        /// Returns true without touching the server for a null plan or a plan with no tree.
        /// Otherwise it returns true only if every object was applied, no cancellation was seen and
        /// the drivers restarted.
        /// </summary>
        public bool ApplyPlan(MergePlan fullPlan, string channelItemId)
        {
            if (fullPlan == null || fullPlan.Plan == null)
                return true;

            var plan = fullPlan.Plan;
            try
            {
                // The server's COM class by its CLSID, or the type that the OpcRuntimeType setting names.
                var type = string.IsNullOrEmpty(Settings.Default.OpcRuntimeType) ? Type.GetTypeFromCLSID(new Guid("125FADFA-357D-4DFD-9DEE-DB7C0B75F591")) : Type.GetType(Settings.Default.OpcRuntimeType, true);
                var opcRuntime = (OPCRuntime)Activator.CreateInstance(type);

                // остановить драйвера для независимого импорта
                if (fullPlan.Level == ChangesLevel.UnsafeChanges)
                {
                    _progressListener.OnStateChanged(Resources.StoppingOpcDrivers);
                    // If StopServer itself throws, the inner try is never entered and no restart
                    // is attempted; otherwise the inner finally restarts the drivers whether the
                    // walk succeeds, fails or is cancelled.
                    opcRuntime.StopServer(string.Empty, string.Empty);
                }

                try
                {
                    _objectsProcessed = 0;

                    _progressListener.OnStateChanged(Resources.CountingObjects);
                    // Counting also checks cancellation, so a cancellation here returns before any
                    // change is made, still passing through the finally block.
                    _objectsCount = CountObject(plan);

                    if (_cancellation.IsCancellationRequested)
                        return false;

                    // здесь как раз и происходит основной мердж
                    bool success = ImportObject(opcRuntime, plan, channelItemId);

                    _progressListener.OnStateChanged(success ? Resources.ImportCompleted : Resources.ImportCompletedWithErrors);
                    return success;
                }
                finally
                {
                    // вернуть драйвера
                    int errorCode = 0;
                    if (fullPlan.Level == ChangesLevel.UnsafeChanges)
                    {
                        _progressListener.OnStateChanged(Resources.StartingOpcDrivers);
                        opcRuntime.StartServer(out errorCode);
                    }

                    // Only a COM object has a reference to release (not the type of the OpcRuntimeType setting).
                    if (Marshal.IsComObject(opcRuntime))
                        Marshal.FinalReleaseComObject(opcRuntime);

                    // Drivers the server could not start again fail the import (reported below with the server's code).
                    if (errorCode != 0)
                        throw new COMException(Resources.StartingOpcDrivers, errorCode);
                }
            }
            catch (Exception e)
            {
                // Any exception, including the restart failure thrown from the finally block, is
                // reported as stopped plus its message, and the result is false even if the walk
                // itself succeeded.
                _progressListener.OnStateChanged(Resources.ImportStopped);
                _progressListener.OnError(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Returns false if this object or any descendant failed, or if cancellation was seen; the
        /// children of a removed object are not visited.
        /// </summary>
        private bool ImportObject(OPCRuntime opcRuntime, OpcObject obj, string channelItemId)
        {
            // сначала проверяем запрос на отмену операции
            if (_cancellation.IsCancellationRequested)
                return false;

            var importFailed = false;
            // The full item id joins the channel id and the object's ItemId with a dot, e.g.
            // channel A and object B.C give A.B.C.
            var itemId = string.Format("{0}.{1}", channelItemId, obj.ItemId);
            _progressListener.OnStateChanged(string.Format(Resources.ObjectProcessing, itemId));

            switch (obj.Action)
            {
                case ImportAction.Remove:
                    importFailed |= !RemoveObject(opcRuntime, itemId);
                    break;

                case ImportAction.Add:
                    importFailed |= !AddObject(opcRuntime, obj, itemId);
                    break;
                
                // Objects with Action None still go through ImportProperties, because their
                // properties can carry Add, Replace or Remove actions of their own.
                case ImportAction.None:
                case ImportAction.Replace:
                    importFailed |= !ImportProperties(opcRuntime, obj, itemId);
                    break;
            }
            
            // Counted after the object's own action and before its children; an object skipped for
            // cancellation is not counted.
            _objectsProcessed++;
            _progressListener.OnProgressChanged(_objectsProcessed, _objectsCount);

            if (obj.Action != ImportAction.Remove)
            {
                // сначала идут на удаление
                foreach (OpcObject child in obj.Children.Where(c => c.Action == ImportAction.Remove))
                {
                    importFailed |= !ImportObject(opcRuntime, child, channelItemId);
                }

                // обрабатываем остальные объекты кроме тех, которые должны будут удаляться
                foreach (OpcObject child in obj.Children.Where(c => c.Action != ImportAction.Remove))
                {
                    importFailed |= !ImportObject(opcRuntime, child, channelItemId);
                }
            }

            return !importFailed;
        }

        /// <summary>
        /// Applies the object's property actions to the server object found by GetId in three
        /// steps: add the properties marked Add, set the values of those marked Replace, then
        /// delete those marked Remove. A non-empty error string or a non-zero per-property code
        /// marks failure but lets the later steps run; an exception, such as a failed id lookup,
        /// skips the remaining steps and returns false.
        /// </summary>
        private bool ImportProperties(OPCRuntime opcRuntime, OpcObject obj, string itemId)
        {
            try
            {
                var importFailed = false;

                // все свойства кроме тех, которые для добавления надо выделить 2 блока
                // 1 у которых меняется нужно менять значение - будут сделаны в конце
                // 2 у которых меняется тип и входит в атрибуты - сделаем сейчас
                int[] propsDicIds;
                object[] propsValues;
                PreparePropertiesForAdd(obj, out propsDicIds, out propsValues);
                // Throws when the server reports an error for this item id; the catch below
                // reports it.
                int objectId = GetId(opcRuntime, itemId);

                string sError;

                if (propsDicIds.Length != 0)
                {
                    object ppErrors;
                    opcRuntime.AddProperties(objectId, propsDicIds.Length, propsDicIds, propsValues, out ppErrors, out sError);
                    if (!string.IsNullOrEmpty(sError))
                    {
                        _progressListener.OnError(sError, null);
                        importFailed = true;
                    }
                }

                // меняем значения некоторых свойств
                PreparePropertiesForChange(obj, out propsDicIds, out propsValues);
                if (propsDicIds.Length != 0)
                {
                    // Called for one object: aObjIds holds its id and aDicIds the number of
                    // properties being set, e.g. two Replace properties give aDicIds = {2} with
                    // two entries each in propsDicIds and propsValues.
                    var aObjIds = new[] { objectId };
                    var aDicIds = new[] { propsDicIds.Length };

                    object pParamerrors;
                    opcRuntime.SetPropertiesValueEx(1, aObjIds, aDicIds, propsDicIds, propsValues, out pParamerrors, out sError);
                    if (!string.IsNullOrEmpty(sError))
                    {
                        importFailed = true;
                        _progressListener.OnError(sError, null);
                    }

                    // Read as one code per entry of propsDicIds; a non-zero code at index i is
                    // reported under the name of the property whose ID equals propsDicIds[i].
                    int[] errorCodes = (int[]) pParamerrors;
                    for (int i = 0; i < errorCodes.Length; i++)
                    {
                        if (errorCodes[i] != 0)
                        {
                            importFailed = true;

                            var property = obj.Properties.First(p => p.Definition.ID == propsDicIds[i]);
                            var message = string.Format(Resources.PropertyChangeFail, obj.ItemId, property.Definition.Name);
                            
                            _progressListener.OnError(message, null);

                            if (_logger.IsErrorEnabled)
                                _logger.Error(message);
                        }
                    }
                }

                // некоторые свойства могут исчезнуть
                foreach (OpcProperty property in obj.Properties.Where(p => p.Action == ImportAction.Remove))
                {
                    opcRuntime.DelProperty(string.Format("{0}.{1}", itemId, property.Definition.Name));
                }

                return !importFailed;
            }
            catch (Exception exception)
            {
                var message = string.Format(Resources.ObjectAddFail, itemId);
 
                _progressListener.OnError(message, exception);
                if (_logger.IsErrorEnabled)
                    _logger.Error(exception, message);
                
                return false;
            }
        }

        /// <summary>
        /// Checks the cache first; on a miss, asks the server for this single item id. A non-zero
        /// error code throws and caches nothing, so a later call asks the server again.
        /// </summary>
        private int GetId(OPCRuntime opcRuntime, string itemId)
        {
            int result;
            if (_itemIdCache.TryGetValue(itemId, out result))
                return result;

            var ids = new[] { itemId };
            object outAddrIds, outGetErrors;
            string error;
            opcRuntime.GetIDsByItemID(ids.Length, ids, out outAddrIds, out outGetErrors, out error);
            if (((int[])outGetErrors)[0] != 0)
                throw new InvalidOperationException(string.Format(Resources.ObjectGetIdFail, itemId));

            result = ((int[])outAddrIds)[0];
            _itemIdCache[itemId] = result;
            return result;
        }

        /// <summary>
        /// Ids and values come from the same array in the same order, so index i of both refers to
        /// the same property, which the error-code loop in ImportProperties depends on.
        /// </summary>
        private void PreparePropertiesForChange(OpcObject obj, out int[] propsDicIds, out object[] propsValues)
        {
            var properties = obj.Properties.Where(p => p.Action == ImportAction.Replace).ToArray();

            propsDicIds = properties.Select(p => p.Definition.ID).ToArray();
            propsValues = properties.Select(p => p.Value).ToArray();
        }

        /// <summary>
        /// The parent is the item id up to its last dot, e.g. A.B.C gives A.B, and its server id
        /// comes from GetId; an item id without a dot gives an empty parent. The server may assign
        /// a number or item id other than the one requested: a changed number is reported through
        /// OnError unless -1 was requested, but does not make the add fail, and an item id other
        /// than the requested one is renamed to obj.Name. Any exception is reported and returns
        /// false.
        /// </summary>
        private bool AddObject(OPCRuntime opcRuntime, OpcObject obj, string itemId)
        {
            try
            {
                // part нормально - это сисетма? - первая часть - часть имени а не объект
                string part = string.Empty;
                var sepPos = itemId.LastIndexOf('.');
                if (sepPos >= 0)
                    part = itemId.Substring(0, sepPos);

                int[] propsDicIds;
                object[] propsValues;
                PreparePropertiesForAdd(obj, out propsDicIds, out propsValues);
                int num = obj.Number;

                string buf;
                int id;
                object ppErrors;
                string prohibIds;

                int systemId = GetId(opcRuntime, part);
                opcRuntime.AddObjectEx3(systemId, (int)obj.Definition.Type, obj.Definition.UserID, obj.Name,
                    propsDicIds.Length, propsDicIds, propsValues, ref num, out id, out buf, out ppErrors, out prohibIds);

                if (num != obj.Number && obj.Number != -1)
                {
                    _progressListener.OnError(string.Format(Resources.ObjectGetChangedNumber, itemId, obj.Number, num), null);
                }

                if (buf != itemId)
                {
                    opcRuntime.RenameObject(buf, obj.Name);
                }

                return true;
            }
            catch (Exception exception)
            {
                var message = string.Format(Resources.ObjectAddFail, itemId);

                _progressListener.OnError(message, exception);
                if (_logger.IsErrorEnabled)
                    _logger.Error(exception, message);
                
                return false;
            }
        }

        private void PreparePropertiesForAdd(OpcObject obj, out int[] propsDicIds, out object[] propsValues)
        {
            var properties = obj.Properties.Where(p => p.Action == ImportAction.Add).ToArray();

            propsDicIds = properties.Select(p => p.Definition.ID).ToArray();
            propsValues = properties.Select(p => p.Value).ToArray();
        }

        private bool RemoveObject(OPCRuntime opcRuntime, string itemId)
        {
            try
            {
                opcRuntime.DelObject(itemId);
                return true;
            }
            catch (Exception exception)
            {
                var message = string.Format(Resources.ObjectRemoveFail, itemId);

                _progressListener.OnError(message, exception);
                if (_logger.IsErrorEnabled)
                    _logger.Error(exception, message);

                return false;
            }
        }

        private int CountObject(OpcObject plan)
        {
            if (_cancellation.IsCancellationRequested)
                return 0;

            // Counts this object plus all descendants, e.g. a root with two children, one of which
            // has three children, gives 1 + 1 + (1 + 3) = 6; a cancellation seen partway makes the
            // remaining subtrees count 0.
            return 1 + plan.Children.Sum(child => CountObject(child));
        }
    }
}
