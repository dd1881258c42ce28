/*
 * Named measurement and device definitions mapped to fixed numeric identifiers. Old_DefinitionIDs
 * holds device definition numbers; Meas_DefIDs holds measurement and signal definition numbers in
 * three families: a base set, a set suffixed _2, and a set suffixed _3 that also includes
 * unsuffixed entries such as I0 and U1 inside its number band. Every number is explicit and member
 * order often differs from numeric order, so a value can only be found by name, never by position.
 */
namespace Melnoro.IKPBasis.Converter
{
	/// <summary>
	/// Тип данных по существующим дефинишенам
	/// </summary>
	public enum Old_DefinitionIDs
	{
		/// <summary>
		/// These are fixed identifiers, not ordered by member. MelnoroValneviaS01 is below
		/// MelnoroValneviaS03, and MelnoroValneviaS07 is the lowest.
		/// </summary>
		MelnoroValneviaS03		= 200141,
		MelnoroSet4TM		= 200231,
		MelnoroValneviaS01		= 200139,
		MelnoroValneviaS07		= 200053,
    /// <summary>
    /// The DEVICE_ members occupy the consecutive block 200232 to 200235, directly after
    /// MelnoroSet4TM at 200231.
    /// </summary>
    DEVICE_SET_4 = 200232,
    DEVICE_VALNEVIA_C01 = 200233,
    DEVICE_VALNEVIA_C03 = 200234,
    DEVICE_VALNEVIA_C07 = 200235,
	}
	
	/// <summary>
	/// Тип данных по существующим дефинишенам, которые будут удалены
	/// </summary>
	public enum Meas_DefIDs
	{
		/// <summary>
		/// Unknown is -1, outside the positive bands used by every other member.
		/// </summary>
		Unknown		                                = -1,
		/// <summary>
		/// The base family spans 251390 to 251443.
		/// </summary>
		Journal_Archive_TS		                    = 251390,
		Journal_Archive_TU		                    = 251391,
		CosFa		                                = 251392,
		CosFb		                                = 251393,
		CosFc		                                = 251394,
		CosFSumm		                            = 251395,
		/// <summary>
		/// Phase currents step by two, 251396, 251398 and 251400, so 251397, 251399 and 251401 have
		/// no member here.
		/// </summary>
		Ia		                                    = 251396,
		Ib		                                    = 251398,
		Ic		                                    = 251400,
		Pa		                                    = 251402,
		Pb		                                    = 251403,
		Pc		                                    = 251404,
		/// <summary>
		/// PSumm is 251405 and QSumm 251410; 251406 and 251411 are skipped after the sums.
		/// </summary>
		PSumm		                                = 251405,
		Qa		                                    = 251407,
		Qb		                                    = 251408,
		Qc		                                    = 251409,
		QSumm		                                = 251410,
		Sa		                                    = 251412,
		Sb		                                    = 251413,
		Sc		                                    = 251414,
		SSumm		                                = 251415,
		T		                                    = 251416,
		Ua		                                    = 251417,
		Ub		                                    = 251420,
		Uc		                                    = 251423,
		/// <summary>
		/// Line voltages interleave with phase voltages by number: Ua 251417, Uab 251419, Ub
		/// 251420, Ubc 251422, Uc 251423, Uca 251425, even though the members are listed in a
		/// different order; 251418, 251421 and 251424 are unused.
		/// </summary>
		Uab		                                    = 251419,
		Ubc		                                    = 251422,
		Uca		                                    = 251425,
		Frequency		                            = 251426,
		/// <summary>
		/// Frequency is 251426 and SettingIU_Tarif 251428, leaving 251427 unused.
		/// </summary>
		SettingIU_Tarif		                        = 251428,
		Signals_01		                            = 251429,
        Signals_02                                  = 251430,
        Signals_03                                  = 251431,
        Signals_04                                  = 251432,
        Signals_05                                  = 251433,
        Signals_06                                  = 251434,
        Signals_07                                  = 251435,
		Signals_08		                            = 251436,
		Signals_State		                        = 251437,
        TU_01_on                                    = 251438,
        TU_01_off                                   = 251439,
        TU_02_on                                    = 251440,
        TU_02_off                                   = 251441,
        TU_obj_01                                   = 251442,
        TU_obj_02                                   = 251443,
		/// <summary>
		/// The _2 family spans 253731 to 253748. From SettingIU_Tarif through TU_obj_02 each _2
		/// value is the base value + 2303, e.g. Signals_05 251433 gives Signals_05_2 253736; the
		/// two journal entries don't follow that offset and sit at the top of the band.
		/// </summary>
		Journal_Archive_TS_2		                = 253747,
		Journal_Archive_TU_2		                = 253748,
		SettingIU_Tarif_2		                    = 253731,
		Signals_01_2		                        = 253732,
		Signals_02_2		                        = 253733,
		Signals_03_2		                        = 253734,
		Signals_04_2		                        = 253735,
		Signals_05_2		                        = 253736,
		Signals_06_2		                        = 253737,
		Signals_07_2		                        = 253738,
		Signals_08_2		                        = 253739,
		Signals_State_2		                        = 253740,
		TU_01_on_2		                            = 253741,
		TU_01_off_2		                            = 253742,
		TU_02_on_2		                            = 253743,
		TU_02_off_2		                            = 253744,
		TU_obj_01_2		                            = 253745,
		TU_obj_02_2		                            = 253746,
		/// <summary>
		/// The _3 family spans 251445 to 251521 with no fixed offset from the base family (Ia is
		/// 251396, Ia_3 251490). Most values fall as the list goes down, while the sums, I0, Ib_3,
		/// CosFa_3 and CosFb_3 sit apart at 251514 to 251521.
		/// </summary>
		CosFa_3		                                = 251515,
		CosFb_3		                                = 251516,
		CosFc_3		                                = 251492,
		CosFSumm_3		                            = 251514,
		I0		                                    = 251517,
		Ia_3		                                = 251490,
		Ib_3		                                = 251518,
		Ic_3		                                = 251485,
		Pa_3		                                = 251484,
		Pb_3		                                = 251483,
		Pc_3		                                = 251482,
		PSumm_3		                                = 251519,
		Qa_3		                                = 251479,
		Qb_3		                                = 251478,
		Qc_3		                                = 251477,
		QSumm_3		                                = 251520,
		Sa_3		                                = 251474,
		Sb_3		                                = 251473,
		Sc_3		                                = 251472,
		SSumm_3		                                = 251521,
		T_3		                                    = 251470,
		U1		                                    = 251469,
		Ua_3		                                = 251468,
		Ub_3		                                = 251466,
		Uc_3		                                = 251463,
		Uab_3		                                = 251467,
		Ubc_3		                                = 251464,
		Uca_3		                                = 251461,
		Frequency_3		                            = 251460,
		Signals_Input_01		                    = 251458,
		Signals_Input_02		                    = 251457,
		Signals_Output_01		                    = 251456,
		Signals_Output_02		                    = 251455,
		Signals_Output_03		                    = 251454,
		Signals_Output_04		                    = 251453,
		/// <summary>
		/// TU_Output_01 is 251449 and Signals_Output_04 251453, so 251450 to 251452 have no member;
		/// 251446 is likewise skipped between TU_Output_03 and TU_Output_04.
		/// </summary>
		TU_Output_01		                        = 251449,
		TU_Output_02		                        = 251448,
		TU_Output_03		                        = 251447,
		TU_Output_04		                        = 251445,
	}
}
