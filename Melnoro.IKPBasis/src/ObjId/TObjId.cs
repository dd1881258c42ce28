/*
 * Wraps a TOI identifier and translates it between enum properties, a dotted numeric string and an
 * alias string such as "mod.pr.3.dtbool.dtit.0". The module value packs the task into bits 4..7
 * and the object type into bits 0..3: GetTDevice builds it, and GetTask and GetOType take it
 * apart. The type pin is derived from module, data group and data type by GetTypePin, and
 * GetDGroup and GetDType read group and type back from it. String parsing runs from
 * ConvertToToi(string) through the alias overload, then the text lookups, then GetTDevice, then
 * GetTypePin. Time4B separately unpacks a bit-packed 32-bit date and time into fields and converts
 * them to DateTime or Unix seconds.
 */
using System;
using System.Linq;
using Melnoro.IKPBasis.ObjectModel;

namespace Melnoro.IKPBasis.ObjId
{
	/// <summary>
	/// Объект идентификации
	/// </summary>
	/// <remarks>
	/// Для различных уровней системы IKP имеет разное представление в соответстви со своим ПО или прошивкой
	/// </remarks>
	public class TObjId
	{
		/// <summary>
		/// Cannot be null, because the constructor rejects null, so every property reads it without
		/// checks.
		/// </summary>
		private readonly TOI _toi;

		#region Конструкторы и свойства

		/// <summary> Объект идентификации (TObjId) </summary>
		/// <param name="toi">Внутренний объект идентификации</param>
		public TObjId(TOI toi)
		{
			// Throws a plain Exception with a fixed message, not ArgumentNullException.
			if (toi == null)
				throw new Exception("new TObjId(null)");

			_toi = toi;
		}

		public TOI Toi
		{
			get
			{
				return _toi;
			}
		}
		/// <summary>
		/// Decoded on every read from the high nibble of the module value; see GetTask(EModule).
		/// </summary>
		public ETask Task
		{
			get
			{
				return GetTask(_toi.Module);
			}
		}
		public EOType OType
		{
			get
			{
				return GetOType(_toi.Module);
			}
		}
		public ushort Devnum
		{
			get
			{
				return _toi.Devnum;
			}
		}
		/// <summary>
		/// DGrp and DType are recomputed from the type pin on each read, so they follow whichever
		/// encoding the pin holds: a named pin or a packed group and type.
		/// </summary>
		public EDGroup DGrp
		{
			get
			{
				return GetDGroup(_toi.TypePin);
			}
		}
		public EDType DType
		{
			get
			{
				return GetDType(_toi.TypePin);
			}
		}
		/// <summary>
		/// The value is cast to ushort, so in the default unchecked context a pin number of -1
		/// (stored when pin text fails to parse) reads back as 65535.
		/// </summary>
		public ushort Pinnum
		{
			get
			{
				return (ushort)_toi.Pinnum;
			}
		}

		#endregion

		#region Свойства установки

		public static TObjId FromToi(TOI toi)
		{
			return new TObjId(toi);
		}

		#endregion

		#region Преобразования типов и пр.

		/// <summary>
		/// Распарсить объект идентификации списка алиасов
		/// </summary>
		/// <param name="task">Задание, например: "mod"</param>
		/// <param name="otype">Тип объекта, например: "pr"</param>
		/// <param name="devnum">Номер устройства, например: "3"</param>
		/// <param name="dtype">Тип данных, например: dtbool"</param>
		/// <param name="dgrp">Группа данных, например: "dtit"</param>
		/// <param name="pinnum">Номер пина, например: "0"</param>
		/// <returns></returns>
		public static TOI ConvertToToi(
			string task,
			string otype,
			string devnum,
			string dtype,
			string dgrp,
			string pinnum)
		{
			// The module is built first because GetTypePin chooses the pin by module.
			EModule module = GetTDevice(GetTask(task), GetOType(otype));
			// Empty devnum and empty pinnum both become 0, but non-numeric text becomes 0 for
			// devnum and -1 for the pin number. The pin text is parsed twice, once for GetTypePin
			// and once for the TOI, with the same result. Example: devnum "x" and pinnum "5" give
			// devnum 0 and pin 5.
			return new TOI(
				module,
				devnum == string.Empty ? (ushort)0 : ushort.TryParse(devnum, out ushort u) ? u : (ushort)0,
				GetTypePin(module, GetDataGroup(dgrp), GetDataType(dtype), pinnum == string.Empty ? 0 : int.TryParse(pinnum, out int i) ? i : -1),
				pinnum == string.Empty ? 0 : int.TryParse(pinnum, out int p) ? p : -1);
		}

