/*
 * Event arguments wrapping one PropertySearchResult, assigned at construction and exposed through
 * a get-only property.
 */
using Valnevia.OPC.Core.Searching;

namespace Valnevia.OPC.Core.Client
{
  public class PropertySearchResultEventArgs : System.EventArgs
  {
    public PropertySearchResultEventArgs(PropertySearchResult searchResult)
    {
      SearchResult = searchResult;
    }

    public PropertySearchResult SearchResult
    {
      get;
    }
  }
}
