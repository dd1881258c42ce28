/*
 * Event arguments carrying a PluginRunState fixed at construction.
 */
namespace Valnevia.OPC.Core.Client
{
  public class RunStateEventArgs : System.EventArgs
  {
    public RunStateEventArgs(PluginRunState state)
    {
      State = state;
    }

    public PluginRunState State
    {
      get; private set;
    }
  }
}
