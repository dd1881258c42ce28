/*
 * Event argument that carries an array of PropertyCallback values to event handlers.
 */
namespace Valnevia.OPC.Plugin.Om.ObroTia
{ 
  using System;

  using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;

  public class PropertyCallbackEventArgs: EventArgs
  {
    #region Readonly & Static Fields

    public readonly PropertyCallback[] Data;

    #endregion

    public PropertyCallbackEventArgs(PropertyCallback[] data)
    {
      this.Data = data;
    }
  }
}
