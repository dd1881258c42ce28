/*
 * Adds the sub-second start offset and a checksum to the common record fields.
 */
namespace Melnoro.ViewModel.PageViewModels.Oscillograms
{
    public class OscillogramsListRecordV1 : OscillogramsListCommonRecordViewModel
    {

        public ushort StartTime_MS { get; set; }

        public ushort CRC { get; set; }
    }
}
