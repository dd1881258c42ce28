/*
 * Describes one channel profile shown in report options. The constructor copies a definition's ID
 * and name, ReportMeteringType reads ChannelDefinitionID to choose its interval, and ToString lets
 * lists display the name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Grid;

namespace ReportLibrary
{
    [Serializable]
    public class ReportChannelProfile : INotifyPropertyChanged
    {
        /// <summary>
        /// The field target marks the compiler-generated delegate field NonSerialized, so
        /// subscribers are not pulled into binary serialization of this [Serializable] class.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public int ChannelDefinitionID;
        private ObservableCollection<ReportMeteringType> _types;
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public string Name { get; set; }

        public ObservableCollection<ReportMeteringType> Types
        {
            get { return _types; }
            set
            {
                _types = value;
            }
}

        /// <summary>
        /// Types is not set here and stays null until a caller assigns a collection.
        /// </summary>
        public ReportChannelProfile(IObjectDefinition channelDefinition)
        {
            ChannelDefinitionID = channelDefinition.ID;
            Name = channelDefinition.Name;
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
