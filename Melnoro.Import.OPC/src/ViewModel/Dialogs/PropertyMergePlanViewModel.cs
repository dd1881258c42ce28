/*
 * Wraps one OpcProperty as a row of the merge plan tree, exposing its import action, its
 * definition's name and a display value. For a definition linked with an enum, the value is
 * replaced by the matching enum item's description.
 */
using System;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using OPCBase;
using OPCBase.Extentions;
using Melnoro.Import.OPC.Model;

namespace Melnoro.Import.OPC.ViewModel.Dialogs
{
    internal class PropertyMergePlanViewModel : ViewModelBase
    {
        private readonly OpcProperty _property;

        public PropertyMergePlanViewModel(OpcProperty property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            _property = property;
        }

        public ImportAction Action
        {
            get { return _property.Action; }
        }

        public int ActionIndex
        {
            // The raw enum number with no roll-up, unlike the tree item's index, which can show 2
            // for a None item.
            get { return (int) Action; }
        }

        public string Name
        {
            get { return _property.Definition.Name; }
        }

        public object Value
        {
            get
            {
                // The value is matched against OPCValue; with no match the raw value is shown.
                if (_property.Definition.LinkedWithEnum())
                {
                    // Convert.ToInt32 turns a null value into 0, so a null value shows the
                    // description of an enum item whose OPCValue is 0, if there is one.
                    var value = Convert.ToInt32(_property.Value);
                    foreach (var enumItem in _property.Definition.ValueEnum.Values)
                    {
                        if(enumItem.OPCValue == value)
                            return enumItem.ValueDescription;
                    }
                }
                
                return _property.Value;
            }
        }
    }
}
