using System;
using System.Linq;
using System.Text.RegularExpressions;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.IKPBasis.Identification
{
	public class KPR01M_ParseSerial
	{
		#region Поля
		/// <summary>
		/// Название прибора (КПР-01М5(10)-230-2R2EС-8ТС24-2ТУ-ИП230)
		/// </summary>
		public string Name;
		/// <summary>
		/// Номинальный ток
		/// </summary>
		public int ValueNominalCurrent;
		/// <summary>
		/// Максимальный ток
		/// </summary>
		public int ValueMaximalCurrent;
		/// <summary>
		/// Номинальное напряжение
		/// </summary>
		public int ValueNominalVoltage;
		/// <summary>
		/// Напряжения питания
		/// </summary>
		public int ValuePowerVoltage;
		/// <summary>
		/// Напряжение оперативного тока (для ТУ-ТС)
		/// </summary>
		public int ValueVoltageTS;
		/// <summary>
		/// Количество RS-485
		/// </summary>
		public int TotalRS485;
		/// <summary>
		/// Количество RS-232
		/// </summary>
		public int TotalRS232;
		/// <summary>
		/// Количество интерфейсов Ethernet TX
		/// </summary>
		public int TotalEthernetTX;

		/// <summary>
		/// Имеется - 1, отсутствует - 0
		/// </summary>
		public int TotalCAN;
		/// <summary>
		/// Количество ТС
		/// </summary>
		public int TotalTS;
		/// <summary>
		/// Количество ТУ
		/// </summary>
		public int TotalTU;
		/// <summary>
		/// Доступен ADE7878
		/// </summary>
		public bool AllowModuleADE;
		/// <summary>
		/// Доступен GSM-Модуль
		/// </summary>
		public bool AllowModuleGSM;

		/// <summary>
		/// Функция осциллограммма
		/// </summary>
		public bool FunctionOscillogram;
		/// <summary>
		/// Функция PKE
		/// </summary>
		public bool FunctionPKE;
		/// <summary>
		/// Функция обхода Ethernet
		/// </summary>
		public bool FunctionBypassEthernet;
		/// <summary>
		/// Функция табло мощности
		/// </summary>
		public bool FunctionPowerDisplay;
		/// <summary>
		/// Признак того, что строка не содержит никакой доплнительной информации
		/// </summary>
		public bool IsEmpty;
		#endregion

		/// <summary>
		/// Заполнение полей по коду модификации
		/// </summary>
		/// <param name="sn"></param>
		/// <returns></returns>
		public bool InitFromCodeModification(string sn)
		{
			IsEmpty = true;
			// Throws if sn is null.
			string[] param = sn.Split('-');
			if (param.Length < 6)
				return false;

			const string RegeInI = @"^(\d+)\((\d+)\)$";
			const string RegeInU = @"^(\d+)$";
			const string RegeEthernet = @"^(\d*)R(\d+)E\S*$";
			const string RegeTS = @"^(\d+)ТС(\d+)$";
			const string RegeTU = @"^(\d+)ТУ$";
			const string RegeIP = @"^ИП(\d+)$";

			// The second part becomes the model name; parsing of options starts from the third
			// part.
			Name = "КПР-" + param[1];
			// Defaults apply to options absent from the code: three RS-485 and two Ethernet ports,
			// everything else zero or off.
			ValueNominalCurrent = ValueMaximalCurrent = ValueNominalVoltage = ValuePowerVoltage = ValueVoltageTS = 0;
			TotalRS485 = 3;
			TotalEthernetTX = 2;
			TotalRS232 = TotalCAN = TotalTS = TotalTU = 0;
			AllowModuleGSM = FunctionPowerDisplay = FunctionOscillogram = FunctionPKE = false;

			// Each part is tested against the patterns in this fixed order and the first match
			// wins, so "230" counts as voltage and "5(10)" as nominal and maximal current.
			for (var i = 2; i < param.Length; i++)
			{
				var s = param[i];
				var regCurrent = Regex.Match(s, RegeInI);
				if (regCurrent.Success)
				{
					IsEmpty = false;
					ValueNominalCurrent = int.Parse(regCurrent.Groups[1].Value);
					ValueMaximalCurrent = int.Parse(regCurrent.Groups[2].Value);
				}
				else
				{
					var regVoltage = Regex.Match(s, RegeInU);
					if (regVoltage.Success)
					{
						IsEmpty = false;
						ValueNominalVoltage = int.Parse(regVoltage.Groups[1].Value);
					}
					else
					{
						var regEthernet = Regex.Match(s, RegeEthernet);
						if (regEthernet.Success)
						{
							IsEmpty = false;
							// An empty count before 'R', as in "R2EС", means a single RS-485 port.
							if (!int.TryParse(regEthernet.Groups[1].Value, out TotalRS485))
								TotalRS485 = 1;

							TotalEthernetTX = int.Parse(regEthernet.Groups[2].Value);

							AllowModuleGSM = s.Contains('G');
							FunctionPowerDisplay = s.Contains('I');
							TotalRS232 = s.Contains('S').ToInt(false);
							// Both Latin and Cyrillic letters are accepted, since codes may be
							// typed with either.
							TotalCAN = (s.Contains('C') || s.Contains('С')).ToInt(false);
							FunctionBypassEthernet = s.Contains('B') || s.Contains('В');
						}
						else
						{
							var regIP = Regex.Match(s, RegeIP);
							if (regIP.Success)
							{
								IsEmpty = false;
								ValuePowerVoltage = int.Parse(regIP.Groups[1].Value);
							}
							else
							{
								var regTS = Regex.Match(s, RegeTS);
								if (regTS.Success)
								{
									IsEmpty = false;
									TotalTS = int.Parse(regTS.Groups[1].Value);
									ValueVoltageTS = int.Parse(regTS.Groups[2].Value);
								}
								else
								{
									var regTU = Regex.Match(s, RegeTU);
									if (regTU.Success)
									{
										IsEmpty = false;
										TotalTU = int.Parse(regTU.Groups[1].Value);
									}
									else
									{
										// A part matching no pattern is scanned for option
										// letters; a later such part overwrites flags set by an
										// earlier one.
										FunctionOscillogram = s.Contains('K');
										FunctionPKE = s.Contains('Q');
									}
								}
							}
						}
					}
				}
			}

			// The ADE module is assumed present when an oscillogram or PKE function is enabled or
			// a nominal voltage was given.
			AllowModuleADE = FunctionOscillogram || FunctionPKE || ValueNominalVoltage > 0;
			return true;
		}
	}
}
