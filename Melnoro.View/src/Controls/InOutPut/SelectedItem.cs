namespace Melnoro.View.Controls.InOutPut
{
    /// <summary>
    /// One selected grid cell's column: the property name of its mapping and the number taken from
    /// it (-1 when the mapping has none), as BaseGridInputView records them on selection.
    /// </summary>
    public class SelectedItem
    {
        public SelectedItem(string name, int key)
        {
            Name = name;
            Key = key;
        }

        public string Name { get; }

        public int Key { get; }
    }
}
