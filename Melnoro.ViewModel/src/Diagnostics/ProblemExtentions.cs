/*
 * Turns a diagnostics Problem into display text and decides which problems merge into one row.
 * Description switches on the problem type. Some types map straight to resource strings, some
 * format in the affected property's name and current value through GetStringValue, and some use
 * the Limit of a LimitProblem. IsGroupable and IsGroupableWith decide merging for
 * DiagnosticsViewModel.Group: only certain limit and channel types merge, and only with a problem
 * of the same type on an object with the same Handle.
 */
using System;

using Melnoro.Model.Services.Diagnostics;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.Diagnostics
{
	public static class ProblemExtentions
	{
		/// <summary>
		/// A null problem yields an empty string; any type without a case falls back to the enum
		/// member's name.
		/// </summary>
		public static String Description(this Problem problem)
		{
			if (problem == null)
				return string.Empty;

			switch (problem.Type)
			{
				case ProblemType.SameValues:
					return SameValuesDescription(problem);

				case ProblemType.WrongValue:
					return WrongValueDescription(problem);

				case ProblemType.OutOfRange:
					return OutOfRangeDescription(problem);

				case ProblemType.ValueMustBeSet:
					return ValueMustBeSetDescription(problem);

				case ProblemType.NoMainChannelForReserve:
					return Resources.ProblemTypeNoMainChannelForReserve;

				case ProblemType.NoChannels:
					return Resources.ProblemTypeNoChannels;

				case ProblemType.WrongTypeInterface:
					return Resources.ProblemTypeWrongTypeInterface;

				case ProblemType.ExceededTheNumberOfDevices:
					return ExceededTheNumberOfDevicesDescription(problem);

				case ProblemType.ExceededTheNumberOfSubBlock:
					return ExceededTheNumberOfSubBlockDescription(problem);

				case ProblemType.ExceededTheNumberDevicesOfType:
					return ExceededTheNumberDevicesOfTypeDescription(problem);

				case ProblemType.ValueIsTooShort:
					return ValueIsTooShortDescription(problem);

				case ProblemType.ValueIsTooLong:
					return ValueIsTooLongDescription(problem);

				case ProblemType.IncompatibleDevicesInInterfaces:
					return Resources.IncompatibleDevicesInInterfaces;

				case ProblemType.TheChannelShouldBeOnlyOneCommunicationCenter:
					return Resources.TheChannelShouldBeOnlyOneCommunicationCenter;

				case ProblemType.TheChannelShouldBeOnlyOneTypeDevice:
					return Resources.TheChannelShouldBeOnlyOneTypeDevice;

				case ProblemType.WrongDTUConfig:
					return Resources.WrongDTUConfig;

				case ProblemType.WrongDTUConfigInputNotDefined:
					return Resources.WrongDTUConfigInputNotDefined;

				case ProblemType.WrongDTUConfigDeviceNotDefined:
					return Resources.WrongDTUConfigDeviceNotDefined;

				case ProblemType.WrongDTUConfigInputsAreEqual:
					return Resources.WrongDTUConfigInputsAreEqual;

				case ProblemType.WrongDTUConfigAddressAreEqual:
					return Resources.WrongDTUConfigAddressAreEqual;

				case ProblemType.WrongDTUConfigInputOffAlreadyUse:
					return Resources.WrongDTUConfigInputOffAlreadyUse;

				case ProblemType.WrongDTUConfigInputOnAlreadyUse:
					return Resources.WrongDTUConfigInputOnAlreadyUse;

				case ProblemType.HotReserveConfigSameTCPPortsForRS232AndLAN:
					return SameTCPPortsForRS232AndLANInHotReserveDescription(problem);

				case ProblemType.ModelToConfigFiles:
					// Resource text and the problem's own TextMessage are joined by one space.
					return string.Format("{0} {1}", Resources.TheModelToConfigFiles, problem.TextMessage);

				case ProblemType.ConfigFilesToModel:
					return string.Format("{0} {1}", Resources.TheConfigFilesToModel, problem.TextMessage);

				case ProblemType.CustomProblem:
					return problem.TextMessage;

				case ProblemType.ExceededTheNumberPollingPeriod:
					// The limit falls back to 6 when the problem is not a LimitProblem, so the
					// format always receives a number.
					LimitProblem limitProblem = problem as LimitProblem;
					double limit = 6;
					if (limitProblem != null)
						limit = limitProblem.Limit;
					return string.Format(Resources.ExceededTheNumberPollingPeriod, limit);

				default:
					return problem.Type.ToString();
			}
		}

		/// <summary>
		/// Lists the six types that may head or join a merged row; all others stay single.
		/// </summary>
		public static bool IsGroupable(this Problem problem)
		{
			switch (problem.Type)
			{
				case ProblemType.ExceededTheNumberOfDevices:
				case ProblemType.ExceededTheNumberOfSubBlock:
				case ProblemType.ExceededTheNumberDevicesOfType:
				case ProblemType.TheChannelShouldBeOnlyOneCommunicationCenter:
				case ProblemType.TheChannelShouldBeOnlyOneTypeDevice:
				case ProblemType.ExceededTheNumberPollingPeriod:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Both sides must be groupable and of the same type, and their affected objects must share
		/// a Handle. For example, two ExceededTheNumberOfDevices problems on handle 7 merge, but on
		/// handles 7 and 8 they do not. Both AffectedObject values must be non-null, since Handle
		/// is read without a check.
		/// </summary>
		public static bool IsGroupableWith(this Problem left, Problem right)
		{
			if (!right.IsGroupable())
				return false;
			if (left.Type != right.Type)
				return false;

			switch (left.Type)
			{
				case ProblemType.ExceededTheNumberOfDevices:
					return left.AffectedObject.Handle == right.AffectedObject.Handle;

				case ProblemType.ExceededTheNumberOfSubBlock:
					return left.AffectedObject.Handle == right.AffectedObject.Handle;

				case ProblemType.ExceededTheNumberDevicesOfType:
					return left.AffectedObject.Handle == right.AffectedObject.Handle;

				case ProblemType.IncompatibleDevicesInInterfaces:                           // Несовместимость приборов в интерфейсе
					return left.AffectedObject.Handle == right.AffectedObject.Handle;

				case ProblemType.TheChannelShouldBeOnlyOneCommunicationCenter:                          //ТО_ГР Неправильное кол-во интерфейсов связи
					return left.AffectedObject.Handle == right.AffectedObject.Handle;

				case ProblemType.TheChannelShouldBeOnlyOneTypeDevice:                      //ТО_ГР Есть разные типы устройств
					return left.AffectedObject.Handle == right.AffectedObject.Handle;

				case ProblemType.ExceededTheNumberPollingPeriod:                     //Проверка числового значения
					return left.AffectedObject.Handle == right.AffectedObject.Handle;
				default:
					return false;
			}
		}

		private static string GetStringValue(Grid.IObjectBase @object, Grid.PropertyType propertyType)
		{
			// Expects the object to expose the property type; a null value is shown as the literal
			// "(null)" rather than passed to the describer.
			var property = @object[propertyType];

			if (property.Value == null)
				return "(null)";
			return Grid.PropertyBaseExtensions.GetValueDescription(property);
		}

		#region ProblemDescriptionMethods

		private static String ValueIsTooShortDescription(Problem problem)
		{
			// These property-based descriptions need AffectedObject set and AffectedProperty
			// holding a value; reading Value of an empty nullable throws
			// InvalidOperationException.
			string propertyName = problem.AffectedObject[problem.AffectedProperty.Value].Definition.Name;
			var stringValue = GetStringValue(problem.AffectedObject, problem.AffectedProperty.Value);

			return string.Format(Resources.ProblemTypeValueIsTooShort, propertyName, stringValue);
		}

		private static String ValueIsTooLongDescription(Problem problem)
		{
			string propertyName = problem.AffectedObject[problem.AffectedProperty.Value].Definition.Name;
			var stringValue = GetStringValue(problem.AffectedObject, problem.AffectedProperty.Value);

			return string.Format(Resources.ProblemTypeValueIsTooLong, propertyName, stringValue);
		}

		private static String ValueMustBeSetDescription(Problem problem)
		{
			string propertyName = problem.AffectedObject[problem.AffectedProperty.Value].Definition.Name;

			return string.Format(Resources.ProblemTypeValueMustBeSet, propertyName);
		}

		private static String OutOfRangeDescription(Problem problem)
		{
			string propertyName = problem.AffectedObject[problem.AffectedProperty.Value].Definition.Name;
			var stringValue = GetStringValue(problem.AffectedObject, problem.AffectedProperty.Value);

			return string.Format(Resources.ProblemTypeOutOfRange, propertyName, stringValue);
		}

		private static String SameValuesDescription(Problem problem)
		{
			string propertyName = problem.AffectedObject[problem.AffectedProperty.Value].Definition.Name;
			var stringValue = GetStringValue(problem.AffectedObject, problem.AffectedProperty.Value);

			return string.Format(Resources.ProblemTypeSameValues, propertyName, stringValue);
		}

		private static String SameTCPPortsForRS232AndLANInHotReserveDescription(Problem problem)
		{
			string propertyName = problem.AffectedObject[problem.AffectedProperty.Value].Definition.Name;
			var stringValue = GetStringValue(problem.AffectedObject, problem.AffectedProperty.Value);

			// Builds its text from an inline format with the property name and value instead of a
			// resource string.
			return string.Format("Обнаружено недопустимое совпадение TCP-портов в настройках горячего резерва контроллера '{0}' = '{1}'", propertyName, stringValue);
		}

		private static String WrongValueDescription(Problem problem)
		{
			string propertyName = problem.AffectedObject[problem.AffectedProperty.Value].Definition.Name;
			var stringValue = GetStringValue(problem.AffectedObject, problem.AffectedProperty.Value);

			return string.Format(Resources.ProblemTypeWrongValue, propertyName, stringValue);
		}


		private static String ExceededTheNumberOfDevicesDescription(Problem problem)
		{
			// With a LimitProblem, the limit is formatted into the resource; otherwise the
			// resource string is returned unformatted.
			LimitProblem limitProblem = problem as LimitProblem;

			if (limitProblem != null)
			{
				return string.Format(Resources.ProblemTypeExceededTheNumberOfDevices, limitProblem.Limit);
			}

			return Resources.ProblemTypeExceededTheNumberOfDevices;
		}

		private static String ExceededTheNumberOfSubBlockDescription(Problem problem)
		{
			LimitProblem limitProblem = problem as LimitProblem;

			if (limitProblem != null)
			{
				return string.Format(Resources.ProblemTypeExceededTheNumberOfSubBlock, limitProblem.Limit);
			}

			return Resources.ProblemTypeExceededTheNumberOfSubBlock;
		}

		private static String ExceededTheNumberDevicesOfTypeDescription(Problem problem)
		{
			LimitProblem limitProblem = problem as LimitProblem;

			if (limitProblem != null)
			{
				// The device-type variant also passes the definition name of the LimitProblem's
				// LinkedObject, which must therefore be set.
				return string.Format(Resources.ProblemTypeExceededTheNumberDevicesOfType, limitProblem.LinkedObject.Definition.Name, limitProblem.Limit);
			}

			return Resources.ProblemTypeExceededTheNumberDevicesOfType;
		}

		#endregion ProblemDescriptionMethods
	}
}
