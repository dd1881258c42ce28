/*
 * Reads the default SCL template text and launches the 61850 executable asynchronously.
 */
using System.Threading.Tasks;

namespace Melnoro.Model.Services.Iec61850
{
	public interface ISourceService
	{
		string GetContentOfSclTemplateFile();
		Task Run61850(params string[] args);
	}
}
