/*
 * Extends the V1 record with a format version and a three-byte start cause.
 */
using Melnoro.Model.Services.Oscillograms;
using System;

namespace Melnoro.ViewModel.PageViewModels.Oscillograms
{
    public class OscillogramsListRecordV2 : OscillogramsListRecordV1
    {
        public Char Version { get; set; }

        public SourceCause SourceCause { get; set; }
    }
}
