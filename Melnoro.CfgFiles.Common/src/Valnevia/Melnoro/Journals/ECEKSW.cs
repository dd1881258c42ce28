/*
 * Parses binary journal records from a KaitaiStream: voltage unsymmetry results, U RMS event
 * records in two layouts, and several packed time formats. Every class reads all its fields inside
 * its constructor through _read, mostly as little-endian values. The order of the read calls is
 * therefore the record layout, and a stream that ends early makes the constructor throw. Composite
 * records build their nested structures on the same stream, passing themselves as parent and
 * handing their root along, so the stream position advances with every read. Stored Crc values are
 * only exposed and never compared here.
 */
namespace Valnevia.Melnoro.Journals {
    using System.Collections.Generic;
    using Kaitai;
    using global::Melnoro.CfgFiles.Common;
    
    
    /// <summary>
    /// Result of symmetry check - Симметричность напряжений.
    /// </summary>
    public class PkeUnSymmetry : KaitaiStruct {
        /// <summary>
        /// Opens the named file and parses one whole record from its start at once.
        /// </summary>
        public static PkeUnSymmetry FromFile(string fileName) {
            return new PkeUnSymmetry(new KaitaiStream(fileName));
        }
        
        /// <summary>
        /// Top-level entry point: a null root makes this record its own root. That root is then
        /// handed to PkeSymmCheck and on to its children.
        /// </summary>
        public PkeUnSymmetry(KaitaiStream p__io, KaitaiStruct p__parent = null, PkeUnSymmetry p__root = null) : 
                base(p__io) {
            this.m_parent = p__parent;
            this.m_root = p__root ?? this;
            this._read();
        }
        /// <summary>
        /// Layout: a 4-byte version, an 8-byte TimeSpec, three 4-byte durations, a 196-byte
        /// PkeSymmCheck and a 4-byte crc, 224 bytes in all. Ver is not checked before the rest is
        /// read.
        /// </summary>
        private void _read() {
            this._ver = this.m_io.ReadS4le();
            // Built from the stream alone, so this TimeSpec has no parent and is its own root
            // rather than pointing at this record.
            this._sheduleStartTime = new TimeSpec(this.m_io);
            this._setsDuration = this.m_io.ReadU4le();
            this._durationCalc = this.m_io.ReadU4le();
            this._durationMarked = this.m_io.ReadU4le();
            this._check = new PkeSymmCheck(this.m_io, this, this.m_root);
            // Read after the check block. Its value is returned through Crc whatever the data
            // before it holds.
            this._crc = this.m_io.ReadS4le();
        }
        
        /// <summary>
        /// DEPRICATED
        /// </summary>
        public class PkeSymmThr : KaitaiStruct {
            public static PkeSymmThr FromFile(string fileName) {
                return new PkeSymmThr(new KaitaiStream(fileName));
            }
            
            /// <summary>
            /// Unlike the top-level types, this keeps a null root as null. An instance made
            /// directly or through FromFile therefore reports a null M_Root.
            /// </summary>
            public PkeSymmThr(KaitaiStream p__io, PkeUnSymmetry.PkeSymmCheck p__parent = null, PkeUnSymmetry p__root = null) : 
                    base(p__io) {
                this.m_parent = p__parent;
                this.m_root = p__root;
                this._read();
            }
            /// <summary>
            /// Occupies 12 bytes: an 8-byte PkeSymmData followed by a signed 4-byte Duration.
            /// </summary>
            private void _read() {
                this._val = new PkeSymmData(this.m_io, this, this.m_root);
                this._duration = this.m_io.ReadS4le();
            }
            private PkeSymmData _val;
            private int _duration;
            private PkeUnSymmetry m_root;
            private PkeUnSymmetry.PkeSymmCheck m_parent;
            
            /// <summary>
            /// Значения и угол несимметрии для заданного времени
            /// </summary>
            public PkeSymmData Val {
                get { return _val; }
            }
            
            /// <summary>
            /// Время обнаружения - локальная временная метка
            /// </summary>
            public int Duration {
                get { return _duration; }
            }
            public PkeUnSymmetry M_Root {
                get { return m_root; }
            }
            public PkeUnSymmetry.PkeSymmCheck M_Parent {
                get { return m_parent; }
            }
        }
        
