using Xunit;

namespace Melnoro.Tests.Base
{
    public class StringsTests
    {
        [Fact]
        public void StartScreenStringsResolveFromTheEmbeddedResources()
        {
            Assert.Equal("Подготовка базы данных...", Melnoro.Strings.Properties.Resources.PrepairingDataBase);
            Assert.Equal("Подготовка данных не удалась для сборщика с IP 127.0.0.1. Конфигурация будет пропущена.",
                string.Format(Melnoro.Strings.Properties.Resources.PrepairingDataBaseFailed, "127.0.0.1"));
            Assert.Equal("AccessLevel", global::Common.Strings.Properties.Resources.AccessLevel);
        }
    }
}
