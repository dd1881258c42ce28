/*
 * Converts and classifies IOAs. ToShifted and FromShifted move addresses between a plain layout
 * and a shifted one, with a separate band for channel names. IsCommand, IsAddressingKpr and Rights
 * classify single IoaKpr values. The Get*Ranges methods build fresh lists of RangeIecAddresses per
 * settings category. The Is* predicates test an address against those lists through InRanges,
 * which uses half-open ranges, so each listed end address is excluded.
 */
using System.Collections.Generic;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.Model.Iec870.KPR;
using Melnoro.Model.Iec870.USPD;

namespace Melnoro.Model.Iec870
{
	public class IoaCommonLinux
	{

		/// <summary>
		/// Субтрактор TU оффсета
		/// </summary>
		public static int WithoutTUOffset(int addr) =>
			addr.in_range(10000, 20000) ? addr - 10000 : addr;

		/// <summary>
		/// Получение сдвинутого адреса
		/// </summary>
		public static int ToShifted(int addr)
		{
			// The thresholds are tested on s, with the TU offset stripped, but every result is
			// computed from addr, so the 10000 offset survives. Example: addr 10500 gives s = 500,
			// the last branch applies, and the result is 10100.
			var s = WithoutTUOffset(addr);

			// Channel-name band: s in 6868–6899 moves to addr - 400 + 128, e.g. 6870 -> 6598, and
			// FromShifted maps 6598 back to 6870.
			if (s.in_range(6868, 6900))
				return addr - 400 + MaxRangeAddressForChannelNames();

			// Addresses at 7000 and above (after stripping) keep their value, e.g. 17000 stays
			// 17000.
			if (s >= 7000)
				return addr;

			// Below 400 there is no shifted counterpart, so 0 is returned, the same value the
			// converters use for no address.
			if (s < 400)
				return 0;

			// The rest, s in 400–6867 and 6900–6999, moves down by 400, e.g. 500 -> 100 and 6950
			// -> 6550.
			return addr - 400;
		}

		/// <summary>
		/// The channel-name band offset is fixed at 128; ToShifted adds it and FromShifted
		/// subtracts it, so the two cancel for that band.
		/// </summary>
		public static int MaxRangeAddressForChannelNames() => 128;

		/// <summary>
		/// Сдвинуть адрес из диапазона
		/// </summary>
		public static int FromShifted(int addr)
		{
			// Like ToShifted, the threshold tests use the stripped value and the arithmetic uses
			// addr. Below 6596 the address moves up by 400 (100 -> 500). From 6596 to 6999 it
			// moves up by 400 - 128 (6598 -> 6870). At 7000 and above, or at 20000 and above where
			// nothing is stripped, it is returned unchanged.
			var s = WithoutTUOffset(addr);

			if (s < 6596)
				return addr + 400;
			if (!s.in_range(6596, 7000))
				return addr;
			return addr + 400 - MaxRangeAddressForChannelNames();
		}

		/// <summary>
		/// Адрес обекта является командой
		/// </summary>
		/// <param name="ioaKpr">Адрес как KPR</param>
		public static bool IsCommand(IoaKpr ioaKpr)
		{
			// Listed addresses are commands outright. Any other address is a command only inside
			// the half-open TU block [TU_begin, OBJ_SW_ON_TU); OBJ_SW_ON_TU itself is covered by
			// its own case.
			switch (ioaKpr)
			{
				case IoaKpr.AccEnergy_end:
				case IoaKpr.AccIntervalEnd:
				case IoaKpr.AccIntervalDataType:
				case IoaKpr.OBJ_SW_ON_TU:
				case IoaKpr.OBJ_SW_OFF_TU:
				case IoaKpr.Commands_begin:
				case IoaKpr.TuSelectRMS:
				case IoaKpr.TuStartSMP:
				case IoaKpr.TuStartRMS:
				case IoaKpr.PkeQueryStart:
				case IoaKpr.PkeQueryEnd:
				case IoaKpr.PkeQueryMask:
				case IoaKpr.TuRebootKPR:
				case IoaKpr.TuClearEvents:
				case IoaKpr.TuClearSets:
				case IoaKpr.TuClearJournals:
				case IoaKpr.TuClearJournalsTimeCorr:
				case IoaKpr.TuSettingsAck:
				case IoaKpr.TuActivateConfiguratorMode:
				case IoaKpr.FastReadMask0:
				case IoaKpr.FastReadMask1:
				case IoaKpr.FastReadMask2:
				case IoaKpr.ChannelStatsCmd:
					return true;
				default:
					if (ioaKpr.in_range(IoaKpr.TU_begin, IoaKpr.OBJ_SW_ON_TU))
						return true;
					return false;
			}
		}