		/// <summary>
		/// Распарсить объект идентификации числового массива
		/// </summary>
		/// <param name="task">Задание - ETask</param>
		/// <param name="otype">Тип объекта - EOType</param>
		/// <param name="devnum">Номер устройства</param>
		/// <param name="dtype">Тип данных - EDType</param>
		/// <param name="dgrp">Группа данных - EDGroup</param>
		/// <param name="pinnum">Номер пина</param>
		/// <returns></returns>
		public static TOI ConvertToToi(ETask task, EOType otype, ushort devnum, EDType dtype, EDGroup dgrp, int pinnum)
		{
			// Takes the same path as the string overload, but with values that are already typed,
			// so no text lookup or parse default applies.
			EModule module = GetTDevice(task, otype);
			return new TOI(module, devnum, GetTypePin(module, dgrp, dtype, pinnum), pinnum);
		}

		/// <summary>
		/// Распарсить объект идентификации числового массива
		/// </summary>
		/// <param name="numericObjId"> номер.тип.номер.номер.номер.номер либо номер.номер</param>
		/// <returns></returns>
		public static TOI ConvertToToi(string numericObjId)
        {
			// The field count picks the format. Two fields are devnum.pin for an IED with any pin
			// type. Five fields are a full identifier without a pin, so pin 0. Six or more use the
			// first six and ignore the rest. One, three or four fields return null.
			string[] values = numericObjId.Split('.');
			int count = values.Count();
			TOI id = null;
			switch (count)
			{
				case 2:
					// A bad devnum yields null, but the pin goes through Int32.Parse, so a
					// non-numeric pin throws FormatException instead of returning null.
					if (ushort.TryParse(values[0], out ushort devnum))
						id = new TOI(EModule.IED, devnum, ETypePin.Any, Int32.Parse(values[1]));
					break;
				case 5:
					// Passing string.Empty makes the pin number 0.
					id = ConvertToToi(values[0], values[1], values[2], values[3], values[4], string.Empty);
					break;
				default:
					if (count >= 6)
						id = ConvertToToi(values[0], values[1], values[2], values[3], values[4], values[5]);
					break;
			}
			return id;
		}

		public override string ToString()
		{
			return ToStringNumeric();
		}

		/// <summary>
		/// IED identifiers use the short devnum.pin form that the two-field parser reads back; all
		/// others use the six-field numeric form.
		/// </summary>
		public string ToStringShort()
        {
			if (_toi.Module == EModule.IED)
				return $"{Devnum}.{Pinnum}";

			return ToStringNumeric();
		}

		/// <summary>
		/// Writes the enums as integers in the order ConvertToToi(string) reads them:
		/// task.otype.devnum.dtype.dgrp.pin.
		/// </summary>
		public string ToStringNumeric()
		{
			return string.Format("{0}.{1}.{2}.{3}.{4}.{5}", (int)Task, (int)OType, Devnum, (int)DType, (int)DGrp, Pinnum);
		}

		/// <summary>
		/// Same field order as the numeric form, but with enum names, for display.
		/// </summary>
		public string ToStringEnums()
		{
			return string.Format("{0}.{1}.{2}.{3}.{4}.{5}", Task, OType, Devnum, DType, DGrp, Pinnum);
		}

		/// <summary>
		/// Values without an alias are written as integers, which the string parsers try to read
		/// through their numeric fallback.
		/// </summary>
		public string ToStringAlias()
		{
			return AliasStringTObjId(this.Task, this.OType, this.Devnum, this.DType, this.DGrp, this.Pinnum);
		}
		#endregion

		#region Получение перечислимого значения

