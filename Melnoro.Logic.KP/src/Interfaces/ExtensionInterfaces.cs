using Grid;
using Melnoro.IKPBasis.Centers;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.Logic.KP.Interfaces
{
  public static class ExtensionInterfaces
  {
    /// <summary> Значения по умолчанию для DataBits </summary>
    private const int DefaultDataBits = 8;
    private const int DefaultDataBitsForLinux = 8;

    /// <summary> Значения по умолчанию для StopBits </summary>
    private const int DefaultStopBits = 1;
    private const int DefaultStopBitsForLinux = 1;

    /// <summary> Значения по умолчанию для Parity </summary>
    private const RS_Parity DefaultParity = RS_Parity.None;
    private const RS_Parity DefaultParityForLinux = RS_Parity.None;

    /// <summary> Проверка значения с установленным в проект StopBits  </summary>
    /// <param name="interface"> Интерфейс КП </param> <param name="dValue"> Целочисленное сравниваемое значение </param> <returns> Флаг - значения равны </returns>
    public static bool IsConstStopBits(this InterfaceKP @interface, out int dValue)
    {
      // The default is assigned before any check, so the out value is defined even when false is
      // returned.
      dValue = DefaultStopBits;
      if (@interface?.Controller == null) return false;

      // Определить интерфейс
      var interfaceType = @interface.SelectInterface;

      if (@interface.Controller.IsKPRControllerType())
      {
        // Интерфейсы КПР
        if (interfaceType.Group() == KP_InterfaceGroup.RS485 || interfaceType == KP_Interface.FastEthernet)
        {
          dValue = DefaultStopBits;
          return true;
        }
      }
      // On Linux controllers, Serial1–Serial3 are fixed only when at least one child agent server
      // uses an RS485 Universal or MODBUS channel; this relies on the enum order of KP_Interface.
      if (@interface.Controller.OnLinux() && interfaceType >= KP_Interface.RS485_1 && interfaceType <= KP_Interface.RS485_3)
      {
        // Интерфейсы на последовательных каналов  (МАРС-400)
        var agentServers = @interface.ChildrenOfType<AgentServer>();
        if (!agentServers.IsNullOrEmpty())
          foreach (var agentServer in agentServers)
            if (agentServer.Server != null)
              if (agentServer.Server.TypeChannel == ProtocolChannelCommon.RS485_Univers ||
                  agentServer.Server.TypeChannel == ProtocolChannelCommon.RS485_MODBUS)
              {
                dValue = DefaultStopBits;
                return true;
              }

      }
      return false;
    }

    /// <summary> Проверка значения с установленным в проект DataBits  </summary>
    /// <param name="interface"> Интерфейс КП </param> <param name="dValue"> Целочисленное сравниваемое значение </param> <returns> Флаг - значения равны </returns>
    public static bool IsConstDataBits(this InterfaceKP @interface, out int dValue)
    {
      dValue = DefaultDataBits;
      if (@interface?.Controller == null) return false;
      var interfaceType = @interface.SelectInterface;
      if (@interface.Controller.IsKPRControllerType())
      {
        // Интерфейсы КПР
        if (interfaceType.Group() == KP_InterfaceGroup.RS485 || interfaceType == KP_Interface.FastEthernet)
        {
          dValue = DefaultDataBits;
          return true;

        }
      }

      // This follows the same rule as the stop-bit check: a single matching RS485 agent server is
      // enough to fix the value.
      if (@interface.Controller.OnLinux() && interfaceType >= KP_Interface.RS485_1 && interfaceType <= KP_Interface.RS485_3)
      {
        // Интерфейсы на последовательных каналов  (МАРС-400)
        var agentServers = @interface.ChildrenOfType<AgentServer>();
        if (!agentServers.IsNullOrEmpty())
          foreach (var agentServer in agentServers)
            if (agentServer.Server != null)
              if (agentServer.Server.TypeChannel == ProtocolChannelCommon.RS485_Univers ||
                  agentServer.Server.TypeChannel == ProtocolChannelCommon.RS485_MODBUS)
              {
                dValue = DefaultDataBits;
                return true;
              }
      }
      return false;
    }

    /// <summary> Проверка значения с установленным в проект Parity  </summary>
    /// <param name="interface"> Интерфейс КП </param> <param name="dValue"> Целочисленное сравниваемое значение </param> <returns> Флаг - значения равны </returns>
    public static bool IsConstParity(this InterfaceKP @interface, out RS_Parity dValue)
    {
      dValue = DefaultParity;
      if (@interface?.Controller == null) return false;
      var interfaceType = @interface.SelectInterface;
      // Parity is fixed only for KPR controllers; Linux serial ports never report a fixed parity
      // here.
      if (@interface.Controller.IsKPRControllerType())
      {
        // Интерфейсы КПР
        if (interfaceType.Group() == KP_InterfaceGroup.RS485 || interfaceType == KP_Interface.FastEthernet)
        {
          dValue = RS_Parity.None;
          return true;
        }
      }
      return false;
    }
  }
}
