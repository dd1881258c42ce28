/*
 * Changes a controller's IP over UDP by MAC address and pings hosts with a 5000 ms timeout. The
 * controller overload picks host and MAC by reserve type, then calls the string overload.
 */
using System.Linq;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.UDPclient;

namespace Melnoro.Model.Services.Utils
{
  using System;
  using System.Net.Sockets;
  using System.Net.NetworkInformation;
  using Melnoro.IKPBasis.CommonExtensions;

  public class ControllerUtils
  {
    private const int PingTimeout = 5000;

    public static bool ChangeControllerIp(
      AgentController agentController, 
      string host = "",
      KP_HotReserveType hotReserveType = KP_HotReserveType.MainController
      )
    {
      // A blank host falls back to Host for the main controller, else to HostMP2.
      var hostname = string.IsNullOrWhiteSpace(host ) ? (hotReserveType.IsMainController()) ? agentController.Host : agentController.HostMP2 : host;
      // First throws if the controller has no LAN interface.
      var macAddress = ( hotReserveType.IsMainController() ) ? agentController.MACAddress : agentController.Physical.InterfacesLan().First().MACAddressMP2;

      return ( ChangeControllerIp( macAddress, hostname, agentController.MaskSubnet ) );
    }

    public static bool ChangeControllerIp( string macAddress, string newIpAddress, string newMaskSubnet )
    {
      bool status = false;
      KPUDPService udpService = new KPUDPService();
      try
      {
        // A blank MAC or address sends nothing and returns false; the mask is not checked.
        if ( !String.IsNullOrWhiteSpace( macAddress ) && !String.IsNullOrWhiteSpace( newIpAddress ) )
        {
          udpService.ChangeIP( macAddress, newIpAddress, newMaskSubnet );
          status = true;
        }
      }
      finally
      {
        // Stops the service even when ChangeIP throws.
        udpService.StopService();
      }

      return status;
    }

    public static bool Ping( string host )
    {
      var pinger = new Ping();
      var reply = pinger.Send( host, PingTimeout );

      return ( reply != null ) && reply.Status == IPStatus.Success;
    }

    public static void PingAsync( string host, PingCompletedEventHandler pingStateHandler )
    {
      var pinger = new Ping();

      //Object state -  pinger
      int port = -1;
      string ipAddress = string.Empty;
      // Splits host into address and port; only the address is pinged.
      NetworkExtensions.ParseHostString( host, ref ipAddress, ref port );
      pinger.PingCompleted += pingStateHandler;
      // The Ping itself is the user state, so the handler receives it.
      pinger.SendAsync( ipAddress, PingTimeout, pinger );
    }
  }
}
