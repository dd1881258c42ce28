/*
 * Maps a meter's IU_SOEV time-correction mode to and from a one-based integer, where value 1 sets
 * enum 0 and a null meter reads as 0; meters using CEE telemechanics are left unchanged.
 */
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Model.KP.Task;

namespace Melnoro.CfgFiles.Common.AsutpCsv
{
    internal static class SetsIUcsvExtension
    {
        public static void SetCorrectTimeFromValue(this Meter meter, int correctTime)
        {
			if(meter == null || meter.UseTelemechanicsCEE())
				return;

            meter.CorrectTime = (IU_SOEV)(correctTime - 1);
        }

		public static int GetCorrectTimeForIUValue(this Meter meter)
		{
			return (meter == null ? -1 : (int)meter.GetCorrectTimeForIU())+1;
		}
    }
}
