/*
 * Builds updated IU XML elements for a controller's polled devices from a map of source objects to
 * XML device templates. Run and RunAsync start Build on a task, which calls
 * GetUpdatedXMLObjectsFromSmallObjects and stores its list in _resultList; Run waits and returns a
 * copy. That method first gathers the IU numbers already held by device configurations and hands
 * them to the TemplateConverter. It then converts each template whose agent device GetAgentDevice
 * finds, passing the running _last_iu_number counter through every conversion. Stop cancels the
 * current token, which is checked only before and between templates.
 */
using Grid;
using Melnoro.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using Object = System.Object;

namespace Melnoro.Import.OPC.Model.Converters.IU
{
    public class OpcFileUpdateIUBuilder
    {
        #region Private 

        private readonly IDictionary _dictionary;
        private readonly SmallObject _controller;
        private readonly Dictionary<SmallObject, SmallObject> _storageDevices;
        protected readonly Dictionary<SmallObject, SmallObject> DeviceVsChannel;
        private int NumberChannel;
        private int _centerIndex;

        private IList<XElement> _resultList;
        private IDictionary<SmallObject, XElement> _xmlTemplates;
        private CancellationTokenSource _cancelationToken;
        private TemplateConverter _templateConverter;
        /// <summary>
        /// Seeded by the caller and never reset here, so it keeps growing across repeated runs on
        /// one instance.
        /// </summary>
        private int _last_iu_number = 0;
        /// <summary>
        /// When null, GetUpdatedXMLObjectsFromSmallObjects returns an empty list without touching
        /// the converter.
        /// </summary>
        private XElement _group_ied;

        #endregion Private 

        #region Public

        public OpcFileUpdateIUBuilder(SmallObject controller, IDictionary dictionary, int centerIndex, IDictionary<SmallObject, XElement> xmlTemplates, XElement xGroupIU, int last_iu_number)
        {
            _controller = controller;
            _dictionary = dictionary;
            _centerIndex = centerIndex;
            _xmlTemplates = xmlTemplates;
            _group_ied = xGroupIU;
            _last_iu_number = last_iu_number;

            _storageDevices = new Dictionary<SmallObject, SmallObject>();
            DeviceVsChannel = new Dictionary<SmallObject, SmallObject>();
            // The converter gets the same dictionary, center index and group element, so group
            // updates and conversions act on the caller's XElement.
            _templateConverter = new TemplateConverter(dictionary, centerIndex, _group_ied);
        }

        public void RunAsync()
        {
            _cancelationToken = new CancellationTokenSource();
            var cancelationToken = _cancelationToken.Token;
            // Not awaited; the outcome is only visible later through _resultList.
            Task.Factory.StartNew(() => Build(cancelationToken), cancelationToken);
        }

        public List<XElement> Run()
        {
            _cancelationToken = new CancellationTokenSource();
            var cancelationToken = _cancelationToken.Token;
            // Wait rethrows any exception from Build wrapped in an AggregateException.
            Task.Factory.StartNew(() => Build(cancelationToken), cancelationToken).Wait();
            // Null if Build returned before assigning on a first run; otherwise a fresh List copy
            // of the stored result.
            return _resultList?.ToList();
        }

        public void Stop()
        {
            // Calling Stop before any run, or twice in a row, does nothing.
            if (_cancelationToken == null)
            {
                return;
            }

            _cancelationToken.Cancel();
            // Clearing the field makes a repeated Stop return early; the next Run or RunAsync
            // creates its own source.
            _cancelationToken = null;
        }

        /// <summary>
        /// Получение устройства, агента, в котором была обнаружена измерительная точка
        /// </summary>
        public SmallObject GetAgentDevice(SmallObject controller, SmallObject srcDevice)
        {
            // Candidate agents are the controller's link targets that have this definition id.
            var agentDevices = controller
                .Links
                .Where(l => l.To.DefinitionId == 200153);

            //Список измерительных точек в агенте
            foreach (SmallLink agentDevice in agentDevices)
            {
                IEnumerable<SmallObject> agentMeasurements = agentDevice.To.Links?.Select(l => l.To);
                IEnumerable<SmallObject> agentMeasurementsTpl = agentDevice.To.TemplateLinks?.Select(l => l.To);
                // Matching is by membership of srcDevice in the agent's template links, and the
                // first match in link order wins. Null is returned when no agent matches; an agent
                // with null Links or TemplateLinks is skipped.
                if (agentMeasurements != null && agentMeasurementsTpl != null && agentMeasurementsTpl.Contains(srcDevice))
                {
                    return agentDevice.To;
                }
            }

            return null;
        }

