/*
 * Assigns a fixed integer code to each measured quantity, with a Russian display label attached
 * through DescriptionAttribute on most members. In the 1200000 block the value is built by
 * arithmetic: 1200000, plus 1000 times the tariff, plus 100 times the phase, plus a two-digit
 * quantity. For example, PEbEnergy2 = 1200000 + 2000 + 200 + 1 = 1202201. Pump and liquid readings
 * sit in a separate 100000 block, and report-only kinds sit in a 1900000 block numbered by a
 * running count. Members are stored by number, so the order of declaration carries no meaning and
 * only the values must stay stable.
 */
using System;
using System.ComponentModel;

namespace Grid.Measures
{
	/// <summary>
	/// Members serialize by their numeric value, so each number must stay fixed once stored; names
	/// and labels can change. Metering codes follow 12TFPQQ: T is the tariff (0 for none, 1 to 4),
	/// F the phase (0 for total, 1 A, 2 B, 3 C), QQ the quantity. Example: PEbEnergy2 = 1202201 is
	/// tariff 2, phase B, quantity 01.
	/// </summary>
	[Serializable]
	public enum Type
	{
		/// <summary>
		/// Zero is the default of an unset field, so it means no quantity.
		/// </summary>
		None = 0,

		/// <summary>
		/// Quantity 01 to 04 are active and reactive energy in the forward and reverse directions;
		/// a new direction or tariff code must not reuse these slots.
		/// </summary>
		[Description("Активная прямая")]
		PEEnergy = 1200001,

		/// <summary>
		/// Each directional energy code is the base for its phase and tariff variants. For example,
		/// PIbEnergy1 = 1200002 + 200 + 1000 = 1201202, so a new variant must be computed from this
		/// value, not picked freely.
		/// </summary>
		[Description("Активная обратная")]
		PIEnergy = 1200002,

		[Description("Реактивная прямая")]
		QEEnergy = 1200003,

		[Description("Реактивная обратная")]
		QIEnergy = 1200004,

		/// <summary>
		/// Quantity 08 to 11 give imbalance in percent, in the same order as 01 to 04.
		/// </summary>
		[Description("Активная прямая (% небаланса)")]
		PEEnergyImbalancePercentage = 1200008,

		/// <summary>
		/// Percentage imbalance sits 7 above its direction code, so PIEnergyImbalancePercentage =
		/// 1200002 + 7 = 1200009.
		/// </summary>
		[Description("Активная обратная (% небаланса)")]
		PIEnergyImbalancePercentage = 1200009,
		
		[Description("Реактивная прямая (% небаланса)")]
		QEEnergyImbalancePercentage = 1200010,
		
		[Description("Реактивная обратная (% небаланса)")]
		QIEnergyImbalancePercentage = 1200011,

		/// <summary>
		/// Quantity 12 to 15 give absolute imbalance, so each is the 08 to 11 code plus 4.
		/// </summary>
		[Description("Активная прямая (небаланс)")]
		PEEnergyImbalance = 1200012,

		/// <summary>
		/// Reverse active absolute imbalance is 13, which is 1200002 + 11; its phase variants below
		/// add 100, 200 or 300 to it.
		/// </summary>
		[Description("Активная обратная (небаланс)")]
		PIEnergyImbalance = 1200013,
		
		[Description("Реактивная прямая (небаланс)")]
		QEEnergyImbalance = 1200014,
		
		[Description("Реактивная обратная (небаланс)")]
		QIEnergyImbalance = 1200015,

		/// <summary>
		/// Phase A codes are the total codes plus 100, for example 1200001 + 100 = 1200101. The
		/// phase blocks also hold quantities 05 to 07, whose total codes PEnergy, QEnergy and
		/// SEnergy are declared near the end.
		/// </summary>
		[Description("Активная прямая фаза А")]
		PEaEnergy = 1200101,

		[Description("Активная обратная фаза А")]
		PIaEnergy = 1200102,
		
		[Description("Реактивная прямая фаза А")]
		QEaEnergy = 1200103,

