/*
 * Carries the fields shared by both list record layouts. The list extensions decode these from raw
 * bytes, then validate them and copy them into display items.
 */
using GalaSoft.MvvmLight;
using Melnoro.Model.Services.Oscillograms;
using System;


namespace Melnoro.ViewModel.PageViewModels.Oscillograms
{
    public class OscillogramsListCommonRecordViewModel : ViewModelBase
    {

        public string Name { get; set; }

        public ushort ID { get; set; }

        public osc_types OscType { get; set; }

        public Char Reserve { get; set; }

        public DateTime StartTime { get; set; }

        public uint FileSize { get; set; }
    }
}