		/// <summary>
		/// There is one range, [9983, 10000), so IOAs 9983–9999 count as universal; GetIoa in
		/// IoaConverter keeps such module_sv pins unchanged under Uspd addressing.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetUniversalAddressForAllAddressingTypeRanges()
		{
			return new List<RangeIecAddresses>() {new RangeIecAddresses(9983, 10000)};
		}

		public static bool IsUniversalAddressForAllAddressingType(int ioa)
		{
			return InRanges(ioa, GetUniversalAddressForAllAddressingTypeRanges());
		}

		/// <summary>
		/// Covers the controller's own settings from SelfAddress_begin up to but not including
		/// WriteAddressOffset.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetSelfControllerSettingsRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.SelfAddress_begin, IoaKpr.WriteAddressOffset)
			};
		}

		public static bool IsSelfControllerSettings(IoaKpr ioa)
		{
			return InRanges(ioa, GetSelfControllerSettingsRanges());
		}

		/// <summary>
		/// Two disjoint ranges; HS_RsBaud sits between them as an excluded end and is not counted.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetAdditionalNetworkSettingsRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.HS_EthIpMp1, IoaKpr.HS_RsBaud),
				new RangeIecAddresses(IoaKpr.HS_HopAddrIp1, IoaKpr.HS_end),
			};
		}

		public static bool IsAdditionalNetworkSettings(IoaKpr ioa)
		{
			return InRanges(ioa, GetAdditionalNetworkSettingsRanges());
		}

		/// <summary>
		/// Uses the end marker SetsTS_end, while Rights below bounds the TS settings by
		/// SetsTS_range_end.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetKP_TSSettingsRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.SetsTS_begin, IoaKpr.SetsTS_end),
			};
		}

		public static bool IsKP_TSSettings(IoaKpr ioa)
		{
			return InRanges(ioa, GetKP_TSSettingsRanges());
		}

		/// <summary>
		/// Three disjoint ranges; MD5_0, IpParams_end and MacAddr_end are all excluded as ends.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetNetworkSettingsRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.IpParams_begin, IoaKpr.IpParams_end),
				new RangeIecAddresses(IoaKpr.MacAddrHi, IoaKpr.MD5_0),
				new RangeIecAddresses(IoaKpr.MacAddr2Hi, IoaKpr.MacAddr_end),

			};
		}

		public static bool IsNetworkSettings(IoaKpr ioa)
		{
			return InRanges(ioa, GetNetworkSettingsRanges());
		}

		/// <summary>
		/// RC_LinkTestPeriod and IEC_CH8_Priority are exclusive ends, so neither address counts as
		/// radio-clock or priority settings.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetRadioClockAndPrioritiesSettingsRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.SOEV_RC_Enable, IoaKpr.SOEV_RC_LinkTestPeriod),
				new RangeIecAddresses(IoaKpr.SOEV_RC_Priority, IoaKpr.SOEV_IEC_CH8_Priority),
			};
		}

		public static bool IsRadioClockAndPrioritiesSettings(IoaKpr ioa)
		{
			return InRanges(ioa, GetRadioClockAndPrioritiesSettingsRanges());
		}

		/// <summary>
		/// The ring-mode ranges differ from the Group5 rule in Rights, which uses the closed
		/// interval RingMaster..ClientIP8.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetRingModeRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.RingMaster, IoaKpr.ClientConnected1),
				new RangeIecAddresses(IoaKpr.RingID, IoaKpr.AliasEnable),
				new RangeIecAddresses(IoaKpr.RingSocketType, IoaKpr.StrIP_netname),
			};
		}

		/// <summary>
		/// Five ranges; some have ordinary parameters such as AccConstant, DiskFull, MacAddrHi and
		/// OBJM_end as their exclusive ends, so those addresses fall outside the list.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetModuleADERanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.BayParams_begin, IoaKpr.AccConstant),
				new RangeIecAddresses(IoaKpr.NominalU, IoaKpr.DiskFull),
				new RangeIecAddresses(IoaKpr.ConnectionScheme, IoaKpr.MacAddrHi),
				new RangeIecAddresses(IoaKpr.DataThreadDisabled, IoaKpr.MinimumDeviationEnabled),
				new RangeIecAddresses(IoaKpr.RS485_end, IoaKpr.OBJM_end),
			};
		}

		/// <summary>
		/// One range spans both oscillogram settings blocks, from SetsOsc1_begin to SetsOsc2_end
		/// (exclusive).
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetOscillogrammRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.SetsOsc1_begin, IoaKpr.SetsOsc2_end),
			};
		}

		public static IEnumerable<RangeIecAddresses> GetDLMSSettingsRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.DlmsSets_begin, IoaKpr.DlmsSets_end),
			};
		}

		/// <summary>
		/// This range starts at HS_begin and ends at HS_end, the same end used by the second
		/// additional-network range.
		/// </summary>
		public static IEnumerable<RangeIecAddresses> GetHotStandbySettingsRanges()
		{
			return new List<RangeIecAddresses>()
			{
				new RangeIecAddresses(IoaKpr.HS_begin, IoaKpr.HS_end),
			};
		}

		public static bool IsDLMSSettings(IoaKpr ioa)
		{
			return InRanges(ioa, GetDLMSSettingsRanges());
		}

		/// <summary>
		/// Returns true at the first range that contains ioa. The collection is checked with
		/// IsNullOrEmpty before enumeration, so an empty list gives false. Overlapping ranges are
		/// harmless because only membership matters.
		/// </summary>
		public static bool InRanges(int ioa, IEnumerable<RangeIecAddresses> ranges)
		{
			if (!ranges.IsNullOrEmpty())
			{
				foreach (var range in ranges)
				{
					if (ioa.in_range(range))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// This overload has the same logic for IoaKpr; the enum in_range overload casts to int, so
		/// the results match the int version.
		/// </summary>
		public static bool InRanges(IoaKpr ioa, IEnumerable<RangeIecAddresses> ranges)
		{
			if (!ranges.IsNullOrEmpty())
			{
				foreach (var range in ranges)
				{
					if (ioa.in_range(range))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Подходит ли адресация для подготовки КПР
		/// </summary>
		/// <returns>true - адресация подходит, false - не подходит</returns>
		public static bool IsAddressingKpr(IoaKpr ioaKpr)
		{
			// The two string-name addresses are rejected first, then six half-open ranges of USPD
			// addressing, TS and channel names, DLMS and metering blocks. Every other address
			// counts as suitable for KPR preparation.
			if (ioaKpr == IoaKpr.StrNameMeteringPoint || ioaKpr == IoaKpr.StrIP_netname)
				return false;
			if (ioaKpr.in_range(IoaKpr.UspdFullVerOfChannel, IoaKpr.UspdAddressing_end)
			    || ioaKpr.in_range(IoaKpr.StrNameTS1_8_begin, IoaKpr.StrNameTS1_8_end)
			    || ioaKpr.in_range(IoaKpr.StrNameCH1_8_begin, IoaKpr.StrNameCH1_8_end)
			    || ioaKpr.in_range(IoaKpr.SOEV_DLMS_begin, IoaKpr.SOEV_DLMS_end)
			    || ioaKpr.in_range(IoaKpr.DlmsSets_begin, IoaKpr.UchetMk_end)
			    || ioaKpr.in_range(IoaKpr.Dlms_begin, IoaKpr.Dlms_end)
			   )
				return false;

			return true;
		}

		/// <summary>
		/// Получение прав доступа для указанного объекта информации
		/// </summary>
		public static IoaRights Rights(IoaKpr ioaKpr)
		{
			// The checks run in order and the first match wins. That is why TU block addresses get
			// Read|Write|Event|Group2 here and never reach the IsCommand check, which would make
			// them write-only.
			if (ioaKpr == IoaKpr.TsTuModuleState || ioaKpr.in_range(IoaKpr.TU_begin, IoaKpr.OBJ_SW_ON_TU))
				return IoaRights.Read | IoaRights.Write | IoaRights.Event | IoaRights.Group2;

			// Commands outside the TU block, such as TuRebootKPR, are write-only.
			if (IsCommand(ioaKpr))
				return IoaRights.Write;

			if (ioaKpr.in_range(IoaKpr.AuxParams_begin, IoaKpr.AuxMainParams_end))
				return IoaRights.Read | IoaRights.Event | IoaRights.Backscan | IoaRights.Group1;

			// Both ranges are half-open, so TS_range_end itself falls through to the switch below
			// and gets Group4 instead of Group2.
			if (ioaKpr.in_range(IoaKpr.TS_begin, IoaKpr.TS_range_end)
			    || ioaKpr.in_range(IoaKpr.TSx2_begin, IoaKpr.TSx2_range_end)
			   )
				return IoaRights.Read | IoaRights.Event | IoaRights.Backscan | IoaRights.Group2;

			if (ioaKpr.in_range(IoaKpr.Avg_begin, IoaKpr.Avg_end))
				return IoaRights.Read | IoaRights.Event | IoaRights.Backscan | IoaRights.Group3;

			// This is a closed interval, so ClientIP8 itself gets Group5.
			if (ioaKpr.in_interval(IoaKpr.RingMaster, IoaKpr.ClientIP8))
				return IoaRights.Read | IoaRights.Event | IoaRights.Group5;

			if (ioaKpr.in_range(IoaKpr.PkeGroup7_begin, IoaKpr.PkeGroup7_end))
				return IoaRights.Read | IoaRights.Event | IoaRights.Group7;

			if (ioaKpr.in_range(IoaKpr.StatusTU_begin, IoaKpr.StatusTU_range_end))
				return IoaRights.REB;

			// These are exact-address overrides; they apply only to addresses that no range above
			// has already matched.
			switch (ioaKpr)
			{
				// D3x0=0x8003003 STATUS_TS_OBJ_TU
				// D3xx=0x8003001,0x8003002 STATUS_TS
				case IoaKpr.TS_range_end:
				case IoaKpr.OBJ_Switch_TS:
					return IoaRights.Read | IoaRights.Event | IoaRights.Group4;
				case IoaKpr.BayParams_begin:
				case IoaKpr.Ku:
					return IoaRights.Read | IoaRights.Write | IoaRights.Event | IoaRights.Group15;
				case IoaKpr.AccConstant:
				case IoaKpr.AccConstantTestMode:
				case IoaKpr.AccPanelRange:
					return IoaRights.Read | IoaRights.Event | IoaRights.Group15;
				case IoaKpr.TypeDevice:
				case IoaKpr.ManufacturerId:
				case IoaKpr.Modification:
				case IoaKpr.FactoryNumLo:
				case IoaKpr.FirmwareVersion:
				case IoaKpr.FirmwareDate:
				case IoaKpr.FirmwareBuild:
				case IoaKpr.SystemDate:
				case IoaKpr.FirmwareFunctions:
				case IoaKpr.TypeDeviceController:
				case IoaKpr.HardVer2:
				case IoaKpr.HardVer3:
				case IoaKpr.VerMetrology:
				case IoaKpr.VerDlms:
				case IoaKpr.VerIEC101:
				case IoaKpr.VerIEC104:
				case IoaKpr.FactoryNumHi:
					return IoaRights.Read | IoaRights.Event | IoaRights.Group16;
				// Need for AP without KP
				case IoaKpr.IpAddress:
				case IoaKpr.TimeZoneMin:
					return IoaRights.Read | IoaRights.Write | IoaRights.Event | IoaRights.Group16;
				// Need KP. HIER_LEVEL_SOEV
				case IoaKpr.SOEV_NowTime:
				case IoaKpr.KuPrimary:
				case IoaKpr.KuSecondary:
				case IoaKpr.ConnectionScheme:
				case IoaKpr.SOEV_SummerZone:
				case IoaKpr.SOEV_WinterZone:
				case IoaKpr.SOEV_NTP_Iface:
					return IoaRights.RWE;
				case IoaKpr.Common_begin:
					return IoaRights.RW;
				case IoaKpr.JournalTimeCorrect:
				case IoaKpr.JournalEvent:
				case IoaKpr.EventIVKE:
					return IoaRights.REB;
			}

			// USPD addressing addresses not caught above are read with events only.
			if (ioaKpr.in_range(IoaKpr.UspdAddressing_begin, IoaKpr.UspdAddressing_end))
				return IoaRights.RE;

			// Settings-type ranges map to RW; an address in any one of them qualifies, and the
			// closed IVK channel interval includes AddressingIVK_Channel8.
			if (ioaKpr.in_range(IoaKpr.AccEnergy_end, IoaKpr.Acc_end)
			    || ioaKpr.in_range(IoaKpr.SetsOsc1_begin, IoaKpr.SetsOsc2_end)
			    || ioaKpr.in_range(IoaKpr.SetsMeas_begin, IoaKpr.SetsMeas_end)
			    || ioaKpr.in_range(IoaKpr.SetsTS_begin, IoaKpr.SetsTS_range_end)
			    || ioaKpr.in_range(IoaKpr.Settings_begin, IoaKpr.SetsTU_range_end)
			    || ioaKpr.in_interval(IoaKpr.AddressingIVK_Channel1, IoaKpr.AddressingIVK_Channel8)
			    || ioaKpr.in_range(IoaKpr.Settings_begin, IoaKpr.ShiftedAddrs_end)
			)
				return IoaRights.RW;

			// The VirtualDio range (exclusive end) gets read, write and event rights.
			if (ioaKpr.in_range(IoaKpr.AccEnergy_end, IoaKpr.Acc_end) ||
			    ioaKpr.in_range(IoaKpr.VirtualDio_begin, IoaKpr.VirtualDio_end))
				return IoaRights.RWE;

			// Every address matched by nothing above falls back to IoaRights.RE.
			return IoaRights.RE;
		}
	}
}