		[Description("Реактивная обратная фаза А")]
		QIaEnergy = 1200104,
		
		/// <summary>
		/// Quantity 05 to 07 are active, reactive and apparent energy without direction.
		/// </summary>
		[Description("Активная энергия фаза A")]
		PaEnergy = 1200105,

		/// <summary>
		/// QaEnergy is quantity 06 and has no directional split. Its total counterpart QEnergy =
		/// 1200006 is declared much later, which is harmless because only values matter.
		/// </summary>
		[Description("Реактивная энергия фаза A")]
		QaEnergy = 1200106,
		
		[Description("Полная энергия фаза A")]
		SaEnergy = 1200107,

		/// <summary>
		/// Phase A percentage imbalance is 1200008 + 100. The same +100 rule links every member
		/// from here to QIaEnergyImbalance with its total code above.
		/// </summary>
		[Description("Активная прямая фаза А (% небаланса)")]
		PEaEnergyImbalancePercentage = 1200108,

		[Description("Активная обратная фаза А (% небаланса)")]
		PIaEnergyImbalancePercentage = 1200109,
		
		[Description("Реактивная прямая фаза А (% небаланса)")]
		QEaEnergyImbalancePercentage = 1200110,
		
		[Description("Реактивная обратная фаза А (% небаланса)")]
		QIaEnergyImbalancePercentage = 1200111,

		[Description("Активная прямая фаза А (небаланс)")]
		PEaEnergyImbalance = 1200112,

		[Description("Активная обратная фаза А (небаланс)")]
		PIaEnergyImbalance = 1200113,
		
		[Description("Реактивная прямая фаза А (небаланс)")]
		QEaEnergyImbalance = 1200114,
		
		[Description("Реактивная обратная фаза А (небаланс)")]
		QIaEnergyImbalance = 1200115,

		/// <summary>
		/// Phase B repeats the full phase A layout with the hundreds digit set to 2, so each member
		/// here equals its phase A counterpart plus 100.
		/// </summary>
		[Description("Активная прямая фаза B")]
		PEbEnergy = 1200201,

		[Description("Активная обратная фаза B")]
		PIbEnergy = 1200202,
		
		[Description("Реактивная прямая фаза B")]
		QEbEnergy = 1200203,

		[Description("Реактивная обратная фаза B")]
		QIbEnergy = 1200204,
		
		[Description("Активная энергия фаза B")]
		PbEnergy = 1200205,

		[Description("Реактивная энергия фаза B")]
		QbEnergy = 1200206,
		
		[Description("Полная энергия фаза B")]
		SbEnergy = 1200207,

		[Description("Активная прямая фаза B (% небаланса)")]
		PEbEnergyImbalancePercentage = 1200208,

		[Description("Активная обратная фаза B (% небаланса)")]
		PIbEnergyImbalancePercentage = 1200209,
		
		[Description("Реактивная прямая фаза B (% небаланса)")]
		QEbEnergyImbalancePercentage = 1200210,
		
		[Description("Реактивная обратная фаза B (% небаланса)")]
		QIbEnergyImbalancePercentage = 1200211,

		[Description("Активная прямая фаза B (небаланс)")]
		PEbEnergyImbalance = 1200212,

		[Description("Активная обратная фаза B (небаланс)")]
		PIbEnergyImbalance = 1200213,
		
		[Description("Реактивная прямая фаза B (небаланс)")]
		QEbEnergyImbalance = 1200214,
		
		[Description("Реактивная обратная фаза B (небаланс)")]
		QIbEnergyImbalance = 1200215,

		/// <summary>
		/// Phase C uses hundreds digit 3; only phase digits 0 to 3 occur anywhere in the 1200000
		/// block.
		/// </summary>
		[Description("Активная прямая фаза C")]
		PEcEnergy = 1200301,

		[Description("Активная обратная фаза C")]
		PIcEnergy = 1200302,
		
		[Description("Реактивная прямая фаза C")]
		QEcEnergy = 1200303,

		[Description("Реактивная обратная фаза C")]
		QIcEnergy = 1200304,
		
