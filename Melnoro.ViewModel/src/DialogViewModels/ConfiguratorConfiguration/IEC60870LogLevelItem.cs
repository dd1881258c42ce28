/*
 * Pairs an IEC 60870 log level with a display name, which the level's Name extension supplies once
 * at construction, so a list can show the text and bind the value.
 */
using Grid;
using Microsoft.Win32;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.MelnoroProject;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration
{
    public struct IEC60870LogLevelItem
    {
        public IEC60870LogLevelItem(LogIEC60870Level level)
        {
            Name = level.Name();
            Value = level;
        }

        public string Name { get; }
        public LogIEC60870Level Value { get; }
    }
}
