/*
 * Holds one saved report setup: its name, report type, generation time, date interval, checked
 * object IDs and checked profile rows. ReportSerializeHelper writes these to XML and reads them
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;

namespace ReportLibrary
{
    [Serializable]
    public class ReportHandlerMemento
    {
        public ReportHandlerMemento()
        {
        }

        public string Name { get; set; }

        public ReportsTypes ReportType { get; set; }

        public DataTable CheckedProfiles
        {
            get { return _checkedProfiles; }
        }

        public List<int> CheckedObjects
        {
            get { return _checkedObjects; }
            set { _checkedObjects = value; }
        }

        public DateTime GenerationTime { get; set; }

        public DateIntervalHandler DateHandler { get; set; }

        public string ReportName
        {
            get { return ReportType.Description(); }
        }

        
        /// <summary>
        /// Rows hold integer ChannelId, EnergyId and Interpretation values. Only a getter exposes
        /// the table, so callers fill it rather than replace it, and the XML loader adds rows here
        /// after converting each attribute with Convert.ToInt32.
        /// </summary>
        private DataTable _checkedProfiles = new DataTable()
            {
              
                Columns =
                    {
                        new DataColumn("ChannelId", typeof(int)),
                        new DataColumn("EnergyId", typeof(int)),
                        new DataColumn("Interpretation", typeof(int))
                    },
                TableName = "Profiles"
            };
        

        private List<int> _checkedObjects = new List<int>();


    }
}
