/*
 * Turns time-correction journal records into display text for their channel, format, mode, source,
 * season and correction window. Enum values index fixed label arrays, and a value beyond the end
 * of an array shows as a prefix followed by the raw value. RecordKP and RecordCEE records are
 * passed to the TdiffTblRecord helpers.
 */
using System;
using Common.Strings.Properties;
using Melnoro.CfgFiles.Common.TdiffTbl;

namespace Melnoro.Model.Services.Journals
{
	public static class TimeCorrectionJournal
	{
		/// <summary>
		/// Main channel when Channel equals ChannelSubst; for example, 2 and 2 give "Основной канал
		/// #K2". Otherwise it is the reserve channel, still numbered by Channel.
		/// </summary>
		public static string NameChannel(RecordKP record)
		{
			//Обозначения каналов:
			//Основной канал
			//Резервный канал
			return record.Channel == record.ChannelSubst ? "Основной канал #K" + record.Channel : "Резервный канал #K" + record.Channel;
		}

		/// <summary>
		/// Indexed by (int)record.Format in NameFormat, so the order must follow the format enum.
		/// </summary>
		private static readonly string[] Formats = new[]
		{
			//Форматы:
			//4B UnixTime
			//4B UnixTime + 1B мс
			//СР56Время2а
			//миллисек
			"UnixTime (4 байта)",
			"UnixTime + мс (1/256)",
			"СР56Время2а",
			"мс"
		};

		public static string NameSeason(ESeason season)
		{
			switch (season)
			{
				case ESeason.Winter: return Resources.Winter;
				case ESeason.Summer: return Resources.Summer;
			}
			// Any season other than winter or summer gives an empty name.
			return string.Empty;
		}

		public static string NameFormat(RecordKP record)
		{
			if ((int) record.Format >= Formats.Length)
				return "Формат " + record.Format;

			return Formats[(int) record.Format];
		}

		/// <summary>
		/// Indexed by (int)ModeSet in NameModeSet, so the order must follow
		/// TdiffTblRecord.EModeSet.
		/// </summary>
		static readonly string[] ModeSets =
		{
			//Корректировки:
			//Корректировка	 
			//Установка	
			//Корректор хода	
			//Мягкая корректировка
			//Отложенная
			//Повторная запись
			//Глобальная корректировка
			//Глобальная установка
			"Корректировка",
			"Установка",
			"Корректор хода часов",
			"Мягкая корректировка",
			"Отложеная корректировка",
			"Повторная запись",
			"Глобальная корректировка",
			"Глобальная установка"
		};

		public static string NameModeSet(TdiffTblRecord record)
		{
			if ((int) record.ModeSet >= ModeSets.Length)
				return "Режим " + record.ModeSet;

			return ModeSets[(int) record.ModeSet];
		}

		//Начало коррекции: XX:YY:00
		//Конец коррекции: WW:ZZ:00
		public static string Border(RecordCEE r)
		{
			// Hours are not padded and minutes are padded to two digits; begin 7:05 and end 9:30
			// give "7:05:00 - 9:30:00".
			string border = string.Format("{0}:{1:D2}:00 - {2}:{3:D2}:00",
				r.CorrBeginHour, r.CorrBeginMin, r.CorrEndHour, r.CorrEndMin);
			return border;
		}

		public static string TypeCorrectCEE(RecordCEE record)
		{
			//Корректировка к часовому масиву/Корректировка к времени КП
			return record.IsRangeHour ? "к часовому массиву" : "к времени КП";
		}

		private static readonly string[] Sources =
		{
			//Источник хар-ки коррекции:
			//Текущая
			//Из журнала
			//Из центра
			//Тестирование
			//С клавиатуры
			//GPS приемник
			"Текущая",
			"Из журнала",
			"Из центра",
			"Тестирование",
			"С клавиатуры",
			"GPS приемник"
		};

		public static string EventSource(TdiffTblRecord record)
		{
			if ((int) record.Source >= Sources.Length)
				return "Источник " + record.Source;

			return Sources[(int) record.Source];
		}

		public static string EventSource(RecordKP record)
		{
			switch (record.SourceTime)
			{
				case TimeSources.None:
					return NameChannel(record);

				default:
					// Values from 0x4001 to 0x7008 show the channel followed by the value in
					// hexadecimal in brackets.
					if ((int) record.SourceTime >= 0x4001 && (int) record.SourceTime <= 0x7008)
						return NameChannel(record) + " [" + record.SourceTime.ToString("X") + "]";

					// Источник кооректировки
					return SyncTimeControllerJournal.GetSourceName(record.SourceTime);
			}
		}

		public static string EventType(RecordCEE recordCEE)
		{
			// The Set mode shows its name alone; other modes add the target, for example
			// "Корректировка к времени КП".
			if (recordCEE.ModeSet == TdiffTblRecord.EModeSet.Set)
				return NameModeSet(recordCEE);
			return NameModeSet(recordCEE) + " " + TypeCorrectCEE(recordCEE);
		}

		public static string EventType(RecordKP record)
		{
			return NameModeSet(record) + " " + NameFormat(record);
		}

		/// <summary>
		/// The hour is not padded, so the output looks like "8:07:03.045" followed by a space and
		/// the season name. With an unknown season the text ends in that space.
		/// </summary>
		public static string ToString(DateTime time, ESeason season)
		{
			return string.Concat(time.ToString("dd.MM.yyyy H:mm:ss.fff "), NameSeason(season).TrimEnd(' '));
		}
	}
}
