/*
 * Event payload that carries the collector instance the event refers to.
 */
using System;

namespace Melnoro.Model.Services.Data
{
  public class CurrentDataCollectorEventArgs : EventArgs
  {
    public readonly CurrentDataCollector Collector;

    public CurrentDataCollectorEventArgs(CurrentDataCollector collector)
    {
      Collector = collector;
    }
  }
}
