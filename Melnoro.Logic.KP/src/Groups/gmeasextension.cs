/*
 * Classifies measurement groups for the controller logic: it maps each GMeasurement to its display
 * name and to a broader SimilarGMeasurement group, lists the IEC 60870-5 ASDU types that fit each
 * group, and works out a group from a TOI object's pin type and measurement name. DicAsduByToi
 * builds on ListAsduByToi, merging caller-supplied ASDU entries with generated ones into a
 * dictionary sorted by type. The two static dictionaries and Name() hold the same Russian labels,
 * so a label change has to be made in both places. The class keeps no mutable state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grid;

using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.Iec870;

namespace Melnoro.Logic.KP.Groups
{
	public static class GMeasExtension
	{
		#region Группы измерений

		private const string GDifferent_EN = "Diffenet";
		private const string GTI_EN = "TI";
		private const string GTII_EN = "TII";
		private const string GTIT_EN = "TIT";
		private const string GTS_EN = "TS";
		private const string GTS3_EN = "TS3";
		private const string GTU_EN = "TU";
		private const string GCmdTU_EN = "Command TU";
		private const string GDTS_EN = "DTS";
		private const string GDTU_EN = "DTU";
		private const string GStateTU_EN = "State TU";
		private const string GState_EN = "State";
		private const string GEnergy_EN = "Energy";
		private const string GRetransmition_EN = "Retransmition";

		private const string GDifferent = "Разное";
		private const string GTI = "ТИ";
		private const string GTII = "ТИИ";
		private const string GTIT = "ТИТ";
		private const string GTS = "ТС";
		private const string GTS3 = "ТС3";
		private const string GTU = "ТУ";
		private const string GCmdTU = "Команда ТУ";
		private const string GDTS = "ДТС";
		private const string GDTU = "ДТУ";
		private const string GStateTU = "Сост.ТУ";
		private const string GState = "Состояние";
		private const string GEnergy = "Энергия";
		private const string GRetransmition = "Ретрансляция";

		#endregion Группы измерений

		#region Константы по значениям TOI

		/// <summary>
		/// Label for a generated ASDU entry: the enum's integer value, then its member name. If
		/// M_SP_NA_1 has integer value 1, the label is "1: M_SP_NA_1".
		/// </summary>
		private const string ASDUNameTemplate = "{0}: {1}";

		/// <summary>
		/// Display names keyed by broad group. Indexing it with a key not listed here throws
		/// KeyNotFoundException, so callers with arbitrary values should use TryGetValue.
		/// </summary>
		public static readonly Dictionary<SimilarGMeasurement, string> SimilarGroupNames = new Dictionary
			<SimilarGMeasurement, string>
		{
			{SimilarGMeasurement.Different, GDifferent},
			{SimilarGMeasurement.TIT, GTIT},
			{SimilarGMeasurement.TII, GTII},
			{SimilarGMeasurement.TS, GTS},
			{SimilarGMeasurement.DTS, GDTS},
			{SimilarGMeasurement.TU, GTU},
			{SimilarGMeasurement.DTU, GDTU},
			{SimilarGMeasurement.Energy, GEnergy},
			{SimilarGMeasurement.Retransmition, GRetransmition}
		};

		/// <summary>
		/// Holds the same strings Name() returns for these 14 keys. GMeasurement.Undefined is not a
		/// key, so the indexer throws for it, whereas Name() returns an empty string.
		/// </summary>
		public static readonly Dictionary<GMeasurement, string> GroupNames = new Dictionary<GMeasurement, string>
		                                                                     	{
		                                                                     		{GMeasurement.Different, GDifferent},
		                                                                     		{GMeasurement.TI, GTI},
		                                                                     		{GMeasurement.TII, GTII},
		                                                                     		{GMeasurement.TIT, GTIT},
		                                                                     		{GMeasurement.TS, GTS},
		                                                                     		{GMeasurement.TS3, GTS3},
		                                                                     		{GMeasurement.DTS, GDTS},
		                                                                     		{GMeasurement.TU, GTU},
		                                                                     		{GMeasurement.CmdTU, GCmdTU},
		                                                                     		{GMeasurement.DTU, GDTU},
		                                                                     		{GMeasurement.StateTU, GStateTU},
		                                                                     		{GMeasurement.State, GState},
		                                                                     		{GMeasurement.Energy, GEnergy},
		                                                                     		{GMeasurement.Retransmition, GRetransmition}
		                                                                     	};

		#endregion Константы по значениям TOI

		/// <summary>
		/// Получение обобщённой группы для группы измерений
		/// </summary>
		public static SimilarGMeasurement CommonGroupMeasurement(this GMeasurement gMeasurement)
		{
			// Folds detailed groups into broad ones: TI merges into TIT, State and TS3 into TS,
			// and CmdTU and StateTU into TU. Retransmition, Undefined and any unlisted value fall
			// to Different, even though SimilarGroupNames has a separate Retransmition entry.
			switch (gMeasurement)
			{
				case GMeasurement.TI:
				case GMeasurement.TIT:
					return SimilarGMeasurement.TIT;
				case GMeasurement.TII:
					return SimilarGMeasurement.TII;
				case GMeasurement.TS:
				case GMeasurement.TS3:
				case GMeasurement.State:
					return SimilarGMeasurement.TS;
				case GMeasurement.DTS:
					return SimilarGMeasurement.DTS;
				case GMeasurement.TU:
				case GMeasurement.CmdTU:
				case GMeasurement.StateTU:
					return SimilarGMeasurement.TU;
				case GMeasurement.DTU:
					return SimilarGMeasurement.DTU;
				case GMeasurement.Energy:
					return SimilarGMeasurement.Energy;
				default:
					return SimilarGMeasurement.Different;
			}
		}

		/// <summary>
		/// Получение массива примеров ASDU для конкретной группы измерений
		/// </summary>
		public static IDictionary<int, string> DicAsduByToi(this GMeasurement group,
		                                                    params ASDUTypeInfo[] defaultTypes)
		{
			// The caller's defaults go in first, so a generated entry for the same type number
			// replaces the default's name.
			Dictionary<int, string> dicRes = new Dictionary<int, string>();

			//Заполнение словаря входными параметрами
			if (!defaultTypes.IsNullOrEmpty())
				foreach (var asduName in defaultTypes)
				{
					// If two defaults share a Type, the later one in the array wins.
					dicRes[asduName.Type] = asduName.Name;
				}
			//Получение приемлемых ASDUType для группы
			var asdus = ListAsduByToi(group);
			// Добавление в словарь новых ASDU
			if (!asdus.IsNullOrEmpty())
				foreach (var asdu in asdus)
				{
					// The enum's integer value is the dictionary key, so it must not clash with
					// Type values in defaultTypes unless the overwrite is intended.
					var asduType = (int) asdu;
					var name = string.Format(ASDUNameTemplate, asduType, asdu.ToString());
					dicRes[asduType] = name;
				}
			// Rebuilt from the key-ordered sequence so that enumeration, which for a freshly
			// filled Dictionary follows insertion order, lists types in ascending order whatever
			// order the inputs came in.
			return dicRes.OrderBy(t => t.Key).ToDictionary(t => t.Key, t => t.Value);
		}

		/// <summary>
		/// Получение массива примеров ASDU для конкретной группы измерений
		/// </summary>
		public static List<ASDU_Type> ListAsduByToi(this GMeasurement group)
		{
			List<ASDU_Type> asdus = new List<ASDU_Type>();
			// Undefined gets an empty list, so DicAsduByToi then returns only the caller's
			// defaults.
			if (group == GMeasurement.Undefined)
				return asdus;
			switch (group)
			{
				// Both counter groups offer the integrated-totals types only.
				case GMeasurement.TI:
				case GMeasurement.TII:
					asdus.Add(ASDU_Type.M_IT_NA_1);
					asdus.Add(ASDU_Type.M_IT_TB_1);
					break;
				case GMeasurement.TS:
					asdus.Add(ASDU_Type.M_SP_NA_1);
					asdus.Add(ASDU_Type.M_SP_TA_1);
					asdus.Add(ASDU_Type.M_SP_TB_1);
					break;
				// DTS extends the TS list with the double-point type. The list order differs from
				// TS, but DicAsduByToi sorts by type anyway.
				case GMeasurement.DTS:
					asdus.Add(ASDU_Type.M_SP_NA_1);
					asdus.Add(ASDU_Type.M_SP_TA_1);
					asdus.Add(ASDU_Type.M_DP_NA_1);
					asdus.Add(ASDU_Type.M_SP_TB_1);
					break;
				// Only command groups get control-direction types. No other case, including
				// default, adds C_SC_NA_1 or C_DC_NA_1.
				case GMeasurement.CmdTU:
					asdus.Add(ASDU_Type.C_SC_NA_1);
					asdus.Add(ASDU_Type.C_DC_NA_1);
					break;
				// These six groups all receive the same six measured-value types, whether they are
				// analog, state or energy groups.
				case GMeasurement.TIT:
				case GMeasurement.TS3:
				case GMeasurement.DTU:
				case GMeasurement.StateTU:
				case GMeasurement.State:
				case GMeasurement.Energy:
					asdus.Add(ASDU_Type.M_ME_NA_1);
					asdus.Add(ASDU_Type.M_ME_TA_1);
					asdus.Add(ASDU_Type.M_ME_NB_1);
					asdus.Add(ASDU_Type.M_ME_TB_1);
					asdus.Add(ASDU_Type.M_ME_TD_1);
					asdus.Add(ASDU_Type.M_ME_TE_1);
					break;
				// Different, Retransmition and any other value get every monitoring type from the
				// cases above, in one list of twelve.
				default:
					asdus.Add(ASDU_Type.M_SP_NA_1);
					asdus.Add(ASDU_Type.M_SP_TA_1);
					asdus.Add(ASDU_Type.M_DP_NA_1);
					asdus.Add(ASDU_Type.M_SP_TB_1);
					asdus.Add(ASDU_Type.M_ME_NA_1);
					asdus.Add(ASDU_Type.M_ME_TA_1);
					asdus.Add(ASDU_Type.M_ME_NB_1);
					asdus.Add(ASDU_Type.M_ME_TB_1);
					asdus.Add(ASDU_Type.M_ME_TD_1);
					asdus.Add(ASDU_Type.M_ME_TE_1);
					asdus.Add(ASDU_Type.M_IT_NA_1);
					asdus.Add(ASDU_Type.M_IT_TB_1);
					break;
			}
			return asdus;
		}

		/// <summary>
		/// Полученение группы канального комплекта по TOI-объекту
		/// </summary>
		public static GMeasurement GroupMeasurement(this TOI toi,
		                                            string nameMeasurement)
		{
			// A missing TOI is reported as Undefined rather than throwing, and ListAsduByToi then
			// yields no types for it.
			if (toi == null)
				return GMeasurement.Undefined;
			switch (toi.TypePin)
			{
				case ETypePin.TS:
					return GMeasurement.TS;
				case ETypePin.TIT:
					return GMeasurement.TIT;
				case ETypePin.TI:
					return GMeasurement.TI;
				case ETypePin.TII:
					return GMeasurement.TII;
				// A TU pin can hold either a plain TU or a command; the measurement name decides
				// which, and CmdTU is returned when the name check succeeds.
				case ETypePin.TU:
					if (Measurements.ExtensionMeasurements.IsCmdTUMeasurement(nameMeasurement))
						return GMeasurement.CmdTU;
					return GMeasurement.TU;
				case ETypePin.CmdTU:
					return GMeasurement.CmdTU;
				case ETypePin.Different:
					return GMeasurement.Different;
				// For pin types without their own case, the name check runs before the
				// retransmission check, so a name recognized as a command gives CmdTU even on a
				// retransmitting TOI. If neither check matches, the result is Undefined.
				default:
					if (Measurements.ExtensionMeasurements.IsCmdTUMeasurement(nameMeasurement))
						return GMeasurement.CmdTU;
					if (toi.IsRetransmission())
						return GMeasurement.Retransmition;
					return GMeasurement.Undefined;
			}
		}

		/// <summary>
		/// Получение имени группы
		/// </summary>
		public static string Name(this GMeasurement group)
		{
			// Mirrors GroupNames but does not throw: Undefined and any unlisted value give an
			// empty string.
			switch (group)
			{
				case GMeasurement.Different:
					return GMeasExtension.GDifferent;
				case GMeasurement.TI:
					return GMeasExtension.GTI;
				case GMeasurement.TII:
					return GMeasExtension.GTII;
				case GMeasurement.TIT:
					return GMeasExtension.GTIT;
				case GMeasurement.TS:
					return GMeasExtension.GTS;
				case GMeasurement.TS3:
					return GMeasExtension.GTS3;
				case GMeasurement.DTS:
					return GMeasExtension.GDTS;
				case GMeasurement.TU:
					return GMeasExtension.GTU;
				case GMeasurement.CmdTU:
					return GMeasExtension.GCmdTU;
				case GMeasurement.DTU:
					return GMeasExtension.GDTU;
				case GMeasurement.StateTU:
					return GMeasExtension.GStateTU;
				case GMeasurement.State:
					return GMeasExtension.GState;
				case GMeasurement.Energy:
					return GMeasExtension.GEnergy;
				case GMeasurement.Retransmition:
					return GMeasExtension.GRetransmition;
				default:
					return string.Empty;
			}
		}
	}
}