        /// <summary>
        /// DEPRICATED
        /// </summary>
        public class PkeSymmData : KaitaiStruct {
            public static PkeSymmData FromFile(string fileName) {
                return new PkeSymmData(new KaitaiStream(fileName));
            }
            
            /// <summary>
            /// Parent is typed KaitaiStruct because this block is read both inside PkeSymmCheck and
            /// inside PkeSymmThr. Root stays null when none is given.
            /// </summary>
            public PkeSymmData(KaitaiStream p__io, KaitaiStruct p__parent = null, PkeUnSymmetry p__root = null) : 
                    base(p__io) {
                this.m_parent = p__parent;
                this.m_root = p__root;
                this._read();
            }
            /// <summary>
            /// Exactly two little-endian 32-bit floats, 8 bytes, with no check of range or NaN.
            /// </summary>
            private void _read() {
                this._kX = this.m_io.ReadF4le();
                this._vX = this.m_io.ReadF4le();
            }
            private float _kX;
            private float _vX;
            private PkeUnSymmetry m_root;
            private KaitaiStruct m_parent;
            
            /// <summary>
            /// Коэффициент несимметрии по обратной составляющей
            /// </summary>
            public float KX {
                get { return _kX; }
            }
            
            /// <summary>
            /// Угол несимметрии по обратной составляющей
            /// </summary>
            public float VX {
                get { return _vX; }
            }
            public PkeUnSymmetry M_Root {
                get { return m_root; }
            }
            public KaitaiStruct M_Parent {
                get { return m_parent; }
            }
        }
        
        /// <summary>
        /// Формат блока данных о проверке симметричности
        /// </summary>
        public class PkeSymmCheck : KaitaiStruct {
            public static PkeSymmCheck FromFile(string fileName) {
                return new PkeSymmCheck(new KaitaiStream(fileName));
            }
            
            /// <summary>
            /// The containing PkeUnSymmetry passes itself as both parent and root. The array counts
            /// below are fixed and depend on no field in the stream.
            /// </summary>
            public PkeSymmCheck(KaitaiStream p__io, PkeUnSymmetry p__parent = null, PkeUnSymmetry p__root = null) : 
                    base(p__io) {
                this.m_parent = p__parent;
                this.m_root = p__root;
                this._read();
            }
            /// <summary>
            /// Reads 196 bytes in this exact order: 4 x 8 for Max, 4 x 4 for Max95, 4 x 4 for
            /// SetsThrDuration, 4 for SetsPeriod, 4 x 4 for SetsThrVal, 8 x 12 for Thr and 4 x 4
            /// for Duration.
            /// </summary>
            private void _read() {
                this._max = new List<PkeSymmData>();
                for (var i = 0; i < 4; i++) {
                    this._max.Add(new PkeSymmData(this.m_io, this, this.m_root));
                }
                this._max95 = new List<float>();
                for (var i = 0; i < 4; i++) {
                    this._max95.Add(this.m_io.ReadF4le());
                }
                this._setsThrDuration = new List<int>();
                for (var i = 0; i < 4; i++) {
                    this._setsThrDuration.Add(this.m_io.ReadS4le());
                }
                this._setsPeriod = this.m_io.ReadF4le();
                this._setsThrVal = new List<float>();
                for (var i = 0; i < 4; i++) {
                    this._setsThrVal.Add(this.m_io.ReadF4le());
                }
                this._thr = new List<PkeSymmThr>();
                // Eight entries here against four in every other array, so Thr alone takes 96
                // bytes.
                for (var i = 0; i < 8; i++) {
                    this._thr.Add(new PkeSymmThr(this.m_io, this, this.m_root));
                }
                // This second int array is read last, after Thr. It is stored separately from
                // SetsThrDuration even though both hold four signed ints.
                this._duration = new List<int>();
                for (var i = 0; i < 4; i++) {
                    this._duration.Add(this.m_io.ReadS4le());
                }
            }
            private List<PkeSymmData> _max;
            private List<float> _max95;
            private List<int> _setsThrDuration;
            private float _setsPeriod;
            private List<float> _setsThrVal;
            private List<PkeSymmThr> _thr;
            private List<int> _duration;
            private PkeUnSymmetry m_root;
            private PkeUnSymmetry m_parent;
            