        /// <summary>
        /// Поиск дочернего объекта класса XElement по значению атрибута
        /// </summary>
        /// <param name="nameObject">Имя объекта, для быстрого поиска</param>
        public static XElement GetChildObjectByAttribute(XElement xElement, XName nameObject, XName attribute, Object value)
        {
            // Only direct children are scanned, and the loop ends at the first child node that is
            // not an element. Value is compared through ToString, so an int 5 matches the
            // attribute text "5".
            var node = xElement.FirstNode;
            while ( node != null && node is XElement)
            {
                var element = node as XElement;
                if (element.Name == nameObject)
                {
                    var elementAttribute = element.Attribute(attribute);
                    if(elementAttribute != null && elementAttribute.Value == value.ToString())
                        return element;
                }

                node = node.NextNode;
            }

            return null;
        }


        /// <summary>
        /// Синхронизация ИУ в файле конфигурации с точками ввода устройств
        /// </summary>
        public IList<XElement> GetUpdatedXMLObjectsFromSmallObjects(CancellationToken cancelationToken)
        {
            List<XElement> returnedList = new List<XElement>();

            if (_templateConverter == null || _group_ied == null)
            {
                return returnedList;
            }
            
            //Обновление общей инфо по группе в файле конфигурации
            _templateConverter.UpdateGroupIUInfo();

            //Формируем список использованных номеров (Атрибут N в объекте IED (в модели IU - NumIu)) 
            List<Int32> listOccupiedNumbers = new List<Int32>();
            // First pass: only collects occupied numbers and converts nothing.
            foreach (var xmlTemplate in _xmlTemplates)
            {
                if (cancelationToken.IsCancellationRequested)
                {
                    return returnedList;
                }

                var outerSmallObject = xmlTemplate.Key;

                if (outerSmallObject != null)
                {
                    var opcDevice = GetAgentDevice(_controller, outerSmallObject);

                    //Проверка, что опрашиваемое устройство из выбранной конфигурации
                    SmallObject deviceConfig;
                    // A number counts only when the agent exists and IsIuDevice yields a non-null
                    // configuration.
                    if (opcDevice != null && TemplateConverter.IsIuDevice(opcDevice, _dictionary, out deviceConfig) && deviceConfig != null)
                    {
                        var deviceConfigProps = deviceConfig
                            .Properties
                            .Where(p => p.Type == Grid.PropertyType.PDC_IU_NUMBER);

                        if (deviceConfigProps != null && deviceConfigProps.Count() > 0)
                        {
                            //На данный момент в устройстве опроса, как правило, только одно свойство с номером ИУ
                            int index = deviceConfigProps.First().GetValue<Int32>(0);
                            // Only values from 1 to 999 are kept; for example 0, negatives or 1000
                            // are ignored.
                            if (index > 0 && index < 1000)
                            {
                                listOccupiedNumbers.Add(index);
                            }
                        }
                    }
                }
            }

            // The busy numbers are registered before the second pass starts converting.
            _templateConverter.UpdateGroupIUBusyNumbers(listOccupiedNumbers);

            // Second pass: each template is converted in dictionary order.
            foreach (var xmlTemplate in _xmlTemplates)
            {
                if (cancelationToken.IsCancellationRequested)
                {
                    // Elements converted before cancellation are still returned.
                    return returnedList;
                }

                var xDevice = xmlTemplate.Value;
                if (xDevice != null)
                {
                    //Если у xml устройства пустой реф._код, то мы его пропускаем, чтобы не дублировать устройства
                    if (string.IsNullOrWhiteSpace(xDevice.Attribute("DicUserID")?.Value))
                    {
                        continue;
                    }

                    var outerSmallObject = xmlTemplate.Key;

                    if (outerSmallObject != null)
                    {
                        //Получаем сервер опроса
                        var opcDevice = GetAgentDevice(_controller, outerSmallObject);

                        if (opcDevice != null)
                        {
                            // Incremented before Convert and passed by ref, so Convert can advance
                            // it further. For example, starting at 5, the first converted device
                            // receives 6, and the next receives 7 unless Convert moved the
                            // counter.
                            _last_iu_number++;
                            var resultList = _templateConverter.Convert(_controller, opcDevice, xDevice, ref _last_iu_number);
                            // A null result from Convert adds nothing, and the loop continues.
                            if (resultList != null)
                            {
                                returnedList.AddRange(resultList);
                            }
                        }
                    }
                }
            }

            return returnedList;
        }

        /// <summary>
        /// Формирование нового дерева ИУ
        /// </summary>
        private void Build(CancellationToken cancelationToken)
        {
            try
            {
                // If the token is already cancelled when the task starts, _resultList keeps the
                // value from any previous run.
                if (cancelationToken.IsCancellationRequested)
                {
                    return;
                }

                // The list is assigned even when the method stopped early on cancellation, so it
                // may be partial.
                _resultList = GetUpdatedXMLObjectsFromSmallObjects(cancelationToken);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Public
    }
}
