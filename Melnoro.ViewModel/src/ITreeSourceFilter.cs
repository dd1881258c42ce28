/*
 * Named filter that decides whether a tree node is shown, one object at a time.
 */
using Grid;

namespace Melnoro.ViewModel
{
	public interface ITreeSourceFilter
	{
		bool Filter(IObjectBase baseObject);
		string Name { get;}
	}
}
