/*
 * Channel with no parent and no backing object; its text and Name are both the Resources.Center
 * string, and assigning Name has no effect.
 */
using Grid;
using Melnoro.IKPBasis;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.KP.Channels
{
  /// <summary>
  /// Канал обмена типа <see cref="Grid.InterfaceType.fuzir_pu"/>
  /// </summary>
  public class ChannelPU_Empty : ChannelKP 
  {
    public ChannelPU_Empty()
      : base( null, null )
    {
    }
    public override string ToString()
    {
      return Resources.Center;
    }

    #region Overrided Base05/Prop04

    /// <summary>
    /// Имя объекта.
    /// </summary>
    public override string Name
    {
      get { return ToString(); }
      set { ; }
    }

    #endregion
  }
}
