/*
 * Converts the binary meter configuration cnt.cfg between 60-byte sections and the controller
 * model. LoadInfo splits the file into sections keyed by a 16-bit number: the top three bits are a
 * SectionGroup and the low 13 bits an ID, with 1..8000 used for meters. All sections are held in
 * _body, and the Get* readers decode byte and bit fields from it. LoadMainConfigurationFromFile,
 * LoadFullConfigurationFromCacheToDevices and ProcessToModel move these values into InfoCEE
 * objects and then into agents and meters. In the other direction, GetInfoDevices collects InfoCEE
 * data from the model, SetInfoVersionCenter and SetInfoDevices encode it through the Set* writers,
 * and SaveInfo stamps each section's key and checksum and writes the file. Readers need LoadInfo
 * to have filled _body, while writers create missing sections on demand.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Grid;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.IEDCsv;
using Melnoro.Common.Maths;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Electricity;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Strings;
using CEE = Melnoro.IKPBasis.CEE;

#endregion

namespace Melnoro.CfgFiles.CntCfg
{
	/// <summary>
	/// Этот класс содержит функции работы с файлом конфигурации CNT.CFG(bin).
	/// </summary>
	public class CntCfg : MemBinFile
	{
		/// <summary>
		/// Four-bit code kept in the low nibble of the version-center byte at FieldKPType;
		/// SetChannelOPC writes it and GetChannelOPC reads it.
		/// </summary>
		public enum ChannelOPC
		{
			eUnknowCH = 0x0,
			eHDLC = 0x1,
			eIEC101 = 0x2,
			eIEC104 = 0x3
		}

		/// <summary>
		/// Four-bit code in the low nibble of the byte at FieldGroup of the version-center section;
		/// GetInfoVersionCenter picks eV1 for controllers with old application software and eV2
		/// otherwise.
		/// </summary>
		public enum TypeGroupCEE
		{
			eUnknowCEE = 0x0,
			eV1 = 0x1,
			eV2 = 0x2,
			eNoGroup = 0x3
		}

		/// <summary>
		/// Four-bit code in the high nibble of the byte at FieldKPType; GetInfoVersionCenter always
		/// writes eUSPD_QNX.
		/// </summary>
		public enum TypeKP
		{
			eUnknowKP = 0x0,
			eUSPD_DOS = 0x1,
			eUSPD_QNX = 0x2,
			KT_51 = 0x3
		}

		/// <summary>
		/// Software code stored as the first byte of each five-byte version entry at FieldPUVers;
		/// GetVersions uses it as the dictionary key.
		/// </summary>
		public enum PO
		{
			eNone = 0x0,
			eoOPCServer3 = 0x1,
			eoValneviaDrv = 0x2,
			eoSchelectric = 0x3,
			eoUSPDConf = 0x4,
			eOPCServer3 = 0xF,
			eValneviaDrv = 0x10,
			eSchelectric = 0x11,
			eUSPDConf = 0x12
		}

		/// <summary>
		/// Names for the password level values; the two-bit level itself is read and written as a
		/// plain int by GetLevelPassword and SetLevelPassAccess.
		/// </summary>
		private enum LevelPassword
		{
			User = 0x0,
			Owner = 0x1,
			Factory = 0x2,
			NoPassword = 0x3
		}

		/// <summary>
		///   Группа секции в файле cnt.cfg (старшие три бита номера секции).
		/// </summary>
		private enum SectionGroup
		{
			Main = 0,       //0;  000b;  0000_0000_0000_0000
			Info = 1,       //1;  001b;  0010_0000_0000_0000
			State = 2,      //2;  010b;  0100_0000_0000_0000
			Extra = 3,      //3;  011b;  0110_0000_0000_0000
			Description = 5,//5;  101b;  1010_0000_0000_0000
			Name2 = 6,      //6;  110b;  1100_0000_0000_0000
			Name = 7,       //7;  111b;  1110_0000_0000_0000
		};

		/// <summary>
		/// Classification used for trace output: TypeSection derives it from a section's group and
		/// ID, and the load trace prints it together with its DescriptionExt text.
		/// </summary>
		private enum SectionType
		{
			[Description("Основная часть уставок СЭЭ")]
			SettingsCee = 0,

			[Description("Команды управления СЭЭ")]
			CommandCee,

			[Description("Состояние по СЭЭ")]
			StateCee,

			[Description("Дополнение конфигурации СЭЭ")]
			ExtraSettingsCee,

			[Description("Описание СЭЭ")]
			DescriptionCee,

			[Description("Имя СЭЭ")]
			NameCee1,

			[Description("Имя СЭЭ (часть 2)")]
			NameCee2,

			[Description("Описание ПО ЦП2 Учет")]
			VersionsUchet1,

			[Description("Описание ПО ЦП2 Учет (часть 2)")]
			VersionsUchet2,

			[Description("Каналы связи (RS232, RS485, MOXA)")]
			Channels,

			[Description("Описание версии ПО центра")]
			DescriptionCenter,

			[Description("Конец файла")]
			EndFile,

			[Description("??? Неизвестный тип секции")]
			UnknownSection
		}

		internal enum ChannelsRS
		{
			COM1 = 0,
			COM2,
			RS485_1,
			RS485_2,
			RS485_3,
			RS485_4,
			RS485_5,
			RS485_6,
			RS485_7,
			RS485_8,
		}

		/// <summary>
		/// Three-bit value stored in bits 5..7 of the channel byte at FieldCHANL; GetChannel and
		/// SetChannel translate it, together with the five-bit channel number, into a KP_Interface.
		/// </summary>
		internal enum ChannelType
		{
			RS232_RS485_ZILOG = 0,
			ETHERNET,
			INDEV,	//Не установлен
			CAN
		}

		/// <summary>
		/// Byte offsets inside a 60-byte meter settings section, each followed by the field's width
		/// in bytes. Bytes 0-1 hold the section key that LoadInfo reads and SaveInfo writes, byte 2
		/// is the channel byte, and bytes 58-59 hold the checksum.
		/// </summary>
		private const short FieldADDR = 0;					// 2

		private const short FieldCHANL = 2;					// 1
		private const short FieldSPEED = 3;					// 2
	
		private const short FieldTIMEOUT = 5;				// 1
		private const short FieldREP = 6;					// 1
		private const short FieldM_CHANL = 7;				// 1
		/// <summary>
		/// Four bytes read as a bit field: bits 0-17 are the aux mask, 20-21 the coefficient mode,
		/// 22-25 flags, 26-27 the password level, 28 the binary log and 29-31 the log level.
		/// </summary>
		private const short FieldM_AUX = 8;					// 4
		private const short FieldINT_AUX = 12;				// 2	
		private const short FieldIMP_KVT = 14;				// 2

		/// <summary>
		/// Two bytes of flags: bit 0 is stop bits, bits 2-6 are profile and time flags, bit 9 marks
		/// a 10-byte serial number, bit 12 is data bits, bits 13-14 are parity and bit 15 is the
		/// hex password.
		/// </summary>
		private const short FieldPARAM = 16;				// 2
		private const short FieldKFU = 18;					// 4
		private const short FieldKFI = 22;					// 4

		private const short FieldPASSW = 26;				// 10

		private const short FieldFLAG = 36;					// 1
		private const short FieldTARIFFS = 37;				// 1
		private const short FieldINT_MAX = 38;				// 1
		private const short FieldINT_POK = 39;				// 1
		/// <summary>
		/// Serial number in BCD: GetSerialNumber reads 6 or 10 bytes depending on FieldPARAM bit 9,
		/// while SetSerialNumber always writes 10.
		/// </summary>
		private const short FieldSN = 40;					// 10

		private const short FieldCLEAR_VAL = 50;			// 2
		private const short FieldSTYPE_CNT = 52;			// 1
		private const short FieldTYPE_CNT = 53;				// 1

		/// <summary>
		/// Device address used when FieldFLAG bit 7 is set; SetAddres always writes here because
		/// SaveInfo overwrites FieldADDR with the section key.
		/// </summary>
		private const short FieldADDR2 = 54;				// 2

		private const short FieldMODE_CEE_TC = 56;			// 2
		private const short FieldCRC16 = 58;				// 2

		/// <summary>
		/// Offsets for Extra sections, which carry a LAN device's host name and TCP port; they
		/// overlap the settings offsets because each section group has its own layout.
		/// </summary>
		private const short FieldHostname = 3;				// 20
		private const short FieldTcpPort = 23;				// 2

		/// <summary>
		/// Text offsets for Description, Name and Name2 sections. In a Name section the 53-byte
		/// name starting at 3 ends at byte 55, so the IED identifier at 56 sits right before the
		/// checksum.
		/// </summary>
		private const short FieldDescription = 3;			// 55
		private const short FieldName = 3;					// 53
		private const short FieldName2 = 3;					// 55
		private const short FieldID_IED = 56;				// 2

		/// <summary>
		/// Offsets in the version-center section: the KP address, a byte split into ChannelOPC
		/// (bits 0-3) and TypeKP (bits 4-7), a byte split into TypeGroupCEE and UchetSpace, and the
		/// software version table.
		/// </summary>
		private const short FieldKPAdr = 5;					// 1
		private const short FieldKPType = 6;				// 6[0-3]
		private const short FieldGroup = 7;					// 7[0-3]
		private const short FieldPUVers = 18;				// 5

		/// <summary>
		/// Every section in the file is exactly this size: LoadInfo steps through the file in
		/// 60-byte blocks and Section creates new ones at this length.
		/// </summary>
		private const short SizeSection = 60;				// число байт
		private const short SizeName = 53;					// размер имени в секции
		private const short SizeDescription = 55;			// размер описания объекта в секции
		private const short SizeHostname = 20;				// размер имени хоста в секции

		/// <summary>
		/// Section IDs outside the meter range 1..8000 that TypeSection recognises: 0 for common
		/// data, 8101 (0x1FA5) for the version center and 8001..8020 (0x1F41..0x1F54) for
		/// communication channels.
		/// </summary>
		private const int IdCommon = 0;						// Идентификатор секции с общими данными
		private const int IdVersionCenter = 0x1FA5;			// Идентификатор секции с версией ПО центра
		private const int IdChannelBegin = 0x1F41;			// Идентификатор первой секции каналов связи
		private const int IdChannelEnd = 0x1F54;			// Идентификатор последней секции каналов связи

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		// Индекс количество секций – ключ – тело секции.
		private readonly Dictionary<int, byte[]> _body = new Dictionary<int, byte[]>();

		/// <summary>
		/// Loads cnt.cfg from the TM folder under dir and reads the accounting space from the high
		/// nibble at FieldGroup of the version-center section. A missing file, or a file without
		/// that section, gives UchetSpace.Unknown. Loading replaces the sections held in _body.
		/// </summary>
		public UchetSpace GetUchetSpace(string dir)
		{
			UchetSpace res = UchetSpace.Unknown;
			if (this.LoadInfo(dir.CombineWin("/TM/cnt.cfg")))
			{
				// Key of the version-center section in group Main: 0 << 13 | 0x1FA5 = 0x1FA5.
				int section = GenSection(SectionGroup.Main, IdVersionCenter);
				foreach (var s in ListSections())
				{
					if (s == section)
					{
						res = this.GetUchetSpace(section);
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Returns true as soon as the loaded file has a Main-group section whose ID is in the
		/// meter range 1..8000; a missing file or no such section gives false.
		/// </summary>
		public bool IsExistCEE(string dir)
		{
			if (LoadInfo(dir.CombineWin("/TM/cnt.cfg")))
			{
				foreach (var s in ListSections())
				{
					if (GroupSection(s) == SectionGroup.Main)
					{
						if (IsCee(IdSection(s)))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds one InfoCEE per meter ID found in the file. Type, subtype, template, interface
		/// and address come from the Main section; names, descriptions and the IED identifier come
		/// from the Name, Name2 and Description sections. Results are keyed by meter ID, so
		/// sections of the same meter merge into one entry. An unreadable file yields an empty
		/// sequence, and a loaded file stays in _body for LoadFullConfigurationFromCacheToDevices.
		/// </summary>
		public IEnumerable<InfoCEE> LoadMainConfigurationFromFile(string fileName, List<IEDDeviceCsv.InfoDevice> typeDevices)
		{
			Dictionary<int, InfoCEE> res = new Dictionary<int, InfoCEE>();
			if (!this.LoadInfo(fileName))
			{
				// Файл не загружен
				return Enumerable.Empty<InfoCEE>();
			}

			// Tracks per meter whether a Description section was seen, so that its text wins over
			// the description embedded after '|' in the Name section, whichever section comes
			// first.
			Dictionary<int, bool> descriptionLoaded = new Dictionary<int, bool>();
			// Long names are split across a Name section (part 1) and a Name2 section (part 2);
			// both are gathered first and joined after the loop.
			var namesPart1 = new Dictionary<int, string>();
			var namesPart2 = new Dictionary<int, string>();
			foreach (var section in ListSections())
			{
				int idSection = IdSection(section);
				if (IsCee(idSection))
				{
					InfoCEE infoCee;
					if (!res.TryGetValue(idSection, out infoCee))
					{
						res[idSection] = infoCee = new InfoCEE();
						infoCee.ID_CEE = idSection;
						descriptionLoaded[idSection] = false;
					}
					var type = GroupSection(section);
					if (type == SectionGroup.Main)
					{
						infoCee.TypeCEE = GetTypeCEE(section);
						infoCee.SubTypeCEE = GetSubTypeCEE(section);
						infoCee.TemplateCsv = GetTemplateCsv(infoCee.TypeCEE, infoCee.SubTypeCEE);

						infoCee.SelectInterface = GetChannel(section, KP_Interface.KP_NONE);
						// For CE303_3V the roles swap: the Main section's address field holds the
						// IED identifier and the Name section's ID field holds the device address.
						// GetInfoDevices and SetInfoDevices write them in the same swapped way.
						// GetAddress returns a 16-bit number for this type, so int.Parse gets
						// digits.
						if (infoCee.TypeCEE == TypeCEE.Energomera_CE303_3V)
						{
							infoCee.ID_IED = int.Parse(GetAddress(section));
						}
						else
						{
							infoCee.DeviceAddress = GetAddress(section);
						}
					}
					else if (type == SectionGroup.Name)
					{
						// This test uses the TypeCEE set from the Main section, so it gives the
						// swapped result only if that meter's Main section was enumerated before
						// its Name section.
						if (infoCee.TypeCEE == TypeCEE.Energomera_CE303_3V)
						{
							infoCee.DeviceAddress = this.GetID_IED(section).ToString();
						}
						else
						{
							infoCee.ID_IED = this.GetID_IED(section);
						}
						namesPart1[idSection] = this.GetName(section);
						// Takes the text after the first '|' of the name as the description unless
						// a Description section has already set it; a later Description section
						// still overwrites it.
						if (!descriptionLoaded.TryGetValue(idSection, out var exists) || !exists)
						{
							infoCee.Description = this.GetDescriptionFromName(section);
						}
					}
					else if (type == SectionGroup.Description)
					{
						infoCee.Description = this.GetDescriptionOrName(section);
						descriptionLoaded[idSection] = true;
					}
					else if (type == SectionGroup.Name2)
					{
						namesPart2[idSection] = this.GetDescriptionOrName(section);
					}
				}
			}
			// Second pass: joins the name parts and fills gaps from the CSV device list, matched
			// by meter ID.
			foreach (var pair in res)
			{
				var x = pair.Value;
				string name = string.Empty;
				string name1;
				if (namesPart1.TryGetValue(x.ID_CEE, out name1)) //part1
				{
					name = name1;
				}
				string name2;
				if (namesPart2.TryGetValue(x.ID_CEE, out name2))
				{
					// Example: a 60-byte name is stored as 52 bytes in Name and 8 in Name2 (see
					// SetName and SetName2), and joining the parts restores all 60.
					name += name2;
				}
				x.Name = name;

				if (typeDevices != null && typeDevices.Count > 0)
				{
					IEDDeviceCsv.InfoDevice info = typeDevices.FirstOrDefault(i => i.ID_CEE == pair.Key);
					if (info != null)
					{
						// The CSV IED identifier is used only when the file gave none; GetID_IED
						// returns -1 for 0xFFFF and 0 for a cleared field.
						if (x.ID_IED <= 0)
						{
							x.ID_IED = info.ID_IED;
						}
						if (string.IsNullOrWhiteSpace(x.Name))
						{
							x.Name = info.Name;
						}
						// The CSV template replaces the one derived from type and subtype whenever
						// the CSV entry has one, and also when the derived one is empty.
						if (string.IsNullOrWhiteSpace(x.TemplateCsv) || !string.IsNullOrWhiteSpace(info.TemplateCsv))
						{
							x.TemplateCsv = info.TemplateCsv;
						}
					}
				}
			}
			return res.Values;
		}

		/// <summary>
		///   Метод загружает полную конфигурацию в кэшированные устройства.
		/// </summary>
		public bool LoadFullConfigurationFromCacheToDevices(IEnumerable<InfoDeviceBase> ceeDevices)
		{
			// Fills the given devices with the detailed settings of the sections already in _body,
			// so LoadInfo must have run on this instance first (LoadMainConfigurationFromFile and
			// LoadInfoDevices do that). Returns false only for an empty device list; sections with
			// no matching device are skipped.
			if (!ceeDevices.Any())
			{
				return false;
			}
			int[] sections = ListSections();
			this._logger.Trace("[cnt.cfg] секций={0}", sections.Length);
			foreach (var section in sections)
			{
				var sectionType = GroupSection(section);
				var idSection = IdSection(section);
				var type = TypeSection(section);
				// Logs the key in hex, the group as a number, the ID and the section type; for
				// example, key 0xE005 logs group 7 and ID 5.
				this._logger.Trace("Секция[0x{0:X4}]={1:D}.{2} - {3} | {4}", section, sectionType, idSection, type,
					type.DescriptionExt());
				if (!IsCee(idSection))
				{
					this._logger.Trace(" Пропуск ID вне диапазона");
					continue;
				}
				// Matches by meter ID only; the first device with that ID wins.
				var device = ceeDevices.FirstOrDefault(c => c.Cee != null && c.Cee.ID_CEE == idSection);
				if (device == null)
				{
					this._logger.Trace(" Пропуск ID не найден среди СЭЭ");
					continue;
				}
				var info = device.Cee;

				// Extra sections carry only the LAN host and port; they are handled before the
				// group filter because they are not Main sections.
				if ((sectionType == SectionGroup.Extra) && (info.Channel != null))
				{
					info.Channel.IpAddress = GetHostname(section);
					info.Channel.TcpPort = GetTcpPort(section);
					this._logger.Trace(" СЭЭ host({0}) port({1})", info.Channel.IpAddress, info.Channel.TcpPort);
					continue;
				}
				if (sectionType != SectionGroup.Main)
				{
					this._logger.Trace(" Пропуск секции из grp");
					continue;
				}

				// Which channel parameters apply depends on the interface group taken from the
				// Main section. For LAN, only repeats and timeout come from this section; host and
				// port come from the Extra section. Other groups leave the channel untouched. Both
				// branches dereference info.Channel, so it must be non-null here.
				switch (info.SelectInterface.Group())
				{
					case KP_InterfaceGroup.RS232:
					case KP_InterfaceGroup.RS485:
						{
							info.Channel.CheckBusyChannel = this.GetChannelCheck(section);
							info.Channel.CountRepeats = this.GetCountRepeats(section);
							info.Channel.SwitchSpeed = this.GetSwitchSpeed(section);
							// The file keeps one flag per serial parameter: a set flag means 2
							// stop bits or 7 data bits.
							info.Channel.StopBits = this.GetStop2Bit(section) ? 2 : 1;
							info.Channel.DataBits = this.GetDataBit7(section) ? 7 : 8;
							info.Channel.Parity = this.GetParityCheck(section);
							info.Channel.BaudRate = this.GetSpeedChannel(section);
							info.Channel.TimeOut = this.GetTimeOut(section);
						}
						break;
					case KP_InterfaceGroup.LAN:
						{
							info.Channel.CountRepeats = this.GetCountRepeats(section);
							info.Channel.TimeOut = this.GetTimeOut(section);
						}
						break;
				}
				// Activity, aux settings, password, serial number and the remaining flags are
				// copied whatever the interface group.
				info.Activity = this.GetActiveCounter(section);

				info.PeriodAUX = this.GetPeriodAux(section);
				info.MaskAUX = this.GetMaskAux(section);

				info.Password = this.GetPasswordHexString(section);
				info.ModePassword = this.GetLevelPassword(section);

				info.SerialNumber = this.GetSerialNumber(section);

				info.FixedImplied = this.GetFixedImplied(section);

				// A stored mode of NoCoef is read as User, the same substitution that
				// ProcessToModel makes.
				var mode = this.GetModeKoef(section);
				if (mode == CEE_Coef.NoCoef)
				{
					mode = CEE_Coef.User;
				}
				info.ModeCoefficients = mode;
				info.KU_CFG = this.GetKoefVoltage(section);
				info.KI_CFG = this.GetKoefCurrent(section);

				info.CorrectHour = this.GetTimeAdjustment(section);
				info.ExchangeProfile1And2 = this.GetSwapArrays(section);

				info.SearchDBforTU = this.GetSearchDBforTU(section);
				info.PeriodProfileTU = this.GetPeriodProfileTU(section);

				info.BinaryLog = this.GetBinaryDebug(section);
				info.LogLevel = this.GetDebuggingControl(section);

				info.Energy1 = GetEnergy1(section);
				info.Energy2 = GetEnergy2(section);
				info.Energy3 = GetEnergy3(section);
				info.Energy4 = GetEnergy4(section);
				info.EnergySupported1 = GetSupportEnergy1(section);
				info.EnergySupported2 = GetSupportEnergy2(section);
				info.EnergySupported3 = GetSupportEnergy3(section);
				info.EnergySupported4 = GetSupportEnergy4(section);

				info.Tarif1 = GetTarif1(section);
				info.Tarif2 = GetTarif2(section);
				info.Tarif3 = GetTarif3(section);
				info.Tarif4 = GetTarif4(section);
				info.PowerProfile1 = GetPowerProfile1(section);
				info.PowerProfile2 = GetPowerProfile2(section);
				info.ConsumptionPerDay = GetConsumptionPerDay(section);
				info.ConsumptionPerMonth = GetConsumptionMonth(section);
			}
			return true;
		}


		/// <summary>
		/// Same as LoadMainConfigurationFromFile, for the cnt.cfg in the TM folder under dir.
		/// </summary>
		public IEnumerable<InfoCEE> LoadInfoDevices(string dir, List<IEDDeviceCsv.InfoDevice> typeDevices)
		{
			return LoadMainConfigurationFromFile(dir.CombineWin("/TM/cnt.cfg"), typeDevices);
		}

		/// <summary>
		/// Applies the loaded file to controller kp: first the section settings are copied into the
		/// devices, then ProcessToModel builds agents and meters. A null or empty device list
		/// counts as success and leaves the model untouched. Relies on _body having been filled by
		/// an earlier load on this instance.
		/// </summary>
		public bool ToModel(Controller kp, ICollection<InfoDevice> ceeDevices)
		{
			this._logger.Trace("Начало обработки: Устройств всего={0}", ceeDevices == null ? 0 : ceeDevices.Count);
			bool result = ceeDevices == null || ceeDevices.Count == 0;
			if (!result)
			{
				result = LoadFullConfigurationFromCacheToDevices(ceeDevices.Select(d => d));
				if (result)
				{
					result = ProcessToModel(kp, ceeDevices);
				}
			}
			this._logger.Trace("Завершение обработки: Результат={0}", result);
			return result;
		}

		/// <summary>
		/// Builds the version-center record for kp with fixed values: channel eUnknowCH, KP type
		/// eUSPD_QNX and software eSchelectric. The group is eV1 for old application software and
		/// eV2 otherwise.
		/// </summary>
		public InfoVersionCenter GetInfoVersionCenter(Controller kp)
		{
			var section = GenSection(SectionGroup.Main, IdVersionCenter);
			TypeGroupCEE group = kp.IsOldApplicationSoftware()
									? TypeGroupCEE.eV1
									: TypeGroupCEE.eV2;
			return new InfoVersionCenter(section, kp.DeviceAddress, ChannelOPC.eUnknowCH, TypeKP.eUSPD_QNX, group, kp.Accounting.UchetSpace, PO.eSchelectric, kp.SoftwareType);
		}

		/// <summary>
		/// Each setter writes a separate field of section center.ID, which Section creates
		/// zero-filled when absent. Only one version entry is written, the first of the eight slots
		/// that GetVersions reads.
		/// </summary>
		public void SetInfoVersionCenter(InfoVersionCenter center)
		{
			this.SetChannelUnknown(center.ID);
			this.SetAddressKP(center.ID, center.AddressKP);
			this.SetChannelOPC(center.ID, center.ChannelOPCType);
			this.SetTypeKP(center.ID, center.KPType);
			this.SetGroupAccount(center.ID, center.GroupCEEType);
			this.SetUchetSpace(center.ID, center.UchetSpaceType);
			this.SetVersion(center.ID, center.POType, center.Version);
		}

		/// <summary>
		/// Regenerates cnt.cfg from scratch: _body is cleared so no section from an earlier load
		/// survives, and identifiers are assigned before they are read. The returned file names are
		/// prefixed with /TM/, and the result is empty when nothing was saved.
		/// </summary>
		public IEnumerable<string> FromModel(Controller kp, string dir)
		{
			this._body.Clear();
			kp.InitIdentificatorsCee();
			kp.InitIdentificatorsIed();
			var version_center = GetInfoVersionCenter(kp);
			var meters = GetInfoDevices(kp);
			var list = ToFile(version_center, meters, dir.CombineWin("/TM/"));
			return list.Select(x => Path.Combine("/TM/", x));
		}

		/// <summary>
		/// Loads the file and returns its meters as base devices with full settings; the success
		/// flag of the detailed load is only traced.
		/// </summary>
		public IEnumerable<InfoDeviceBase> FromFile(string filePath, List<IEDDeviceCsv.InfoDevice> typeDevices)
		{
			var result = new List<InfoDeviceBase>();
			var main = LoadMainConfigurationFromFile(filePath, typeDevices);
			// On a non-empty file the loaded and merged devices are returned.
			if (main == null || main.Count() == 0)
			{
				return result;
			}
			// Merges with an empty IED list, so the devices come only from the file's meters.
			IList<InfoDeviceBase> ceeDevices = Logic.KP.TemplatesDevice.MergeBaseDevices(new List<InfoIED>(), main);

			this._logger.Trace("Начало обработки: Устройств всего={0}", ceeDevices.Count());
			bool result2 = this.LoadFullConfigurationFromCacheToDevices(ceeDevices);

			this._logger.Trace("Завершение обработки: Результат={0}", result2);
			return ceeDevices;
		}

		/// <summary>
		/// Encodes the version center and all meters into _body and writes cnt.cfg into dir,
		/// returning the bare file name on success. Sections already in _body are kept and saved
		/// too, which is why FromModel clears them first.
		/// </summary>
		public IEnumerable<string> ToFile(InfoVersionCenter versionCenter, IEnumerable<InfoDeviceBase> meters, string dir)
		{
			const string fileName = "cnt.cfg";
			LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);
			this.SetInfoVersionCenter(versionCenter);
			this.SetInfoDevices(versionCenter, meters);
			return this.SaveInfo(dir, fileName);
		}

		#region private

		/// <summary>
		/// Returns the text between the first and second '|' of the Name field, or empty when there
		/// is no '|'. With SetNameAndDescription writing "N|D|", this gives "D".
		/// </summary>
		private string GetDescriptionFromName(int section)
		{
			var bytes = this.ReadBytes(section, FieldName, SizeName);
			var name = Encoding.GetEncoding(1251).GetString(bytes);
			var array = name.Split('|');
			if (array.Count() <= 1)
			{
				return string.Empty;
			}
			return array[1];
		}

		/// <summary>
		/// Reads the 55-byte text field at offset 3 and returns everything before the first '|'; it
		/// serves both Description and Name2 sections, which share that layout.
		/// </summary>
		private string GetDescriptionOrName(int section)
		{
			var bytes = this.ReadBytes(section, FieldDescription, SizeDescription);
			var name = Encoding.GetEncoding(1251).GetString(bytes);
			return name.Split('|')[0];
		}

		/// <summary>
		/// Rebuilds the name from the '|'-separated field: the first part always, then further
		/// parts joined by '|' until one is empty once zero bytes are removed. Trace: "N|D|" plus
		/// zero padding splits into N, D and zeros, and the result is "N|D"; SetName's "N|" plus
		/// padding gives just "N".
		/// </summary>
		private string GetName(int section)
		{
			var bytes = this.ReadBytes(section, FieldName, SizeName);
			var array = Encoding.GetEncoding(1251).GetString(bytes).Split('|');
			string res = string.Empty;
			if (array.Length > 0)
			{
				res += array[0];
			}
			int index = 1;
			var next_name = string.Empty;
			// Each pass appends the part fetched in the previous pass, so the first pass only
			// fetches; an empty part ends the loop before it is appended.
			do
			{
				if (!string.IsNullOrWhiteSpace(next_name))
				{
					res += "|";
					res += next_name;
				}
				if (array.Length <= index)
				{
					break;
				}
				next_name = array[index];
				index++;
			} while (next_name.Trim('\0').Length > 0);
			return res;
		}

		/// <summary>
		/// Reads the 16-bit IED identifier of a Name section as signed, so 0xFFFF becomes -1, which
		/// LoadMainConfigurationFromFile treats as absent.
		/// </summary>
		private int GetID_IED(int section)
		{
			return (short)ReadUInt16(section, FieldID_IED);
		}

		/// <summary>
		/// SetHostname pads host names shorter than 20 bytes with zero bytes; those are trimmed
		/// here.
		/// </summary>
		private string GetHostname(int section)
		{
			var bytes = this.ReadBytes(section, FieldHostname, SizeHostname);
			return Encoding.GetEncoding(1251).GetString(bytes).TrimEnd('\0');
		}

		private ushort GetTcpPort(int section)
		{
			return this.ReadUInt16(section, FieldTcpPort);
		}

		/// <summary>
		/// EPQS1 meters use the serial number as their address. Otherwise FieldFLAG bit 7 chooses
		/// between FieldADDR2 and FieldADDR; files written by SaveInfo always set that bit, because
		/// FieldADDR there holds the section key.
		/// </summary>
		private string GetAddress(int section)
		{
			if (this.GetTypeCEE(section) == TypeCEE.EPQS1)
			{
				return this.GetSerialNumber(section);
			}
			bool used = this.ReadBool(section, FieldFLAG, 7);
			return this.ReadUInt16(section, used ? FieldADDR2 : FieldADDR).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Channel number: the low five bits (0..31) of the channel byte.
		/// </summary>
		private int GetChannelNum(int section)
		{
			return this.ReadDigit(section, FieldCHANL, 0, 5);
		}

		/// <summary>
		/// Channel type: the upper three bits of the same byte.
		/// </summary>
		private ChannelType GetChannelType(int section)
		{
			return (ChannelType)this.ReadDigit(section, FieldCHANL, 5, 3);
		}

		/// <summary>
		/// Translates channel type and number into a KP_Interface, the inverse of SetChannel. Type
		/// values not in the enum fall into the serial branch through default.
		/// </summary>
		private KP_Interface GetChannel(int section, KP_Interface portDefault)
		{
			switch (this.GetChannelType(section))
			{
				case ChannelType.RS232_RS485_ZILOG:
				default:
					{
						int chanNum = this.GetChannelNum(section);
						if (chanNum >= 2)
						{
							// Channel numbers from 2 upward map to the RS485 group and 0 and 1 to
							// RS232, both offset by one: number 0 gives RS232+1, number 2 gives
							// RS485+1. SetChannel applies the inverse mapping.
							return (KP_Interface)((int)KP_InterfaceGroup.RS485 + 1 + chanNum - 2);
						}
						return (KP_Interface)((int)KP_InterfaceGroup.RS232 + 1 + chanNum);
					}
				case ChannelType.ETHERNET:
					// LAN interfaces use the number as is, without the +1 used by the serial and
					// CAN branches.
					return (KP_Interface)((int)KP_InterfaceGroup.LAN + this.GetChannelNum(section));
				case ChannelType.INDEV:
					return KP_Interface.KP_NONE;
				case ChannelType.CAN:
					return (KP_Interface)((int)KP_InterfaceGroup.CAN + 1 + this.GetChannelNum(section));
			}
		}

		/// <summary>
		/// The baud rate is split over 18 bits: the low 16 at FieldSPEED and two high bits at
		/// FieldREP bits 5-6. Example: 115200 is stored as 49664 with high part 1, and 49664 +
		/// 65536 * 1 = 115200.
		/// </summary>
		private int GetSpeedChannel(int section)
		{
			var spLow = this.ReadUInt16(section, FieldSPEED);
			int spHigh = this.ReadDigit(section, FieldREP, 5, 2);
			return spLow + (65536 * spHigh);
		}

		/// <summary>
		/// The stored byte counts units of DividerTimeout. For example, a Pulsar meter with stored
		/// 4 gives 4 * 500 = 2000, and a default type with stored 40 gives 200.
		/// </summary>
		private int GetTimeOut(int section)
		{
			return this.ReadDigit(section, FieldTIMEOUT, 0, 8) * this.DividerTimeout(section);
		}

		/// <summary>
		/// Reads the meter type and channel type from the section itself, so a writer must set both
		/// before SetTimeOut uses this divider.
		/// </summary>
		private int DividerTimeout(int section)
		{
			TypeCEE cee = this.GetTypeCEE(section);
			bool Enthernet = this.GetChannelType(section) == ChannelType.ETHERNET;
			return DividerTimeout(cee, Enthernet);
		}

		/// <summary>
		/// Decodes the BCD serial number: 10 bytes (20 digits) when FieldPARAM bit 9 is set,
		/// otherwise 6 bytes (12 digits). Leading zeros are removed, so an all-zero field reads as
		/// an empty string.
		/// </summary>
		private string GetSerialNumber(int section)
		{
			return Bcd2Str(this.ReadBytes(section, FieldSN, this.ReadBool(section, FieldPARAM, 9) ? 10 : 6)).TrimStart('0');
		}

		/// <summary>
		/// Bits 0-3 of FieldM_CHANL select energies 1-4 and bits 4-7 mark them as supported; only
		/// bits 0-3 have setters here.
		/// </summary>
		private bool GetEnergy1(int section)
		{
			return this.ReadBool(section, FieldM_CHANL, 0);
		}

		private bool GetEnergy2(int section)
		{
			return this.ReadBool(section, FieldM_CHANL, 1);
		}

		private bool GetEnergy3(int section)
		{
			return this.ReadBool(section, FieldM_CHANL, 2);
		}

		private bool GetEnergy4(int section)
		{
			return this.ReadBool(section, FieldM_CHANL, 3);
		}

		private bool GetSupportEnergy1(int section)
		{
			return this.ReadBool(section, FieldM_CHANL, 4);
		}

		private bool GetSupportEnergy2(int section)
		{
			return this.ReadBool(section, FieldM_CHANL, 5);
		}

		private bool GetSupportEnergy3(int section)
		{
			return this.ReadBool(section, FieldM_CHANL, 6);
		}

		private bool GetSupportEnergy4(int section)
		{
			return this.ReadBool(section, FieldM_CHANL, 7);
		}


		/// <summary>
		/// Repeats are the low five bits of FieldREP (0..31); bits 5-6 belong to the baud rate and
		/// bit 7 to the speed switch.
		/// </summary>
		private int GetCountRepeats(int section)
		{
			return this.ReadDigit(section, FieldREP, 0, 5);
		}

		/// <summary>
		/// Bit 7 is stored inverted: a clear bit means switching is on. SetSwitchSpeed inverts in
		/// the same way.
		/// </summary>
		private bool GetSwitchSpeed(int section)
		{
			return !this.ReadBool(section, FieldREP, 7);
		}

		private bool GetStop2Bit(int section)
		{
			return this.ReadBool(section, FieldPARAM, 0);
		}

		private bool GetPowerProfile1(int section)
		{
			return this.ReadBool(section, FieldPARAM, 2);
		}

		private bool GetTimeAdjustment(int section)
		{
			return this.ReadBool(section, FieldPARAM, 3);
		}

		private bool GetPowerProfile2(int section)
		{
			return this.ReadBool(section, FieldPARAM, 4);
		}

		private bool GetConsumptionPerDay(int section)
		{
			return this.ReadBool(section, FieldPARAM, 5);
		}

		private bool GetConsumptionMonth(int section)
		{
			return this.ReadBool(section, FieldPARAM, 6);
		}

		private bool GetDataBit7(int section)
		{
			return this.ReadBool(section, FieldPARAM, 12);
		}

		/// <summary>
		/// Two-bit parity code at FieldPARAM bits 13-14; InfoChannel.ParityToString turns it into
		/// the model's text.
		/// </summary>
		private int GetParityCheck(int section)
		{
			return ReadDigit(section, FieldPARAM, 13, 2);
		}

		private bool GetChannelCheck(int section)
		{
			return this.ReadBool(section, FieldFLAG, 0);
		}

		/// <summary>
		/// FieldFLAG bit 3 is stored inverted: a cleared bit means the meter is active, so a
		/// zero-filled section reads as active.
		/// </summary>
		private bool GetActiveCounter(int section)
		{
			return !this.ReadBool(section, FieldFLAG, 3);
		}

		private bool GetSwapArrays(int section)
		{
			return this.ReadBool(section, FieldFLAG, 4);
		}

		private bool GetUseSpark(int section)
		{
			return this.ReadBool(section, FieldFLAG, 6);
		}

		/// <summary>
		/// Low 18 bits of FieldM_AUX, matching the bits SetInputActivitiesByMask interprets
		/// (0x00001 up to 0x20000).
		/// </summary>
		private int GetMaskAux(int section)
		{
			return this.ReadDigit(section, FieldM_AUX, 0, 18);
		}

		/// <summary>
		/// Coefficient mode from bits 20-21 of FieldM_AUX, cast to CEE_Coef.
		/// </summary>
		private CEE_Coef GetModeKoef(int section)
		{
			return (CEE_Coef)this.ReadDigit(section, FieldM_AUX, 20, 2);
		}

		private bool GetSearchDBforTU(int section)
		{
			return this.ReadBool(section, FieldM_AUX, 22);
		}

		private bool GetResetProf1(int section)
		{
			return this.ReadBool(section, FieldM_AUX, 23);
		}

		private bool GetResetProf2(int section)
		{
			return this.ReadBool(section, FieldM_AUX, 24);
		}

		private bool GetResetJournalCEE(int section)
		{
			return this.ReadBool(section, FieldM_AUX, 25);
		}

		/// <summary>
		/// Password level from bits 26-27, returned as a plain int 0..3.
		/// </summary>
		private int GetLevelPassword(int section)
		{
			return this.ReadDigit(section, FieldM_AUX, 26, 2);
		}

		private bool GetBinaryDebug(int section)
		{
			return this.ReadBool(section, FieldM_AUX, 28);
		}

		/// <summary>
		/// Функция возвращает уровень детализации журнала
		/// <para>0 – Выключено</para>
		/// <para>1 – Командные сообщения</para>
		/// <para>2 – Информационные сообщения</para>
		/// <para>3 – Отладочные сообщения</para>
		/// <para>4 – Дополнительные отладочные сообщения</para>
		/// <para>5 – Журнал включён и отображается сразу в окне просмотра журнала</para>
		/// <para>6 – Сообщения журнала дополнительные</para>
		/// </summary>
		private int GetDebuggingControl(int section)
		{
			return ReadDigit(section, FieldM_AUX, 29, 3);
		}

		/// <summary>
		/// Six-bit period (0..63) in FieldINT_MAX; bits 6 and 7 of the same byte hold the hours-max
		/// and DB flags.
		/// </summary>
		private int GetPeriodProfileTU(int section)
		{
			return this.ReadDigit(section, FieldINT_MAX, 0, 6);
		}

		/// <summary>
		/// Bit 6 is inverted like the activity flag.
		/// </summary>
		private bool GetUseHoursMax(int section)
		{
			return !this.ReadBool(section, FieldINT_MAX, 6);
		}

		private bool GetCommDBforTU(int section)
		{
			return this.ReadBool(section, FieldINT_MAX, 7);
		}

		/// <summary>
		/// The meter type is the raw byte at FieldTYPE_CNT cast to TypeCEE; values not defined in
		/// the enum reach GetTemplateCsv's default branch.
		/// </summary>
		private TypeCEE GetTypeCEE(int section)
		{
			return (TypeCEE)this.ReadBytes(section, FieldTYPE_CNT, 1)[0];
		}

		/// <summary>
		/// A subtype byte of 0xFF means none and becomes -1; SetSubTypeCEE writes -1 back as 0xFF
		/// through its byte cast.
		/// </summary>
		private int GetSubTypeCEE(int section)
		{
			byte type_pr = this.ReadBytes(section, FieldSTYPE_CNT, 1)[0];
			return type_pr == 0xFF ? -1 : type_pr;
		}

		private int GetFixedImplied(int section)
		{
			return this.ReadUInt16(section, FieldIMP_KVT);
		}

		/// <summary>
		/// Bits 1-4 of FieldTARIFFS hold tariffs 1-4; SaveInfo sets bit 0 for every meter settings
		/// section.
		/// </summary>
		private bool GetTarif1(int section)
		{
			return this.ReadBool(section, FieldTARIFFS, 1);
		}

		private bool GetTarif2(int section)
		{
			return this.ReadBool(section, FieldTARIFFS, 2);
		}

		private bool GetTarif3(int section)
		{
			return this.ReadBool(section, FieldTARIFFS, 3);
		}

		private bool GetTarif4(int section)
		{
			return this.ReadBool(section, FieldTARIFFS, 4);
		}

		/// <summary>
		/// The two profile periods share FieldINT_POK, four bits each (0..15).
		/// </summary>
		private int GetPeriodProf1(int section)
		{
			return this.ReadDigit(section, FieldINT_POK, 0, 4);
		}

		private int GetPeriodProf2(int section)
		{
			return this.ReadDigit(section, FieldINT_POK, 4, 4);
		}

		private int GetClearVal(int section)
		{
			return (int)this.ReadUInt16(section, FieldCLEAR_VAL);
		}

		/// <summary>
		/// A ten-bit value with a two-bit multiplier code: 0 keeps it, 1 multiplies by 30, 2 by 60
		/// and 3 by 120. Example: stored 100 with code 2 gives 6000.
		/// </summary>
		private int GetPeriodQueryTs(int section)
		{
			int res = this.ReadDigit(section, FieldMODE_CEE_TC, 0, 10);
			int mode_v = ReadDigit(section, FieldMODE_CEE_TC, 10, 2);
			switch (mode_v)
			{
				case 1:
					res *= 30;
					break;
				case 2:
					res *= 60;
					break;
				case 3:
					res *= 120;
					break;
			}
			return res;
		}

		private int GetModeTs1(int section)
		{
			return this.ReadDigit(section, FieldMODE_CEE_TC, 12, 2);
		}

		private int GetModeTs2(int section)
		{
			return this.ReadDigit(section, FieldMODE_CEE_TC, 14, 2);
		}

		private ushort GetCRC16(int section)
		{
			return this.ReadUInt16(section, FieldCRC16);
		}

		/// <summary>
		/// Decoded with BitConverter.ToSingle, so the four stored bytes are read in the machine's
		/// byte order.
		/// </summary>
		private float GetKoefVoltage(int section)
		{
			return BitConverter.ToSingle(this.ReadBytes(section, FieldKFU, 4), 0);
		}

		private float GetKoefCurrent(int section)
		{
			return BitConverter.ToSingle(this.ReadBytes(section, FieldKFI, 4), 0);
		}

		/// <summary>
		/// Formats all ten password bytes, zero ones included, as upper-case hex pairs joined by
		/// '-', e.g. 01-02-00-00-00-00-00-00-00-00; SetPasswordHexString parses this format.
		/// </summary>
		private string GetPasswordHexString(int section)
		{
			var bytes = GetPasswordBytes(section);
			string hex = string.Empty;
			foreach (byte b in bytes)
			{
				if (!string.IsNullOrEmpty(hex))
				{
					hex += "-";
				}
				hex += b.ToString("X2");
			}
			return hex;
		}

		private byte[] GetPasswordBytes(int section)
		{
			return this.ReadBytes(section, FieldPASSW, 10);
		}

		/// <summary>
		/// A fourteen-bit value with a two-bit multiplier flag: flag 1 keeps the value, and any
		/// other flag multiplies it by 5. Example: stored 12 with flag 0 gives 60.
		/// </summary>
		private int GetPeriodAux(int section)
		{
			int res = this.ReadDigit(section, FieldINT_AUX, 0, 14);
			int multi = this.ReadDigit(section, FieldINT_AUX, 14, 2);
			return multi == 1 ? res : res * 5;
		}

		/// <summary>
		/// Version-center readers: the KP address byte, then the ChannelOPC and TypeKP nibbles of
		/// FieldKPType, then the group and UchetSpace nibbles of FieldGroup.
		/// </summary>
		private int GetAddressKP(int section)
		{
			return this.ReadBytes(section, FieldKPAdr, 1)[0];
		}

		private ChannelOPC GetChannelOPC(int section)
		{
			return (ChannelOPC)this.ReadDigit(section, FieldKPType, 0, 4);
		}

		private TypeKP GetTypeKP(int section)
		{
			return (TypeKP)this.ReadDigit(section, FieldKPType, 4, 4);
		}

		private TypeGroupCEE GetGroupAccount(int section)
		{
			return (TypeGroupCEE)this.ReadDigit(section, FieldGroup, 0, 4);
		}

		private UchetSpace GetUchetSpace(int section)
		{
			return (UchetSpace)this.ReadDigit(section, FieldGroup, 4, 4);
		}

		/// <summary>
		/// Reads 40 bytes as eight five-byte entries, each a software code plus four version
		/// numbers. An entry with the same code overwrites an earlier one, and an all-zero slot
		/// appears under PO.eNone with version 0.0.0.0.
		/// </summary>
		private Dictionary<PO, Version> GetVersions(int section)
		{
			Dictionary<PO, Version> res = new Dictionary<PO, Version>();
			byte[] bytes = this.ReadBytes(section, FieldPUVers, 40);
			for (int i = 0; i < 8; i++)
			{
				int numPO = i * 5;
				PO soft = (PO)bytes[numPO];
				res[soft] = new Version(bytes[numPO + 1], bytes[numPO + 2],
										bytes[numPO + 3], bytes[numPO + 4]);
			}
			return res;
		}

		/// <summary>
		/// Stores the description with a '|' terminator in a zero-padded 55-byte field and forces
		/// '|' into the last byte. At most 54 bytes of text survive, and GetDescriptionOrName can
		/// always split at '|'.
		/// </summary>
		private void SetDescription(int section, string description)
		{
			var bytes = Encoding.GetEncoding(1251).GetBytes(description + "|");
			int minLen = Math.Min(bytes.Length, SizeDescription);
			byte[] res = new byte[SizeDescription];
			Array.Copy(bytes, res, minLen);
			res[SizeDescription - 1] = Encoding.GetEncoding(1251).GetBytes("|")[0];
			WriteBytes(this.Section(section), FieldDescription, res);
		}

		/// <summary>
		/// Works like SetDescription on the 53-byte name field: the text plus '|', zero padding,
		/// and '|' forced into byte 52. A name longer than 52 bytes keeps its first 52 bytes here,
		/// and SetName2 stores the rest.
		/// </summary>
		private void SetName(int section, string name)
		{
			var bytes = Encoding.GetEncoding(1251).GetBytes(name + "|");
			int minLen = Math.Min(bytes.Length, SizeName);
			byte[] res = new byte[SizeName];
			Array.Copy(bytes, res, minLen);
			res[SizeName - 1] = Encoding.GetEncoding(1251).GetBytes("|")[0];
			WriteBytes(this.Section(section), FieldName, res);
		}

		/// <summary>
		/// True when the name plus its '|' exceeds the 53-byte field, i.e. for names over 52 bytes
		/// in code page 1251.
		/// </summary>
		private bool NeedSetName2(string name)
		{
			var bytes = Encoding.GetEncoding(1251).GetBytes(name + "|");
			return bytes.Length > SizeName;
		}

		/// <summary>
		/// Stores the part of name + '|' from byte 52 on, which SetName had to drop, in the Name2
		/// section's 55-byte field. Example: a 60-byte name leaves 8 bytes plus '|' here. A
		/// remainder over 54 bytes is cut by the forced trailing '|'.
		/// </summary>
		private void SetName2(int section, string name)
		{
			var bytes = Encoding.GetEncoding(1251).GetBytes(name + "|");
			if (bytes.Length <= SizeName)
			{
				return;
			}
			byte[] res = new byte[SizeDescription];
			bytes = bytes.Skip(SizeName - 1).ToArray();
			int minLen = Math.Min(bytes.Length, SizeDescription);
			Array.Copy(bytes, res, minLen);
			res[SizeDescription - 1] = Encoding.GetEncoding(1251).GetBytes("|")[0];
			WriteBytes(this.Section(section), FieldDescription, res);
		}

		/// <summary>
		/// Packs "name|description|" into the Name field, so GetName returns both parts and
		/// GetDescriptionFromName returns the description; the 52-byte limit applies to the whole
		/// string.
		/// </summary>
		private void SetNameAndDescription(int section, string name, string description)
		{
			var bytes = Encoding.GetEncoding(1251).GetBytes(name + "|" + description + "|");
			int minLen = Math.Min(bytes.Length, SizeName);
			byte[] res = new byte[SizeName];
			Array.Copy(bytes, res, minLen);
			res[SizeName - 1] = Encoding.GetEncoding(1251).GetBytes("|")[0];
			WriteBytes(this.Section(section), FieldName, res);
		}

		/// <summary>
		/// Stored as an unsigned 16-bit value, so -1 becomes 0xFFFF and reads back as -1 through
		/// GetID_IED's signed cast.
		/// </summary>
		private void SetID_IED(int section, int idIED)
		{
			this.WriteType(this.Section(section), FieldID_IED, (ushort)idIED);
		}

		/// <summary>
		/// Copies at most 20 bytes; a host name of exactly 20 bytes has no zero terminator, which
		/// GetHostname's trimming allows.
		/// </summary>
		private void SetHostname(int section, string hostname)
		{
			var bytes = Encoding.GetEncoding(1251).GetBytes(hostname);
			int minLen = Math.Min(bytes.Length, SizeHostname);
			byte[] res = new byte[SizeHostname];
			Array.Copy(bytes, res, minLen);
			WriteBytes(this.Section(section), FieldHostname, res);
		}

		private void SetTcpPort(int section, ushort tcpPort)
		{
			this.WriteType(this.Section(section), FieldTcpPort, tcpPort);
		}

		private void SetTypeCEE(int section, int value)
		{
			this.WriteType(this.Section(section), FieldTYPE_CNT, (byte)value);
		}

		private void SetSubTypeCEE(int section, int value)
		{
			this.WriteType(this.Section(section), FieldSTYPE_CNT, (byte)value);
		}

		private void SetClearVal(int section, int value)
		{
			this.WriteType(this.Section(section), FieldCLEAR_VAL, (ushort)value);
		}

		/// <summary>
		/// Writes the serial number as 20 BCD digits in 10 bytes and sets FieldPARAM bit 9 so
		/// GetSerialNumber reads all 10. Leading zeros are dropped, then the string is left-padded
		/// to 20. Example: "0012345" becomes fifteen zeros then 12345, stored as seven zero bytes
		/// then 0x01 0x23 0x45. More than 20 digits returns false and writes nothing; null input
		/// throws at TrimStart.
		/// </summary>
		private bool SetSerialNumber(int section, string value)
		{
			string str = value.TrimStart('0');
			if (str.Length > 20)
			{
				return false;
			}
			int delta = 20 - str.Length;
			for (int i = 0; i < delta; i++)
			{
				str = "0" + str;
			}
			var bytes = this.Str2Bcd(str);
			byte[] dest = this.Section(section);
			WriteBytes(dest, FieldSN, bytes);
			WriteBool(dest, FieldPARAM, 9, true);
			return true;
		}

		/// <summary>
		/// Always writes the address to FieldADDR2 and sets FieldFLAG bit 7, so GetAddress reads it
		/// from there.
		/// </summary>
		private void SetAddres(int section, int address)
		{
			var dest = this.Section(section);
			this.WriteType(dest, FieldADDR2, (ushort)address);
			WriteBool(dest, FieldFLAG, 7, true);
		}

		/// <summary>
		/// Writes the five-bit number into bits 0-4; SetChannelType writes bits 5-7, so the two
		/// calls together fill the channel byte.
		/// </summary>
		private void SetChannelNum(int section, int value)
		{
			this.WriteField(this.Section(section), FieldCHANL, GetBitsFromInt(value, 5));
		}

		private void SetChannelType(int section, ChannelType value)
		{
			this.WriteField(this.Section(section), FieldCHANL, 5, GetBitsFromInt((int)value, 3));
		}

		/// <summary>
		/// Writes 15 into the whole channel byte, i.e. number 15 with type RS232_RS485_ZILOG. It is
		/// used for sections that are not meter settings, and SaveInfo repeats it for them.
		/// </summary>
		private void SetChannelUnknown(int section)
		{
			WriteType(Section(section), FieldCHANL, (byte)15);
		}

		/// <summary>
		/// Inverse of GetChannel: turns the interface into a channel type and number. Groups other
		/// than CAN, RS232, RS485 and LAN are stored as INDEV, which GetChannel reads back as
		/// KP_NONE.
		/// </summary>
		private void SetChannel(int section, KP_Interface port)
		{
			ChannelType type;
			int channel = port.Number();
			switch (port.Group())
			{
				case KP_InterfaceGroup.CAN:
					type = ChannelType.CAN;
					break;
				case KP_InterfaceGroup.RS232:
					type = ChannelType.RS232_RS485_ZILOG;
					// For RS232 ports the number is reduced by one, except 0, which stays 0.
					if (channel > 0)
					{
						channel -= 1;
					}
					break;
				case KP_InterfaceGroup.RS485:
					type = ChannelType.RS232_RS485_ZILOG;
					// RS485 ports are shifted up by one, so port number 1 is stored as channel 2,
					// matching the read side's chanNum - 2 + 1.
					channel += 1;
					break;
				case KP_InterfaceGroup.LAN:
					type = ChannelType.ETHERNET;
					break;
				default:
					type = ChannelType.INDEV;
					break;
			}


			this.SetChannelType(section, type);
			this.SetChannelNum(section, channel);
		}

		/// <summary>
		/// Stores the low 16 bits at FieldSPEED and value / 65536 in the two bits at FieldREP 5-6,
		/// so rates up to 262143 round-trip. Example: 115200 is stored as 49664 and 1.
		/// </summary>
		private void SetSpeedChannel(int section, int value)
		{
			var dest = this.Section(section);
			this.WriteType(dest, FieldSPEED, (ushort)value);
			this.WriteField(dest, FieldREP, 5, GetBitsFromInt(value / 65536, 2));
		}

		/// <summary>
		/// Divides the timeout by the divider for this section's meter and channel type, so
		/// SetTypeCEE and SetChannel must already have run. A value above 10 that divides to 0 is
		/// stored as 1: for Pulsar, 300 / 500 = 0 is stored as 1 and read back as 500. Values of 10
		/// or less may store 0. The byte cast keeps the low 8 bits, and MaxTimeoutValue gives the
		/// largest input that fits.
		/// </summary>
		private void SetTimeOut(int section, int value)
		{
			bool m0 = value > 10;
			value /= this.DividerTimeout(section);
			if (m0 && (value == 0))
			{
				value = 1;
			}
			this.WriteType(this.Section(section), FieldTIMEOUT, (byte)value);
		}

		/// <summary>
		/// Only the low five bits are kept, 0..31.
		/// </summary>
		private void SetCountRepeats(int section, int value)
		{
			this.WriteField(this.Section(section), FieldREP, GetBitsFromInt(value, 5));
		}

		private void SetSwitchSpeed(int section, bool value)
		{
			WriteBool(this.Section(section), FieldREP, 7, !value);
		}

		private void SetEnergy1(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_CHANL, 0, value);
		}

		private void SetEnergy2(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_CHANL, 1, value);
		}

		private void SetEnergy3(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_CHANL, 2, value);
		}

		private void SetEnergy4(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_CHANL, 3, value);
		}
		/// <summary>
		/// Writes the 18-bit aux mask into FieldM_AUX bits 0-17.
		/// </summary>
		private void SetMaskAux(int section, int value)
		{
			this.WriteField(this.Section(section), FieldM_AUX, GetBitsFromInt(value, 18));
		}

		private void SetModeKoef(int section, CEE_Coef value)
		{
			this.WriteField(this.Section(section), FieldM_AUX, 20, GetBitsFromInt((int)value, 2));
		}

		private void SetSearchDBforTU(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_AUX, 22, value);
		}

		private void SetResetProf1(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_AUX, 23, value);
		}

		private void SetResetProf2(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_AUX, 24, value);
		}

		private void SetResetJournalCEE(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_AUX, 25, value);
		}

		private void SetLevelPassAccess(int section, int value)
		{
			this.WriteField(this.Section(section), FieldM_AUX, 26, GetBitsFromInt(value, 2));
		}

		private void SetBinaryDebug(int section, bool value)
		{
			WriteBool(this.Section(section), FieldM_AUX, 28, value);
		}

		/// <summary>
		/// Функция записывает уровень детализации журнала в формат файла.
		/// <para>0 – Выключено</para>
		/// <para>1 – Командные сообщения</para>
		/// <para>2 – Информационные сообщения</para>
		/// <para>3 – Отладочные сообщения</para>
		/// <para>4 – Дополнительные отладочные сообщения</para>
		/// <para>5 – Журнал включён и отображается сразу в окне просмотра журнала</para>
		/// <para>6 – Сообщения журнала дополнительные</para>
		/// </summary>
		private void SetDebuggingControl(int section, int value)
		{
			this.WriteField(this.Section(section), FieldM_AUX, 29, GetBitsFromInt(value, 3));
		}

		private void SetStop2Bit(int section, bool value)
		{
			WriteBool(this.Section(section), FieldPARAM, 0, value);
		}

		private void SetPowerProfile1(int section, bool value)
		{
			WriteBool(this.Section(section), FieldPARAM, 2, value);
		}

		private void SetTimeAdjustment(int section, bool value)
		{
			WriteBool(this.Section(section), FieldPARAM, 3, value);
		}

		private void SetPowerProfile2(int section, bool value)
		{
			WriteBool(this.Section(section), FieldPARAM, 4, value);
		}

		private void SetConsumptionPerDay(int section, bool value)
		{
			WriteBool(this.Section(section), FieldPARAM, 5, value);
		}

		private void SetConsumptionMonth(int section, bool value)
		{
			WriteBool(this.Section(section), FieldPARAM, 6, value);
		}

		private void SetDataBit7(int section, bool value)
		{
			WriteBool(this.Section(section), FieldPARAM, 12, value);
		}

		/// <summary>
		/// Besides the two-bit parity code at bits 13-14, this always sets FieldPARAM bit 1.
		/// </summary>
		private void SetParityCheck(int section, int value)
		{
			byte[] dest = this.Section(section);
			WriteBool(dest, FieldPARAM, 1, true);
			WriteField(dest, FieldPARAM, 13, GetBitsFromInt(value, 2));
		}
        
        private void SetAsHexPass(int section, bool value)
		{
			WriteBool(this.Section(section), FieldPARAM, 15, value);
		}

		/// <summary>
		/// Chooses the smallest multiplier code whose quotient stays within the ten bits
		/// GetPeriodQueryTs reads; the thresholds are 1023, 1023 * 30 = 30690 and 1023 * 60 =
		/// 61380. Example: 40000 takes code 2, and 40000 / 60 = 666 is stored.
		/// </summary>
		private void SetInterval(int section, int value)
		{
			int multi = 0;
			if (value > 61380)
			{
				multi = 3;
				value /= 120;
			}
			else if (value > 30690)
			{
				multi = 2;
				value /= 60;
			}
			else if (value > 1023)
			{
				multi = 1;
				value /= 30;
			}
			byte[] dest = this.Section(section);
			this.WriteField(dest, FieldMODE_CEE_TC, 10, GetBitsFromInt(multi, 2));
			this.WriteField(dest, FieldMODE_CEE_TC, GetBitsFromInt(value, 12));
		}

		private void SetModeTc1(int section, int value)
		{
			this.WriteField(this.Section(section), FieldMODE_CEE_TC, 12, GetBitsFromInt(value, 2));
		}

		private void SetModeTc2(int section, int value)
		{
			this.WriteField(this.Section(section), FieldMODE_CEE_TC, 14, GetBitsFromInt(value, 2));
		}

		/// <summary>
		/// Values below 5 are stored as they are; larger ones are divided by 5, and GetPeriodAux
		/// multiplies them back. Example: 60 is stored as 12 and read as 60, and 62 also reads back
		/// as 60.
		/// </summary>
		private void SetPeriodAux(int section, int value)
		{
			var dest = this.Section(section);
			bool multi5 = value < 5;
			this.WriteField(dest, FieldINT_AUX, 14, GetBitsFromInt(multi5.ToInt(false), 2));
			this.WriteField(dest, FieldINT_AUX, GetBitsFromInt(multi5 ? value : (value / 5), 14));
		}

		private void SetKoefVoltage(int section, float value)
		{
			this.WriteType(this.Section(section), FieldKFU, value);
		}

		private void SetKoefCurrent(int section, float value)
		{
			this.WriteType(this.Section(section), FieldKFI, value);
		}

		/// <summary>
		/// Parses up to ten '-'-separated hex bytes into the 10-byte field; missing bytes stay
		/// zero, and a blank string clears the password. Example: "1A-2B" gives 0x1A, 0x2B and
		/// eight zeros. A group that is not hex makes byte.Parse throw.
		/// </summary>
		private void SetPasswordHexString(int section, string hex)
		{
			byte[] pass = new byte[10];
			if (!string.IsNullOrWhiteSpace(hex))
			{
				int idx = 0;
				var passLst = hex.Split('-');
				foreach (var str in passLst)
				{
					pass[idx++] = byte.Parse(str, System.Globalization.NumberStyles.HexNumber);
					if (idx >= 10)
					{
						break;
					}
				}
			}
			WriteBytes(Section(section), FieldPASSW, pass);
		}

		private void SetChannelCheck(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldFLAG, 0, value);
		}

		private void SetCorrectInHour(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldFLAG, 1, value);
		}

		/// <summary>
		/// Inverted like GetActiveCounter: an active meter gets bit 3 cleared.
		/// </summary>
		private void SetActiveCounter(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldFLAG, 3, !value);
		}

		private void SetSwapArrays(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldFLAG, 4, value);
		}

		private void SetUseSpark(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldFLAG, 6, value);
		}

		private void SetPeriodProfileTU(int section, int value)
		{
			this.WriteField(this.Section(section), FieldINT_MAX, GetBitsFromInt(value, 6));
		}

		/// <summary>
		/// Inverted: true clears FieldINT_MAX bit 6.
		/// </summary>
		private void SetUseHoursMax(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldINT_MAX, 6, !value);
		}

		private void SetCommDBforTU(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldINT_MAX, 7, value);
		}

		private void SetTarif1(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldTARIFFS, 1, value);
		}

		private void SetTarif2(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldTARIFFS, 2, value);
		}

		private void SetTarif3(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldTARIFFS, 3, value);
		}

		private void SetTarif4(int section, bool value)
		{
			this.WriteBool(this.Section(section), FieldTARIFFS, 4, value);
		}

		private void SetFixedImplied(int section, int value)
		{
			this.WriteType(this.Section(section), FieldIMP_KVT, (ushort)value);
		}

		private void SetAddressKP(int section, int value)
		{
			this.WriteType(this.Section(section), FieldKPAdr, (byte)value);
		}

		private void SetChannelOPC(int section, ChannelOPC channel)
		{
			this.WriteField(this.Section(section), FieldKPType, GetBitsFromInt((int)channel, 4));
		}

		private void SetTypeKP(int section, TypeKP type)
		{
			this.WriteField(this.Section(section), FieldKPType, 4, GetBitsFromInt((int)type, 4));
		}

		private void SetGroupAccount(int section, TypeGroupCEE group)
		{
			this.WriteField(this.Section(section), FieldGroup, GetBitsFromInt((int)group, 4));
		}

		private void SetUchetSpace(int section, UchetSpace mode)
		{
			this.WriteField(this.Section(section), FieldGroup, 4, GetBitsFromInt((int)mode, 4));
		}

		/// <summary>
		/// Writes one five-byte version entry: the software code followed by up to four
		/// dot-separated numbers, e.g. "3.1.2" gives the code, 3, 1, 2 and 0. Each part must parse
		/// as a byte, 0..255, or byte.Parse throws.
		/// </summary>
		private void SetVersion(int section, PO soft, string version)
		{
			byte[] res = new byte[5];
			res[0] = (byte)soft;
			var ver = version.Split('.');
			int cnt = Math.Min(4, ver.Count());
			for (int i = 0; i < cnt; i++)
			{
				res[1 + i] = byte.Parse(ver[i]);
			}
			WriteBytes(Section(section), FieldPUVers, res);
		}

		/// <summary>
		/// Maps meter type and subtype to the name of a CSV template. Unknown and CE303_3V give an
		/// empty name without logging, and a subtype not listed for its type gives empty with a
		/// trace. A type outside the list gives empty with an error log.
		/// </summary>
		private string GetTemplateCsv(TypeCEE typeCEE, int subTypeCEE)
		{
			switch (typeCEE)
			{
				case TypeCEE.Unknown:
				case TypeCEE.Energomera_CE303_3V:
					break;
				case TypeCEE.Pulsar:
					switch (subTypeCEE)
					{
						case 0:
							return "СПОДЭС";
						case 4:
							return "МИР_С04";
						case 5:
							return "МИР_С05";
						case 7:
							return "DLMS_МИР_С07";
						default:
							_logger.Trace("Неточный подтип={0} устройства", subTypeCEE);
							return string.Empty;
					}
				case TypeCEE.Valnevia:
					// Valnevia sub-types are matched one-based (subTypeCEE + 1), so stored sub-type 0
					// selects С01; Pulsar and the other types use the raw value.
					switch (subTypeCEE + 1)
					{
						case 1:
							return "МИР_С01";
						case 2:
							return "МИР_С02";
						case 3:
							return "МИР_С03";
						case 7:
							return "МИР_С07";
						default:
							_logger.Trace("Неточный подтип={0} устройства", subTypeCEE);
							return string.Empty;
					}
				case TypeCEE.Energomera_CE102_M_R5_1T:
					return "АИИС_ЕВРОАЛЬФА";
				case TypeCEE.Energomera_CE200M1_R5:
					return "АИИС_АЛЬФА";
				case TypeCEE.Energomera_CE103_M_R6:
					return "АИИС_ALPHAPLUS";
				case TypeCEE.Energomera_CE201:
					return "АИИС_АЛЬФА_А1140";
				case TypeCEE.Energomera_CE201M1_R5:
					return "АИИС_АЛЬФА_А1700";
				case TypeCEE.Energomera_CE202:
					return "АИИС_АЛЬФА_А1800";
				case TypeCEE.Mercury_230:
					switch (subTypeCEE)
					{
						case 0:
							return "АИИС_МЕРКУРИЙ_230_ART";
						case 1:
							return "АИИС_МЕРКУРИЙ_230_AR";
						case 2:
							return "АИИС_МЕРКУРИЙ_233_ART";
						default:
							_logger.Trace("Неточный подтип={0} устройства", subTypeCEE);
							return string.Empty;
					}
				case TypeCEE.SETTI_10:
					switch (subTypeCEE)
					{
						case 0:
							return "АИИС_СЭТ4_ТМ_02";
						case 1:
							return "АИИС_СЭТ4_ТМ_03";
						case 3:
							return "ПСЧ4_ТМ_05";
						case 5:
							return "АИИС_ПСЧ_3ТМ_05";
						case 6:
							return "АИИС_ПСЧ_3_4ТМ_05Д";
						case 7:
							return "АИИС_ПСЧ_3ТМ_05М";
						case 8:
							return "СЭТ4_ТМ_03";
						case 10:
							return "АИИС_ПСЧ_4ТМ_05М";
						default:
							_logger.Trace("Неточный подтип={0} устройства", subTypeCEE);
							return string.Empty;
					}
				case TypeCEE.PSCH_23012:
					return "АИИС_ПСЧ_3ТА";
				case TypeCEE.PSCH_33004:
					return "АИИС_ПСЧ_4ТА";
				case TypeCEE.SpodesMicro_SE102:
					return "АИИС_CE102";
				case TypeCEE.SpodesMicro_SE303:
					return "АИИС_CE303";
				case TypeCEE.Energomera_CE303:
					return "АИИС_ЦЭ6850";
				case TypeCEE.Energomera_CE6850M:
					return "АИИС_ЦЭ6850М";
				case TypeCEE.GAMA300:
					return "АИИС_GAMA300";
				case TypeCEE.EPQS1:
					return "АИИС_EPQS";
				case TypeCEE.OTAN:
					return "АИИС_ОТАН";
				case TypeCEE.OTAN2:
					switch (subTypeCEE)
					{
						case 0:
							return "ОТАН_DLMS";
						case 1:
							return "ДАЛА_DLMS";
						default:
							_logger.Trace("Неточный подтип={0} устройства", subTypeCEE);
							return string.Empty;
					}
				default:
					_logger.Error("Неизвестный тип={0} и подтип={1} устройства", (int)typeCEE, subTypeCEE);
					return string.Empty;
			}
			return string.Empty;
		}

		/// <summary>
		/// Turns each InfoDevice with CEE data into an agent and meter on kp. Accounting is first
		/// switched off for every meter of kp, so meters absent from the file stay off, and devices
		/// with an ID outside 1..8000 are skipped. A device with neither an agent nor a CSV
		/// template is logged, and the method throws after all other devices are processed. An
		/// agent that is not an AgentMeter, or that lacks a Meter or CEE object, throws at once.
		/// </summary>
		private bool ProcessToModel(Controller kp, ICollection<InfoDevice> ceeDevices)
		{
			foreach (var meter in kp.Accounting.AllDevices().OfType<Meter>())
			{
				meter.UseAccounting = false;
			}
			if (!ceeDevices.Any())
			{
				return false;
			}

			bool result = false;
			var ceeInfoDevices = ceeDevices.Where(d => d.Cee != null);
			int count = ceeInfoDevices == null ? 0 : ceeInfoDevices.Count();
			this._logger.Trace("[cnt.cfg] Количество устройств={0}", count);
			foreach (InfoDevice device in ceeInfoDevices)
			{
				InfoCEE infoCEE = device.Cee;
				int section = infoCEE.ID_CEE;
				if (!IsCee(section))
				{
					this._logger.Trace(" Пропуск ID вне диапазона");
					continue;
				}
				var agent = Logic.KP.TemplatesDevice.CreateTemplateDevice(kp, device, true);
				if ((agent == null) && !device.HaveTemplateCsvDevice)
				{
					this._logger.Error("Не удалось загрузить агента для устройства: " + device.ToStringDetail());
					result = true;
					continue;
				}

				AgentMeter agentMeter = agent as AgentMeter;
				if (agentMeter == null)
				{
					throw new ArgumentNullException();
				}
				device.RegistrateAgent(agentMeter);
				Meter meter = agent.Device as Meter;
				if (meter == null)
				{
					throw new ArgumentNullException();
				}

				agent.Name = infoCEE.Name;
				agent.Description = infoCEE.Description;
				Electricity cee = meter.CEE;
				if (cee == null)
				{
					throw new ArgumentNullException();
				}
				cee.ID_CEE = section;
				// Only identifiers 1..64999 are taken; others keep the agent's own value.
				if (infoCEE.ID_IED >= 1 && infoCEE.ID_IED < 65000)
				{
					(agent as AgentMeter).ID_IED = infoCEE.ID_IED;
				}

				// KP_NONE from the file, for example from an INDEV channel, keeps the agent's
				// current interface and skips all channel settings below.
				if (infoCEE.SelectInterface != KP_Interface.KP_NONE)
				{
					agent.SelectInterface = infoCEE.SelectInterface;
				}
				var channelUart = agent.Channel as ChannelIU_RS;
				if (channelUart != null)
				{
					if (infoCEE.SelectInterface != KP_Interface.KP_NONE)
					{
						channelUart.CheckBusyChannel = infoCEE.Channel.CheckBusyChannel;
						channelUart.CommandRepeat = infoCEE.Channel.CountRepeats;
						channelUart.SwitchSpeed = infoCEE.Channel.SwitchSpeed;
						// Read-only properties fixed by the device template are left as they are.
						if (!channelUart.Properties.StopBits.ReadOnly())
						{
							channelUart.StopBits = infoCEE.Channel.StopBits;
						}
						if (!channelUart.Properties.DataBits.ReadOnly())
						{
							channelUart.DataBits = infoCEE.Channel.DataBits;
						}
						if (!channelUart.Properties.Parity.ReadOnly())
						{
							channelUart.Parity = InfoChannel.ParityToString(infoCEE.Channel.Parity);
						}
						if (!channelUart.Properties.Baudrate.ReadOnly())
						{
							channelUart.Baudrate = infoCEE.Channel.BaudRate;
							// On MP controllers, interfaces numbered above 6 keep the rate
							// multiplied by 8, and GetInfoDevices divides by 8 when writing.
							// Example: stored 9600 becomes 76800.
							if (kp.IsMPControllerType() && (channelUart.SelectInterface.Number() > 6))
							{
								channelUart.Baudrate *= 8;
							}
						}
						channelUart.TimeOut = infoCEE.Channel.TimeOut;
					}
				}
				else
				{
					var channelLan = agent.Channel as ChannelIU_LAN;
					if ((channelLan != null) && (infoCEE.SelectInterface != KP_Interface.KP_NONE))
					{
						channelLan.IpAddress = infoCEE.Channel.IpAddress;
						channelLan.Port = infoCEE.Channel.TcpPort;
						channelLan.CommandRepeat = infoCEE.Channel.CountRepeats;
						channelLan.TimeOut = infoCEE.Channel.TimeOut;
					}
				}

				bool activity = infoCEE.Activity;
				// For these DLMS templates the two top bits of the stored address encode the
				// address size: 0x8000 means 1 byte, 0x4000 means 4, and anything else 2. The low
				// 14 bits are the address. Example: 32773 (0x8005) gives size 1 and address 5.
				// SetInfoDevices adds the flags back.
				if (meter.IsTemplateIu("СПОДЭС") || meter.IsTemplateIu("ОТАН_DLMS") || meter.IsTemplateIu("ДАЛА_DLMS"))
				{
					int addr = int.Parse(infoCEE.DeviceAddress);
					int size;
					switch (addr & 0xC000)
					{
						case 0x8000:
							size = 1;
							break;
						case 0x4000:
							size = 4;
							break;
						default:
							size = 2;
							break;
					}
					meter.Properties.IECObjAddrSizeParameter?.SetValue(size);
					meter.DeviceAddress = (addr & 0x3fff).ToString();
				}
				else
				{
					meter.DeviceAddress = infoCEE.DeviceAddress;
				}

				cee.PeriodAux = infoCEE.PeriodAUX;
				
				// Telemechanics is taken from the file only for meters without IU support, meters
				// from a CEE group, or non-ASDU meters that are not KPR. It needs the meter to be
				// active and a non-zero aux mask; other meters keep their telemechanics setting.
				if (!meter.SupportIU() || meter.IsMeterFromGroupCEE() ||
					(meter.TypeStation != TypeStation.ASDU && !meter.IsKPR()))
				{
					bool useIU = activity && infoCEE.MaskAUX != 0;
					meter.UseTelemechanics = useIU;
					if (infoCEE.MaskAUX != 0)
					{
						SetInputActivitiesByMask(agentMeter, infoCEE.MaskAUX);
					}
				}

				meter.PasswordHex = infoCEE.Password;
				meter.Properties.ModePassword
					 .SetValueController(infoCEE.ModePassword.ToString(CultureInfo.InvariantCulture));
				meter.SerialNumber = infoCEE.SerialNumber;
				cee.FixedImplied = infoCEE.FixedImplied;
				// TypeStation is set after the telemechanics check above, which tests the previous
				// value.
				meter.TypeStation = TypeStation.ASCUE;

				bool exProf = infoCEE.ExchangeProfile1And2;

				cee.PeriodProfileTU = infoCEE.PeriodProfileTU;
				cee.Profile2WriteArhiv = infoCEE.SearchDBforTU;

				cee.Energy1 = infoCEE.Energy1;
				cee.Energy2 = infoCEE.Energy2;
				cee.Energy3 = infoCEE.Energy3;
				cee.Energy4 = infoCEE.Energy4;
				cee.EnergySupported1 = infoCEE.EnergySupported1;
				cee.EnergySupported2 = infoCEE.EnergySupported2;
				cee.EnergySupported3 = infoCEE.EnergySupported3;
				cee.EnergySupported4 = infoCEE.EnergySupported4;

				cee.Tarif1 = infoCEE.Tarif1;
				cee.Tarif2 = infoCEE.Tarif2;
				cee.Tarif3 = infoCEE.Tarif3;
				cee.Tarif4 = infoCEE.Tarif4;

				var power1 = infoCEE.PowerProfile1;
				var power2 = infoCEE.PowerProfile2;
				var dayPro = infoCEE.ConsumptionPerDay;
				var monthPro = infoCEE.ConsumptionPerMonth;
				// Accounting stays on only if the meter is active and at least one of the four
				// profiles is requested.
				activity &= (power1 || power2 || dayPro || monthPro);
				meter.UseAccounting = activity;
				if (activity)
				{
					// ExchangeProfile1And2 swaps which delivery type each power profile gets;
					// normally profile 1 is AXat_R and profile 2 is Реверс. GetInfoDevices sets
					// the flag when it finds the opposite assignment.
					cee.DeliveryPowerProfile1 = CEEDelivery.DataByDeliveryType(power1,
						exProf ? CEE_Delivery.Реверс : CEE_Delivery.AXat_R);
					cee.DeliveryPowerProfile2 = CEEDelivery.DataByDeliveryType(power2,
						exProf ? CEE_Delivery.AXat_R : CEE_Delivery.Реверс);
					cee.DeliveryDayProfile = CEEDelivery.DataByDeliveryType(dayPro, CEE_Delivery.AXyt_R);
					cee.DeliveryMonthProfile = CEEDelivery.DataByDeliveryType(monthPro, CEE_Delivery.AXme_R);
				}

				var modeCoef = infoCEE.ModeCoefficients;
				if (modeCoef == CEE_Coef.NoCoef)
				{
					modeCoef = CEE_Coef.User;
				}
				cee.ModeKoeff = modeCoef;
				// Coefficients from the file are applied only in Auto mode or when telemechanics
				// is off.
				if ((modeCoef == CEE_Coef.Auto) || !meter.UseTelemechanics)
				{
					meter.KU_CFG = (float)infoCEE.KU_CFG;
					meter.KI_CFG = (float)infoCEE.KI_CFG;
				}

				// Time correction off clears the meter setting; on keeps any mode already chosen
				// and only replaces NotSet with CorrectHour.
				if (!infoCEE.CorrectHour)
				{
					meter.CorrectTime = IU_SOEV.NotSet;
				}
				else if (meter.CorrectTime == IU_SOEV.NotSet)
				{
					meter.CorrectTime = IU_SOEV.CorrectHour;
				}
				cee.LogQuery = infoCEE.BinaryLog;
				cee.LogLevelAccounting = infoCEE.LogLevel;
			}
			// Set when a device had neither an agent nor a CSV template; the exception comes after
			// every other device was processed.
			if (result)
			{
				throw new ArgumentNullException();
			}
			return true;
		}

		/// <summary>
		/// Loads the file through the base class and rebuilds _body from it, keying each 60-byte
		/// block by its first two bytes read little-endian. A later block with the same key
		/// replaces the earlier one, and a failed load leaves _body unchanged.
		/// </summary>
		private bool LoadInfo(string filepath)
		{
			bool result = this.LoadFile(filepath);
			if (result)
			{
				this._body.Clear();
				// Rounds the length down to whole 60-byte blocks; for example, 130 bytes give 120,
				// i.e. two sections, and the rest is ignored.
				int count = BodyFile.Length - (BodyFile.Length % 60);
				for (int i = 0; i < count; i += 60)
				{
					byte[] buffer = new byte[60];
					Array.Copy(BodyFile, i, buffer, 0, 60);
					// Example: a block starting 0x05 0xE0 gets key 0xE005, group Name and meter ID
					// 5.
					int section = BodyFile[i + 1] * 256 + BodyFile[i];
					this._body[section] = buffer;
				}
			}
			return result;
		}

		/// <summary>
		/// Finalizes every section and writes them concatenated to dir/fileName. Meter Main
		/// sections get fixed flags and all other sections get channel byte 15. Every section then
		/// gets its key at bytes 0-1, which is how LoadInfo finds it again, and a checksum in bytes
		/// 58-59. Returns the file name when the write succeeds; with no sections nothing is
		/// written and the list is empty.
		/// </summary>
		private List<string> SaveInfo(string dir, string fileName)
		{
			List<string> result = new List<string>();
			if (this._body.Any())
			{
				foreach (var block in this._body)
				{
					int idSection = IdSection(block.Key);
					if (IsCee(idSection))
					{
						if (GroupSection(block.Key) == SectionGroup.Main)
						{
							this.WriteBool(block.Value, FieldFLAG, 2, false); // Луч_N в 101 формат
							this.WriteBool(block.Value, FieldFLAG, 5, true);  // Запрос 0_мес AXme_R
							this.WriteBool(block.Value, FieldFLAG, 7, true);  // Используется другой адрес. Иначе при импорте в УСПД будет путать устройства
							this.WriteBool(block.Value, FieldPARAM, 7, true); // Устройство обслуживается точно по ее настройкам определяющих версии ПО(два корня или один)
							this.WriteBool(block.Value, FieldTARIFFS, 0, true); // Добавлять отсутвующие токи для 3-ф СТН
						}
						else
						{
							// A meter's non-settings sections get channel byte 15, as do the
							// common, channel and version-center sections in the branch below.
							this.WriteType(block.Value, FieldCHANL, (byte)15);
						}
					}
					else
					{
						this.WriteType(block.Value, FieldCHANL, (byte)15);
					}

					this.WriteType(block.Value, FieldADDR, (ushort)block.Key);
					// The checksum is computed once all other fields of the section are final, so
					// no write may follow it.
					WriteBytes(block.Value, FieldCRC16, block.Value.CRC16_IBM_MODBUS(FieldCRC16));
				}

				// Blocks are joined in the dictionary's enumeration order; Aggregate needs at
				// least one element, which the Any check above guarantees.
				byte[] res = this._body.Values.Aggregate((bytes, bytes1) => bytes.Concat(bytes1).ToArray());

				this.BodyFile = new byte[res.Length + 2]; // 2 байта - нулевая секция
				res.CopyTo(this.BodyFile, 0);
				if (this.SaveFile(dir.CombineWin(fileName)))
				{
					result.Add(fileName);
				}
			}
			return result;
		}

		/// <summary>
		/// Collects an InfoCEE for each meter agent of kp that is valid for the accounting task and
		/// has CEE data, the counterpart of ProcessToModel. Activity is true when either accounting
		/// or CEE telemechanics is used, while the profile flags require accounting itself. As a
		/// side effect, cee.ID_CEE is set from the agent.
		/// </summary>
		private IEnumerable<InfoDeviceBase> GetInfoDevices(Controller kp)
		{
			var result = new List<InfoDeviceBase>();
			IEnumerable<AgentMeter> meters = kp.Accounting.AllMeters();
			if (meters == null || meters.Count() == 0)
			{
				return result;
			}
			Meter meter = null;
			ChannelIU channelIu = null;
			foreach (AgentMeter agent in meters)
			{
				if (agent.IsValidAgentForAccountingTask(out meter, out channelIu) == false)
				{
					continue;
				}
				if (meter.CEE == null)
				{
					continue;
				}
				InfoDeviceBase device = new InfoDeviceBase();
				InfoCEE infoCEE = new InfoCEE();
				device.Cee = infoCEE;
				var cee = meter.CEE;
				cee.ID_CEE = agent.ID_CEE;

				bool acitvity = meter.UseAccounting;
				bool upit = meter.UseTelemechanicsCEE();
				infoCEE.Activity = acitvity || upit;
				infoCEE.DeviceAddress = meter.DeviceAddress;
				infoCEE.AddressSize = meter.Properties.IECObjAddrSize?.Get(2) ?? 2;
				// CE303_3V keeps its IED identifier in the device address, matching the swap in
				// LoadMainConfigurationFromFile.
				infoCEE.ID_IED = (cee.TypeCEE == TypeCEE.Energomera_CE303_3V) ? int.Parse(meter.DeviceAddress) : agent.ID_IED;
				infoCEE.TypeCEE = cee.TypeCEE;
				infoCEE.ID_CEE = cee.ID_CEE;
				infoCEE.SubTypeCEE = cee.SubType;
				infoCEE.Name = meter.Name;
				infoCEE.Description = meter.Description;
				infoCEE.TemplateCsv = meter.TemplateCsv;
				// CE303_3V meters get KP_NONE, which SetChannel stores as INDEV.
				infoCEE.SelectInterface = cee.TypeCEE == TypeCEE.Energomera_CE303_3V
											? KP_Interface.KP_NONE
											: channelIu.SelectInterface;

				InfoChannel channel = infoCEE.Channel;
				var channelUart = agent.Channel as ChannelIU_RS;
				if (channelUart != null)
				{
					channel.CheckBusyChannel = channelUart.CheckBusyChannel;
					channel.SwitchSpeed = channelUart.SwitchSpeed;
				}
				else
				{
					channel.CheckBusyChannel = false;
					channel.SwitchSpeed = false;
				}
				// Inverse of ProcessToModel's multiplication: 76800 on an MP interface above 6 is
				// written as 9600.
				if (kp.IsMPControllerType() && channelIu.SelectInterface.Number() > 6)
				{
					channel.BaudRate = channelIu.Baudrate / 8;
				}
				else
				{
					channel.BaudRate = channelIu.Baudrate;
				}
				channel.TimeOut = channelIu.TimeOut;
				channel.CountRepeats = channelIu.CommandRepeat;
				channel.StopBits = channelIu.StopBits;
				channel.DataBits = channelIu.DataBits;
				channel.Parity = InfoChannel.ParityToInt(channelIu.Parity);
				var channelLan = agent.Channel as ChannelIU_LAN;
				if (channelLan != null)
				{
					channel.IpAddress = channelLan.IpAddress;
					// Ports outside 0..65535 are written as 0.
					channel.TcpPort = channelLan.Port >= 0 && channelLan.Port <= ushort.MaxValue
										? (ushort)channelLan.Port
										: (ushort)0;
				}
				// EPQS1 uses its device address as the serial number when one is set, because on
				// reading GetAddress returns the serial number for that type.
				infoCEE.SerialNumber = cee.TypeCEE == TypeCEE.EPQS1 && !string.IsNullOrWhiteSpace(meter.DeviceAddress) 
										? meter.DeviceAddress
										: meter.SerialNumber;
				infoCEE.FixedImplied = cee.FixedImplied;
				bool exchangeProf = false;
				// The profiles count as swapped when profile 1 carries Реверс without AXat_R, or
				// profile 2 carries AXat_R without Реверс.
				if (!cee.DeliveryPowerProfile1.HasFlag(CEE_Delivery.AXat_R) && 
					cee.DeliveryPowerProfile1.HasFlag(CEE_Delivery.Реверс))
				{
					exchangeProf = true;
				}
				else if (!cee.DeliveryPowerProfile2.HasFlag(CEE_Delivery.Реверс) && 
						 cee.DeliveryPowerProfile2.HasFlag(CEE_Delivery.AXat_R))
				{
					exchangeProf = true;
				}
				infoCEE.ExchangeProfile1And2 = exchangeProf;
				infoCEE.Energy1 = cee.Energy1;
				infoCEE.Energy2 = cee.Energy2;
				infoCEE.Energy3 = cee.Energy3;
				infoCEE.Energy4 = cee.Energy4;
				infoCEE.Tarif1 = cee.Tarif1;
				infoCEE.Tarif2 = cee.Tarif2;
				infoCEE.Tarif3 = cee.Tarif3;
				infoCEE.Tarif4 = cee.Tarif4;
				// PowerProfile1 means AXat_R in either profile and PowerProfile2 means Реверс in
				// either, whatever the swap; together with ExchangeProfile1And2, this lets
				// ProcessToModel restore the assignment.
				infoCEE.PowerProfile1 = acitvity && (cee.DeliveryPowerProfile1.HasFlag(CEE_Delivery.AXat_R) ||
													 cee.DeliveryPowerProfile2.HasFlag(CEE_Delivery.AXat_R));
				infoCEE.PowerProfile2 = acitvity && (cee.DeliveryPowerProfile1.HasFlag(CEE_Delivery.Реверс) ||
													 cee.DeliveryPowerProfile2.HasFlag(CEE_Delivery.Реверс));
				infoCEE.ConsumptionPerDay = acitvity && (cee.DeliveryDayProfile != CEE_Delivery.None);
				infoCEE.ConsumptionPerMonth = acitvity && (cee.DeliveryMonthProfile != CEE_Delivery.None);
				infoCEE.PeriodAUX = cee.PeriodAux;
				// The aux mask is written only when telemechanics is used; otherwise it is 0,
				// which ProcessToModel reads as telemechanics off.
				infoCEE.MaskAUX = upit ? CntCfg.GetAuxMask(agent) : 0;

				infoCEE.PeriodProfileTU = cee.PeriodProfileTU;
				infoCEE.SearchDBforTU = cee.Profile2WriteArhiv;
				infoCEE.KU_CFG = meter.KU_CFG;
				infoCEE.KI_CFG = meter.KI_CFG;
				infoCEE.ModeCoefficients = cee.ModeKoeff;
				infoCEE.BinaryLog = cee.LogQuery;
				infoCEE.LogLevel = cee.LogLevelAccounting;
				// KPR meters never get time correction in the file.
				infoCEE.CorrectHour = !meter.IsKPR() && (meter.CorrectTime != IU_SOEV.NotSet);
				int code;
				// A password mode that is not a number is written as 0.
				if (int.TryParse(meter.Properties.ModePassword.GetValueController(), out code) == false)
				{
					code = 0;
				}
				infoCEE.ModePassword = code;
				// A blank password is replaced on the meter itself by the definition's default
				// before the hex form is read.
				if (string.IsNullOrWhiteSpace(meter.Password))
				{
					meter.Password = meter.Properties.Password.Definition.DefaultValue as string;
				}
				infoCEE.Password = meter.PasswordHex;
				infoCEE.AsHexPassword = meter.AsHexPass;
				result.Add(device);
			}
			return result;
		}

		/// <summary>
		/// Writes each meter's Main section, plus its Extra, Description, Name and Name2 sections
		/// as needed, all keyed by the meter ID. Devices without CEE data or a channel are skipped.
		/// Several flags get fixed values regardless of the model. Setters that read back from the
		/// section depend on order: SetTimeOut needs the type and channel written first.
		/// </summary>
		private void SetInfoDevices(InfoVersionCenter versionCenter, IEnumerable<InfoDeviceBase> meters)
		{
			foreach (InfoDeviceBase transformer in meters)
			{
				if (transformer == null ||
					transformer.Cee == null ||
					transformer.Cee.Channel == null)
				{
					continue;
				}

				var cee = transformer.Cee;
				TypeCEE type = cee.TypeCEE;
				var channel = transformer.Cee.Channel;

				int dir = this.GenSection(SectionGroup.Main, cee.ID_CEE);
				this.SetSubTypeCEE(dir, cee.SubTypeCEE);
				this.SetTypeCEE(dir, (int)type);
				this.SetUseSpark(dir, false);
				int addr;
				// The address field holds the IED identifier for CE303_3V, the numeric device
				// address on 14xx software (except EPQS1), and the meter ID otherwise.
				if (type == TypeCEE.Energomera_CE303_3V)
				{
					addr = cee.ID_IED;
				}
				else
				{
					if (versionCenter.KPSoftware == KP_Software.Version_14xx && type != TypeCEE.EPQS1)
					{
						addr = int.Parse(cee.DeviceAddress);
						if (cee.IsTemplateIu("СПОДЭС") ||
							cee.IsTemplateIu("ОТАН_DLMS") ||
							cee.IsTemplateIu("ДАЛА_DLMS"))
						{
							// The address size goes into the top bits: 1 byte sets 0x8000, 4 bytes
							// set 0x4000 and 2 bytes set nothing, as ProcessToModel decodes.
							// Example: address 5 with size 1 is written as 32773.
							switch (cee.AddressSize)
							{
								case 1:
									addr |= 0x8000;
									break;
								case 4:
									addr |= 0x4000;
									break;
							}
						}
					}
					else
					{
						addr = cee.ID_CEE;
					}
				}
				this.SetAddres(dir, addr);
				this.SetActiveCounter(dir, cee.Activity);

				// Busy check and speed switching are kept only for serial interfaces and cleared
				// for the others.
				if (channel.SelectInterface.Group() == KP_InterfaceGroup.RS485 ||
					channel.SelectInterface.Group() == KP_InterfaceGroup.RS232)
				{
					SetChannelCheck(dir, channel.CheckBusyChannel);
					SetSwitchSpeed(dir, channel.SwitchSpeed);
				}
				else
				{
					SetChannelCheck(dir, false);
					SetSwitchSpeed(dir, false);
				}
				this.SetSpeedChannel(dir, channel.BaudRate);
				// SetChannel has to precede SetTimeOut, which reads the channel type from the
				// section to choose the divider.
				this.SetChannel(dir, channel.SelectInterface);
				this.SetTimeOut(dir, channel.TimeOut);
				this.SetCountRepeats(dir, channel.CountRepeats);
				this.SetStop2Bit(dir, channel.IsDefaultStopBits);
				this.SetDataBit7(dir, channel.IsDefaultDataBits);
				this.SetParityCheck(dir, channel.Parity);
				// A serial number over 20 digits leaves the field and bit 9 as they were.
				this.SetSerialNumber(dir, cee.SerialNumber);
				this.SetFixedImplied(dir, cee.FixedImplied);
				this.SetSwapArrays(dir, cee.ExchangeProfile1And2);
				this.SetEnergy1(dir, cee.Energy1);
				this.SetEnergy2(dir, cee.Energy2);
				this.SetEnergy3(dir, cee.Energy3);
				this.SetEnergy4(dir, cee.Energy4);
				this.SetTarif1(dir, cee.Tarif1);
				this.SetTarif2(dir, cee.Tarif2);
				this.SetTarif3(dir, cee.Tarif3);
				this.SetTarif4(dir, cee.Tarif4);
				this.SetPowerProfile1(dir, cee.PowerProfile1);
				this.SetPowerProfile2(dir, cee.PowerProfile2);
				this.SetConsumptionPerDay(dir, cee.ConsumptionPerDay);
				this.SetConsumptionMonth(dir, cee.ConsumptionPerMonth);
				this.SetPeriodAux(dir, cee.PeriodAUX);
				this.SetMaskAux(dir, cee.MaskAUX);
				this.SetPeriodProfileTU(dir, cee.PeriodProfileTU);
				// Fixed values for every meter: hours max on, commands DB off, clear value 0, both
				// profile resets and the journal reset on, and correction within the hour on.
				this.SetUseHoursMax(dir, true);
				this.SetCommDBforTU(dir, false);
				this.SetSearchDBforTU(dir, cee.SearchDBforTU);
				this.SetKoefVoltage(dir, (float)cee.KU_CFG);
				this.SetKoefCurrent(dir, (float)cee.KI_CFG);
				this.SetModeKoef(dir, cee.ModeCoefficients);
				this.SetClearVal(dir, 0);
				this.SetResetProf1(dir, true);
				this.SetResetProf2(dir, true);
				this.SetResetJournalCEE(dir, true);
				this.SetBinaryDebug(dir, cee.BinaryLog);
				this.SetDebuggingControl(dir, cee.LogLevel);
				this.SetTimeAdjustment(dir, cee.CorrectHour);
				this.SetCorrectInHour(dir, true);
				this.SetLevelPassAccess(dir, cee.ModePassword);
				this.SetPasswordHexString(dir, cee.Password);
				this.SetAsHexPass(dir, cee.AsHexPassword);
				

				// Only LAN meters get an Extra section, holding the host name and port.
				if (channel.SelectInterface.Group() == KP_InterfaceGroup.LAN)
				{
					int extra = this.GenSection(SectionGroup.Extra, cee.ID_CEE);
					this.SetChannelUnknown(extra);
					this.SetHostname(extra, channel.IpAddress);
					this.SetTcpPort(extra, channel.TcpPort);
				}

				// Description and Name sections are written for every meter, each with channel
				// byte 15.
				int section = this.GenSection(SectionGroup.Description, cee.ID_CEE);
				this.SetChannelUnknown(section);
				this.SetDescription(section, cee.Description);

				// The Name section also carries the IED identifier; for CE303_3V that is the
				// device address, as LoadMainConfigurationFromFile expects.
				section = this.GenSection(SectionGroup.Name, cee.ID_CEE);
				this.SetChannelUnknown(section);
				this.SetName(section, cee.Name);
				this.SetID_IED(section, cee.ID_IED);
				// A second name section is added only for names over 52 bytes.
				if (NeedSetName2(cee.Name))
				{
					int section2 = this.GenSection(SectionGroup.Name2, cee.ID_CEE);
					this.SetChannelUnknown(section2);
					this.SetName2(section2, cee.Name);
				}
			}
		}

		/// <summary>
		/// True when no IED entry has both the agent's IED identifier and a template the agent
		/// uses.
		/// </summary>
		private static bool IsAbsentIU(IEnumerable<InfoIED> iedDevices, AgentMeter agent)
		{
			return !iedDevices.Any(iu => agent.IsTemplateIu(iu.TemplateCsv) && iu.ID_IED == agent.ID_IED);
		}

		/// <summary>
		/// True when the agent's meter ID is not in the dictionary, or the entry's template is not
		/// the agent's template.
		/// </summary>
		private static bool IsAbsentCEE(IDictionary<int, InfoCEE> ceeDevices, AgentMeter agent)
		{
			if (!ceeDevices.ContainsKey(agent.ID_CEE))
			{
				return true;
			}
			return !agent.IsTemplateIu(ceeDevices[agent.ID_CEE].TemplateCsv);
		}

		/// <summary>
		/// Converts a byte offset plus a bit offset into the absolute bit position the base class
		/// works with; for example, FieldREP bit 5 is bit 6 * 8 + 5 = 53.
		/// </summary>
		private void WriteField(byte[] dest, short offsetBytes, int offsetBits, BitArray value)
		{
			WriteBits(dest, offsetBytes * 8 + offsetBits, value);
		}

		private void WriteField(byte[] dest, short offsetBytes, BitArray value)
		{
			WriteBits(dest, offsetBytes * 8, value);
		}

		private void WriteBool(byte[] dest, short offsetBytes, int offsetBits, bool value)
		{
			WriteBool(dest, offsetBytes * 8 + offsetBits, value);
		}

		/// <summary>
		/// Reads two bytes of the section and decodes them with BitConverter, so the value follows
		/// the machine's byte order; throws if the section is missing.
		/// </summary>
		private ushort ReadUInt16(int section, int offsetBytes)
		{
			var buf = this.ReadBytes(section, offsetBytes, 2);
			byte[] readBuffer = new byte[2];
			buf.CopyTo(readBuffer, 0);
			return BitConverter.ToUInt16(readBuffer, 0);
		}

		/// <summary>
		/// Reads lenBits bits starting at the given bit and packs them into an int through
		/// BitArray.CopyTo, which puts the first bit read into the lowest bit; lenBits must be at
		/// most 32. Example: GetParityCheck reads bits 13-14 of FieldPARAM, absolute bits 141-142,
		/// giving 0..3.
		/// </summary>
		private int ReadDigit(int section, int offsetBytes, int offsetBits, int lenBits)
		{
			var buf = this.ReadBits(section, offsetBytes * 8 + offsetBits, lenBits);
			byte[] readBuffer = new byte[4];
			buf.CopyTo(readBuffer, 0);
			return BitConverter.ToInt32(readBuffer, 0);
		}

		/// <summary>
		/// Readers never create sections: a key missing from _body throws, unlike the writers,
		/// which go through Section.
		/// </summary>
		private byte[] ReadBytes(int section, int offsetBytes, int lenBytes)
		{
			if (this._body.ContainsKey(section))
			{
				return ReadFromMem(this._body[section], offsetBytes, lenBytes);
			}
			throw new Exception("Попытка считать отсутствующую секцию");
		}

		private bool ReadBool(int section, int offsetBytes, int offsetBits)
		{
			BitArray buf = ReadBits(section, offsetBytes * 8 + offsetBits, 1);
			return buf[0];
		}

		private BitArray ReadBits(int section, int offsetBits, int lenBits)
		{
			if (this._body.ContainsKey(section))
			{
				return ReadBitsFromMem(this._body[section], offsetBits, lenBits);
			}
			throw new Exception("Попытка считать отсутствующую секцию");
		}

		private int[] ListSections()
		{
			return this._body.Keys.ToArray();
		}

		/// <summary>
		/// Builds a section key with the group in bits 13-15 and the ID in bits 0-12, so the ID
		/// must be 0..8191. Example: group Name (7) and ID 5 give 7 &lt;&lt; 13 | 5 = 0xE005.
		/// </summary>
		private int GenSection(SectionGroup group, int idSection)
		{
			return (((int)group) << 13) | idSection;
		}

		/// <summary>
		/// Inverse of GenSection for the group; keys read from the file are at most 16 bits, so the
		/// shift leaves 0..7.
		/// </summary>
		private SectionGroup GroupSection(int section)
		{
			return (SectionGroup)(section >> 13);
		}

		/// <summary>
		/// Meter IDs are 1..8000; 0 is the common section, and the higher IDs are the channel and
		/// version-center sections.
		/// </summary>
		private bool IsCee(int idSection)
		{
			return (idSection > 0) && (idSection <= 8000);
		}

		/// <summary>
		/// Classifies a key for logging only. In the Main group, ID 0 means end of file; in the
		/// Info and State groups, ID 0 holds the two parts of the accounting software description.
		/// Anything else is UnknownSection.
		/// </summary>
		private SectionType TypeSection(int section)
		{
			SectionGroup group = GroupSection(section);
			int idSection = IdSection(section);
			switch (group)
			{
				case SectionGroup.Main:
					if (IsCee(idSection))
					{
						return SectionType.SettingsCee;
					}
					if (idSection == IdCommon)
					{
						return SectionType.EndFile;
					}
					else if (idSection == IdVersionCenter)
					{
						return SectionType.DescriptionCenter;
					}
					else if (idSection >= IdChannelBegin && idSection <= IdChannelEnd)
					{
						return SectionType.Channels;
					}
					break;
				case SectionGroup.Info:
					if (idSection == IdCommon)
					{
						return SectionType.VersionsUchet1;
					}
					else if (IsCee(idSection))
					{
						return SectionType.CommandCee;
					}
					break;
				case SectionGroup.State:
					if (idSection == IdCommon)
					{
						return SectionType.VersionsUchet2;
					}
					else if (IsCee(idSection))
					{
						return SectionType.StateCee;
					}
					break;
				case SectionGroup.Extra:
					if (IsCee(idSection))
					{
						return SectionType.ExtraSettingsCee;
					}
					break;
				case SectionGroup.Description:
					if (IsCee(idSection))
					{
						return SectionType.DescriptionCee;
					}
					break;
				case SectionGroup.Name2:
					if (IsCee(idSection))
					{
						return SectionType.NameCee2;
					}
					break;
				case SectionGroup.Name:
					if (IsCee(idSection))
					{
						return SectionType.NameCee1;
					}
					break;
				default: // Unknown
					break;
			}
			return SectionType.UnknownSection;
		}

		private int IdSection(int section)
		{
			return (section & 0x1FFF);
		}

		/// <summary>
		/// Zeroes a section, creating it first if absent.
		/// </summary>
		private void ClearSection(int section)
		{
			var body = this.Section(section);
			for (int i = 0; i < body.Length; i++)
			{
				body[i] = 0;
			}
		}

		/// <summary>
		/// Returns the section buffer for writing, adding a zero-filled 60-byte one when the key is
		/// new; writers change the stored array directly.
		/// </summary>
		private byte[] Section(int section)
		{
			byte[] bytes;
			if (!this._body.TryGetValue(section, out bytes))
			{
				this._body[section] = bytes = new byte[SizeSection];
			}
			return bytes;
		}
		#endregion

		#region Static

		/// <summary>
		/// Largest timeout the one-byte field can hold for this meter type: 255 times the divider,
		/// e.g. 127500 for Pulsar and 1275 for the default divider of 5.
		/// </summary>
		public static int MaxTimeoutValue(TypeCEE typeCEE, bool isEthernet)
		{
			return 255 * DividerTimeout(typeCEE, isEthernet);
		}

		public static int DividerTimeout(TypeCEE typeCEE, bool isEthernet)
		{
			int time;
			switch (typeCEE)
			{
				case TypeCEE.Energomera_CE202:
					time = 10;
					break;
				case TypeCEE.Pulsar:
					time = 500;
					break;
				default:
					// Default divider is 5. Valnevia over Ethernet uses 200, CE202 uses 10 and Pulsar
					// 500.
					time = (typeCEE == TypeCEE.Valnevia) && isEthernet ? 200 : 5;
					break;
			}
			return time;
		}

		/// <summary>
		/// Switches the meter's analog inputs and energy outputs on or off from the aux mask bits;
		/// inputs or outputs the meter lacks are skipped. A null agent, or a device that is not a
		/// Meter, leaves everything unchanged. Bit 0x20000 controls all four energy outputs
		/// together.
		/// </summary>
		public static void SetInputActivitiesByMask(AgentMeter agent, int mask)
		{
			if (agent == null)
			{
				return;
			}
			Meter meter = agent.Device as Meter;
			if (meter == null)
			{
				return;
			}
			var ius = meter.InputOutputs<IuAnalogInput>().ToArray();
			SetInputAuxParam(ius, PinnumUchet.aux_AV, mask & 0x00000001);
			SetInputAuxParam(ius, PinnumUchet.aux_AV2, mask & 0x00000002);
			SetInputAuxParam(ius, PinnumUchet.aux_AV3, mask & 0x00000004);
			SetInputAuxParam(ius, PinnumUchet.aux_AV4, mask & 0x00000008);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_AV5, mask & 0x00000010);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_AV6, mask & 0x00000020);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_AV7, mask & 0x00000040);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_AV8, mask & 0x00000080);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_AV9, mask & 0x00000100);
			SetInputAuxParam(ius, PinnumUchet.aux_AV10, mask & 0x00000200);
			SetInputAuxParam(ius, PinnumUchet.aux_AV11, mask & 0x00000400);
			SetInputAuxParam(ius, PinnumUchet.aux_AV12, mask & 0x00000800);
			SetInputAuxParam(ius, PinnumUchet.aux_AV13, mask & 0x00001000);
			SetInputAuxParam(ius, PinnumUchet.aux_AV14, mask & 0x00002000);
			SetInputAuxParam(ius, PinnumUchet.aux_AV15, mask & 0x00004000);
			SetInputAuxParam(ius, PinnumUchet.aux_AV16, mask & 0x00008000);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV1, mask & 0x00010000);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV2, mask & 0x00000040);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV3, mask & 0x00000040);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV4, mask & 0x00000040);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV5, mask & 0x00000080);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV6, mask & 0x00000080);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV7, mask & 0x00000080);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV8, mask & 0x00000100);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV9, mask & 0x00000100);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV10, mask & 0x00000100);
			SetInputAuxParam(ius, PinnumUchet.aux_INPUT_CHANNEL_DV11, mask & 0x0000E000);

			var energy = meter.InputOutputs<IuEnergyOutput>().ToArray();
			SetOutputAuxParam(energy, PinnumUchet.aux_INPUT_CHANNEL_3, mask & 0x00020000);
			SetOutputAuxParam(energy, PinnumUchet.aux_INPUT_CHANNEL_2, mask & 0x00020000);
			SetOutputAuxParam(energy, PinnumUchet.aux_INPUT_CHANNEL_4, mask & 0x00020000);
			SetOutputAuxParam(energy, PinnumUchet.aux_INPUT_CHANNEL_1, mask & 0x00020000);
		}

		/// <summary>
		/// Builds the aux mask from the agent's active inputs, the inverse of
		/// SetInputActivitiesByMask. The four energy-output terms are combined with AND, so bit
		/// 0x20000 is set only when all four outputs are present and active.
		/// </summary>
		public static int GetAuxMask(AgentMeter agent)
		{
			
			int res = 0;
			var ius = agent.InputOutputs<IuAnalogInput>().ToArray();
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV, 0x00000001);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV2, 0x00000002);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV3, 0x00000004);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV4, 0x00000008);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_AV5, 0x00000010);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_AV6, 0x00000020);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_AV7, 0x00000040);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_AV8, 0x00000080);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_AV9, 0x00000100);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV10, 0x00000200);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV11, 0x00000400);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV12, 0x00000800);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV13, 0x00001000);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV14, 0x00002000);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV15, 0x00004000);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_AV16, 0x00008000);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV1, 0x00010000);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV2, 0x00000040);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV3, 0x00000040);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV4, 0x00000040);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV5, 0x00000080);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV6, 0x00000080);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV7, 0x00000080);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV8, 0x00000100);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV9, 0x00000100);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV10, 0x00000100);
			res |= GetInputAuxMask(ius, PinnumUchet.aux_INPUT_CHANNEL_DV11, 0x00002000);

			var energy = agent.InputOutputs<IuEnergyOutput>().ToArray();
			res |= GetOutputAuxMask(energy, PinnumUchet.aux_INPUT_CHANNEL_3, 0x00020000)
				& GetOutputAuxMask(energy, PinnumUchet.aux_INPUT_CHANNEL_2, 0x00020000)
				& GetOutputAuxMask(energy, PinnumUchet.aux_INPUT_CHANNEL_4, 0x00020000)
				& GetOutputAuxMask(energy, PinnumUchet.aux_INPUT_CHANNEL_1, 0x00020000);
			return res;
		}
		#region Конвертирование различных представлений серийного номера

		/// <summary>
		/// Преобразование строки в BCD
		/// </summary>
		/// <param name="asc">AH/AL строка</param>
		private byte[] Str2Bcd(string asc)
		{
			// Packs each pair of characters into one byte, the first character in the high nibble;
			// an odd-length string gets a leading zero. Example: "12345" becomes "012345" and then
			// 0x01 0x23 0x45.
			int res;
			int len = asc.Length;
			// Если число символов в строке нечетное, до добавить ноль вначале строки
			if ((len % 2) != 0)
			{
				asc = "0" + asc;
				len = asc.Length;
			}
			if (len >= 2)
				res = (len / 2);
			else
				res = len;
			byte[] buffer = new byte[res];

			byte[] tmp_asc = Encoding.ASCII.GetBytes(asc);

			for (int i = 0; i < (asc.Length / 2); i++)
			{
				int print_sym = CharToHex(tmp_asc[2 * i]);
				int read_sym = CharToHex(tmp_asc[2 * i + 1]);
				int tmp = (print_sym << 4) + read_sym;
				buffer[i] = (byte)tmp;
			}
			return buffer;
		}

		/// <summary>
		/// Проебразование байта в BCD
		/// </summary>
		/// <param name="sym">исходный символ</param>
		/// <returns></returns>
		private static int CharToHex(byte sym)
		{
			// Digits map to 0-9, lower-case letters from 'a' map to 10 upward, and any other byte
			// goes through the upper-case formula, so 'A' also gives 10.
			return (sym >= '0') && (sym <= '9')
					   ? (sym - '0')
					   : ((sym >= 'a') && (sym <= 'z')) ? (sym - 'a' + 10) : (sym - 'A' + 10);
		}

		/// <summary>
		/// Функция преобразует массив байтов формата BCD в ASCII строку.
		/// </summary>
		/// <param name="bytes">BCD массив байтов</param>
		private static string Bcd2Str(byte[] bytes)
		{
			// Writes each byte as two decimal digits, high nibble first: 0x12 0x34 gives "1234".
			StringBuilder stringBuilder = new StringBuilder(bytes.Length * 2);
			foreach (var b in bytes)
			{
				stringBuilder.Append(((byte)((b & 0b11110000) >> 4)));
				stringBuilder.Append(((byte)(b & 0b00001111)));
			}
			return stringBuilder.ToString();
		}

		private static void SetInputAuxParam(IEnumerable<IuAnalogInput> inputs, PinnumUchet pinnum, int mask)
		{
			// Only the first input with the given pin number is changed; any non-zero masked value
			// counts as set.
			var iu = inputs.FirstOrDefault(i => i.PinnumUchet == pinnum);
			if (iu != null)
			{
				iu.Activity = mask > 0;
			}
		}

		/// <summary>
		/// Returns the mask bit when the first input with that pin is active, otherwise 0.
		/// </summary>
		private static int GetInputAuxMask(IEnumerable<IuAnalogInput> inputs, PinnumUchet pinnum, int mask)
		{
			var iu = inputs.FirstOrDefault(i => i.PinnumUchet == pinnum);
			return (iu != null) && iu.Activity ? mask : 0;
		}

		private static int GetOutputAuxMask(IEnumerable<IuEnergyOutput> energy, PinnumUchet pinnum, int mask)
		{
			var iu = energy.FirstOrDefault(i => i.PinnumUchet == pinnum);
			return (iu != null) && iu.Activity ? mask : 0;
		}

		private static void SetOutputAuxParam(IEnumerable<IuEnergyOutput> energy, PinnumUchet pinnum, int mask)
		{
			var iu = energy.FirstOrDefault(i => i.PinnumUchet == pinnum);
			if (iu != null)
			{
				iu.Activity = mask > 0;
			}
		}
		#endregion

		#endregion
	}
}