            /// <summary>
            /// DEPRICATED Max Ko и угол несимметрии по прямой, обратной, нулевой составляющим
            /// </summary>
            public List<PkeSymmData> Max {
                // Returns the internal list itself, so a caller that edits it changes what every
                // later reader of this object sees. The other list properties behave the same way.
                get { return _max; }
            }
            
            /// <summary>
            /// Максимальные значения коэффициентов системы по р.95
            /// </summary>
            public List<float> Max95 {
                get { return _max95; }
            }
            
            /// <summary>
            /// Продолжительность нарушения в периодах для каждой фазы
            /// </summary>
            public List<int> SetsThrDuration {
                get { return _setsThrDuration; }
            }
            
            /// <summary>
            /// Интервал времени, через который были измерены уставки
            /// </summary>
            public float SetsPeriod {
                get { return _setsPeriod; }
            }
            
            /// <summary>
            /// Значение КО системы в момент нарушения
            /// </summary>
            public List<float> SetsThrVal {
                get { return _setsThrVal; }
            }
            
            /// <summary>
            /// DEPRICATED Ko и угол несимметрии прямой, обратной, нулевой составляющих в момент начала нарушения
            /// </summary>
            public List<PkeSymmThr> Thr {
                get { return _thr; }
            }
            
            /// <summary>
            /// DEPRICATED Продолжительность нарушения в периодах для каждой фазы
            /// </summary>
            public List<int> Duration {
                get { return _duration; }
            }
            public PkeUnSymmetry M_Root {
                get { return m_root; }
            }
            public PkeUnSymmetry M_Parent {
                get { return m_parent; }
            }
        }
        /// <summary>
        /// Each field is set once during construction and exposed only through the getters below.
        /// </summary>
        private int _ver;
        private TimeSpec _sheduleStartTime;
        private uint _setsDuration;
        private uint _durationCalc;
        private uint _durationMarked;
        private PkeSymmCheck _check;
        private int _crc;
        private PkeUnSymmetry m_root;
        private KaitaiStruct m_parent;
        
        /// <summary>
        /// Версия формата файла, сейчас = 1
        /// </summary>
        public int Ver {
            get { return _ver; }
        }
        
        /// <summary>
        /// Время начала расчёта
        /// </summary>
        public TimeSpec SheduleStartTime {
            get { return _sheduleStartTime; }
        }
        
        /// <summary>
        /// Продолжительность периода измерения уставок
        /// </summary>
        public uint SetsDuration {
            get { return _setsDuration; }
        }
        
        /// <summary>
        /// Полная продолжительность расчёта в мсек
        /// </summary>
        public uint DurationCalc {
            get { return _durationCalc; }
        }
        
        /// <summary>
        /// Полное протяжение интервала квадратной разметки в мсек
        /// </summary>
        public uint DurationMarked {
            get { return _durationMarked; }
        }
        
        /// <summary>
        /// Результаты проверки
        /// </summary>
        public PkeSymmCheck Check {
            get { return _check; }
        }
        
        /// <summary>
        /// Для проверки цельности файла, сравнивается с checksum32
        /// </summary>
        public int Crc {
            get { return _crc; }
        }
        /// <summary>
        /// Equals this object when it was parsed as the top-level record.
        /// </summary>
        public PkeUnSymmetry M_Root {
            get { return m_root; }
        }
        public KaitaiStruct M_Parent {
            get { return m_parent; }
        }
    }
    
    /// <summary>
    /// Формат файлов ПКЭ U.
    /// </summary>
    public class PkeURms : KaitaiStruct {
        public static PkeURms FromFile(string fileName) {
            return new PkeURms(new KaitaiStream(fileName));
        }
        
