/*
 * Holds an immutable unit of measure: a numeric ID, a short name and an optional full name, all
 * set once by the constructor.
 */
namespace Grid
{
    public class MeasureUnit : IMeasureUnit
    {
        private readonly int FID;
        private readonly string FName;
        private readonly string FFullName;

        public MeasureUnit(int id, string name, string fullName)
        {
            FID = id;
            FName = name;
            FFullName = fullName;
        }

        public int ID
        {
            get
            {
                return FID;
            }
        }
        public string Name
        {
            get
            {
                return FName;
            }
        }
        public string FullName
        {
            // Falls back to the short name when the full name is null, empty or only whitespace,
            // so a display text exists whenever Name is set. For example, a full name of "  "
            // yields Name.
            get { return string.IsNullOrWhiteSpace(FFullName) ? Name : FFullName; }
        }
    }
}
