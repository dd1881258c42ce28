/*
 * Event argument that carries one SelfDiagnosticData value to event handlers.
 */
namespace Valnevia.OPC.Plugin.Om.ObroTia
{ 
  using System;

  using Valnevia.OPC.Core;

  public class DiagnosticEventArgs: EventArgs
  {
    #region Readonly & Static Fields

    public readonly SelfDiagnosticData Data;

    #endregion

    public DiagnosticEventArgs(SelfDiagnosticData data)
    {
      this.Data = data;
    }
  }
}
