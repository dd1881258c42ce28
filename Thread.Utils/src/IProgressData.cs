/*
 * A read-only pair of a progress message and a numeric progress value.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Thread.Utils
{
    public interface IProgressData
    {
        string Text { get; }
        double Value { get; }
    }
}