		[Description("Активная энергия фаза C")]
		PcEnergy = 1200305,

		[Description("Реактивная энергия фаза C")]
		QcEnergy = 1200306,
		
		[Description("Полная энергия фаза C")]
		ScEnergy = 1200307,

		[Description("Активная прямая фаза C (% небаланса)")]
		PEcEnergyImbalancePercentage = 1200308,

		[Description("Активная обратная фаза C (% небаланса)")]
		PIcEnergyImbalancePercentage = 1200309,
		
		[Description("Реактивная прямая фаза C (% небаланса)")]
		QEcEnergyImbalancePercentage = 1200310,
		
		[Description("Реактивная обратная фаза C (% небаланса)")]
		QIcEnergyImbalancePercentage = 1200311,

		[Description("Активная прямая фаза C (небаланс)")]
		PEcEnergyImbalance = 1200312,

		[Description("Активная обратная фаза C (небаланс)")]
		PIcEnergyImbalance = 1200313,
		
		[Description("Реактивная прямая фаза C (небаланс)")]
		QEcEnergyImbalance = 1200314,
		
		[Description("Реактивная обратная фаза C (небаланс)")]
		QIcEnergyImbalance = 1200315,
		
		/// <summary>
		/// Power uses quantity codes above 80 with no tariff digit; 85 is active and 86 is
		/// reactive.
		/// </summary>
		[Description("Мощность активная")]
		PPower = 1200085,

		/// <summary>
		/// Per-phase power follows the same +100 rule: PaPower = PPower + 100 = 1200185, and the B
		/// and C codes add 200 and 300.
		/// </summary>
		[Description("Мощность активная фаза A")]
		PaPower = 1200185,

		[Description("Мощность активная фаза B")]
		PbPower = 1200285,

		[Description("Мощность активная фаза C")]
		PcPower = 1200385,

		/// <summary>
		/// QPower = 1200086 shares the 80s with directional power 81 to 84 and apparent power 87,
		/// declared further down. A new power code must therefore avoid 81 to 87 in every phase.
		/// </summary>
		[Description("Мощность реактивная")]
		QPower = 1200086,

		[Description("Мощность реактивная фаза A")]
		QaPower = 1200186,

		[Description("Мощность реактивная фаза B")]
		QbPower = 1200286,

		[Description("Мощность реактивная фаза C")]
		QcPower = 1200386,
									
		/// <summary>
		/// Tariff members repeat the untariffed code with the T digit set. For example, PEEnergy1 =
		/// 1201001 matches PEEnergy = 1200001.
		/// </summary>
		[Description("Активная прямая, Тариф 1")]
		PEEnergy1 = 1201001,

		[Description("Активная обратная, Тариф 1")]
		PIEnergy1 = 1201002,
		
		[Description("Реактивная прямая, Тариф 1")]
		QEEnergy1 = 1201003,

		[Description("Реактивная обратная, Тариф 1")]
		QIEnergy1 = 1201004,
		
		/// <summary>
		/// PEnergy1 and the other undirected tariff totals carry no Description, unlike their
		/// neighbours. Tariff variants exist here only for quantities 05 and 07, so 1201006 is
		/// unassigned.
		/// </summary>
		PEnergy1 = 1201005,

		/// <summary>
		/// SEnergy1 = 1200007 + 1000, which pairs it with SEnergy, declared further down.
		/// </summary>
		SEnergy1 = 1201007,
				
		/// <summary>
		/// Tariff phase codes combine both offsets: PEaEnergy1 = 1200001 + 1000 + 100 = 1201101.
		/// Only directions 01 to 04 get a tariff and a phase together; imbalance and undirected
		/// per-phase quantities have no tariff variants.
		/// </summary>
		[Description("Активная прямая фаза А, Тариф 1")]
		PEaEnergy1 = 1201101,

		[Description("Активная обратная фаза А, Тариф 1")]
		PIaEnergy1 = 1201102,
		
		[Description("Реактивная прямая фаза А, Тариф 1")]
		QEaEnergy1 = 1201103,

