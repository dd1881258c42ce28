/*
 * Builds the transparent-mode settings page for a controller. In MP mode on QNX, the constructor
 * collects one settings entry for each RS interface that has transparent mode present. For KPR
 * controllers, the page exposes the two routing transparent modes directly. Their device-interface
 * choices are filtered first by the property definition's ranges and then by how many RS485 ports
 * the controller has. Every KPR-based member reads the KPR property again on each access, and it
 * returns null or 0 when no KPR is available.
 */
using System;
using System.Collections.Generic;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.Routing;
using System.Linq;
using Grid;
using PropertyType = Grid.PropertyType;
using IPropertyDefinition = Grid.IPropertyDefinition;
using OPCBase;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.Communication.Interface;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
	public class TransparentModeConfigViewModel : PageViewModel
	{
		public TransparentModeConfigViewModel(Controller controller)
		{
			Title = Resources.TransparentMode;
			Controller = controller;

			// Outside MP-on-QNX mode, TransparentInterfaceModeSettings stays null rather than
			// empty.
			if (IsMPMode)
			{
				TransparentInterfaceModeSettings = new List<TransparentSettingRSInterface>();

				var interfacesRS = Controller.InterfacesRS();
				if (!interfacesRS.IsNullOrEmpty())
				{
					// Sorting by SelectInterface keeps the rows in interface order, whatever order
					// the controller returns them in.
					foreach (var itfRS in interfacesRS.OrderBy(i => i.SelectInterface))
					{
						var rsInterface = itfRS as InterfaceRS;

						// Interfaces that are not InterfaceRS, or whose transparent mode is
						// missing or not present, get no row.
						if (rsInterface != null && rsInterface.TransparentMode != null && rsInterface.TransparentMode.IsPresent)
						{
							var transSetting = new TransparentSettingRSInterface(rsInterface);
							TransparentInterfaceModeSettings.Add(transSetting);
						}
					}
				}
			}
		}

		#region PageViewModel

		internal override PageID ID { get { return PageID.TransparentModeConfig; } }
		public override bool FunctionSupported(TagID tagID = 0) { return tagID == Function; }
		public override TagID Function { get { return TagID.TransparentModeConfig; } }
		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }

		#endregion PageViewModel

		#region Property

		public ControllerKPR01M KPR
		{
			get
			{
				ControllerKPR01M kpr;
				// Returns null when the controller is not a KPR type, which makes every
				// KPR?.Routing chain below yield null.
				if (Controller.IsKPRControllerType(out kpr))
				{
					return kpr;
				}
				return null;
			}
		}

		/// <summary>
		/// Выбранный контроллер
		/// </summary>
		public Controller Controller { get; private set; }

		/// <summary>
		/// Параметры транспарентного режима каналов RS485
		/// </summary>
		public List<TransparentSettingRSInterface> TransparentInterfaceModeSettings { get; private set; }

		#region Транспарентные режимы КП-ВК

		public IPropertyBase TranspMode1ServerInterface
		{
			get
			{
				return KPR?.Routing?.TransparentMode1?.Properties.ServerInterface;
			}
		}

		public IPropertyBase TranspMode1DeviceInterface
		{
			get
			{
				return KPR?.Routing?.TransparentMode1?.Properties.DeviceInterface;
			}
		}
		public IDictionary<TranspModeCenterInterface, string> TranspModeDeviceSource
		{
			get
			{
				if (TranspMode1DeviceInterface == null) return null;

				// Keeps only the enum values that CheckEnumInRanges accepts, keyed by their OPC
				// value. Two values with the same OPC value would make ToDictionary throw.
				var sourceDict = (from val in TranspMode1DeviceInterface.Definition.ValueEnum.Values
								  where CheckEnumInRanges(val, TranspMode1DeviceInterface.Definition)
								  select new { Key = (TranspModeCenterInterface)val.OPCValue, Value = val.ValueDescription }).ToDictionary(x => x.Key, x => x.Value);

				// None is always allowed. One RS485 entry is added per port, up to three. For
				// example, CountRS485 = 2 allows None, RS485_1 and RS485_2. A count above 3 adds
				// nothing more, and with no KPR only None survives.
				var supportedTypes = new List<TranspModeCenterInterface>();
				supportedTypes.Add(TranspModeCenterInterface.None);

				if (KPR != null)
				{
					for (int it = 1; it <= KPR.CountRS485; it++)
					{
						switch (it)
						{
							case 1:
							supportedTypes.Add(TranspModeCenterInterface.RS485_1);
							break;
							case 2:
							supportedTypes.Add(TranspModeCenterInterface.RS485_2);
							break;
							case 3:
							supportedTypes.Add(TranspModeCenterInterface.RS485_3);
							break;
						}
					}
				}
				sourceDict = sourceDict.
					Where(dicItem => supportedTypes.Any(tm => tm == dicItem.Key)).
					ToDictionary(x => x.Key, x => x.Value);
				return sourceDict;
			}
		}

		public TranspModeCenterInterface TranspMode1DeviceInterfaceVal
		{
			get
			{
				// With no transparent mode, the getter reports 0 and the setter ignores the value
				// without raising a change.
				return KPR?.Routing?.TransparentMode1 == null ? 0 : KPR.Routing.TransparentMode1.DeviceInterface;
			}

			set
			{
				if (KPR?.Routing?.TransparentMode1 == null) return;

				KPR.Routing.TransparentMode1.DeviceInterface = value;
				RaisePropertyChanged(() => TranspMode1DeviceInterfaceVal);
			}
		}

		public IPropertyBase TranspMode2ServerInterface
		{
			get
			{
				return KPR?.Routing?.TransparentMode2?.Properties.ServerInterface;
			}
		}

		public IPropertyBase TranspMode2DeviceInterface
		{
			get
			{
				return KPR?.Routing?.TransparentMode2?.Properties.DeviceInterface;
			}
		}

		public TranspModeCenterInterface TranspMode2DeviceInterfaceVal
		{
			get
			{
				return KPR?.Routing?.TransparentMode2 == null ? 0 : KPR.Routing.TransparentMode2.DeviceInterface;
			}

			set
			{
				if (KPR?.Routing?.TransparentMode2 == null) return;

				KPR.Routing.TransparentMode2.DeviceInterface = value;
				RaisePropertyChanged(() => TranspMode2DeviceInterfaceVal);
			}
		}

		private static bool CheckEnumInRanges(IEnumValue enumItem, IPropertyDefinition definition)
		{
			// With no valid Min/Max span and no ranges, there is nothing to check against, so
			// every value is accepted.
			if (definition.MinValue >= definition.MaxValue)
			{
				if (definition.Ranges == null || !definition.Ranges.Any())
					return true;
			}

			switch (definition.ValueCategory)
			{
				case PropertyValueCategory.Int:
				case PropertyValueCategory.UInt:
				case PropertyValueCategory.HexShort:
				{
					// Only the integer-like categories are checked. The value must lie inside at
					// least one range when ranges exist, and inside [MinValue, MaxValue] when
					// MinValue < MaxValue. For example, with Min 0, Max 2 and no ranges, a value
					// of 3 is rejected.
					double value = Convert.ToDouble(enumItem.Value);

					if ((definition.Ranges != null) &&
						definition.Ranges.Any() &&
						!definition.Ranges.Any(r => value >= r.Min && value <= r.Max))
					{
						return false;
					}
					if (definition.MinValue < definition.MaxValue)
					{
						if (value < definition.MinValue || value > definition.MaxValue)
						{
							return false;
						}
					}
					return true;
				}
			}
			// Values of any other category are accepted without checks.
			return true;
		}

		#endregion

		/// <summary>
		/// Таймаут после окончания транспарентного режима
		/// </summary>
		public IPropertyBase PeriodIdleRestart
		{
			get
			{
				return KPR?.Routing?.Properties.PeriodIdleRestart;
			}
		}
		/// <summary>
		/// В качестве контроллера выбран КП-ВК
		/// </summary>
		public bool IsKPRMode
		{
			get
			{
				return Controller.IsKPRControllerType();
			}
		}

		/// <summary>
		/// В качестве контроллера выбран КП-МУРС
		/// </summary>
		public bool IsMPMode
		{
			get
			{
				// Needs both an MP controller type and a QNX platform. An MP controller on another
				// platform does not count.
				return Controller.IsMPControllerType() && Controller.OnQNX();
			}
		}

		#endregion
	}
}
