/*
 * A DLMS-over-TCP channel built on ChannelPU. The constructor copies the controller's DLMS device
 * address into ASDU only when the controller supports DLMS channel setup and has DLMS data. The
 * TCP port uses the shared Port property with 2404 passed to Get, and a newly created channel
 * applies its current TypeServer.
 */
using System;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis;

namespace Melnoro.Model.KP.Channels
{
  public  class ChannelPU_DLMS_TCP : ChannelPU
  {
    internal ChannelPU_DLMS_TCP(Controller controller, IObjectBase channel)
      : base(controller, channel)
    {
      if (controller.SupportSettingUpCommunicationChannelDLMS())
      {
        if (controller?.DLMS != null)
          ASDU = controller.DLMS.DeviceAddress;
      }

    }

    public void Dispose()
    {
    }


    #region Properties channels

    public int TCPIPPort
    {
      get { return TCPIPPortProp.Get(2404); }
      set { TCPIPPortProp.Set(value); }
    }

    public IPropertyBase TCPIPPortProp
    {
      get { return Object[PropertyType.Port]; }
    }

    #endregion Properties channels

    public override void OnNewCreate()
    {
      OnChangeTypeServer(TypeServer);
    }

    protected override void OnChangeTypeServer(TypeServer type)
    {
      base.OnChangeTypeServer(type);
    }


  }
}
