/*
 * Holds one enum element as a display value, an extended value and an integer key, all set by the
 * constructor and left writable.
 */
using System;

namespace Melnoro.ViewModel.CElements
{
    public class EnumElementViewModel
    {
        public EnumElementViewModel(string value, string extendedValue, int key)
        {
            Value = value;
            ExtendedValue = extendedValue;
            Key = key;
        }
        public String Value { get; set; }
        public String ExtendedValue { get; set; }
        public int Key { get; set; }
    }
}
