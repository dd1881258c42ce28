/*
 * Declares a class visible only within its assembly, with just an empty parameterless constructor
 * and no fields or methods.
 */
namespace Melnoro.Model.Services.Data
{
    class PolledDataCache
    {
        public PolledDataCache()
        {
            
        }
    }
}
