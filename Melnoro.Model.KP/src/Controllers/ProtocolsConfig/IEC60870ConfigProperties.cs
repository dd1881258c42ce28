/*
 * Reads two IEC 60870 settings, object address size and RAM queue use, from a configuration
 * object, and returns null for either when that object is null.
 */
using Grid;

namespace Melnoro.Model.KP.Controllers.ProtocolsConfig
{
  public class IEC60870ConfigProperties
  {
    private readonly IObjectBase _config;

    public IEC60870ConfigProperties(IObjectBase config)
    {
      _config = config;
    }

    public IPropertyBase IECObjAddrSize
    {
      get { return _config == null ? null : _config[PropertyType.IECObjAddrSize]; }
    }

    public IPropertyBase UseRAMQueue => _config?[PropertyType.UseRAMQueue];
  }
}
