/*
 * Holds an immutable named numeric range with a minimum, a maximum and a step. PropertyDefinition
 * keeps a list of these and derives its MinValue and MaxValue from their Min and Max.
 */
namespace Grid
{
    public class ValueRange : IValueRange
    {
        private readonly string _name;
        private readonly double _min;
        private readonly double _max;
        private readonly double _step;

        /// <summary>
        /// Values are stored as passed, with no check that min does not exceed max or that step is
        /// positive.
        /// </summary>
        public ValueRange(string name, double min, double max, double step)
        {
            this._name = name;
            this._min = min;
            this._max = max;
            this._step = step;
        }
        public string Name
        {
            get { return _name; }
        }

        public double Min
        {
            get { return _min; }
        }

        public double Max
        {
            get { return _max; }
        }

        public double Step
        {
            get { return _step; }
        }
    }
}
