using Melnoro.IKPBasis;
using System.Collections.Generic;
using Melnoro.Model.KP.Interfaces;
using System.Linq;
using Melnoro.Model.KP.Controllers.Addressing;
using Grid;
using Melnoro.Model.KP.Task.Common;
using ProtocolChannelCommon = Melnoro.IKPBasis.KP.ProtocolChannelCommon;

namespace Melnoro.Model.KP.Channels
{
  /// <summary>
  /// Extensions for <see cref="ChannelPU"/>.
  /// </summary>
  public static class ExtensionChannel
  {
    /// <summary>
    /// Offset added to a COM ID for centers on remote Ethernet ports.
    /// </summary>
    private const int ShiftComIDValue = 100;
    private const string TypeProtocolFormat = "[{0}]";
    private const string NameTypeDelimeter = " - ";

    /// <summary>
    /// Returns <see cref="Interfaces.InterfaceKP"/> instance for current center or NULL if not found.
    /// </summary>
    /// <param name="channel"></param>
    /// <returns></returns>
    public static InterfaceKP GetInterface( this ChannelPU channel )
    {
      if ( channel?.Controller == null ) return null;
      var ifaces = channel.Controller.Interfaces();
      // Returns null both when there are no interfaces and when none has an agent for this
      // channel.
      if ( ifaces == null || ifaces.IsNullOrEmpty() ) return null;
      return ifaces.FirstOrDefault( i => i.AgentByChannel( channel ) != null );
    }

    /// <summary>
    /// Returns <see cref="AgentServer"/> instance for current center or NULL if not found.
    /// </summary>
    /// <param name="channel"></param>
    /// <returns></returns>
    public static AgentServer GetAgent( this ChannelPU channel )
    {
      var iface = GetInterface( channel );
      return iface?.AgentByChannel( channel );
    }

    /// <summary>
    /// Gets centers for selected addressing type.
    /// </summary>
    /// <param name="input"></param>
    public static IEnumerable<ChannelPU> GetCentersByAddressingType( this InputOutput input, int addressingType )
    {
      var result = new List<ChannelPU>();
      if ( input == null || input.Controller == null ) return result;
      // Returns an empty list on a missing controller, channel set or center list, so callers can
      // enumerate without null checks.
      if ( input?.Controller?.Channels?.Centers == null ) return result;
      // The result is a lazy query, re-evaluated each time it is enumerated.
      return input.Controller.Channels.Centers.Where( c => c.AddressingTypeValue == addressingType );
    }

    /// <summary>
    /// Updates activities in inused centers (selected by addressing type) for measurement.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="addressingType"></param>
    /// <param name="active"></param>
    public static void UpdateActivitiesInUsedCentersByAddressingType( this InputOutput input, int addressingType, bool active )
    {
      var centers = input.GetCentersByAddressingType( addressingType );
      if ( centers.IsNullOrEmpty() ) return;
      foreach ( var center in centers )
      {
        var section = center.NumberSection;
        // The center's section number is the bit or slot set in the measurement, so renumbering
        // sections changes which activity flags apply.
        input.SetActive( section, active );
      }

    }

    /// <summary>
    /// Clears activities for centers in all measurements.
    /// </summary>
    /// <param name="kp"></param>
    public static void ClearActivitiesInUsedMeasurements( this Controller kp )
    {
      if ( kp == null ) return;
      var measurements = kp.GetAnyMeasurements( true, true );
      if ( measurements.IsNullOrEmpty() ) return;
      foreach ( var measure in measurements )
      {
        // Clearing the whole mask turns off every center for all measurements at once.
        measure.MaskCenters = 0;
      }
    }

