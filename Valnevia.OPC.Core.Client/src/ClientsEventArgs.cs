/*
 * Event arguments carrying a client count, set at construction and read-only from outside.
 */
namespace Valnevia.OPC.Core.Client
{
  public class ClientsEventArgs : System.EventArgs
  {
    public ClientsEventArgs(int clientsCount)
    {
      ClientsCount = clientsCount;
    }

    public int ClientsCount
    {
      get; private set;
    }
  }
}