        /// <summary>
        /// A null root makes the record its own root. The chosen body receives this record as both
        /// parent and root.
        /// </summary>
        public PkeURms(KaitaiStream p__io, KaitaiStruct p__parent = null, PkeURms p__root = null) : 
                base(p__io) {
            this.m_parent = p__parent;
            this.m_root = p__root ?? this;
            this._read();
        }
        /// <summary>
        /// Peeks at the first 4 bytes to pick the body layout, then rewinds so the body reads its
        /// own copy of the version. For a version-1 record, Ver here and RmsV1.Ver return the same
        /// value.
        /// </summary>
        private void _read() {
            // This is the position of the version field within the stream. It is not necessarily 0
            // when the record sits inside a larger stream.
            long _pos = this.m_io.Pos;
            this._ver = this.m_io.ReadS4le();
            this.m_io.Seek(_pos);
            var on = this.Ver;
            // Only versions 1 and 2 are recognised. Any other value leaves Body, RmsV1 and RmsV2
            // null and the stream back at the version field, with nothing beyond it consumed.
            if (on == 1) {
                this._body = new PkeURmsV1(this.m_io, this, this.m_root);
            }
            else if (on == 2) {
                this._body = new PkeURmsV2(this.m_io, this, this.m_root);
            }
        }
        
        /// <summary>
        /// Формат ПКЭ U RMS (результат разметки множественного проваля). V2023.
        /// </summary>
        public class PkeURmsV1 : KaitaiStruct {
            public static PkeURmsV1 FromFile(string fileName) {
                return new PkeURmsV1(new KaitaiStream(fileName));
            }
            
            public PkeURmsV1(KaitaiStream p__io, PkeURms p__parent = null, PkeURms p__root = null) : 
                    base(p__io) {
                this.m_parent = p__parent;
                this.m_root = p__root;
                this._read();
            }
            /// <summary>
            /// The version 1 layout is 28 bytes: version, float nominal, an 8-byte TimeSpec, four
            /// single bytes, a float value and crc.
            /// </summary>
            private void _read() {
                this._ver = this.m_io.ReadS4le();
                this._nominal = this.m_io.ReadF4le();
                this._fixTime = new TimeSpec(this.m_io);
                // The four one-byte fields are stored raw. Their codes and bit flags are left to
                // callers to decode.
                this._typeRec = this.m_io.ReadU1();
                this._typeEvent = this.m_io.ReadU1();
                this._phase = this.m_io.ReadU1();
                this._res = this.m_io.ReadU1();
                this._val = this.m_io.ReadF4le();
                this._crc = this.m_io.ReadS4le();
            }
            private int _ver;
            private float _nominal;
            private TimeSpec _fixTime;
            private byte _typeRec;
            private byte _typeEvent;
            private byte _phase;
            private byte _res;
            private float _val;
            private int _crc;
            private PkeURms m_root;
            private PkeURms m_parent;
            
            /// <summary>
            /// Версия формата файла, сейчас = 1
            /// </summary>
            public int Ver {
                get { return _ver; }
            }
            
            /// <summary>
            /// Номинальное напряжение, В
            /// </summary>
            public float Nominal {
                get { return _nominal; }
            }
            
            /// <summary>
            /// Время начала события (ноль для провалов)
            /// </summary>
            public TimeSpec FixTime {
                get { return _fixTime; }
            }
            
            /// <summary>
            /// Тип записи: 0 - провал или прерывание; 1 - перенапряжение; 2 - отсутствие напряжения; 3 - нарушение формы кривой
            /// </summary>
            public byte TypeRec {
                get { return _typeRec; }
            }
            
            /// <summary>
            /// Тип события (зависит от значения поля типа записи): 0 - норма; 1 - нарушение; 2 – 1-е нарушение (первичный провал); 3 - вторичный провал; 4 – длительный вторичный провал; 5 – отсутствие напряжения; 6 – провал из-за перерыва питания; 7 - начало кривой; 8 - конец кривой;
            /// </summary>
            public byte TypeEvent {
                get { return _typeEvent; }
            }
            
            /// <summary>
            /// Фаза, по которой произошло событие: 1 – фаза A; 2 – фаза B; 3 – фаза C (или фаза N для ПКЭ IN)
            /// </summary>
            public byte Phase {
                get { return _phase; }
            }
            