		/// <summary>
		/// Takes bits 4..7 of the module; for example, module value 0x23 gives task 2.
		/// </summary>
		public static ETask GetTask(EModule module)
		{
			return (ETask)(((int)module & 0xF0) >> 4);
		}
		/// <summary>
		/// Takes bits 0..3 of the module; module value 0x23 gives object type 3.
		/// </summary>
		public static EOType GetOType(EModule module)
		{
			return (EOType)((int)module & 0x0F);
		}
		/// <summary>
		/// Eero is checked first. Values that IsNotETypePin flags are treated as packed, with the
		/// group in the low two bits (see LL_DGroup). Named pins not listed in the switch fall to
		/// Mesuare.
		/// </summary>
		public static EDGroup GetDGroup(ETypePin typePin)
		{
			if (typePin == ETypePin.Eero)
				return EDGroup.Event;
			if (typePin.IsNotETypePin())
				return LL_DGroup((int)typePin);
			switch (typePin)
            {
				case ETypePin.OutputTU:
				case ETypePin.StateOutTU:
				case ETypePin.StateInTU:
				case ETypePin.OutputDTU:
					return EDGroup.TU;
				case ETypePin.FailTM:
				case ETypePin.EventTM:
					return EDGroup.Event;
			}
			return EDGroup.Mesuare;
		}
		/// <summary>
		/// Mirrors GetDGroup: packed values take the data type from bits 2..7, named pins map by
		/// the table, and any other named pin gives Any.
		/// </summary>
		public static EDType GetDType(ETypePin typePin)
		{
			if (typePin == ETypePin.Eero)
				return EDType.Any;
			if (typePin.IsNotETypePin())
				return LL_DType((int)typePin);
			switch (typePin)
			{
				case ETypePin.FailTM:
				case ETypePin.StateOutTU:
					return EDType.Bool;
				case ETypePin.OutputTU:
					return EDType.CmdBool;
				case ETypePin.InputTS:
					return EDType.QBool;
				case ETypePin.StateTS:
				case ETypePin.StateInTU:
					return EDType.Byte;
				case ETypePin.EventTM:
				case ETypePin.InputTIT:
					return EDType.Byte2;
				case ETypePin.InputTI:
				case ETypePin.InputTII:
					return EDType.QByte4;
				case ETypePin.InputDTS:
				case ETypePin.InputTS3:
				case ETypePin.OutputDTU:
					return EDType.QBit2;
				default:
					return EDType.Any;
			}
		}
		/// <summary>
		/// The task goes into the high nibble and the object type, masked to four bits, into the
		/// low nibble: task 2 with otype 3 gives 0x23. Otype 17, which GetOType(string) accepts,
		/// loses its high bit and becomes 1. Tasks above 13 give EModule.None.
		/// </summary>
		public static EModule GetTDevice(ETask task, EOType otype)
		{
			if ((int)task <= 13)
				return (EModule)(((int)task << 4) + ((int)otype & 0x0F));
			return EModule.None;
		}
		/// <summary>
		/// Named Melnoro pins are kept as they are; any other value is decoded as a packed group
		/// and type and mapped again with pin number 0.
		/// </summary>
		public static ETypePin GetTypePin(EModule module, ETypePin typePin)
		{
			if (typePin.IsMelnoroTypePin())
				return typePin;
			return GetTypePin(module, LL_DGroup((int)typePin), LL_DType((int)typePin), 0);
		}
		/// <summary>
		/// Chooses a named pin by data group, then by module, then by data type. The first test
		/// that matches returns. Any combination with no matching rule drops out of every switch
		/// and returns Any.
		/// </summary>
		public static ETypePin GetTypePin(EModule module, EDGroup dgrp, EDType dtype, int pinnumQnx)
		{
			if (dtype == EDType.Any)
				return ETypePin.Any;
			if (dgrp == EDGroup.Mesuare)
				switch (module)
				{
					case EModule.Controller:
					case EModule.SpecData:
						// For controller and spec-data modules only the pin number counts: pins in
						// the 320..394 interval checked by in_interval become InputTS, all others
						// Any, whatever the data type. The Event group below uses the same rule.
						return SpecDataTypePinIoaUspd(pinnumQnx);
					case EModule.Algorithm:
						// Algorithm modules map only TS/DTS data; other types end as Any.
						if (dtype.IsTS_DTS()) return ETypePin.InputDTS;
						break;
					// The tests run in order and the first match wins, so the order decides for
					// any type that passes more than one test.
					case EModule.ModuleMP04: case EModule.ModuleUSO: case EModule.ModuleTS:
					case EModule.ModuleTU: case EModule.ModuleTIT: case EModule.SubblocCP2:
					case EModule.SubblocTS2: case EModule.SubblocTU: case EModule.SubblocTIT:
						if (dtype.IsTS_DTS()) return ETypePin.InputTS;
						if (dtype.IsByte()) return ETypePin.StateTS;
						if (dtype.Is2Byte() || dtype.IsFloat()) return ETypePin.InputTIT;
						break;
					case EModule.SubblocTS3:
						if (dtype.IsTS_DTS()) return ETypePin.InputTS3;
						if (dtype.IsByte()) return ETypePin.StateTS;
						break;
					// SubblocTI gives InputTI for every measurement data type other than Any.
					case EModule.SubblocTI:
						return ETypePin.InputTI;
					case EModule.SubblocTII2:
						if (dtype.IsTS_DTS()) return ETypePin.InputTS;
						if (dtype.IsByte()) return ETypePin.StateTS;
						if (dtype.Is3Byte() || dtype.Is4Byte()) return ETypePin.InputTII;
						break;
					default: break;
				}

			if (dgrp == EDGroup.Event)
				switch (module)
				{
					case EModule.Controller:
					case EModule.SpecData:
						return SpecDataTypePinIoaUspd(pinnumQnx);
					case EModule.ModuleMP04: case EModule.ModuleUSO: case EModule.ModuleTS:
					case EModule.ModuleTU: case EModule.ModuleTIT: case EModule.SubblocCP2:
					case EModule.SubblocTS2: case EModule.SubblocTU: case EModule.SubblocTIT:
					case EModule.SubblocTII2: case EModule.SubblocTS3: case EModule.SubblocTI:
						// CmdBool is tested before IsBool, so a command bool becomes OutputTU even
						// if IsBool would also accept it.
						if (dtype == EDType.CmdBool) return ETypePin.OutputTU;
						if (dtype.Is2Byte()) return ETypePin.EventTM;
						if (dtype.IsBool()) return ETypePin.FailTM;
						if (dtype.IsFloat()) return ETypePin.InputTIT;
						break;
					default: break;
				}

			if (dgrp == EDGroup.TU)
				switch (module)
				{

					// TU pins exist only for these modules; TU data for any other module,
					// including SubblocTS3 and SubblocTI, returns Any.
					case EModule.ModuleMP04: case EModule.ModuleUSO:
					case EModule.ModuleTU: case EModule.SubblocCP2: case EModule.SubblocTU:
						if (dtype == EDType.CmdBool) return ETypePin.OutputTU;
						if (dtype.IsBool()) return ETypePin.StateOutTU;
						if (dtype.IsByte()) return ETypePin.StateInTU;
						if (dtype.IsDoubleBool()) return ETypePin.OutputDTU;
						break;
					default: break;
				}

			return ETypePin.Any;

			ETypePin SpecDataTypePinIoaUspd(int ioa)
			{
				return ioa.in_interval(320, 394) ? ETypePin.InputTS : ETypePin.Any;
			}
		}

