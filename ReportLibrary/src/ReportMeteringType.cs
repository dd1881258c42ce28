/*
 * Represents one metering type within a channel profile for report options. The constructor takes
 * the name, definition ID and consumption capability from the type definition, maps the profile's
 * channel definition ID to an averaging interval, and picks a phase from the definition's tags.
 * Indication and consumption display both start enabled.
 */
using System;
using Grid;
using Grid.Measures;

namespace ReportLibrary
{
    [Serializable]
    public class ReportMeteringType
    {
        
        public int ChannelDefinitionID;
        private string _name;
        public int DefId;
        private bool _isIndicationShowed = true;
        private bool _isConsumptionShowed = true;
        private bool _isHaveConsumption;

        public string Name
        {
            get { return _name; }
        }

        public bool IsChecked
        {
            get;
            set;
        }

        public bool IsIndicationShowed
        {
            get { return _isIndicationShowed; }
            set { _isIndicationShowed = value; }
        }
        public bool IsConsumptionShowed
        {
            get { return _isConsumptionShowed; }
            set { _isConsumptionShowed = value; }
        }

        /// <summary>
        /// True only when the type is not tagged as an absolute meter and consumption display is
        /// on. For example, an absolute-meter type stays false even with IsConsumptionShowed true.
        /// </summary>
        public bool IsHaveConsumption
        {
            get { return _isHaveConsumption && IsConsumptionShowed; }
        }

        public bool IsConsumptionChecked { get; set; }
       
        /// <summary>
        /// Not assigned by the constructor, so it keeps its default until a caller sets it.
        /// </summary>
        public Grid.Measures.Type MeteringType
        {
            get; 
            set;
        }
        public IntervalType ProfileType
        {
            get; 
            set;
        }
        public PhaseType Phase { get; set; }
        public ReportMeteringType(IObjectDefinition typeDefinition, ReportChannelProfile channelProfile)
        {
            ChannelDefinitionID = channelProfile.ChannelDefinitionID;
            _name = typeDefinition.Name;
            
            _isHaveConsumption = !typeDefinition.CheckTag(TagID.IS_ABSOLUTE_METER );
            DefId = typeDefinition.ID;
            // Only these four channel definition IDs choose an interval. Any other ID leaves
            // ProfileType at the default value of IntervalType.
            switch (channelProfile.ChannelDefinitionID)
            {
                case 1500000:
                    ProfileType = IntervalType.Current;
                    break;
                case 1500010:
                    ProfileType = IntervalType.HalfHour;
                    break;
                case 1500050:
                    ProfileType = IntervalType.SubDay;
                    break; 
                case 1500040:
                    ProfileType = IntervalType.SubMonth;
                    break;

            }



            // Tags are tested in order A, B, C, then all phases, and the first match wins. A
            // definition with none of these tags leaves Phase at the default value of PhaseType.
            if (typeDefinition.CheckTag(TagID.I_PHASE_CURRENT_TAG))
            {
                Phase = PhaseType.A;
            }
            else if (typeDefinition.CheckTag(TagID.II_PHASE_CURRENT_TAG))
            {
                Phase = PhaseType.B;
            }
            else if (typeDefinition.CheckTag(TagID.III_PHASE_CURRENT_TAG))
            {
                Phase = PhaseType.C;
            }
            else if (typeDefinition.CheckTag(TagID.ALL_PHASE_TAG))
            {
                Phase = PhaseType.ABC;
            }
      
                
        }
        public override string ToString()
        {
            return this.Name;
        }
    }
}