		[Description("Реактивная обратная фаза А, Тариф 1")]
		QIaEnergy1 = 1201104,
		
		[Description("Активная прямая фаза B, Тариф 1")]
		PEbEnergy1 = 1201201,

		[Description("Активная обратная фаза B, Тариф 1")]
		PIbEnergy1 = 1201202,
		
		[Description("Реактивная прямая фаза B, Тариф 1")]
		QEbEnergy1 = 1201203,

		[Description("Реактивная обратная фаза B, Тариф 1")]
		QIbEnergy1 = 1201204,
		
		[Description("Активная прямая фаза C, Тариф 1")]
		PEcEnergy1 = 1201301,

		[Description("Активная обратная фаза C, Тариф 1")]
		PIcEnergy1 = 1201302,
		
		[Description("Реактивная прямая фаза C, Тариф 1")]
		QEcEnergy1 = 1201303,

		[Description("Реактивная обратная фаза C, Тариф 1")]
		QIcEnergy1 = 1201304,
		
		/// <summary>
		/// Tariff 2 repeats the tariff 1 block with 1000 added, for example PEEnergy2 = 1201001 +
		/// 1000 = 1202001.
		/// </summary>
		[Description("Активная прямая, Тариф 2")]
		PEEnergy2 = 1202001,

		[Description("Активная обратная, Тариф 2")]
		PIEnergy2 = 1202002,
		
		[Description("Реактивная прямая, Тариф 2")]
		QEEnergy2 = 1202003,

		[Description("Реактивная обратная, Тариф 2")]
		QIEnergy2 = 1202004,
		
		PEnergy2 = 1202005,

		SEnergy2 = 1202007,
				
		[Description("Активная прямая фаза А, Тариф 2")]
		PEaEnergy2 = 1202101,

		[Description("Активная обратная фаза А, Тариф 2")]
		PIaEnergy2 = 1202102,
		
		[Description("Реактивная прямая фаза А, Тариф 2")]
		QEaEnergy2 = 1202103,

		[Description("Реактивная обратная фаза А, Тариф 2")]
		QIaEnergy2 = 1202104,
		
		[Description("Активная прямая фаза B, Тариф 2")]
		PEbEnergy2 = 1202201,

		[Description("Активная обратная фаза B, Тариф 2")]
		PIbEnergy2 = 1202202,
		
		[Description("Реактивная прямая фаза B, Тариф 2")]
		QEbEnergy2 = 1202203,

		[Description("Реактивная обратная фаза B, Тариф 2")]
		QIbEnergy2 = 1202204,
		
		[Description("Активная прямая фаза C, Тариф 2")]
		PEcEnergy2 = 1202301,

		[Description("Активная обратная фаза C, Тариф 2")]
		PIcEnergy2 = 1202302,
		
		[Description("Реактивная прямая фаза C, Тариф 2")]
		QEcEnergy2 = 1202303,

		[Description("Реактивная обратная фаза C, Тариф 2")]
		QIcEnergy2 = 1202304,
		
		/// <summary>
		/// The tariff 3 block uses thousands digit 3 and otherwise has the same layout as tariffs 1
		/// and 2.
		/// </summary>
		[Description("Активная прямая, Тариф 3")]
		PEEnergy3 = 1203001,

		[Description("Активная обратная, Тариф 3")]
		PIEnergy3 = 1203002,
		
		[Description("Реактивная прямая, Тариф 3")]
		QEEnergy3 = 1203003,

		[Description("Реактивная обратная, Тариф 3")]
		QIEnergy3 = 1203004,
		
		PEnergy3 = 1203005,

		SEnergy3 = 1203007,
				
		[Description("Активная прямая фаза А, Тариф 3")]
		PEaEnergy3 = 1203101,

		[Description("Активная обратная фаза А, Тариф 3")]
		PIaEnergy3 = 1203102,
		
		[Description("Реактивная прямая фаза А, Тариф 3")]
		QEaEnergy3 = 1203103,

		[Description("Реактивная обратная фаза А, Тариф 3")]
		QIaEnergy3 = 1203104,
		
