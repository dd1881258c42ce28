/*
 * Wraps one IEC 60870 protocol configuration object. The base class receives the controller and
 * the object, and Properties provides access to the IEC settings of the base's Object.
 */
using System;
using Grid;
using Thread;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers.ProtocolsConfig
{
  public class IEC60870Config : BaseConfig
  {
    private readonly Controller _controller;
    public IEC60870Config(Controller controller, IObjectBase @object) :base(controller, @object)
    {
      _controller = controller;
      Properties = new IEC60870ConfigProperties(Object);
    }

    private void SetPropertiesChangedEvent()
    {
      if (PropertiesChanged != null)
        EventArgs.Empty.Raise(this, ref PropertiesChanged);
    }

    public IEC60870ConfigProperties Properties { get; private set; }

    public event EventHandler PropertiesChanged;
  }
}
