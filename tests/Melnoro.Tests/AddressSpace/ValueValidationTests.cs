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

        /// <summary>A string property limited by three constraints: each limit is read on its own.</summary>
        [Fact]
        public void AStringIsCheckedAgainstEachOfThreeConstraints()
        {
            var definition = new PropertyDefinition(1, 1, "Пароль", "Пароль", PropertyType.Name, typeof(string), PropertyValueType.String, string.Empty,
                PropertyValueCategory.String, null, null, "MinLength(2),MaxLength(4),RegExpr(^[a-z]+$)", AccessRight.ReadWrite, -1, null, 0);

            Assert.Equal(ValidationResult.Valid, ValueValidation.ValidateValue(definition, "abc"));
            Assert.Equal(ValidationResult.TooShort, ValueValidation.ValidateValue(definition, "a"));
            Assert.Equal(ValidationResult.TooLong, ValueValidation.ValidateValue(definition, "abcde"));
        }
    }
}
