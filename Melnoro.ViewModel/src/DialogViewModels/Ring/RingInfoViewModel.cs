/*
 * Holds the state of one ring device and turns raw values into display text. It shows master or
 * slave, a product name from the MAC prefix, whether the ring is closed or broken, TX/RX marks for
 * each port, and a formatted time stamp. Each setter stores its field and raises change
 * notifications for itself and for every text property derived from it. This keeps the bound text
 * in step whatever order the raw values are set in.
 */
using System;
using System.Globalization;
using GalaSoft.MvvmLight;

namespace Melnoro.ViewModel.DialogViewModels.Ring
{
    public class RingInfoViewModel : ViewModelBase
    {
        #region private const

        private const string MainType = "Главный";
        private const string SlaveType = "Ведомый";
        private const string InitialPartMacAddressFrom_KPRMA_MV = "00:1A:B6";
        private const string InitialPartMacAddressFromKPR = "00:30:6C";
        private const string ProductName_KPRMA_MV = "КПР-01МА/МВ-01";
        private const string ProductName_KPR = "КПР-01М";
        private const string Closed = "Замкнуто";
        private const string Break = "Разрыв";
        private const string DateTimeFormat = "d/M/y H:m:s.fff";
        private const string SignOfTimeOpen = "[";
        private const string SignOfTimeClose = "]";
        private const string SignOfTimeUTC = "u";
        private const string SignOfTimeSummer = "s";
        private const string EthPlus = "+";
        private const string EthMinus = "-";
        private const string EthTemplateTXRX = "{0}, TX{1}, RX{2}";

        #endregion

        #region private fields

        private bool _isMaster;
        private bool _isLastRingVersion;
        private bool _isConnectedEth1Eth2;
        private bool _isUTC;
        private bool _isSummer;
        private bool _eth1TX;
        private bool _eth1RX;
        private bool _eth2TX;
        private bool _eth2RX;
        private DateTime _dateTime;

        private string _ip;
        private string _mac;
        private string _eth1;
        private string _eth2;
        private string _verRing;

        #endregion

        public RingInfoViewModel()
        {
        }

        public bool IsMaster
        {
            get { return _isMaster; }

            set
            {
                // Type is computed from _isMaster, so it is re-raised with every IsMaster change.
                _isMaster = value;
                RaisePropertyChanged(() => IsMaster);
                RaisePropertyChanged(() => Type);
            }
        }

        public bool IsLastRingVersion
        {
            get { return _isLastRingVersion; }

            set
            {
                _isLastRingVersion = value;
                RaisePropertyChanged(() => IsLastRingVersion);
            }
        }

        public string Type
        {
            get { return _isMaster ? MainType : SlaveType; }
        }

        public string IP
        {
            get { return _ip; }

            set
            {
                _ip = value;
                RaisePropertyChanged(() => IP);
            }
        }

        public string MAC
        {
            get { return _mac; }

            set
            {
                // ProductName depends on the MAC prefix, so it is re-raised along with MAC.
                _mac = value;
                RaisePropertyChanged(() => MAC);
                RaisePropertyChanged(() => ProductName);
            }
        }

        public string ProductName
        {
            get
            {
                // Compares the start of the MAC string with two fixed prefixes. For example,
                // "00:1A:B6:01:02:03" gives ProductName_KPRMA_MV, "00:30:6C:..." gives
                // ProductName_KPR, and anything else, such as a lowercase "00:1a:b6", gives an
                // empty name. MAC must be set before this is read, because StartsWith is called on
                // _mac directly.
                return
                    _mac.StartsWith(InitialPartMacAddressFrom_KPRMA_MV)
                        ? ProductName_KPRMA_MV
                        : _mac.StartsWith(InitialPartMacAddressFromKPR)
                            ? ProductName_KPR
                            : String.Empty;
            }
        }

        public bool IsConnectedEth1Eth2
        {
            get { return _isConnectedEth1Eth2; }

            set
            {
                // Eth1Eth2ConnectionState is derived from this flag: true gives the Closed text
                // and false gives Break.
                _isConnectedEth1Eth2 = value;
                RaisePropertyChanged(() => IsConnectedEth1Eth2);
                RaisePropertyChanged(() => Eth1Eth2ConnectionState);
            }
        }