		[Description("Активная прямая фаза B, Тариф 3")]
		PEbEnergy3 = 1203201,

		[Description("Активная обратная фаза B, Тариф 3")]
		PIbEnergy3 = 1203202,
		
		[Description("Реактивная прямая фаза B, Тариф 3")]
		QEbEnergy3 = 1203203,

		[Description("Реактивная обратная фаза B, Тариф 3")]
		QIbEnergy3 = 1203204,
		
		[Description("Активная прямая фаза C, Тариф 3")]
		PEcEnergy3 = 1203301,

		[Description("Активная обратная фаза C, Тариф 3")]
		PIcEnergy3 = 1203302,
		
		[Description("Реактивная прямая фаза C, Тариф 3")]
		QEcEnergy3 = 1203303,

		[Description("Реактивная обратная фаза C, Тариф 3")]
		QIcEnergy3 = 1203304,
		
		/// <summary>
		/// Tariff 4 is the last tariff, so the thousands digit stays within 0 to 4 throughout the
		/// 1200000 block.
		/// </summary>
		[Description("Активная прямая, Тариф 4")]
		PEEnergy4 = 1204001,

		[Description("Активная обратная, Тариф 4")]
		PIEnergy4 = 1204002,
		
		[Description("Реактивная прямая, Тариф 4")]
		QEEnergy4 = 1204003,

		[Description("Реактивная обратная, Тариф 4")]
		QIEnergy4 = 1204004,
		
		PEnergy4 = 1204005,

		SEnergy4 = 1204007,
				
		[Description("Активная прямая фаза А, Тариф 4")]
		PEaEnergy4 = 1204101,

		[Description("Активная обратная фаза А, Тариф 4")]
		PIaEnergy4 = 1204102,
		
		[Description("Реактивная прямая фаза А, Тариф 4")]
		QEaEnergy4 = 1204103,

		[Description("Реактивная обратная фаза А, Тариф 4")]
		QIaEnergy4 = 1204104,
		
		[Description("Активная прямая фаза B, Тариф 4")]
		PEbEnergy4 = 1204201,

		[Description("Активная обратная фаза B, Тариф 4")]
		PIbEnergy4 = 1204202,
		
		[Description("Реактивная прямая фаза B, Тариф 4")]
		QEbEnergy4 = 1204203,

		[Description("Реактивная обратная фаза B, Тариф 4")]
		QIbEnergy4 = 1204204,
		
		[Description("Активная прямая фаза С, Тариф 4")]
		PEcEnergy4 = 1204301,

		[Description("Активная обратная фаза C, Тариф 4")]
		PIcEnergy4 = 1204302,
		
		[Description("Реактивная прямая фаза C, Тариф 4")]
		QEcEnergy4 = 1204303,

		[Description("Реактивная обратная фаза C, Тариф 4")]
		QIcEnergy4 = 1204304,
		
		/// <summary>
		/// Quantity 81 to 84 are directional power in the same order as energy 01 to 04, and 87 is
		/// apparent power.
		/// </summary>
		[Description("Мощность активная прямая")]
		PEPower = 1200081,

		/// <summary>
		/// PIPower = 1200082 keeps the reverse-active position 02 shifted by 80, mirroring PIEnergy
		/// = 1200002.
		/// </summary>
		[Description("Мощность активная обратная")]
		PIPower = 1200082,

		[Description("Мощность реактивная прямая")]
		QEPower = 1200083,

		[Description("Мощность реактивная обратная")]
		QIPower = 1200084,

		[Description("Мощность полная")]
		SPower= 1200087,

		/// <summary>
		/// Quantity 95 is the power factor, and the phase digit selects the total or phase A, B or
		/// C.
		/// </summary>
		[Description("Косинус фи")]
		CosF = 1200095,
		
		/// <summary>
		/// Phase A power codes are the total power codes plus 100, for example PEaPower = 1200081 +
		/// 100 = 1200181. PaPower and QaPower, for 85 and 86, are declared earlier.
		/// </summary>
		[Description("Мощность активная прямая фаза A")]
		PEaPower = 1200181,

