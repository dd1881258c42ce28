/*
 * Finds which of a controller's IP addresses accepts the stored credentials. A telnet command is
 * started on every address without waiting, and a successful attempt records its address and asks
 * the dialog to close. A dictionary shared by all callbacks and guarded by one lock tracks each
 * attempt's state by its position in the address list. The dialog also closes once every attempt
 * has failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.Channel;
using Melnoro.Channel.Direct;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis;
using Melnoro.Logic.KP.ControllerData;
using Melnoro.Model.KP;


namespace Melnoro.ViewModel.DialogViewModels
{
	public class AutoDetectControllerIpAddressViewModel : AutoCloseOperationViewModel
	{
		readonly KitNumber _kit;
		readonly Controller _controller;

		public AutoDetectControllerIpAddressViewModel(Controller controller, KitNumber kit = KitNumber.FirstDevice)
		{
			_controller = controller;
			_kit = kit;
			Start();
		}

		public string DetectedAddress { get; private set; }

		#region Определить адресс контроллера по паролю

		readonly object _guard = new object();
		void Start()
		{
			var controllerIp = _controller.IpAddresses.ToList();

			var telnets = new List<ITelnet>();
			var guards = new Dictionary<int, OperationState>();
			int cnt = 0;
			string username = ControllerConsts.DefaultUsername(_controller.Agent);
			// The second kit authenticates with the reserve password, and the first kit uses the
			// main one.
			string password = _kit == KitNumber.FirstDevice ? _controller.Agent.Password : _controller.Agent.PasswordReserve;
			try
			{
				foreach (var ip in controllerIp)
				{
					var telnet = new FastTelnet(ip, Extensions.Settings().AppConfig_Protocol_Telnet_PortNumber, username, password, false, Extensions.Settings().AppConfig_Protocol_TCP_Timeout_MS);
					telnet.BeginCommandLine(cnt, "sin", false, operation =>
					{
						// Context.Id is treated as the cnt value the attempt was started with, so
						// it indexes both this dictionary and the controller's address list.
						lock (_guard) { guards[operation.Context.Id] = operation.State; }
						if (operation.State == OperationState.Done)
						{
							DetectedAddress = _controller.IpAddresses.ToList()[operation.Context.Id];
							NeedClose = true;
							return;
						}
						lock (_guard)
						{
							// Attempts that are still Idle or running keep the dialog open, and it
							// closes only when every recorded state is Failed.
							if (guards.Values.All(c => c == OperationState.Failed))
								NeedClose = true;
						}
					});
					lock (_guard)
					{
						telnets.Add(telnet);
						guards.Add(cnt, OperationState.Idle);
					}
					cnt += 1;
				}
			}
			catch (Exception ex)
			{
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при запуске определения адреса контроллера");
				NeedClose = true;
			}
		}
		#endregion
	}
}
