/*
 * Converts a TOI object reference into an IOA for a chosen addressing table.
 * GetIoaByTypeAddressing adds fixed bases for LT and TU modules under the Common and Standart
 * tables, gives 0 for digital modules there, and otherwise defers to GetIoa. GetIoa adds a
 * per-module base to the pin number, uses a fixed table for USPD/CP2 module_sv pins, or delegates
 * to the metering, module and sub-block allocators. A result of 0 means no address.
 */
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Iec870.CP2;
using Melnoro.Model.Iec870.KPR;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Model.Iec870.USPD;

namespace Melnoro.Model.Iec870
{
	public static class IoaConverter
	{
		public static int GetIoaByTypeAddressing( this TOI toi, DefaultProtoAddresing table )
		{
			// A null or invalid TOI, or a table not listed in the switch, yields 0.
			if( toi != null && toi.Valid() )
			{
				switch( table )
				{
					case DefaultProtoAddresing.Common:
					case DefaultProtoAddresing.Standart:
					{
						switch( toi.Module )
						{
							case EModule.module_lt: // LT_INFO - 8232
								// Example: Pinnum 5 gives 8237; under GetIoa the same LT pin would
								// stay 5.
								return 8232 + toi.Pinnum;
							case EModule.ModuleTU: // CC_INFO - 9712
								return 9712 + toi.Pinnum;
							// Under these two tables a digital module gets 0 instead of GetIoa's
							// 2304-based value.
							case EModule.module_dig:
								return 0;
						}

						return GetIoa( toi, table );
					}
					case DefaultProtoAddresing.Uspd:
					case DefaultProtoAddresing.Cp2:
					case DefaultProtoAddresing.VIC:
					case DefaultProtoAddresing.Kpr:
					case DefaultProtoAddresing.Iec870:
						return GetIoa( toi, table );
				}
			}

			return 0;
		}

		public static int GetIoa( this TOI toi, DefaultProtoAddresing table )
		{
			if( toi == null || !toi.Valid() )
				return 0;

			switch( toi.Module )
			{
				case EModule.module_lt: // LT_INFO - 8232
				case EModule.cp56time2a:
					return toi.Pinnum;

				case EModule.module_sv:
					// Common keeps the raw pin, and Uspd keeps it only for universal addresses
					// 9983–9999. Every other case, Cp2 included, goes through the fixed lookup
					// table below.
					if( table == DefaultProtoAddresing.Common
					    || (table == DefaultProtoAddresing.Uspd && IoaCommonLinux.IsUniversalAddressForAllAddressingType( toi.Pinnum ) ) )
						return toi.Pinnum;
					return GetIoaAddresingUspdCp2( toi.Pinnum );

				case EModule.module_svlevels: // SV_LEVELS_INFO - 256
					return 256 + toi.Pinnum;

				case EModule.ModuleTU: // SV_TU_INFO - 320
					// TypePin 203 uses base 243 instead of 320, e.g. pin 2 gives 245 instead of
					// 322.
					return (int)toi.TypePin == 203 ? 243 + toi.Pinnum : 320 + toi.Pinnum;

				case EModule.module_dig: // DIG_INFO - 2304
					return 2304 + toi.AlgorithmPinnum();

				case EModule.module_mp: // MP_INFO = 45056
					// Only device number 0 gets an address; any other device gives 0.
					return toi.Devnum != 0 ? 0 : 45056 + toi.Pinnum;

				case EModule.module_acc: // MODULE_ACC_INFO= 36352
					return 36352 + toi.Pinnum;

				case EModule.module_cee:
					// The boolean passed to the allocator is true only for the Kpr table, and the
					// same holds for the tii branch below.
					return IoaAllocatorUchet.IoaCeeById( toi.Devnum, ( table == DefaultProtoAddresing.Kpr ),
						(PinnumUchet)toi.Pinnum );

				case EModule.module_tii:
					return IoaAllocatorUchet.IoaTiiById( toi.Devnum, ( table == DefaultProtoAddresing.Kpr ),
						(PinnumUchet)toi.Pinnum );
			}

			// Modules without a case above are routed by task kind to the USPD module allocator or
			// the CP2 sub-block allocator; any other kind gives 0.
			var task = toi.Module.TObjId_Task();
			switch( task )
			{
				case ETask.Module:  return USPD.IoaAllocatorModulesTm.IoaByToi( toi );
				case ETask.Subbloc: return CP2.IoaAllocatorSubbloksTm.IoaByToi( toi );
				default: return 0;
			}
		}

		/// <summary>
		/// Get ioa according to specific table addressing for CP2 and USPD
		/// </summary>
		private static int GetIoaAddresingUspdCp2( int pinnum )
		{
			// Check pinnum for some values
			switch( pinnum.GetIoaKprValue() )
			{
				case IoaKpr.EventIVKE:
					return 10; // EventIVKE
				case IoaKpr.DiskFull:
					return 14; // DiskFull
				case IoaKpr.DiskFree:
					return 15; // DiskFree
				case IoaKpr.StrNameMeteringPoint:
					return 32; // StrNameMeteringPoint
				case IoaKpr.T:
					return 39; // T
				case IoaKpr.GooseInput_range_end:
					return 25; // GooseInput_range_end
				case IoaKpr.SOEV_NowTime:
					return 138; // SOEV_NowTime
			}

			// Pins missing from the table have no IOA under USPD/CP2 addressing.
			return 0;
		}
	}
}