		[Description("Мощность активная обратная фаза A")]
		PIaPower = 1200182,

		[Description("Мощность реактивная прямая фаза A")]
		QEaPower = 1200183,

		[Description("Мощность реактивная обратная фаза A")]
		QIaPower = 1200184,

		[Description("Мощность полная фаза A")]
		SaPower= 1200187,
		
		/// <summary>
		/// CosFa = CosF + 100 = 1200195, and CosFb and CosFc add 200 and 300.
		/// </summary>
		[Description("Косинус фи фаза A")]
		CosFa = 1200195,

		[Description("Мощность активная прямая фаза B")]
		PEbPower = 1200281,

		[Description("Мощность активная обратная фаза B")]
		PIbPower = 1200282,

		[Description("Мощность реактивная прямая фаза B")]
		QEbPower = 1200283,

		[Description("Мощность реактивная обратная фаза B")]
		QIbPower = 1200284,

		[Description("Мощность полная фаза B")]
		SbPower= 1200287,
				
		[Description("Косинус фи фаза B")]
		CosFb = 1200295,

		/// <summary>
		/// Phase C directional power follows the same rule: 1200081 + 300 = 1200381.
		/// </summary>
		[Description("Мощность активная прямая фаза C")]
		PEcPower = 1200381,

		[Description("Мощность активная обратная фаза C")]
		PIcPower = 1200382,

		[Description("Мощность реактивная прямая фаза C")]
		QEcPower = 1200383,

		[Description("Мощность реактивная обратная фаза C")]
		QIcPower = 1200384,
				
		[Description("Мощность полная фаза C")]
		ScPower= 1200387,

		[Description("Косинус фи фаза C")]
		CosFc = 1200395,
		
		/// <summary>
		/// The quantities 90 to 92 apply only to the whole meter, so they have no per-phase codes.
		/// </summary>
		[Description("Частота сети")]
		F= 1200092,

		/// <summary>
		/// Voltage is 96 and current is 97 in the quantity digits, so Ua comes before Ia
		/// numerically even though it is listed after.
		/// </summary>
		[Description("Ток фаза A")]
		Ia= 1200197,

		[Description("Напряжение фаза A")]
		Ua= 1200196,

		/// <summary>
		/// Phase B current is 97 plus 200, that is 1200297. Its voltage, 1200296, follows it here
		/// just as Ua follows Ia.
		/// </summary>
		[Description("Ток фаза B")]
		Ib= 1200297,

		[Description("Напряжение фаза B")]
		Ub= 1200296,

		[Description("Ток фаза C")]
		Ic= 1200397,

		[Description("Напряжение фаза C")]
		Uc= 1200396,

		/// <summary>
		/// In = 1200090, with Idiff at 91 and F at 92, fills quantities 90 to 92, none of which has
		/// phase codes.
		/// </summary>
		[Description("Ток нейтрали")]
		In = 1200090,

		[Description("Дифференциальный ток")]
		Idiff = 1200091,

		/// <summary>
		/// Codes at 1200900 and above are device readings, not electrical quantities.
		/// </summary>
		[Description("Температура")]
		T = 1200900,

		/// <summary>
		/// TimeDiff is 1200902, so 1200901 is left unassigned between T and it.
		/// </summary>
		[Description("Разница времени")]
		TimeDiff = 1200902,

		[Description("Регистр статуса")]
		StatusRegister = 1200903,

		/// <summary>
		/// HardwareFaltRegister is 1200904. Code that refers to the member uses this name as it
		/// stands, so renaming it breaks those references but leaves stored numeric data intact.
		/// </summary>
		[Description("Регистр аппаратных ошибок")]
		HardwareFaltRegister = 1200904,

		/// <summary>
		/// PEnergy completes total quantities 05 to 07 after the device codes. Enum.GetValues sorts
		/// members by value, so listings place it right after QIEnergy (1200004) wherever it is
		/// declared here.
		/// </summary>
		[Description("Активная суммарная")]
		PEnergy = 1200005,

		[Description("Реактивная суммарная")]
		QEnergy = 1200006,

