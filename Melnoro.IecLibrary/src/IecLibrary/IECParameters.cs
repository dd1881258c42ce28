/*
 * Keeps three address offsets that turn an information object address (ioa) into the address used
 * on the link: write addresses shift by WriteAddressOffset only when below WriteAddressOffsetEnd,
 * and read addresses always shift by ReadAddressOffset. The timing constants come in by
 * inheritance.
 */
namespace Melnoro.IecLibrary
{
    public class IECParameters : IECTimeoutParameters
    {
        private int _writeAddressOffset;
        private int _writeAddressOffsetEnd;
        private int _readAddressOffset;

        public IECParameters()
        {
        }

        /// <summary>
        /// Arguments come in write, read, write-end order, which differs from the order of the
        /// fields.
        /// </summary>
        public IECParameters(int writeAddressOffset, int readAddressOffset, int writeAddressOffsetEnd)
        {
            _writeAddressOffset = writeAddressOffset;
            _writeAddressOffsetEnd = writeAddressOffsetEnd;
            _readAddressOffset = readAddressOffset;
        }

        public IECParameters Clone()
        {
            return new IECParameters
            {
                _readAddressOffset = _readAddressOffset,
                _writeAddressOffset = _writeAddressOffset,
                _writeAddressOffsetEnd = _writeAddressOffsetEnd
            };
        }

        protected int GetRealWriteAddress(int ioa)
        {
            // With an offset of 1000 and an end of 500, ioa 10 becomes 1010 but ioa 600 stays 600;
            // an end of zero leaves every non-negative ioa unchanged.
            if (ioa < WriteAddressOffsetEnd)
                return ioa + WriteAddressOffset;
            return ioa;
        }

        protected int GetRealReadAddress(int ioa)
        {
            return ioa + ReadAddressOffset;
        }

        public int WriteAddressOffset
        {
            get { return _writeAddressOffset; }
            set { _writeAddressOffset = value; }
        }

        public int WriteAddressOffsetEnd
        {
            get { return _writeAddressOffsetEnd; }
            set { _writeAddressOffsetEnd = value; }
        }

        public int ReadAddressOffset
        {
            get { return _readAddressOffset; }
            set { _readAddressOffset = value; }
        }
    }
}