        public string Eth1Eth2ConnectionState
        {
            get { return _isConnectedEth1Eth2 ? Closed : Break; }
        }

        public string Eth1
        {
            get { return _eth1; }

            set
            {
                // Eth1TXRXText combines Eth1, Eth1TX and Eth1RX, so each of those three setters
                // re-raises it.
                _eth1 = value;
                RaisePropertyChanged(() => Eth1);
                RaisePropertyChanged(() => Eth1TXRXText);
            }
        }

        public bool Eth1TX
        {
            get { return _eth1TX; }

            set
            {
                _eth1TX = value;
                RaisePropertyChanged(() => Eth1TX);
                RaisePropertyChanged(() => Eth1TXRXText);
            }
        }

        public bool Eth1RX
        {
            get { return _eth1RX; }

            set
            {
                _eth1RX = value;
                RaisePropertyChanged(() => Eth1RX);
                RaisePropertyChanged(() => Eth1TXRXText);
            }
        }

        public string Eth1TXRXText
        {
            // Example: Eth1 "100" with TX true and RX false gives "100, TX+, RX-". A null Eth1
            // leaves the first field empty.
            get { return String.Format(EthTemplateTXRX, Eth1, Eth1TX ? EthPlus : EthMinus, Eth1RX ? EthPlus : EthMinus); }
        }

        public string Eth2
        {
            get { return _eth2; }

            set
            {
                _eth2 = value;
                RaisePropertyChanged(() => Eth2);
                RaisePropertyChanged(() => Eth2TXRXText);
            }
        }

        public bool Eth2TX
        {
            get { return _eth2TX; }

            set
            {
                _eth2TX = value;
                RaisePropertyChanged(() => Eth2TX);
                RaisePropertyChanged(() => Eth2TXRXText);
            }
        }

        public bool Eth2RX
        {
            get { return _eth2RX; }

            set
            {
                _eth2RX = value;
                RaisePropertyChanged(() => Eth2RX);
                RaisePropertyChanged(() => Eth2TXRXText);
            }
        }

        public string Eth2TXRXText
        {
            // Same format as Eth1TXRXText, applied to the second port's fields.
            get { return String.Format(EthTemplateTXRX, Eth2, Eth2TX ? EthPlus : EthMinus, Eth2RX ? EthPlus : EthMinus); }
        }

        public string VerRing
        {
            get { return _verRing; }

            set
            {
                _verRing = value;
                RaisePropertyChanged(() => VerRing);
            }
        }

        public DateTime DateTime
        {
            get { return _dateTime; }

            set
            {
                _dateTime = value;
                RaisePropertyChanged(() => DateTime);
            }
        }

        public bool IsUTC
        {
            get { return _isUTC; }

            set
            {
                // The IsUTC and IsSummer setters re-raise DateTimeText, which ends with the
                // SignTime suffix.
                _isUTC = value;
                RaisePropertyChanged(() => IsUTC);
                RaisePropertyChanged(() => DateTimeText);
            }
        }

        public bool IsSummer
        {
            get { return _isSummer; }

            set
            {
                _isSummer = value;
                RaisePropertyChanged(() => IsSummer);
                RaisePropertyChanged(() => DateTimeText);
            }
        }

        public string SignTime()
        {
            // Only the summer flag produces a suffix. With _isSummer false the result is empty;
            // otherwise it is "[s]". The UTC flag is not read here.
            if (!_isSummer)
                return string.Empty;

            var result = SignOfTimeOpen;
            if (_isSummer) result += SignOfTimeSummer;
            result += SignOfTimeClose;

            return result;
        }

        /// <summary>
        /// The SignTime suffix is appended, so in summer time the example becomes "5/3/21
        /// 14:7:9.045[s]".
        /// </summary>
        public string DateTimeText
        {
            // The "fr-fr" culture fixes the date separator to "/", independent of the user's
            // locale. The pattern uses single-digit fields and a 24-hour clock, for
            // example 5 March 2021 14:07:09.045 gives "5/3/21 14:7:9.045".
            get { return _dateTime.ToString(DateTimeFormat, new CultureInfo("fr-fr")) + SignTime(); }
        }
    }
}