		/// <summary>
		/// SEnergy = 1200007 is the base that SEnergy1 to SEnergy4 above add 1000 to 4000 to.
		/// </summary>
		[Description("Полная суммарная")]
		SEnergy = 1200007,

		/// <summary>
		/// Pump and liquid readings live in the 100000 range, outside the 12TFPQQ scheme, so the
		/// digit rules do not apply to them.
		/// </summary>
		[Description("Дебит жидкости м3")]
		DebitLiquid = 100024,

		/// <summary>
		/// Liquid debit in tonnes is 100025, one above the cubic-metre code, so each unit is a
		/// separate kind rather than a flag on one kind.
		/// </summary>
		[Description("Дебит жидкости тонны")]
		DebitLiquidTn = 100025,

		[Description("Давление на входе")]
		InPressure = 100026,

		[Description("Давление на выходе")]
		OutPressure = 100027,

		/// <summary>
		/// State = 100028, and 100029 is unassigned. PEnergyCalc at 100030 has no numeric link to
		/// PEnergy = 1200005.
		/// </summary>
		[Description("Состояние")]
		State = 100028,

		[Description("Активная прямая расчетная")]
		PEnergyCalc = 100030,

		/// <summary>
		/// Pump efficiency has a computed code, 100031, and a measured code, 100032, side by side.
		/// </summary>
		[Description("КПД насоса расч")]
		EffPumpCalc = 100031,

		[Description("КПД насоса факт")]
		EffPumpFact = 100032,

		[Description("Мощность на валу электродвигателя")]
		MotorShaftPower = 100033,

		[Description("КПД эл. двигателя от загрузки")]
		EffMotorOfLoad = 100034,

		[Description("Наработка")]
		Worktime = 100035,

		/// <summary>
		/// CalcChannel = 100037 skips 100036, which no member uses.
		/// </summary>
		[Description("Расч. канал")]
		CalcChannel = 100037,