		/// <summary>
		/// Packed layout: bits 0..1 hold the data group and bits 2..7 the data type. Example: 0x1D
		/// gives group 1 and type 7.
		/// </summary>
		internal static EDType LL_DType(int dtgrp) { return (EDType)((dtgrp >> 2) & 0x3F); }
		internal static EDGroup LL_DGroup(int dtgrp) { return (EDGroup)(dtgrp & 3); }

		#endregion

		#region Аликасная сторона

		/// <summary>
		/// Empty text means ETask.Module. Unknown names fall back to a number in the 0..13
		/// interval, otherwise ETask.Any.
		/// </summary>
		protected static ETask GetTask(string task)
		{
			switch (task)
			{
				case "mod": case "": return ETask.Module;
				case "sub": return ETask.Subbloc;
				case "msg": return ETask.Msgdt;
				case "bmrz": return ETask.IED;
				case "schg": return ETask.PrData;
				case "scht": return ETask.Teplo;
				case "sche": return ETask.CEE;
				default:
					int t;
					if (int.TryParse(task, out t) && t.in_interval(0, 13)) return (ETask)t;
					return ETask.Any;
			}
		}
		/// <summary>
		/// Several aliases map to Sbor. Numbers in 0..24 are accepted, but only their low four bits
		/// survive GetTDevice.
		/// </summary>
		protected static EOType GetOType(string otype)
		{
			switch (otype)
			{
				case "pr": case "cp": case "cp2": case "": return EOType.Sbor;
				case "tu": return EOType.TU;
				case "ts": return EOType.TS;
				case "uso": return EOType.USO;
				case "conv": case "m": return EOType.Meter;
				case "tit": return EOType.TIT;
				case "tii": return EOType.TII;
				case "ti": return EOType.TI;
				case "ts3": return EOType.TS3;
				default:
					int t;
					if (int.TryParse(otype, out t) && t.in_interval(0, 24)) return (EOType)t;
					return EOType.Any;
			}
		}
		/// <summary>
		/// Empty text gives None, not Any. GetTypePin returns Any early only for Any, so None still
		/// goes through the group rules. "31" is special-cased to Any before the numeric fallback.
		/// </summary>
		protected static EDType GetDataType(string dtype)
		{
			switch (dtype)
			{
				case "": return EDType.None;
				case "dtasciz": return EDType.String;
				case "dtbool": return EDType.Bool;
				case "dt2bit": return EDType.Bit2;
				case "dtbyte": return EDType.Byte;
				case "dt2byte": return EDType.Byte2;
				case "dt3byte": return EDType.Byte3;
				case "dt4byte": return EDType.Byte4;
				case "dtQ3byte": return EDType.QByte3;
				case "dtQ4byte": return EDType.QByte4;
				case "dtcmdbool": return EDType.CmdBool;
				case "dtId136": return EDType.Id136;
				case "dtId139": return EDType.Id139;
				case "dtId145": return EDType.Id145;
				case "dtall": case "31": return EDType.Any;
				default:
					int t;
					if (int.TryParse(dtype, out t) && t.in_range(0, 40)) return (EDType)t;
					return EDType.Any;
			}
		}
		/// <summary>
		/// Empty text gives Event; text that is not recognised and not a number in 0..2 gives
		/// EDGroup.Any.
		/// </summary>
		protected static EDGroup GetDataGroup(string dgrp)
		{
			switch (dgrp)
			{
				case "": case "dfail": return EDGroup.Event;
				case "dts": case "dtit": case "dtii": return EDGroup.Mesuare;
				case "dtu": return EDGroup.TU;
				default:
					int t;
					if (int.TryParse(dgrp, out t) && t.in_interval(0, 2)) return (EDGroup)t;
					break;
			}
			return EDGroup.Any;
		}