            /// <summary>
            /// DEPRICATED Бит 7: 1 - недоступно значение параметра; Бит 6: 1 - однородный набор; Бит 5: 1 - до начала записи остаточные уставки &lt; 85%; Бит 4: 1  - ввод конфигурации; Биты 0-3: количество отметок в периоде нарушения, но не больше 15
            /// </summary>
            public byte Res {
                get { return _res; }
            }
            
            /// <summary>
            ///  Остаточное напряжение в процентах от номинального: 0 – недоступно значение параметра; в противном случае значение = 100 + остаточное напряжение в процентах
            /// </summary>
            public float Val {
                get { return _val; }
            }
            
            /// <summary>
            /// Для проверки цельности файла, сравнивается с checksum32
            /// </summary>
            public int Crc {
                get { return _crc; }
            }
            public PkeURms M_Root {
                get { return m_root; }
            }
            public PkeURms M_Parent {
                get { return m_parent; }
            }
        }
        
        /// <summary>
        /// DEPRICATED
        /// </summary>
        public class PkeURmsV2 : KaitaiStruct {
            public static PkeURmsV2 FromFile(string fileName) {
                return new PkeURmsV2(new KaitaiStream(fileName));
            }
            
            public PkeURmsV2(KaitaiStream p__io, PkeURms p__parent = null, PkeURms p__root = null) : 
                    base(p__io) {
                this.m_parent = p__parent;
                this.m_root = p__root;
                this._read();
            }
            /// <summary>
            /// The version 2 layout is 24 bytes: version, two 8-byte TimeSpec values and crc.
            /// </summary>
            private void _read() {
                this._ver = this.m_io.ReadS4le();
                // OffTime is read before OnTime. Both are built without parent or root, so each is
                // its own root.
                this._offTime = new TimeSpec(this.m_io);
                this._onTime = new TimeSpec(this.m_io);
                this._crc = this.m_io.ReadS4le();
            }
            private int _ver;
            private TimeSpec _offTime;
            private TimeSpec _onTime;
            private int _crc;
            private PkeURms m_root;
            private PkeURms m_parent;
            
            /// <summary>
            /// Версия формата файла, сейчас = 2
            /// </summary>
            public int Ver {
                get { return _ver; }
            }
            
            /// <summary>
            /// Время записи отключенного состояния
            /// </summary>
            public TimeSpec OffTime {
                get { return _offTime; }
            }
            
            /// <summary>
            /// Время записи включенного состояния
            /// </summary>
            public TimeSpec OnTime {
                get { return _onTime; }
            }
            
            /// <summary>
            /// Для проверки цельности файла, сравнивается с checksum32
            /// </summary>
            public int Crc {
                get { return _crc; }
            }
            public PkeURms M_Root {
                get { return m_root; }
            }
            public PkeURms M_Parent {
                get { return m_parent; }
            }
        }
        private int _ver;
        private KaitaiStruct _body;
        private PkeURms m_root;
        private KaitaiStruct m_parent;
        
        /// <summary>
        /// V1
        /// </summary>
        public PkeURmsV1 RmsV1 {
            // The as cast yields null unless the version field was 1. RmsV2 likewise yields null
            // unless it was 2, so at most one of the two is non-null.
            get { return this._body as PkeURmsV1; }
        }
        
        /// <summary>
        /// DEPRICATED
        /// </summary>
        public PkeURmsV2 RmsV2 {
            get { return this._body as PkeURmsV2; }
        }
        
        /// <summary>
        /// Версия формата файла: 1 или 2
        /// </summary>
        public int Ver {
            get { return _ver; }
        }
        
        /// <summary>
        /// Body
        /// </summary>
        public KaitaiStruct Body {
            // Typed as the base struct. Callers who need fields use RmsV1 or RmsV2, or cast after
            // checking Ver.
            get { return _body; }
        }
        public PkeURms M_Root {
            get { return m_root; }
        }
        public KaitaiStruct M_Parent {
            get { return m_parent; }
        }
    }
    
    /// <summary>
    /// Текущая дата/время для ДПР
    /// </summary>
    public class Time4b : KaitaiStruct {
        public static Time4b FromFile(string fileName) {
            return new Time4b(new KaitaiStream(fileName));
        }
        
