/*
 * Builds the plan for importing one controller configuration into the OPC server. It exports the
 * controller's current tree from the server through a temporary XML file, loads the target
 * configuration and its CRC from the archive file, and converts that configuration into an
 * OpcObject tree, which OpcTreeMerge processes together with the server tree. ObjectChangeLevel
 * then reads the Action values on the resulting tree to choose a ChangesLevel. The parameterless
 * BuildMergePlan catches every exception, records it in Errors and returns false. StateChanged
 * reports each stage as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Grid;
using OPCBase;
using OPCServerEx;
using Melnoro.ImportExport;
using Melnoro.Import.OPC.Model.Converters;
using Melnoro.Import.OPC.Model.Properties;
using Melnoro.Import.OPC.Model.Client;
using Thread.Utils;
using PropertyType = OPCBase.PropertyType;
using IDictionary = Grid.IDictionary;
using IAddressSpace = Grid.IAddressSpace;
using IObject = OPCBase.IObject;

namespace Melnoro.Import.OPC.Model.Merging
{
    /// <summary>
    /// Carries the text of one plan-building stage to StateChanged subscribers.
    /// </summary>
    public class MergePlanStateChangedEventArgs : EventArgs
    {
        public readonly string StateText;

        public MergePlanStateChangedEventArgs(string stateText)
        {
            StateText = stateText;
        }
    }

    public class MergePlan
    {
        #region members

        /// <summary>
        /// Property types whose replacement alone makes the plan UnsafeChanges, whatever their
        /// access right; ObjectChangeLevel casts each replaced property's Definition.ID to
        /// PropertyType to look it up here.
        /// </summary>
        private static readonly HashSet<PropertyType> UnsafeProperties
            = new HashSet<PropertyType>
              {
                  PropertyType.OPROP_O_115_INTERNAL,
                  PropertyType.OPROP_O_118_Modem_stop_restart,
                  PropertyType.OPROP_O_239_MARV_PAUSE_DEFINITION,
                  PropertyType.OPROP_K_128_FILE_LEVEL,
                  PropertyType.OPROP_O_503_QDS, 
                  PropertyType.OPROP_O_009_IDT_PRIMARY_ADDRESS, 
                  PropertyType.OPROP_O_164_ACPI_TYPE_MCO, 
                  PropertyType.OPROP_O_149_OPC_PRIMARY_ADDRESS,
                  PropertyType.OPROP_O_150_OPC_SECONDARY_ADDRESS,
                  PropertyType.OPROP_O_151_FIRST_IP_PORT,
                  PropertyType.OPROP_O_356_FIRST_IP_PORT_2,
              };

        private readonly NewConfigDescriptor _configDescriptor;
        private readonly List<String> _errorList;

        private readonly IDictionary _dictionary;
        private readonly IAddressSpace _addressSpace;

        /// <summary>
        /// Set together with _opcTree only after OpcTreeMerge has run, so Plan stays null when
        /// building failed earlier; MergePlanProcessor.ApplyPlan treats a null Plan as nothing to
        /// apply.
        /// </summary>
        private OpcObject _plan;
        /// <summary>
        /// Assigned before the merge step, so Crc can be non-null even when BuildMergePlan returns
        /// false.
        /// </summary>
        private byte[] _crc;
        private IObject _opcTree;

        #endregion

        #region constructor

        public MergePlan(NewConfigDescriptor configDescriptor, IDictionary dictionary, IAddressSpace addressSpace)
        {
            _configDescriptor = configDescriptor;
            _dictionary = dictionary;
            _addressSpace = addressSpace;
            _errorList = new List<string>();
        }

        #endregion

        #region public

        /// <summary>
        /// Creates a new OPC runtime, exports the controller's current tree from it, reads the
        /// target configuration, then hands both trees to the two-argument overload.
        /// </summary>
        public bool BuildMergePlan()
        {
            OPCRuntime opcRuntime = null;
            try
            {
                // подключение к OPC серверу
                // The server's COM class by its CLSID, or the type that the OpcRuntimeType setting names.
                Type type = string.IsNullOrEmpty(Settings.Default.OpcRuntimeType) ? Type.GetTypeFromCLSID(new Guid("125FADFA-357D-4DFD-9DEE-DB7C0B75F591")) : Type.GetType(Settings.Default.OpcRuntimeType, true);
                opcRuntime = (OPCRuntime)Activator.CreateInstance(type);

                // временный файл для чтения из OPC сервера
                using (var stream = SaveControllerFromOpcToFile(opcRuntime))
                {
                    NotifyStateChanged(Resources.ControllerFromOpcReading);
                    // Parsed with the plugins dictionary; the using block disposes the in-memory
                    // stream when this block ends.
                    IObject controllerOpc = new OpcXml().Read(stream, _dictionary.PluginsDictionary);

                    NotifyStateChanged(Resources.ControllerConfigReading);
                    byte[] crc;
                    SmallObject controller = ReadConfig(out crc);
                    _crc = crc;

                    // On failure the errors are in Errors and this method returns false.
                    if (!BuildMergePlan(controller, controllerOpc))
                        return false;
                }

                return true;
            }
            catch (AggregateException exception)
            {
                // Only a COM runtime holds a reference to release; a managed type named by the
                // setting is left as is.
                if (opcRuntime != null && Marshal.IsComObject(opcRuntime))
                    Marshal.FinalReleaseComObject(opcRuntime);

                // Each inner exception becomes its own error line instead of the wrapper's one
                // message.
                foreach (var error in exception.InnerExceptions)
                {
                    _errorList.Add(error.Message);
                }

                return false;
            }
            catch (Exception exception)
            {
                if (opcRuntime != null && Marshal.IsComObject(opcRuntime))
                    Marshal.FinalReleaseComObject(opcRuntime);

                _errorList.Add(exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Can be called directly with trees already loaded. A null controller fails inside the try
        /// and is recorded, but a null controllerOpc throws before it.
        /// </summary>
        public bool BuildMergePlan(SmallObject controller, IObject controllerOpc)
        {
            if (controllerOpc == null)
                throw new NullReferenceException("controllerOpc");

            try
            {
                // построение дерева для импорта
                NotifyStateChanged(Resources.ControllerTreeBuilding);

                // The center index is read from the server tree and passed into the conversion of
                // the configuration tree; a negative value aborts the build.
                var centerIndex = GetCenterIndex(controllerOpc);
                OpcObject root = controller.CreateOpcObjectFromSmallObject(centerIndex, _dictionary, _addressSpace);

                NotifyStateChanged(Resources.MergePlanBuilding);
                // Used only for the work its constructor does on root and controllerOpc; the
                // instance is not kept.
                new OpcTreeMerge(_dictionary, root, controllerOpc);

                // план слияния построен
                _plan = root;
                _opcTree = controllerOpc;

                NotifyStateChanged(Resources.MergePlanChangesLevelCalculation);
                // Computed last, on the finished tree, so Level keeps its default value when any
                // earlier step fails.
                Level = CalculateChangesLevel();

                NotifyStateChanged(Resources.MergePlanBuildingCompleted);
            }
            catch (AggregateException aggregate)
            {
                foreach (var error in aggregate.InnerExceptions)
                {
                    _errorList.Add(error.Message);
                }

                return false;
            }
            catch (Exception exception)
            {
                _errorList.Add(exception.Message);
                return false;
            }

            return true;
        }

        public OpcObject Plan
        {
            get { return _plan; }
        }

        public ChangesLevel Level { private set; get; }

        public IObject OpcTree
        {
            get { return _opcTree; }
        }

        public byte[] Crc
        {
            get { return _crc; }
        }

        public IEnumerable<string> Errors
        {
            get { return _errorList; }
        }

        public event EventHandler<MergePlanStateChangedEventArgs> StateChanged;

        #endregion

        #region private implementation

        private IAddressSpace AddressSpace { get { return _addressSpace; } }

        // рассчитать уровень изменения конфигурации
        private ChangesLevel CalculateChangesLevel()
        {
            return ObjectChangeLevel(_plan);
        }

        // расчитать уровень изменений объекта
        private ChangesLevel ObjectChangeLevel(OpcObject @object)
        {
            var childObjectsResult = ChangesLevel.NoChanges;

            // добавление или удаление объекта ведёт к unsafe
            if (@object.Action == ImportAction.Add ||
                @object.Action == ImportAction.Remove)
                return ChangesLevel.UnsafeChanges;

            // проверка свойств объекта плана
            foreach (OpcProperty property in @object.Properties)
            {
                // изменились свойства добавление и удаление - всегда unsafe
                if (property.Action == ImportAction.Add ||
                    property.Action == ImportAction.Remove)
                    return ChangesLevel.UnsafeChanges;

                // проверка каждого свойства
                if (property.Action == ImportAction.Replace)
                {
                    // некоторые свойства могут привести к падению коннектов - такие проверяются отдельно
                    if (UnsafeProperties.Contains((PropertyType)property.Definition.ID))
                        return ChangesLevel.UnsafeChanges;

                    // в случае OpcObjectDefinition.ACCESS_ReadOnly надо стопить ЭЛТК
                    if (!Equals(property.Definition.AccessRight, PropertyAccessRight.Write) &&
                        !Equals(property.Definition.AccessRight, PropertyAccessRight.ReadWrite))
                        return ChangesLevel.UnsafeChanges;

                    // A replaced property that passed both checks makes the result at least
                    // SafeChanges; later properties can still return UnsafeChanges.
                    childObjectsResult = ChangesLevel.SafeChanges;
                }
            }

            // проверить все объекты
            foreach (OpcObject child in @object.Children)
            {
                ChangesLevel childLevel = ObjectChangeLevel(child);

                if (childLevel > childObjectsResult)
                    childObjectsResult = childLevel;

                if (childObjectsResult == ChangesLevel.UnsafeChanges)
                    return childObjectsResult;
            }

            return childObjectsResult;
        }

        private int GetCenterIndex(IObject controllerOpc)
        {
            // Any negative result fails the build with CenterIndexDetectFailed.
            int center = controllerOpc.Get((PropertyType)PropDictionary.OPROP_CENTER_INDEX, -1);
            if(center < 0)
                throw new InvalidOperationException(Resources.CenterIndexDetectFailed);

            return center;
        }

        /// <summary>
        /// Exports the controller named by ControllerItemId to a new temporary file, reads it fully
        /// into memory and deletes the file in finally, so the returned stream does not depend on
        /// the file and no temporary file is left, even on error. Any non-empty sError is treated
        /// as failure.
        /// </summary>
        private Stream SaveControllerFromOpcToFile(OPCRuntime opcRuntime)
        {
            string filePath = Path.GetTempFileName();
            try
            {
                // вычитать данные по контроллеру, у которого было открыто свойство
                string sError;
                opcRuntime.SaveToXML1(_configDescriptor.ControllerItemId, filePath, out sError);

                if (!String.IsNullOrEmpty(sError))
                    throw new InvalidOperationException(string.Format("{0}: {1}", Resources.ExportOpcToXmlFailed, sError));

                var content = File.ReadAllBytes(filePath);
                return content != null ? new MemoryStream(content) : new MemoryStream();
            }
            finally
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Loads the target configuration from ConfigPath and returns the archive's CRC through
        /// crc.
        /// </summary>
        private SmallObject ReadConfig(out byte[] crc)
        {
            return TreeConverter.LoadFromArchiveFile(_configDescriptor.ConfigPath, out crc, true);
        }

        #endregion

        /// <summary>
        /// A handler that throws is not caught here; every call site is inside a try block, so the
        /// exception ends the current build and is recorded in Errors.
        /// </summary>
        private void NotifyStateChanged(string stateText)
        {
            if (StateChanged != null)
            {
                new MergePlanStateChangedEventArgs(stateText).Raise(this, ref StateChanged);
            }
        }
    }
}