		/// <summary>
		/// Works as the reverse of the parsers, but not exactly. Sbor is written as "cp". Meter, TI
		/// and Teplo have no alias and come out as numbers. Data types without a case, such as
		/// Id139 and Id145, are also written as numbers.
		/// </summary>
		static string AliasStringTObjId(ETask task, EOType otype, ushort devnum, EDType dtype, EDGroup dgrp, ushort pin)
		{
			string str_dgrp;
			switch (dgrp)
			{
				case EDGroup.Event: str_dgrp = "dfail"; break;
				case EDGroup.Mesuare: str_dgrp = "dtit"; break;
				case EDGroup.TU: str_dgrp = "dtu"; break;
				default:
					str_dgrp = ((int)dgrp).ToString();
					break;
			}
			string str_otype;
			switch (otype)
			{
				case EOType.Sbor: str_otype = "cp"; break;
				case EOType.USO: str_otype = "uso"; break;
				case EOType.TS: str_otype = "ts"; break;
				case EOType.TU: str_otype = "tu"; break;
				case EOType.TIT: str_otype = "tit"; break;
				case EOType.TII: str_otype = "tii"; break;
				case EOType.TS3: str_otype = "ts3"; break;
				default:
					str_otype = ((int)otype).ToString();
					break;
			}
			string str_task;
			switch (task)
			{
				case ETask.Module: str_task = "mod"; break;
				case ETask.IED: str_task = "bmrz"; break;
				case ETask.CEE: str_task = "sche"; break;
				case ETask.PrData: str_task = "schg"; break;
				case ETask.Subbloc: str_task = "sub"; break;
				case ETask.Msgdt: str_task = "msg"; break;
				default:
					str_task = ((int)task).ToString();
					break;
			}
			string str_dtype;
			switch (dtype)
			{

				case EDType.Bool: str_dtype = "dtbool"; break;
				case EDType.Bit2: str_dtype = "dt2bit"; break;
				case EDType.Byte: str_dtype = "dtbyte"; break;
				case EDType.Byte2: str_dtype = "dt2byte"; break;
				case EDType.Byte3: str_dtype = "dt3byte"; break;
				case EDType.QByte3: str_dtype = "dtQ3byte"; break;
				case EDType.Byte4: str_dtype = "dt4byte"; break;
				case EDType.QByte4: str_dtype = "dtQ4byte"; break;

				case EDType.String: str_dtype = "dtasciz"; break;
				case EDType.CmdBool: str_dtype = "dtcmdbool"; break;
				case EDType.Id136: str_dtype = "dtId136"; break;
				case EDType.Any: str_dtype = "dtall"; break;
				default:
					str_dtype = ((int)dtype).ToString();
					break;
			}
			return $"{str_task}.{str_otype}.{devnum}.{str_dtype}.{str_dgrp}.{pin}";
		}
		#endregion
	}

