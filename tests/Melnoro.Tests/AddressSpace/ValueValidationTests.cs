using System.Linq;
using Grid;
using Xunit;

namespace Melnoro.Tests.Dictionaries
{
    public class ValueValidationTests
    {
        [Fact]
        public void NumericValuesAreCheckedAgainstTheRanges()
        {
            using (var shipped = new ShippedDictionary())
            {
                var dictionary = new Grid.Dictionary(shipped.ConnectionString);
                dictionary.Load();
                var port = dictionary.GetObjectByID((int)ObjectConsts.MelnoroDirectConnect).Properties.Single(p => p.Type == PropertyType.TCPIPPort);
                var ranges = dictionary.GetRangesFrom("[1..65535]").Cast<IValueRange>().ToList();

                Assert.Equal(ValidationResult.Valid, ValueValidation.ValidateValue(port, 2404, ranges));
                Assert.Equal(ValidationResult.OutOfRange, ValueValidation.ValidateValue(port, 70000, ranges));
                Assert.Equal(ValidationResult.Valid, ValueValidation.ValidateValue(port, null, ranges));
            }
        }
    }
}
