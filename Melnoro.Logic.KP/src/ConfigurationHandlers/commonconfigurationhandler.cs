using System;
using System.Linq;

using Grid;

using OPCBase;

using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP.Channels.AddressingTables;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Logic.KP.ConfigurationHandlers
{
	/// <summary>
	/// Предварительная обработка конфигурации, получаемой с услуг
	/// </summary>
	public static class CommonConfigurationHandler
	{
		private const string ProblemSupportRadioClock = "Данное устройство не поддерживает функционал Радиочасов";

		/// <summary>
		/// Операции, выполняемые для контроллерной подсистемы перед чтением конфигурации
		/// </summary>
		public static void BeforeRead(this Controller kp)
		{
			// Activities are cleared before reading so that AfterRead can rebuild them from each
			// center channel's addressing type.
			if (kp.OnLinux())
			{
				kp.ClearActivitiesInUsedMeasurements();
			}
		}

		/// <summary>
		/// Обновление конфигурации для контроллерных подсистем
		/// </summary>
		public static void AfterRead(this Controller kp, Action<string> addProblem,
		                             Action<string> fixProblem)
		{
			// Unlike BeforeGenerate, this runs on any platform and tolerates null callbacks. The
			// problem is cleared whenever the device supports radio clocks or has no radio-clock
			// channel.
			if (!kp.IsSupportCapability(KP_Capabilities.RADIO_CLOCK_AND_PRIORITY) && kp.HaveAnyRadioClockChannel())
			{
				if (addProblem != null)
				{
					addProblem(ProblemSupportRadioClock);
				}
			}
			else if (fixProblem != null)
			{
				fixProblem(ProblemSupportRadioClock);
			}

			if (kp.OnLinux() && !kp.Centers.IsNullOrEmpty())
			{
				foreach (ChannelKP channelCenter in kp.Centers)
				{
					ChannelPU bdCenter = channelCenter as ChannelPU;
					if (bdCenter != null)
					{
						bdCenter.UpdateActivitiesInUsedMeasurementsByAddressingType(bdCenter.AddressingTypeValue, true);
					}
				}
			}
		}

		/// <summary>
		/// Операции, выполняемые для контроллерных подсистем перед генерацией конфигурации
		/// </summary>
		public static void BeforeGenerate(this Controller kp, Action<string> addProblem,
		                                  Action<string> fixProblem)
		{
			// All of the steps below apply to Linux controllers only.
			if (!kp.OnLinux())
			{
				return;
			}
			if (!kp.IsSupportCapability(KP_Capabilities.RADIO_CLOCK_AND_PRIORITY) && kp.HaveAnyRadioClockChannel())
			{
				// The callbacks are invoked without null checks here, so both must be non-null on
				// Linux controllers.
				addProblem(ProblemSupportRadioClock);
			}
			else
			{
				fixProblem(ProblemSupportRadioClock);
			}
			if (kp?.Channels?.Centers != null && !kp.Channels.Centers.IsNullOrEmpty())
			{
				//Установка маски для каналов с расширенной адресацией
				var bds = kp.Channels.Centers.Where(c => c.AddressingTypeEValue == DefaultProtoAddresing.Widen);
				if (!bds.IsNullOrEmpty())
				{
					foreach (ChannelPU bd in bds)
					{
						// Channels with widened addressing always get MaskGroup11 set. It is never
						// cleared for the other channels.
						bd.MaskGroup11 = true;
					}
				}
				//При наличии таблиц адресаций
				if (kp.SupportAddressingTables())
				{
					// Each center is cast to ChannelPU, so a center of any other type throws
					// InvalidCastException here.
					foreach (ChannelPU channelCenter in kp.Channels.Centers)
					{
						//Удаление существующих таблиц адресаций
						if (channelCenter?.AddressingType?.Definition?.ValueEnum?.Values != null)
						{
							// The old values are cleared so the regenerated set does not pile up
							// on repeated generation. If the chain is null, the Add below throws
							// instead.
							channelCenter.AddressingType.Definition.ValueEnum.Values.Clear();
						}
						//Добавление вновь сформированных таблиц
						foreach (IEnumValue enumValue in ChannelsLogic.GetAddressingTypeOPCValues(channelCenter))
						{
							channelCenter.AddressingType.Definition.ValueEnum.Values.Add(enumValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Операции, выполняемые для контроллерных подсистем после генерации конфигурации
		/// </summary>
		public static void AfterGenerate(this Controller kp)
		{
		}
	}
}
