namespace Valnevia.Controls.Smart.Wpf.Components
{
    using System;

    /// <summary>The item chosen from a hint list.</summary>
    public class SelectionChanged : EventArgs
    {
        public SelectionChanged(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
