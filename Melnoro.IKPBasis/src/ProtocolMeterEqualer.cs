/*
 * Tells whether two ProtocolMeter values fall in one group: the IEC-based three, A1140/A1700, or
 * the DLMS/COSEM family. A protocol outside these groups matches nothing, not even itself.
 */
namespace Melnoro.IKPBasis
{
	public static class ProtocolMeterEqualer
	{
		public static bool IsEqualGroup(ProtocolMeter p1, ProtocolMeter p2)
		{
			switch (p1)
			{
				// p2 is checked against the same list the cases cover, so swapping the arguments
				// never changes the result.
				case ProtocolMeter.ValneviaC3_IEC104:
				case ProtocolMeter.IEC870_KP:
				case ProtocolMeter.KPR_IEC:
					return p2 == ProtocolMeter.ValneviaC3_IEC104 || p2 == ProtocolMeter.KPR_IEC || p2 == ProtocolMeter.IEC870_KP;

				case ProtocolMeter.A1140:
				case ProtocolMeter.A1700:
					return p2 == ProtocolMeter.A1140 || p2 == ProtocolMeter.A1700;

				case ProtocolMeter.DLMS_COSEM:
                case ProtocolMeter.SPODES:
                case ProtocolMeter.COSEM_Saiman:
                case ProtocolMeter.ValneviaC123:
                case ProtocolMeter.DLMS_GAMA300:
					return p2 == ProtocolMeter.DLMS_COSEM || p2 == ProtocolMeter.SPODES || p2 == ProtocolMeter.DLMS_GAMA300 || p2 == ProtocolMeter.ValneviaC123 || p2 == ProtocolMeter.COSEM_Saiman;

			    default:
					return false;
			}
		}
	}
}