        public Time4b(KaitaiStream p__io, KaitaiStruct p__parent = null, Time4b p__root = null) : 
                base(p__io) {
            this.m_parent = p__parent;
            this.m_root = p__root ?? this;
            this._read();
        }
        /// <summary>
        /// Unpacks one 32-bit little-endian word into six fields, starting from its lowest bits: 6
        /// bits of seconds, 6 of minutes, 5 of hour, 5 of day, 4 of month and 6 of year. For
        /// example, a word whose low six bits are 011110 gives Seconds = 30. Values are raw with no
        /// range checks, so Mounth can read 0 or 13 to 15 and Year is limited to 0 to 63.
        /// </summary>
        private void _read() {
            this._seconds = this.m_io.ReadBitsIntLe(6);
            this._minutes = this.m_io.ReadBitsIntLe(6);
            this._hour = this.m_io.ReadBitsIntLe(5);
            this._day = this.m_io.ReadBitsIntLe(5);
            this._mounth = this.m_io.ReadBitsIntLe(4);
            this._year = this.m_io.ReadBitsIntLe(6);
        }
        /// <summary>
        /// Held as ulong because the bit reader returns that type, although no field here exceeds 6
        /// bits.
        /// </summary>
        private ulong _seconds;
        private ulong _minutes;
        private ulong _hour;
        private ulong _day;
        private ulong _mounth;
        private ulong _year;
        private Time4b m_root;
        private KaitaiStruct m_parent;
        public ulong Seconds {
            get { return _seconds; }
        }
        public ulong Minutes {
            get { return _minutes; }
        }
        public ulong Hour {
            get { return _hour; }
        }
        public ulong Day {
            get { return _day; }
        }
        public ulong Mounth {
            get { return _mounth; }
        }
        public ulong Year {
            get { return _year; }
        }
        public Time4b M_Root {
            get { return m_root; }
        }
        public KaitaiStruct M_Parent {
            get { return m_parent; }
        }
    }
    
    /// <summary>
    /// Текущая дата/время для USPD
    /// </summary>
    public class Time4ms : KaitaiStruct {
        public static Time4ms FromFile(string fileName) {
            return new Time4ms(new KaitaiStream(fileName));
        }
        
        public Time4ms(KaitaiStream p__io, KaitaiStruct p__parent = null, Time4ms p__root = null) : 
                base(p__io) {
            this.m_parent = p__parent;
            this.m_root = p__root ?? this;
            this._read();
        }
        /// <summary>
        /// Reads 8 bytes: a 4-byte unsigned Ut, a 2-byte Ms, then two bytes of single-bit and small
        /// fields.
        /// </summary>
        private void _read() {
            this._ut = this.m_io.ReadU4le();
            this._ms = this.m_io.ReadU2le();
            // Bit order here is most significant first, unlike Time4b and TimeMs. Su is the top
            // bit of the byte after Ms, followed by Dev, IsLocal, SelfTz and the 4-bit TzValue,
            // which together fill that byte. The next byte holds Iv, TzNegative and the 6 bits of
            // Res.
            this._su = this.m_io.ReadBitsIntBe(1) != 0;
            this._dev = this.m_io.ReadBitsIntBe(1) != 0;
            this._isLocal = this.m_io.ReadBitsIntBe(1) != 0;
            this._selfTz = this.m_io.ReadBitsIntBe(1) != 0;
            // TzValue is an unsigned 4-bit value from 0 to 15. TzNegative is a separate flag read
            // two bits later, and nothing in this class combines the two.
            this._tzValue = this.m_io.ReadBitsIntBe(4);
            this._iv = this.m_io.ReadBitsIntBe(1) != 0;
            this._tzNegative = this.m_io.ReadBitsIntBe(1) != 0;
            this._res = this.m_io.ReadBitsIntBe(6);
        }
        private uint _ut;
        private ushort _ms;
        private bool _su;
        private bool _dev;
        private bool _isLocal;
        private bool _selfTz;
        private ulong _tzValue;
        private bool _iv;
        private bool _tzNegative;
        private ulong _res;
        private Time4ms m_root;
        private KaitaiStruct m_parent;
        public uint Ut {
            get { return _ut; }
        }
        public ushort Ms {
            get { return _ms; }
        }
        public bool Su {
            get { return _su; }
        }
        public bool Dev {
            get { return _dev; }
        }
        public bool IsLocal {
            get { return _isLocal; }
        }
        public bool SelfTz {
            get { return _selfTz; }
        }
        public ulong TzValue {
            get { return _tzValue; }
        }
        public bool Iv {
            get { return _iv; }
        }
        public bool TzNegative {
            get { return _tzNegative; }
        }
        public ulong Res {
            get { return _res; }
        }
        public Time4ms M_Root {
            get { return m_root; }
        }
        public KaitaiStruct M_Parent {
            get { return m_parent; }
        }
    }
    