		/// <summary>
		/// DensityLiquid at 100038 is the highest code in the 100000 block.
		/// </summary>
		[Description("Плотность жидкости")]
		DensityLiquid = 100038,
		/// <summary>
		/// Kinds the reports use that the list lacked, numbered from 1900001, clear of the codes above.
		/// </summary>
		ActiveE1P = 1900001,
		/// <summary>
		/// Members from 1900001 on have no Description, and their number is a running count. Any
		/// tariff, category or phase letter appears only in the name, never in the digits.
		/// </summary>
		ActiveE2P = 1900002,
		ActiveE3P = 1900003,
		ActiveE4P = 1900004,
		ActiveInput = 1900005,
		/// <summary>
		/// Names from 1900001 to 1900041 run in alphabetical order. Inserting a new name at its
		/// alphabetical place would mean renumbering every member after it and changing their
		/// stored values, so new members are appended instead.
		/// </summary>
		ActiveInput1T = 1900006,
		ActiveInput2T = 1900007,
		ActiveInput3T = 1900008,
		ActiveInput4T = 1900009,
		ActiveOutput = 1900010,
		ActiveOutput1T = 1900011,
		ActiveOutput2T = 1900012,
		ActiveOutput3T = 1900013,
		ActiveOutput4T = 1900014,
		ActiveP1P = 1900015,
		ActiveP2P = 1900016,
		ActiveP3P = 1900017,
		ActiveP4P = 1900018,
		/// <summary>
		/// Profile = 1900019 sits between the active and reactive groups only because of that
		/// ordering; its number carries no tariff or direction.
		/// </summary>
		Profile = 1900019,
		/// <summary>
		/// The ReactiveE members come in threes for each digit 1 to 4, suffixed N, P and U, taking
		/// 1900020 to 1900031.
		/// </summary>
		ReactiveE1N = 1900020,
		ReactiveE1P = 1900021,
		ReactiveE1U = 1900022,
		ReactiveE2N = 1900023,
		ReactiveE2P = 1900024,
		ReactiveE2U = 1900025,
		ReactiveE3N = 1900026,
		ReactiveE3P = 1900027,
		ReactiveE3U = 1900028,
		ReactiveE4N = 1900029,
		ReactiveE4P = 1900030,
		ReactiveE4U = 1900031,
		/// <summary>
		/// ReactiveInput and ReactiveOutput each take five codes, a plain one followed by 1T to 4T.
		/// This matches the ActiveInput and ActiveOutput layout at 1900005 to 1900014.
		/// </summary>
		ReactiveInput = 1900032,
		ReactiveInput1T = 1900033,
		ReactiveInput2T = 1900034,
		ReactiveInput3T = 1900035,
		ReactiveInput4T = 1900036,
		ReactiveOutput = 1900037,
		ReactiveOutput1T = 1900038,
		ReactiveOutput2T = 1900039,
		ReactiveOutput3T = 1900040,
		ReactiveOutput4T = 1900041,
		/// <summary>
		/// From 1900042 on the order is no longer alphabetical. Sixteen members cover Active and
		/// Reactive, by Inside and Outside, by Import and Export, by Discret and IntervalDosage.
		/// Then 1900058 to 1900061 add the four Full variants.
		/// </summary>
		ActiveInsideImportDiscretForPower = 1900042,
		ActiveInsideExportDiscretForPower = 1900043,
		ActiveInsideImportIntervalDosageForPower = 1900044,
		ActiveInsideExportIntervalDosageForPower = 1900045,
		ActiveOutsideImportDiscretForPower = 1900046,
		ActiveOutsideExportDiscretForPower = 1900047,
		ActiveOutsideImportIntervalDosageForPower = 1900048,
		ActiveOutsideExportIntervalDosageForPower = 1900049,
		ReactiveInsideImportDiscretForPower = 1900050,
		ReactiveInsideExportDiscretForPower = 1900051,
		ReactiveInsideImportIntervalDosageForPower = 1900052,
		ReactiveInsideExportIntervalDosageForPower = 1900053,
		ReactiveOutsideImportDiscretForPower = 1900054,
		ReactiveOutsideExportDiscretForPower = 1900055,
		ReactiveOutsideImportIntervalDosageForPower = 1900056,
		ReactiveOutsideExportIntervalDosageForPower = 1900057,
		FullImportDiscretForPower = 1900058,
		FullExportDiscretForPower = 1900059,
		FullImportIntervalDosageForPower = 1900060,
		FullExportIntervalDosageForPower = 1900061,
		/// <summary>
		/// Codes 1900062 to 1900081 are grouped by quantity, each group giving categories A to D
		/// consecutive numbers. For example, ActiveEnergyCategoryC = 1900062 + 2 = 1900064.
		/// </summary>
		ActiveEnergyCategoryA = 1900062,
		ActiveEnergyCategoryB = 1900063,
		ActiveEnergyCategoryC = 1900064,
		ActiveEnergyCategoryD = 1900065,
		ActiveConsumedPowerCategoryA = 1900066,
		ActiveConsumedPowerCategoryB = 1900067,
		ActiveConsumedPowerCategoryC = 1900068,
		ActiveConsumedPowerCategoryD = 1900069,
		ActiveProductedPowerCategoryA = 1900070,
		ActiveProductedPowerCategoryB = 1900071,
		ActiveProductedPowerCategoryC = 1900072,
		ActiveProductedPowerCategoryD = 1900073,
		ReactiveEnergyCategoryA = 1900074,
		ReactiveEnergyCategoryB = 1900075,
		ReactiveEnergyCategoryC = 1900076,
		ReactiveEnergyCategoryD = 1900077,
		ReactiveConsumedPowerCategoryA = 1900078,
		ReactiveConsumedPowerCategoryB = 1900079,
		ReactiveConsumedPowerCategoryC = 1900080,
		/// <summary>
		/// ReactiveConsumedPowerCategoryD has the highest value in the enum, so the next new member
		/// takes 1900082. That number clashes with no code in the other blocks, including PEPower =
		/// 1200081.
		/// </summary>
		ReactiveConsumedPowerCategoryD = 1900081,
	}
}
