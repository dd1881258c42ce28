/*
 * Provides the shared base for the generated parsers and the exceptions they raise. KaitaiStruct
 * only holds the stream a parser reads from, so nested structures built on the same stream advance
 * one shared position. The error messages are layered. KaitaiStructError prefixes the source path,
 * ValidationFailedError adds the stream position, and each validation subclass adds what it
 * expected and what it read, keeping both values in fields.
 */
using System;
using System.Text;

namespace Kaitai {
    /// <summary>
    /// Base for every parsed structure: subclasses pass the stream here, then read their fields
    /// from m_io in declaration order.
    /// </summary>
    public abstract class KaitaiStruct {

        /// <summary>
        /// Protected and assigned only in the constructor here; subclasses read from it directly,
        /// and every read moves the shared position forward.
        /// </summary>
        protected KaitaiStream m_io;

        public KaitaiStruct(KaitaiStream io) {
            m_io = io;
        }

        public KaitaiStream M_Io {
            get {
                return m_io;
            }
        }
    }

    public class UndecidedEndiannessError : Exception {

        public UndecidedEndiannessError()
            : base("Unable to decide on endianness") {
        }

        public UndecidedEndiannessError(string msg)
            : base(msg) {
        }

        public UndecidedEndiannessError(string msg, Exception inner)
            : base(msg, inner) {
        }
    }

    public class KaitaiStructError : Exception {

        protected string srcPath;

        /// <summary>
        /// The final message is srcPath, a colon and a space, then msg. A null srcPath concatenates
        /// as an empty string, so only ": " is left in front of msg.
        /// </summary>
        public KaitaiStructError(string msg, string srcPath) : base(srcPath + ": " + msg) {
            this.srcPath = srcPath;
        }
    }

    public class ValidationFailedError : KaitaiStructError {

        protected KaitaiStream io;

        /// <summary>
        /// io.Pos is read while the message is built, so the text records the position at the
        /// moment the error is created, and a null io throws NullReferenceException. Traced:
        /// srcPath "/seq/0", Pos 4 and msg "x" give "/seq/0: at pos 4: validation failed: x".
        /// </summary>
        public ValidationFailedError(string msg, KaitaiStream io, string srcPath) : base("at pos " + io.Pos + ": validation failed: " + msg, srcPath) {
            this.io = io;
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, separated by spaces inside brackets:
        /// {0x0A, 0xFF} gives "[0A FF]" and an empty array gives "[]". A null array throws, because
        /// Length is read.
        /// </summary>
        protected static string ByteArrayToHex(byte[] arr) {
            StringBuilder result = new StringBuilder("[");
            for (int i = 0; i < arr.Length; i++) {
                if (i > 0) {
                    result.Append(' ');
                }
                result.Append(string.Format("{0:X2}", arr[i]));
            }
            result.Append(']');
            return result.ToString();
        }
    }

    public class ValidationNotEqualError : ValidationFailedError {

        protected object expected;
        protected object actual;

        /// <summary>
        /// Overload resolution picks this constructor when both arguments are statically byte[], so
        /// the arrays print as hex; the object overload would call ToString, which for an array
        /// gives only its type name.
        /// </summary>
        public ValidationNotEqualError(byte[] expected, byte[] actual, KaitaiStream io, string srcPath) : base("not equal, expected " + ByteArrayToHex(expected) + ", but got " + ByteArrayToHex(actual), io, srcPath) {
            this.expected = expected;
            this.actual = actual;
        }

        /// <summary>
        /// Both values are concatenated through ToString, and a null one leaves an empty spot in
        /// the message.
        /// </summary>
        public ValidationNotEqualError(object expected, object actual, KaitaiStream io, string srcPath) : base("not equal, expected " + expected + ", but got " + actual, io, srcPath) {
            this.expected = expected;
            this.actual = actual;
        }
    }

    public class ValidationLessThanError : ValidationFailedError {

        protected object min;
        protected object actual;

        /// <summary>
        /// Uses the same byte[]-versus-object split as the not-equal error, with min as the bound
        /// shown.
        /// </summary>
        public ValidationLessThanError(byte[] min, byte[] actual, KaitaiStream io, string srcPath) : base("not in range, min " + ByteArrayToHex(min) + ", but got " + ByteArrayToHex(actual), io, srcPath) {
            this.min = min;
            this.actual = actual;
        }

        public ValidationLessThanError(object min, object actual, KaitaiStream io, string srcPath) : base("not in range, min " + min + ", but got " + actual, io, srcPath) {
            this.min = min;
            this.actual = actual;
        }
    }

    public class ValidationGreaterThanError : ValidationFailedError {

        protected object max;
        protected object actual;

        public ValidationGreaterThanError(byte[] max, byte[] actual, KaitaiStream io, string srcPath) : base("not in range, max " + ByteArrayToHex(max) + ", but got " + ByteArrayToHex(actual), io, srcPath) {
            this.max = max;
            this.actual = actual;
        }

        public ValidationGreaterThanError(object max, object actual, KaitaiStream io, string srcPath) : base("not in range, max " + max + ", but got " + actual, io, srcPath) {
            this.max = max;
            this.actual = actual;
        }
    }

    public class ValidationNotAnyOfError : ValidationFailedError {

        protected object actual;

        /// <summary>
        /// Only the read value is kept; the list it failed to match does not appear in the message.
        /// </summary>
        public ValidationNotAnyOfError(object actual, KaitaiStream io, string srcPath) : base("not any of the list, got " + actual, io, srcPath) {
            this.actual = actual;
        }
    }

    public class ValidationExprError : ValidationFailedError {

        protected object actual;

        public ValidationExprError(object actual, KaitaiStream io, string srcPath) : base("not matching the expression, got " + actual, io, srcPath) {
            this.actual = actual;
        }
    }
}
