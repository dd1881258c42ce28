using System.Windows.Controls;

namespace Grid
{
    /// <summary>
    /// One generated row of SmartGUI: the label with the property's name and unit, and the editor of its
    /// value.
    /// </summary>
    public class GUIPair
    {
        public Label Name { get; } = new Label();

        public IProperty Property { get; set; }

        public Control Body { get; set; }
    }

    /// <summary>
    /// One generated telecontrol row of SmartGUI: the command property, the control that shows its
    /// current value and the editor of the value to send.
    /// </summary>
    public class GUIPairTU
    {
        public IProperty Property { get; set; }

        public Control CurrValue { get; set; }

        public Control Body { get; set; }
    }
}
