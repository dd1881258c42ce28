/*
 * Event argument that carries an array of ObjectCallback values to event handlers.
 */
namespace Valnevia.OPC.Plugin.Om.ObroTia
{ 
  using System;

  using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;

  public class ObjectCallbackEventArgs: EventArgs
  {
    #region Readonly & Static Fields

    public readonly ObjectCallback[] Data;

    #endregion

    public ObjectCallbackEventArgs(ObjectCallback[] data)
    {
      this.Data = data;
    }
  }
}
