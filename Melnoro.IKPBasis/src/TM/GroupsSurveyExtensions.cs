using System;

namespace Melnoro.IKPBasis.TM
{
	/// <summary>
	///     Расширение для элементов перечисляемого типа
	///     "<see cref="GroupsSurvey" />",
	///     предназначено для того-чтобы иметь возможность заключить в Resources текст
	///     и разместить в соответствующем файле ресурса
	/// </summary>
	public static class GroupsSurveyExtensions
	{
		/// <summary>
		///     Общий опрос с заводским именем
		/// </summary>
		private const string GroupsSurveyCommon = "Общий опрос";

		/// <summary>
		///     Группа 1 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup1 = "Группа 1";

		/// <summary>
		///     Группа 2 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup2 = "Группа 2";

		/// <summary>
		///     Группа 3 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup3 = "Группа 3";

		/// <summary>
		///     Группа 4 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup4 = "Группа 4";

		/// <summary>
		///     Группа 5 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup5 = "Группа 5";

		/// <summary>
		///     Группа 6 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup6 = "Группа 6";

		/// <summary>
		///     Группа 7 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup7 = "Группа 7";

		/// <summary>
		///     Группа 8 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup8 = "Группа 8";

		/// <summary>
		///     Группа 9 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup9 = "Группа 9";

		/// <summary>
		///     Группа 10 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup10 = "Группа 10";

		/// <summary>
		///     Группа 11 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup11 = "Группа 11";

		/// <summary>
		///     Группа 12 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup12 = "Группа 12";

		/// <summary>
		///     Группа 13 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup13 = "Группа 13";

		/// <summary>
		///     Группа 14 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup14 = "Группа 14";

		/// <summary>
		///     Группа 15 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup15 = "Группа 15";

		/// <summary>
		///     Группа 16 с заводским именем
		/// </summary>
		private const string GroupsSurveyGroup16 = "Группа 16";

		/// <summary>
		///     Расширение метода для перечисляемого типа  <see cref="GroupsSurvey" />Получает пользовательское имя конкретной
		///     группы.
		/// </summary>
		/// <param name="groupsSurvey">Группа</param>
		/// <returns>Название группы</returns>
		public static string Name(this GroupsSurvey groupsSurvey)
		{
			// Group titles are fixed strings for 1 to 16 and the general poll.
			switch (groupsSurvey)
			{
				case GroupsSurvey.GENERAL:
					return GroupsSurveyExtensions.GroupsSurveyCommon;
				case GroupsSurvey.GROUP1:
					return GroupsSurveyExtensions.GroupsSurveyGroup1;
				case GroupsSurvey.GROUP2:
					return GroupsSurveyExtensions.GroupsSurveyGroup2;
				case GroupsSurvey.GROUP3:
					return GroupsSurveyExtensions.GroupsSurveyGroup3;
				case GroupsSurvey.GROUP4:
					return GroupsSurveyExtensions.GroupsSurveyGroup4;
				case GroupsSurvey.GROUP5:
					return GroupsSurveyExtensions.GroupsSurveyGroup5;
				case GroupsSurvey.GROUP6:
					return GroupsSurveyExtensions.GroupsSurveyGroup6;
				case GroupsSurvey.GROUP7:
					return GroupsSurveyExtensions.GroupsSurveyGroup7;
				case GroupsSurvey.GROUP8:
					return GroupsSurveyExtensions.GroupsSurveyGroup8;
				case GroupsSurvey.GROUP9:
					return GroupsSurveyExtensions.GroupsSurveyGroup9;
				case GroupsSurvey.GROUP10:
					return GroupsSurveyExtensions.GroupsSurveyGroup10;
				case GroupsSurvey.GROUP11:
					return GroupsSurveyExtensions.GroupsSurveyGroup11;
				case GroupsSurvey.GROUP12:
					return GroupsSurveyExtensions.GroupsSurveyGroup12;
				case GroupsSurvey.GROUP13:
					return GroupsSurveyExtensions.GroupsSurveyGroup13;
				case GroupsSurvey.GROUP14:
					return GroupsSurveyExtensions.GroupsSurveyGroup14;
				case GroupsSurvey.GROUP15:
					return GroupsSurveyExtensions.GroupsSurveyGroup15;
				case GroupsSurvey.GROUP16:
					return GroupsSurveyExtensions.GroupsSurveyGroup16;
				// Any value without a title returns an empty string, not the enum name, unlike the
				// server names.
				default:
					return String.Empty;
			}
		}
	}
}
