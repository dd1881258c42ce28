/*
 * Event payload carrying the data source that raised the event.
 */
using System;

namespace Melnoro.Model.Services.Data
{
  public class DataSourceEventArgs : EventArgs
  {
    public readonly IDataSource Source;

    public DataSourceEventArgs(IDataSource dataSource)
    {
      Source = dataSource;
    }
  }
}
