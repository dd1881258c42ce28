/*
 * Holds the inputs for a single-channel meterings request.
 * ReportHelper.GetMeterings(MeteringsGetParameters) copies the type, interval, interpretation,
 * period, time range and Status into request parameters.
 */
using System;
using System.Collections.Generic;
using Grid;
using Grid.Measures;

namespace ReportLibrary
{
    public class MeteringsGetParameters
    {
        public IEnumerable<IObjectBase> ObjectList;
        public IObjectBase ObjectBase;
        public Grid.Measures.Type Type;
        public List<Grid.Measures.Type> TypesList;
        public IntervalType IntervalType;
        public ValueInterpretation ValueInterpretation;
        public int Period;
        public DateTime BeginTime;
        public DateTime EndTime;
        public IList<Validity> Status;
    }
}
