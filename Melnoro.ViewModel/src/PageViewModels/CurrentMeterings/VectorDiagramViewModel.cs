/*
 * Builds the data for one device's phasor diagram. For a device that supports accounting, each
 * input/output whose accounting pin maps to a diagram measure type becomes a Measure. Each Measure
 * is seeded from its data source in the current data cache and subscribed to it. Change events are
 * matched back to a measure by TOI and update its numeric value, and Cleanup detaches the handlers
 * that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Data;
using Diagrams;

namespace Melnoro.ViewModel.PageViewModels.CurrentMeterings
{
    /// <summary>
    /// Extends the diagram library's measure with the input/output it was built from, so data
    /// sources can be looked up and change events matched by its TOI.
    /// </summary>
    public class Measure : Diagrams.Measure
    {
        internal readonly InputOutput Input;

        public Measure(MeasureType type, InputOutput input) : base(type)
        {
            Input = input;
        }
    }

    public class VectorDiagramViewModel : ViewModelBase
    {
        private readonly List<Measure> _measures;
        private readonly CurrentDataCache _cache;

        public VectorDiagramViewModel(Device device, CurrentDataCache dataCache)
        {
            _measures = new List<Measure>();
            // The title is set for every device, so a device without accounting support still gets
            // a titled diagram with no measures.
            Title = string.Format(Strings.Properties.Resources.PhasorDiagramTitle, device.NameView);

            // Returning here leaves _cache null and the list empty. Subscribe and Unsubscribe then
            // loop over nothing, so the null cache is never read.
            if (!device.SupportAccounting())
                return;

            _cache = dataCache;
            FillMeasures(device);
            SubscribeDataSources();
        }

        public override void Cleanup()
        {
            UnsubscribeDataSources();
            base.Cleanup();
        }

        public string Title { get; private set; }

        public IEnumerable<Diagrams.Measure> Measures => _measures;

        private void FillMeasures(Device dev)
        {
            foreach (var input in dev.InputOutputs())
            {
                // Pins for voltages, currents, frequencies, phase angles and line-to-line voltages
                // map one-to-one to measure types. The Sin and Cos pins, and any pin not listed,
                // add nothing.
                switch (input.PinnumUchet)
                {
                    case PinnumUchet.UL1:
                        _measures.Add(new Measure(MeasureType.Ua, input));
                        break;

                    case PinnumUchet.UL2:
                        _measures.Add(new Measure(MeasureType.Ub, input));
                        break;

                    case PinnumUchet.UL3:
                        _measures.Add(new Measure(MeasureType.Uc, input));
                        break;

                    case PinnumUchet.I:
                        _measures.Add(new Measure(MeasureType.I, input));
                        break;

                    case PinnumUchet.IL1:
                        _measures.Add(new Measure(MeasureType.Ia, input));
                        break;

                    case PinnumUchet.IL2:
                        _measures.Add(new Measure(MeasureType.Ib, input));
                        break;

                    case PinnumUchet.IL3:
                        _measures.Add(new Measure(MeasureType.Ic, input));
                        break;

                    case PinnumUchet.F:
                        _measures.Add(new Measure(MeasureType.Frequency, input));
                        break;

                    case PinnumUchet.U:
                        _measures.Add(new Measure(MeasureType.U, input));
                        break;

                    case PinnumUchet.UL1UL2:
                        _measures.Add(new Measure(MeasureType.UL1UL2, input));
                        break;

                    case PinnumUchet.UL2UL3:
                        _measures.Add(new Measure(MeasureType.UL2UL3, input));
                        break;

                    case PinnumUchet.UL3UL1:
                        _measures.Add(new Measure(MeasureType.UL3UL1, input));
                        break;

                    case PinnumUchet.FL1:
                        _measures.Add(new Measure(MeasureType.FL1, input));
                        break;

                    case PinnumUchet.FL2:
                        _measures.Add(new Measure(MeasureType.FL2, input));
                        break;

                    case PinnumUchet.FL3:
                        _measures.Add(new Measure(MeasureType.FL3, input));
                        break;

                    // Line-to-line angle pins map to voltage-pair angle types, for example FLL12
                    // to UaUbAngle.
                    case PinnumUchet.FLL12:
                        _measures.Add(new Measure(MeasureType.UaUbAngle, input));
                        break;

                    case PinnumUchet.FLL23:
                        _measures.Add(new Measure(MeasureType.UbUcAngle, input));
                        break;

                    case PinnumUchet.FLL31:
                        _measures.Add(new Measure(MeasureType.UcUaAngle, input));
                        break;

                    case PinnumUchet.Sin:
                        break;

                    case PinnumUchet.SinL1:
                        break;

                    case PinnumUchet.SinL2:
                        break;

                    case PinnumUchet.SinL3:
                        break;

                    case PinnumUchet.Cos:
                        break;

                    case PinnumUchet.CosL1:
                        break;

                    case PinnumUchet.CosL2:
                        break;

                    case PinnumUchet.CosL3:
                        break;
                }
            }
        }

        private void SubscribeDataSources()
        {
            foreach (var measure in _measures)
            {
                var source = _cache.Get(measure.Input.GetToi());
                measure.Value = Convert.ToDouble(source.Value);
                source.Changed += OnDataSourceChanged;
            }
        }

        private void UnsubscribeDataSources()
        {
            foreach (var measure in _measures)
            {
                var source = _cache.Get(measure.Input.GetToi());
                // Removes the handler from whatever source the cache returns for the same TOI, so
                // detaching relies on the cache returning the same source object that
                // SubscribeDataSources used.
                source.Changed -= OnDataSourceChanged;
            }
        }

        private void OnDataSourceChanged(object sender, DataSourceEventArgs args)
        {
            // Uses a linear search by TOI, so if two measures share a TOI only the first is
            // updated. Events for TOIs that are not in the list are ignored.
            var measure = _measures.FirstOrDefault(m => m.Input.GetToi().Equals(args.Source.Id));
            if (measure is null)
                return;
            measure.Value = Convert.ToDouble(args.Source.Value);
        }
    }
}
