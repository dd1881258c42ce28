using GARRIREL;
using Xunit;

namespace Melnoro.Tests.Controls
{
    /// <summary>
    /// The hex entry boxes (GARRIREL TextBoxHex, TextBoxHexFixed, PasswordHexTextBox) accept what is typed
    /// through HexStringTools: spaced into byte pairs, upper-cased, checked.
    /// </summary>
    public class HexStringToolsTests
    {
        [Fact]
        public void TypedHexIsSpacedIntoBytesUpperCasedAndComplete()
        {
            var text = "abcdef01";
            Assert.True(HexStringTools.TestAndFixTextSymbols(ref text));
            Assert.Equal("AB CD EF 01", text);
            Assert.True(HexStringTools.TestTextComplete(text));
        }

        [Fact]
        public void NonHexCharacterOrHalfByteIsRefused()
        {
            var text = "AB G1";
            Assert.False(HexStringTools.TestAndFixTextSymbols(ref text));
            Assert.False(HexStringTools.TestTextComplete("AB C"));
            Assert.True(HexStringTools.TestTextComplete("AB CD"));
        }

        [Fact]
        public void MaskedTextKeepsPlaceholders()
        {
            var text = "ab__";
            Assert.True(HexStringTools.TestAndFixTextSymbolsMasked(ref text));
            Assert.Equal("AB __", text);
            Assert.True(HexStringTools.CheckMask("^[0-9A-F_]{2}( [0-9A-F_]{2})*$", text));
        }

        [Fact]
        public void EmptyMaskedTextWithTheCaretAtItsStartStaysEmpty()
        {
            var check = typeof(HexStringTools).GetMethod("TestAndFixTextSymbolsMasked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var args = new object[] { string.Empty, 0 };

            Assert.True((bool)check.Invoke(null, args));
            Assert.Equal(string.Empty, args[0]);
        }

        [Fact]
        public void MaskedTextWithTheCaretOnATrailingSpaceMovesTheCharacterPastIt()
        {
            var check = typeof(HexStringTools).GetMethod("TestAndFixTextSymbolsMasked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var args = new object[] { "AB ", 2 };

            Assert.True((bool)check.Invoke(null, args));
            Assert.Equal("A B", args[0]);
        }
    }
}