    /// <summary>
    /// Updates activities in inused measurements (selected by addressing type) for center.
    /// </summary>
    /// <param name="center"></param>
    /// <param name="addressingType"></param>
    /// <param name="active"></param>
    public static void UpdateActivitiesInUsedMeasurementsByAddressingType( this ChannelPU center, int addressingType, bool active )
    {
      if ( center == null || center.Controller == null || center.Controller.Addressing == null ) return;

      var measurements = center.Controller.GetAnyMeasurements( true, true );
      if ( measurements.IsNullOrEmpty() ) return;

      // Only user addressing tables narrow the measurement set; for other types every measurement
      // is updated.
      if ( Melnoro.IKPBasis.KP.AddresingTable.IsUserTableID( (uint)addressingType ) )
      {
        var addressingTable = center.Controller.Addressing.GetTable( addressingType );
        // An absent or empty user table leaves all measurements selected rather than none.
        if ( addressingTable != null && !addressingTable.Inputs.IsNullOrEmpty() )
          measurements = measurements.Where(
            m => ( m is IuIODefCommon ) ||
                 addressingTable.IsExistAddressingFor( m ) );
        if ( measurements.IsNullOrEmpty() )
          return;
      }

      var section = center.NumberSection;

      foreach ( var measure in measurements )
      {
        measure.SetActive( section, active );
      }

    }

    /// <summary>
    /// Является ли существующий тип резерва совместимым с идентификатором нового типа?
    /// </summary>
    public static bool IsCompatibleInReserveWith( this ProtocolChannelCommon existType, ProtocolChannelCommon type )
    {
      // Compatibility is symmetric within each group: PSP with RSP, and DNP3 slave with DNP3
      // master. Every other type matches only itself, and unlisted types match nothing.
      switch ( existType )
      {
        case ProtocolChannelCommon._IEC60870_101:
          return type == ProtocolChannelCommon._IEC60870_101;
        case ProtocolChannelCommon.serial_port__mos:
          return type == ProtocolChannelCommon.serial_port__mos;
        case ProtocolChannelCommon.PSP:
        case ProtocolChannelCommon.RSP:
          return type == ProtocolChannelCommon.PSP || type == ProtocolChannelCommon.RSP;
        case ProtocolChannelCommon.serial_port__ios:
          return type == ProtocolChannelCommon.serial_port__ios;
        case ProtocolChannelCommon.serial_port__siemens_sicam_plus:
          return type == ProtocolChannelCommon.serial_port__siemens_sicam_plus;
        case ProtocolChannelCommon.serial_port__modbus:
          return type == ProtocolChannelCommon.serial_port__modbus;
        case ProtocolChannelCommon.serial_port__dnp3_0:
          return type == ProtocolChannelCommon.serial_port__dnp3_0;
        case ProtocolChannelCommon.serial_port__dnp3_0_slave:
        case ProtocolChannelCommon.serial_port__dnp3_0_master:
          return type == ProtocolChannelCommon.serial_port__dnp3_0_slave || type == ProtocolChannelCommon.serial_port__dnp3_0_master;
        case ProtocolChannelCommon.NETMODBUS:
          return type == ProtocolChannelCommon.NETMODBUS;
        default:
          return false;
      }
    }

    /// <summary>
    /// Returns type and protocol of channel in format "[System type] - [Communication protocol]".
    /// </summary>
    public static string TypeAndProtocol( this ChannelPU channel, bool withType = true )
    {
      var typeProtocol = string.Empty;
      if ( withType )
      {
        // Example: type "A" and protocol "B" give "[A] - [B]"; with withType false the result is
        // just "[B]".
        typeProtocol += string.Format( TypeProtocolFormat, channel.NameType ) + NameTypeDelimeter;
      }
      typeProtocol += string.Format( TypeProtocolFormat, channel.NameProtocol );

      return typeProtocol;
    }

    /// <summary>
    /// Shifts center ID to 100 for PU on remote Ethernet coms.
    /// </summary>
    /// <param name="comID">0..2999.</param>
    public static int ShiftComIDOnLan( this int comID )
    {
      // Example: comID 5 becomes 105. There is no range check, so any input is shifted.
      return ShiftComIDValue + comID;
    }
  }
}
