/*
 * Collects CEE XML elements for one controller by running AccoutingTemplateConverter over a map of
 * meter objects to their XML templates. Meters are numbered from a counter that starts at the
 * given last CEE number. For a controller of one particular definition, it also adds a CEE for
 * each enabled telesignal linked to that controller. Run builds on a task, waits for it and
 * returns a copy of the result. RunAsync starts the same build without waiting, and Stop cancels
 * the current build.
 */
using Melnoro.Import.OPC.Model.Converters.Accounting;
using Melnoro.ImportExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

using Grid;

namespace Melnoro.Import.OPC.Model.Converters.Accounting
{
    public class OpcFileUpdateAccountingBuilder
    {
        private readonly IDictionary _dictionary;

        private readonly SmallObject _controller;

        private int NumberChannel;

        // Индекс нашего центра из файла конфигурации СОПР
        int _centerIndex = 0;

        private IList<XElement> _resultList;

        /// <summary>
        /// Maps each meter object to its CEE template. The converter edits the templates in place.
        /// </summary>
        IDictionary<SmallObject, XElement> _xmlTemplates;

        private CancellationTokenSource _cancelationToken;

        private AccoutingTemplateConverter _templateConverter;

        /// <summary>
        /// Running CEE number, shared with the converter by ref. It is incremented before each
        /// meter and can be replaced by a meter's own Number.
        /// </summary>
        private int _last_cee_number;




        public OpcFileUpdateAccountingBuilder(SmallObject controller, IDictionary dictionary, int centerIndex, IDictionary<SmallObject, XElement> xmlTemplates, XElement xGroupCEE, int last_cee_number)
        {
            _controller = controller;
            _dictionary = dictionary;
            _centerIndex = centerIndex;
            _xmlTemplates = xmlTemplates;
            _last_cee_number = last_cee_number;

            _templateConverter = new AccoutingTemplateConverter(dictionary, centerIndex, xGroupCEE);
        }

        public void RunAsync()
        {
            _cancelationToken = new CancellationTokenSource();
            CancellationToken token = _cancelationToken.Token;
            Task.Factory.StartNew(() => { this.Build(token); }, token);
        }

        public List<XElement> Run()
        {
            _cancelationToken = new CancellationTokenSource();
            CancellationToken token = _cancelationToken.Token;
            // Wait rethrows an exception from Build wrapped in an AggregateException. A build that
            // returns before assigning leaves _resultList as it was, which is null on the first
            // run.
            Task.Factory.StartNew(() => { this.Build(token); }, token).Wait();
            return _resultList?.ToList();
        }

        public void Stop()
        {
            if (_cancelationToken == null)
                return;
            // Clearing the source makes a later Stop do nothing until Run or RunAsync creates a
            // new one.
            _cancelationToken.Cancel();
            _cancelationToken = null;
        }

        public SmallObject GetAgentDevice(SmallObject controller, SmallObject srcDevice)
        {
            // Returns the first linked object whose template links include the meter and which
            // also has a Links list. controller.Links must be non-null.
            foreach (var child in controller.Links)
            {
                IEnumerable<SmallObject> links = child.To.Links?.Select(l => l.To);
                IEnumerable<SmallObject> templates = child.To.TemplateLinks?.Select(l => l.To);

                if (links != null && templates != null && templates.Contains(srcDevice))
                {
                    return child.To;
                }
            }
            return null;
        }

        public IList<XElement> GetUpdatedXMLObjectsFromSmallObjects(CancellationToken cancelationToken)
        {
            List<XElement> result = new List<XElement>();
            if (_templateConverter == null)
                return result;

            foreach (KeyValuePair<SmallObject, XElement> smallObject in _xmlTemplates)
            {
                if (cancelationToken.IsCancellationRequested)
                    return result;

                XElement template = smallObject.Value; // шаблон объекта CEE
                // A template without a non-blank DicUserID attribute is skipped and does not use
                // up a number.
                if (string.IsNullOrWhiteSpace(template?.Attribute("DicUserID")?.Value))
                    continue;

                SmallObject device = smallObject.Key; // объект Счетчик
                if (device == null)
                    continue;

                SmallObject srcAgentDevice = GetAgentDevice(_controller, device);
                if (srcAgentDevice == null)
                    continue;

                // The counter advances before conversion, so a meter the converter rejects still
                // uses up a number. Starting from 4, a rejected first meter and an accepted second
                // one give the second meter number 6.
                _last_cee_number++;
                IList<XElement> conv_result = _templateConverter.Convert(_controller, srcAgentDevice, template, ref _last_cee_number);
                if (conv_result != null)
                    result.AddRange(conv_result);
            }

            // Создадим TSTII опрашиваемой ТС цепочки для контроллерного УСВ
            if (_controller.DefinitionId == 200123)
            {
                foreach (SmallLink child in _controller.Links)
                {
                    if (child.To.DefinitionId == 200127)
                    {
                        SmallObject tstii = child.To;
                        // Создаем СЕЕ TSTII только по опрашиваемым состояниям ТС - флаг доступности (TSTIIEnabled)
                        SmallProperty enabled = tstii[PropertyType.TSTIIEnabled];
                        // ConvertTSTII checks the enabled flag again. It can still return null
                        // when the number is missing or the center mask excludes this center.
                        if (enabled != null && enabled.GetValue<bool>())
                        {
                            XElement element = _templateConverter.ConvertTSTII(tstii);
                            if (element != null)
                            {
                                result.Add(element);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Автоматически создать контроллерные СЕЕ
        /// </summary>
        /// <param name="cancelationToken"></param>
        private void Build(CancellationToken cancelationToken)
        {
            try
            {
                // A cancellation that arrives before the task body runs leaves _resultList
                // unchanged.
                if (cancelationToken.IsCancellationRequested)
                    return;

                _resultList = GetUpdatedXMLObjectsFromSmallObjects(cancelationToken);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
