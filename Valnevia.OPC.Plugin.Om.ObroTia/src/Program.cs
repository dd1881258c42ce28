/*
 * Entry point: starts the WCF service, then blocks until ShutdownEvent is signalled, which
 * ValneviaDrvService.Dispose does.
 */
using NLog;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
	internal class Program
	{
		[System.MTAThread]
		private static void Main(string[] args)
		{
			MyLogger.Get().Info("Запускаем экземпляр WCF-сервиса");
			WcfService.Start(args);
			WcfService.ShutdownEvent.WaitOne();
		}
	}
}
