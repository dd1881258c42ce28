/*
 * Maps a protocol given as text, an int or an enum value to a ProtocolMeter for a CEE. Text is
 * first parsed as an integer. If that works, the value goes through the int overload, which checks
 * that the enum defines it and then keeps only DLMS_COSEM, SPODES, ValneviaC3_IEC104 and
 * ValneviaC123; everything else becomes Unique. Text that is not a number is looked up by name
 * instead. That path returns any listed protocol as it is, without the four-value filter.
 */
namespace Melnoro.IKPBasis
{
	public static class ProtocolMeterExtensions
	{
		public static ProtocolMeter GetValidProtocolForCEE(this string protocol)
		{
            int validProtocol;
            // Example: "SPODES" fails to parse and is matched by name. "A1140" also comes back as
            // A1140, whereas a numeric string for A1140 ends as Unique.
            return int.TryParse(protocol, out validProtocol) 
                ? GetValidProtocolForCEE(validProtocol) 
                : ProtocolMeterExtensions.GetProtocolForCEEByName(protocol);
		}

		/// <summary>
		/// Names match exactly and case-sensitively. A null or unlisted name falls out of the
		/// switch and gives Unique.
		/// </summary>
		public static ProtocolMeter GetProtocolForCEEByName(string protocolName)
		{
			switch(protocolName)
			{
				case @"DLMS_COSEM":
					return ProtocolMeter.DLMS_COSEM;
				case @"SPODES":
					return ProtocolMeter.SPODES;
				case @"ValneviaC123":
					return ProtocolMeter.ValneviaC123;
				case @"ValneviaC3_IEC104":
					return ProtocolMeter.ValneviaC3_IEC104;
				case @"SetTM":
					return ProtocolMeter.SetTM;
				case @"A1140":
					return ProtocolMeter.A1140;
				case @"A1700":
					return ProtocolMeter.A1700;
				case @"EPQS":
					return ProtocolMeter.EPQS;
				case @"Alpha":
					return ProtocolMeter.Alpha;
				case @"PSCH_TA":
					return ProtocolMeter.PSCH_TA;
				case @"CouncernEnergomera":
					return ProtocolMeter.CouncernEnergomera;
				case @"A1800":
					return ProtocolMeter.A1800;
				case @"Om_HDLC":
					return ProtocolMeter.Om_HDLC;
				case @"IEC870_KP":
					return ProtocolMeter.IEC870_KP;
				case @"CE102":
					return ProtocolMeter.CE102;
				case @"InsideTheCarcas":
					return ProtocolMeter.InsideTheCarcas;
				case @"Mercury":
					return ProtocolMeter.Mercury;
				case @"ModBus":
					return ProtocolMeter.ModBus;
				case @"KPR_IEC":
					return ProtocolMeter.KPR_IEC;
				case @"DLMS_GAMA300":
					return ProtocolMeter.DLMS_GAMA300;
				case @"RadioClock_01_02":
					return ProtocolMeter.RadioClock_01_02;
				case @"SPABus":
					return ProtocolMeter.SPABus;
				case @"IEC103":
					return ProtocolMeter.IEC103;
				case @"PC6806":
					return ProtocolMeter.PC6806;
				case @"IEC850":
					return ProtocolMeter.IEC850;
			}
			return ProtocolMeter.Unique;
		}
		
		public static ProtocolMeter GetValidProtocolForCEE(int protocolMeterValue)
		{
			// The IsDefined check comes before the cast, so an int with no ProtocolMeter member
			// becomes Unique instead of an unnamed enum value.
			return System.Enum.IsDefined(typeof (ProtocolMeter), protocolMeterValue)
				? ProtocolMeterExtensions.GetValidProtocolForCEE((ProtocolMeter) protocolMeterValue)
				: ProtocolMeter.Unique;
		}

        public static ProtocolMeter GetValidProtocolForCEE(this ProtocolMeter protocolMeter)
        {
			// Only these four pass through unchanged. For example, A1700 or DLMS_GAMA300 both
			// return Unique.
			switch (protocolMeter)
			{
				case ProtocolMeter.DLMS_COSEM:
				case ProtocolMeter.SPODES:
				case ProtocolMeter.ValneviaC3_IEC104:
				case ProtocolMeter.ValneviaC123:
					return protocolMeter;
				default:
					return ProtocolMeter.Unique;
			}
        }
	}
}
