/*
 * Tests and sets bits of a CAN_MaskRecordingWaveformsAndEnvelopes flag value.
 */
namespace Melnoro.IKPBasis.Interfaces
{
	public static class CAN_MaskRecordingWaveformsAndEnvelopesExtensions
	{
		public static bool IsEnabled(this CAN_MaskRecordingWaveformsAndEnvelopes srcData, CAN_MaskRecordingWaveformsAndEnvelopes mask)
		{
			return srcData.HasFlag(mask);
		}

		public static CAN_MaskRecordingWaveformsAndEnvelopes GetUpdateValue(this CAN_MaskRecordingWaveformsAndEnvelopes srcData, bool offOn, CAN_MaskRecordingWaveformsAndEnvelopes mask)
		{
			// Subtraction clears the mask only after HasFlag confirms all of its bits are set; a
			// partly set mask is left unchanged.
			if (offOn)
				srcData |= mask;
			else if (srcData.HasFlag(mask))
				srcData -= mask;

			return srcData;
		}
	}
}