	/// <summary>
	/// Not seconds since 1970 but a packed layout: seconds in bits 0..5, minutes in 6..11, hour in
	/// 12..16, day in 17..21, month in 22..25 and years since 2000 in bits 26..31.
	/// </summary>
	public class Time4B
	{
		public byte Seconds;
		public byte Minutes;
		public byte Hour; // 0..23
		public byte Day; // 1..31
		public byte Month; // 1..12
		public ushort Year; // полный год

		/// <summary>
		/// Интерпретирует первые 4 байта массива данных в качетве даты \ времени в формате Uinx Time 
		/// где нет точности до милисекунд и смены четверти и тому подобного 
		/// </summary>
		/// <param name="unixTime">Unix время</param>
		public void SetData(int unixTime)
		{
			// Example: 0x04DE0000 gives year 2001, month 3, day 15, 00:00:00. The 6-bit seconds
			// and minutes fields can hold up to 63, which ToDateTime later rejects.
			Seconds = GetBits(unixTime, 0, 6);
			Minutes = GetBits(unixTime, 6, 6);
			Hour = GetBits(unixTime, 12, 5);
			Day = GetBits(unixTime, 17, 5);
			Month = GetBits(unixTime, 22, 4);
			Year = (ushort)(2000 + GetBits(unixTime, 26, 6));
		}

		public bool SetData(byte[] arr)
		{
			// Any length other than exactly 4 is refused with false. BitConverter reads the bytes
			// in the machine's byte order.
			if (arr.Count() == 4)
			{
				SetData(BitConverter.ToInt32(arr, 0));
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			return $"{Day:D2}.{Month:D2}.{Year:D4} {Hour:D2}:{Minutes:D2}:{Seconds:D2}";
		}

		/// <summary>
		/// Subtracts 1970-01-01 with no time-zone adjustment. An invalid date gives 0, not an
		/// exception.
		/// </summary>
		public int ToUnixTime()
		{
			DateTime dt = ToDateTime();
			if (dt != DateTime.MinValue)
				return (int)(dt - new DateTime(1970, 1, 1)).TotalSeconds;
			return 0;
		}

		public DateTime ToDateTime()
		{
			// A quick range check runs first. Combinations such as 31 February, or seconds over
			// 59, throw in the DateTime constructor and are caught as MinValue.
			if (Month == 0 || Day == 0 || Month > 12 || Day > 31)
				return DateTime.MinValue;
			try
			{
				return new DateTime(Year, Month, Day, Hour, Minutes, Seconds);
			}
			catch (Exception)
			{
				return DateTime.MinValue;
			}
		}
		/// <summary>
		/// Builds a mask of the given number of low bits and applies it after shifting right by
		/// offset; for example, bits 5 gives mask 0x1F. Bits 0 and 1 both give mask 1.
		/// </summary>
		private byte GetBits(int bt, int offset, int bits)
		{
			int mask = 0x0001;
			while (--bits > 0)
				mask = (mask << 1) | 0x00000001;

			if (offset > 0)
				bt >>= offset;

			return (byte)(bt & mask);
		}
	}
}