    /// <summary>
    /// Значение времени в КС
    /// </summary>
    public class TimeMs : KaitaiStruct {
        public static TimeMs FromFile(string fileName) {
            return new TimeMs(new KaitaiStream(fileName));
        }
        
        public TimeMs(KaitaiStream p__io, KaitaiStruct p__parent = null, TimeMs p__root = null) : 
                base(p__io) {
            this.m_parent = p__parent;
            this.m_root = p__root ?? this;
            this._read();
        }
        /// <summary>
        /// Reads 16 bits least significant first, two bytes in all: 10 bits of Msec (0 to 1023,
        /// unchecked), 1 bit of Su and 5 bits of UtcBias (0 to 31).
        /// </summary>
        private void _read() {
            this._msec = this.m_io.ReadBitsIntLe(10);
            this._su = this.m_io.ReadBitsIntLe(1) != 0;
            this._utcBias = this.m_io.ReadBitsIntLe(5);
        }
        private ulong _msec;
        private bool _su;
        private ulong _utcBias;
        private TimeMs m_root;
        private KaitaiStruct m_parent;
        public ulong Msec {
            get { return _msec; }
        }
        public bool Su {
            get { return _su; }
        }
        public ulong UtcBias {
            get { return _utcBias; }
        }
        public TimeMs M_Root {
            get { return m_root; }
        }
        public KaitaiStruct M_Parent {
            get { return m_parent; }
        }
    }
    
    /// <summary>
    /// Формат timespec, как в АУС, источник https://linux.die.net/man/3/clock_settime 
    /// </summary>
    public class TimeSpec : KaitaiStruct {
        public static TimeSpec FromFile(string fileName) {
            return new TimeSpec(new KaitaiStream(fileName));
        }
        
        /// <summary>
        /// Made standalone or without a root, the TimeSpec becomes its own root. The records above
        /// build it this way.
        /// </summary>
        public TimeSpec(KaitaiStream p__io, KaitaiStruct p__parent = null, TimeSpec p__root = null) : 
                base(p__io) {
            this.m_parent = p__parent;
            this.m_root = p__root ?? this;
            this._read();
        }
        /// <summary>
        /// Eight bytes: unsigned 32-bit seconds followed by signed 32-bit nanoseconds, both
        /// little-endian.
        /// </summary>
        private void _read() {
            this._tvSec = this.m_io.ReadU4le();
            this._tvNsec = this.m_io.ReadS4le();
        }
        private uint _tvSec;
        private int _tvNsec;
        private TimeSpec m_root;
        private KaitaiStruct m_parent;

        /// <summary>
        /// Formats the seconds through ExtensionsTime.FromUnixTime and appends milliseconds taken
        /// from the nanoseconds by integer division. TvNsec = 123456789 gives 123 and the suffix
        /// ".123". TvNsec = 5000000 gives ".005".
        /// </summary>
        public override string ToString() {
            return ExtensionsTime.FromUnixTime(_tvSec).ToString() + "." + (_tvNsec / 1000000).ToString("000");
        }

        public uint TvSec {
            get { return _tvSec; }
        }
        public int TvNsec {
            get { return _tvNsec; }
        }
        public TimeSpec M_Root {
            get { return m_root; }
        }
        public KaitaiStruct M_Parent {
            get { return m_parent; }
        }
    }
}
