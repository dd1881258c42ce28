namespace Grid.Measures
{
    /// <summary>
    /// Предоставляет методы расширения для преобразования
    /// между типами, используемыми в Grid 8/9-й и более поздних версиях, и типами,
    /// используемыми в Grid 7-й и более ранних версиях.
    /// </summary>
    public static class MeasuresExtentions
    {
        /// <summary>
        /// Возвращает идентификатор типа измерения, используемый в Grid 7-й и более ранних версиях,
        /// соответствующий типу измерения <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Тип измерения в Grid 8/9-й и более поздних версиях.</param>
        /// <returns>Идентификатор типа измерения, используемый в Grid 7-й и более ранних версиях,
        /// соответствующий типу измерения <paramref name="type"/>.</returns>
        /// <exception cref="System.ArgumentException">Неизвестный тип измерения,
        /// переданный в аргументе <paramref name="type"/>.</exception>
        public static int ToOldTypeId(this Type type)
        {
            // Only the four whole-line energy directions have a legacy id; every other type, None
            // included, falls to the default branch and throws, so callers must filter types
            // before converting.
            switch (type)
            {
                // These four numbers are the identifiers the older versions use; renumbering one
                // changes which measurement kind legacy data is read as.
                case Type.PEEnergy: return 1;
                case Type.PIEnergy: return 2;
                case Type.QEEnergy: return 3;
                case Type.QIEnergy: return 4;
                default: throw new System.ArgumentException(
                    string.Format("Не поддерживаемый тип измерения {0}", type), "type");
            }
        }

        /// <summary>
        /// Возвращает человекопонятное наименование типа измерения, используемое в Grid 7-й и более ранних версиях,
        /// соответствующее типу измерения <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Тип измерения в Grid 8/9-й и более поздних версиях.</param>
        /// <returns>Человекопонятное наименование типа измерения, используемое в Grid 7-й и более ранних версиях,
        /// соответствующее типу измерения <paramref name="type"/>.</returns>
        /// <exception cref="System.ArgumentException">Неизвестный тип измерения,
        /// переданный в аргументе <paramref name="type"/>.</exception>
        public static string ToOldTypeName(this Type type)
        {
            // Covers exactly the same four types as ToOldTypeId, so a type with a legacy id also
            // has a legacy name; extend both switches together.
            switch (type)
            {
                // The legacy names are returned as fixed Russian text, so any comparison with
                // stored names has to use the same spelling.
                case Type.PEEnergy: return "Активная прямая";
                case Type.PIEnergy: return "Активная обратная";
                case Type.QEEnergy: return "Реактивная прямая";
                case Type.QIEnergy: return "Реактивная обратная";
                default: throw new System.ArgumentException(
                    string.Format("Не поддерживаемый тип измерения {0}", type), "type");
            }
        }

        /// <summary>
        /// Возвращает краткое человекопонятное наименование типа измерения,
        /// соответствующее типу измерения <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Тип измерения в Grid 8/9-й и более поздних версиях.</param>
        /// <returns>Человекопонятное наименование типа измерения
        /// соответствующее типу измерения <paramref name="type"/>.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Неизвестный тип измерения,
        /// переданный в аргументе <paramref name="type"/>.</exception>
        public static string ShortName(this Type type)
        {
            // Every member of Type needs a case here: an unlisted member compiles but throws
            // ArgumentOutOfRangeException at run time, so adding a member to the enum means adding
            // a caption as well.
            switch (type)
            {
                // None yields an empty string instead of throwing, so an unset type can be shown
                // without a guard.
                case Type.None:
                    return string.Empty;
                // Captions follow one pattern: quantity and direction first, then ", ф. " and the
                // phase, then ", Т" and the tariff number; for example PEbEnergy2 gives "A+, ф. B,
                // Т2".
                case Type.PEEnergy: return "A+";
                case Type.PIEnergy: return "A-";
                case Type.QEEnergy: return "R+";
                case Type.QIEnergy: return "R-";
                case Type.PEaEnergy: return "A+, ф. A";
                case Type.PIaEnergy: return "A-, ф. A";
                case Type.QEaEnergy: return "R+, ф. A";
                case Type.QIaEnergy: return "R-, ф. A";
                case Type.PEbEnergy: return "A+, ф. B";
                case Type.PIbEnergy: return "A-, ф. B";
                case Type.QEbEnergy: return "R+, ф. B";
                case Type.QIbEnergy: return "R-, ф. B";
                case Type.PEcEnergy: return "A+, ф. C";
                case Type.PIcEnergy: return "A-, ф. C";
                case Type.QEcEnergy: return "R+, ф. C";
                case Type.QIcEnergy: return "R-, ф. C";
                // P and Q without a sign are the undirected power types; the signed P+ and P-
                // captions further down belong to separate members.
                case Type.PPower: return "P";
                case Type.PaPower: return "Pa";
                case Type.PbPower: return "Pb";
                case Type.PcPower: return "Pc";
                case Type.QPower: return "Q";
                case Type.QaPower: return "Qa";
                case Type.QbPower: return "Qb";
                case Type.QcPower: return "Qc";
                case Type.PEEnergy1: return "A+, Т1";
                case Type.PIEnergy1: return "A-, Т1";
                case Type.QEEnergy1: return "R+, Т1";
                case Type.QIEnergy1: return "R-, Т1";
                case Type.PEnergy1: return "A, Т1";
                case Type.SEnergy1: return "S, Т1";
                case Type.PEaEnergy1: return "A+, ф. A, Т1";
                case Type.PIaEnergy1: return "A-, ф. A, Т1";
                case Type.QEaEnergy1: return "R+, ф. A, Т1";
                case Type.QIaEnergy1: return "R-, ф. A, Т1";
                case Type.PEbEnergy1: return "A+, ф. B, Т1";
                case Type.PIbEnergy1: return "A-, ф. B, Т1";
                case Type.QEbEnergy1: return "R+, ф. B, Т1";
                case Type.QIbEnergy1: return "R-, ф. B, Т1";
                case Type.PEcEnergy1: return "A+, ф. C, Т1";
                case Type.PIcEnergy1: return "A-, ф. C, Т1";
                case Type.QEcEnergy1: return "R+, ф. C, Т1";
                case Type.QIcEnergy1: return "R-, ф. C, Т1";
                case Type.PEEnergy2: return "A+, Т2";
                case Type.PIEnergy2: return "A-, Т2";
                case Type.QEEnergy2: return "R+, Т2";
                case Type.QIEnergy2: return "R-, Т2";
                case Type.PEnergy2: return "A, Т2";
                case Type.SEnergy2: return "S, Т2";
                case Type.PEaEnergy2: return "A+, ф. A, Т2";
                case Type.PIaEnergy2: return "A-, ф. A, Т2";
                case Type.QEaEnergy2: return "R+, ф. A, Т2";
                case Type.QIaEnergy2: return "R-, ф. A, Т2";
                case Type.PEbEnergy2: return "A+, ф. B, Т2";
                case Type.PIbEnergy2: return "A-, ф. B, Т2";
                case Type.QEbEnergy2: return "R+, ф. B, Т2";
                case Type.QIbEnergy2: return "R-, ф. B, Т2";
                case Type.PEcEnergy2: return "A+, ф. C, Т2";
                case Type.PIcEnergy2: return "A-, ф. C, Т2";
                case Type.QEcEnergy2: return "R+, ф. C, Т2";
                case Type.QIcEnergy2: return "R-, ф. C, Т2";
                case Type.PEEnergy3: return "A+, Т3";
                case Type.PIEnergy3: return "A-, Т3";
                case Type.QEEnergy3: return "R+, Т3";
                case Type.QIEnergy3: return "R-, Т3";
                case Type.PEnergy3: return "A, Т3";
                case Type.SEnergy3: return "S, Т3";
                case Type.PEaEnergy3: return "A+, ф. A, Т3";
                case Type.PIaEnergy3: return "A-, ф. A, Т3";
                case Type.QEaEnergy3: return "R+, ф. A, Т3";
                case Type.QIaEnergy3: return "R-, ф. A, Т3";
                case Type.PEbEnergy3: return "A+, ф. B, Т3";
                case Type.PIbEnergy3: return "A-, ф. B, Т3";
                case Type.QEbEnergy3: return "R+, ф. B, Т3";
                case Type.QIbEnergy3: return "R-, ф. B, Т3";
                case Type.PEcEnergy3: return "A+, ф. C, Т3";
                case Type.PIcEnergy3: return "A-, ф. C, Т3";
                case Type.QEcEnergy3: return "R+, ф. C, Т3";
                case Type.QIcEnergy3: return "R-, ф. C, Т3";
                case Type.PEEnergy4: return "A+, Т4";
                case Type.PIEnergy4: return "A-, Т4";
                case Type.QEEnergy4: return "R+, Т4";
                case Type.QIEnergy4: return "R-, Т4";
                case Type.PEnergy4: return "A, Т4";
                case Type.SEnergy4: return "S, Т4";
                case Type.PEaEnergy4: return "A+, ф. A, Т4";
                case Type.PIaEnergy4: return "A-, ф. A, Т4";
                case Type.QEaEnergy4: return "R+, ф. A, Т4";
                case Type.QIaEnergy4: return "R-, ф. A, Т4";
                case Type.PEbEnergy4: return "A+, ф. B, Т4";
                case Type.PIbEnergy4: return "A-, ф. B, Т4";
                case Type.QEbEnergy4: return "R+, ф. B, Т4";
                case Type.QIbEnergy4: return "R-, ф. B, Т4";
                case Type.PEcEnergy4: return "A+, ф. C, Т4";
                case Type.PIcEnergy4: return "A-, ф. C, Т4";
                case Type.QEcEnergy4: return "R+, ф. C, Т4";
                case Type.QIcEnergy4: return "R-, ф. C, Т4";
                case Type.PEPower: return "P+";
                case Type.PIPower: return "P-";
                case Type.QEPower: return "Q+";
                case Type.QIPower: return "Q-";
                case Type.SPower: return "S";
                case Type.CosF: return "CosF";
                case Type.PEaPower: return "P+, ф. A";
                case Type.PIaPower: return "P-, ф. A";
                case Type.QEaPower: return "Q+, ф. A";
                case Type.QIaPower: return "Q-, ф. A";
                case Type.SaPower: return "S, ф. A";
                case Type.CosFa: return "CosFa";
                case Type.PEbPower: return "P+, ф. B";
                case Type.PIbPower: return "P-, ф. B";
                case Type.QEbPower: return "Q+, ф. B";
                case Type.QIbPower: return "Q-, ф. B";
                case Type.SbPower: return "S, ф. B";
                case Type.CosFb: return "CosFb";
                case Type.PEcPower: return "P+, ф. C";
                case Type.PIcPower: return "P-, ф. C";
                case Type.QEcPower: return "Q+, ф. C";
                case Type.QIcPower: return "Q-, ф. C";
                case Type.ScPower: return "S, ф. C";
                case Type.CosFc: return "CosFc";
                case Type.F: return "Частота сети";
                case Type.Ia: return "Ia";
                case Type.Ua: return "Ua";
                case Type.Ib: return "Ib";
                case Type.Ub: return "Ub";
                case Type.Ic: return "Ic";
                case Type.Uc: return "Uc";
                case Type.In: return "In";
                case Type.Idiff: return "Idiff";
                case Type.T: return "Температура";
                case Type.TimeDiff: return "Разница времени";
                case Type.PEnergy: return "A";
                case Type.QEnergy: return "R";
                case Type.SEnergy: return "S";
                // The percentage member of an imbalance pair adds "% небаланса" and the absolute
                // one adds "небаланс", so the two linked types of a row stay distinguishable on
                // screen.
                case Type.PEEnergyImbalancePercentage: return "A+, % небаланса";
                case Type.PIEnergyImbalancePercentage: return "A-, % небаланса";
                case Type.QEEnergyImbalancePercentage: return "R+, % небаланса";
                case Type.QIEnergyImbalancePercentage: return "R-, % небаланса";
                case Type.PEEnergyImbalance: return "A+, небаланс";
                case Type.PIEnergyImbalance: return "A-, небаланс";
                case Type.QEEnergyImbalance: return "R+, небаланс";
                case Type.QIEnergyImbalance: return "R-, небаланс";
                case Type.PEaEnergyImbalancePercentage: return "A+, ф. A, % небаланса";
                case Type.PIaEnergyImbalancePercentage: return "A-, ф. A, % небаланса";
                case Type.QEaEnergyImbalancePercentage: return "R+, ф. A, % небаланса";
                case Type.QIaEnergyImbalancePercentage: return "R-, ф. A, % небаланса";
                case Type.PEaEnergyImbalance: return "A+, ф. A, небаланс";
                case Type.PIaEnergyImbalance: return "A-, ф. A, небаланс";
                case Type.QEaEnergyImbalance: return "R+, ф. A, небаланс";
                case Type.QIaEnergyImbalance: return "R-, ф. A, небаланс";
                case Type.PEbEnergyImbalancePercentage: return "A+, ф. B, % небаланса";
                case Type.PIbEnergyImbalancePercentage: return "A-, ф. B, % небаланса";
                case Type.QEbEnergyImbalancePercentage: return "R+, ф. B, % небаланса";
                case Type.QIbEnergyImbalancePercentage: return "R-, ф. B, % небаланса";
                case Type.PEbEnergyImbalance: return "A+, ф. B, небаланс";
                case Type.PIbEnergyImbalance: return "A-, ф. B, небаланс";
                case Type.QEbEnergyImbalance: return "R+, ф. B, небаланс";
                case Type.QIbEnergyImbalance: return "R-, ф. B, небаланс";
                case Type.PEcEnergyImbalancePercentage: return "A+, ф. C, % небаланса";
                case Type.PIcEnergyImbalancePercentage: return "A-, ф. C, % небаланса";
                case Type.QEcEnergyImbalancePercentage: return "R+, ф. C, % небаланса";
                case Type.QIcEnergyImbalancePercentage: return "R-, ф. C, % небаланса";
                case Type.PEcEnergyImbalance: return "A+, ф. C, небаланс";
                case Type.PIcEnergyImbalance: return "A-, ф. C, небаланс";
                case Type.QEcEnergyImbalance: return "R+, ф. C, небаланс";
                case Type.QIcEnergyImbalance: return "R-, ф. C, небаланс";
                // A, R and S without a sign are the undirected energy types; they have no row in
                // the link table, so the imbalance lookups return None for them.
                case Type.PaEnergy: return "A, ф. A";
                case Type.QaEnergy: return "R, ф. A";
                case Type.SaEnergy: return "S, ф. A";
                case Type.PbEnergy: return "A, ф. B";
                case Type.QbEnergy: return "R, ф. B";
                case Type.SbEnergy: return "S, ф. B";
                case Type.PcEnergy: return "A, ф. C";
                case Type.QcEnergy: return "R, ф. C";
                case Type.ScEnergy: return "S, ф. C";
                case Type.PEnergyCalc: return "А+, расчетная";
                // Liquid, pressure and register types use an abbreviation as the caption; they
                // belong to no phase and ToPhase maps them to Phase.NA.
                case Type.DebitLiquid: return "Qж,м3";
                case Type.DebitLiquidTn: return "Qж,т";
                case Type.InPressure: return "Pвх";
                case Type.OutPressure: return "Pвых";
                case Type.State: return "Сост.";
                case Type.StatusRegister: return "Рст";
                case Type.HardwareFaltRegister: return "Рао";
                // These types have no written caption: the enum member name itself is shown, so
                // renaming one of these members changes the visible text.
                case Type.EffPumpCalc:
                case Type.EffPumpFact:
                case Type.MotorShaftPower:
                case Type.EffMotorOfLoad:
                case Type.Worktime:
                case Type.CalcChannel:
                case Type.DensityLiquid:
                    // For example, Type.Worktime becomes "Worktime".
                    return type.ToString();
                default:
                    // Unlike the legacy converters this throws ArgumentOutOfRangeException, which
                    // carries the offending value in ActualValue.
                    throw new System.ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// Возвращает значение, указывающее, является ли заданный тип измерения показателем дебаланса,
        /// выраженным в процентах.
        /// </summary>
        /// <param name="type">Тип измерения.</param>
        /// <returns>true, если заданный тип измерения является показателем дебаланса, выраженным в процентах;
        /// иначе false.</returns>
        public static bool IsPercentage(this Type type)
        {
            // Relies on the percentage lookup mapping a percentage type to itself:
            // PEEnergyImbalancePercentage maps to PEEnergyImbalancePercentage, so the result is
            // true, while PEEnergy and PEEnergyImbalance map to that same member and give false.
            return type != Type.None && type.ToImbalancePercentageType() == type;
        }

        /// <summary>
        /// Возвращает тип измерения показателя дебаланса, выраженного в процентах,
        /// соответствующий заданному типу измерения.
        /// </summary>
        /// <param name="type">Тип измерения.</param>
        /// <returns>Тип измерения показателя дебаланса, выраженного в процентах, соответствующий заданному
        /// типу измерения; <see cref="Grid.Measures.Type.None"/>, если заданный тип измерения не является
        /// ни типом значения, ни типом показателя дебаланса в абсолютных единицах, ни типом показателя
        /// дебаланса, выраженного в процентах, либо если заданный тип не поддерживается.</returns>
        public static Type ToImbalancePercentageType(this Type type)
        {
            // Answers only from the sixteen rows of the link table; tariff, power and other types
            // come back as None, for example PEEnergy1 gives None.
            return ImbalanceTypesLinks.ToImbalancePercentageType(type);
        }

        /// <summary>
        /// Возвращает тип измерения показателя дебаланса в абсолютных единицах,
        /// соответствующий заданному типу измерения.
        /// </summary>
        /// <param name="type">Тип измерения.</param>
        /// <returns>Тип измерения показателя дебаланса в абсолютных единицах, соответствующий заданному
        /// типу измерения; <see cref="Grid.Measures.Type.None"/>, если заданный тип измерения не является
        /// ни типом значения, ни типом показателя дебаланса в абсолютных единицах, ни типом показателя
        /// дебаланса, выраженного в процентах, либо если заданный тип не поддерживается.</returns>
        public static Type ToImbalanceType(this Type type)
        {
            // Any member of a row maps to that row's absolute type, for example
            // PIaEnergyImbalancePercentage gives PIaEnergyImbalance; types outside the table give
            // None.
            return ImbalanceTypesLinks.ToImbalanceType(type);
        }

        /// <summary>
        /// Возвращает тип измерения значения, соответствующий заданному типу измерения показателя дебаланса.
        /// </summary>
        /// <param name="type">Тип измерения.</param>
        /// <returns>Тип измерения значения, соответствующий заданному типу измерения показателя дебаланса;
        /// <see cref="Grid.Measures.Type.None"/>, если заданный тип измерения не является ни типом значения,
        /// ни типом показателя дебаланса в абсолютных единицах, ни типом показателя дебаланса, выраженного
        /// в процентах, либо если заданный тип не поддерживается.</returns>
        public static Type ToValueType(this Type type)
        {
            // Leads both imbalance kinds back to the base value, for example QEcEnergyImbalance
            // gives QEcEnergy; a value type in the table maps to itself.
            return ImbalanceTypesLinks.ToValueType(type);
        }

        /// <summary>
        /// Возвращает фазу, соответствующую заданному типу измерения.
        /// </summary>
        /// <param name="type">Тип измерения.</param>
        /// <returns>Тип фазы, соответствующий заданному типу измерения.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Неизвестный тип измерения,
        /// переданный в аргументе <paramref name="type"/>.</exception>
        public static Phase ToPhase(this Type type)
        {
            // Every member of Type must sit in exactly one group below; an unlisted member throws,
            // so a new enum member needs a phase here as well as a caption in ShortName.
            switch (type)
            {
                // Phase A holds the per-phase energies of every tariff, their imbalance types, the
                // per-phase powers, CosFa, Ua and Ia.
                case Type.PEaEnergy:
                case Type.PIaEnergy:
                case Type.QEaEnergy:
                case Type.QIaEnergy:
                case Type.PaEnergy:
                case Type.QaEnergy:
                case Type.SaEnergy:
                case Type.PEaEnergyImbalancePercentage:
                case Type.PIaEnergyImbalancePercentage:
                case Type.QEaEnergyImbalancePercentage:
                case Type.QIaEnergyImbalancePercentage:
                case Type.PEaEnergyImbalance:
                case Type.PIaEnergyImbalance:
                case Type.QEaEnergyImbalance:
                case Type.QIaEnergyImbalance:
                case Type.PEaPower:
                case Type.PIaPower:
                case Type.QEaPower:
                case Type.QIaPower:
                case Type.PaPower:
                case Type.QaPower:
                case Type.SaPower:
                case Type.CosFa:
                case Type.Ua:
                case Type.Ia:
                case Type.PEaEnergy1:
                case Type.PIaEnergy1:
                case Type.QEaEnergy1:
                case Type.QIaEnergy1:
                case Type.PEaEnergy2:
                case Type.PIaEnergy2:
                case Type.QEaEnergy2:
                case Type.QIaEnergy2:
                case Type.PEaEnergy3:
                case Type.PIaEnergy3:
                case Type.QEaEnergy3:
                case Type.QIaEnergy3:
                case Type.PEaEnergy4:
                case Type.PIaEnergy4:
                case Type.QEaEnergy4:
                case Type.QIaEnergy4:
                    return Phase.A;

                // Group B mirrors group A member for member, and group C does the same; a new
                // per-phase type belongs in all three groups.
                case Type.PEbEnergy:
                case Type.PIbEnergy:
                case Type.QEbEnergy:
                case Type.QIbEnergy:
                case Type.PbEnergy:
                case Type.QbEnergy:
                case Type.SbEnergy:
                case Type.PEbEnergyImbalancePercentage:
                case Type.PIbEnergyImbalancePercentage:
                case Type.QEbEnergyImbalancePercentage:
                case Type.QIbEnergyImbalancePercentage:
                case Type.PEbEnergyImbalance:
                case Type.PIbEnergyImbalance:
                case Type.QEbEnergyImbalance:
                case Type.QIbEnergyImbalance:
                case Type.PEbPower:
                case Type.PIbPower:
                case Type.QEbPower:
                case Type.QIbPower:
                case Type.PbPower:
                case Type.QbPower:
                case Type.SbPower:
                case Type.CosFb:
                case Type.Ub:
                case Type.Ib:
                case Type.PEbEnergy1:
                case Type.PIbEnergy1:
                case Type.QEbEnergy1:
                case Type.QIbEnergy1:
                case Type.PEbEnergy2:
                case Type.PIbEnergy2:
                case Type.QEbEnergy2:
                case Type.QIbEnergy2:
                case Type.PEbEnergy3:
                case Type.PIbEnergy3:
                case Type.QEbEnergy3:
                case Type.QIbEnergy3:
                case Type.PEbEnergy4:
                case Type.PIbEnergy4:
                case Type.QEbEnergy4:
                case Type.QIbEnergy4:
                    return Phase.B;

                case Type.PEcEnergy:
                case Type.PIcEnergy:
                case Type.QEcEnergy:
                case Type.QIcEnergy:
                case Type.PcEnergy:
                case Type.QcEnergy:
                case Type.ScEnergy:
                case Type.PEcEnergyImbalancePercentage:
                case Type.PIcEnergyImbalancePercentage:
                case Type.QEcEnergyImbalancePercentage:
                case Type.QIcEnergyImbalancePercentage:
                case Type.PEcEnergyImbalance:
                case Type.PIcEnergyImbalance:
                case Type.QEcEnergyImbalance:
                case Type.QIcEnergyImbalance:
                case Type.PEcPower:
                case Type.PIcPower:
                case Type.QEcPower:
                case Type.QIcPower:
                case Type.PcPower:
                case Type.QcPower:
                case Type.ScPower:
                case Type.CosFc:
                case Type.Uc:
                case Type.Ic:
                case Type.PEcEnergy1:
                case Type.PIcEnergy1:
                case Type.QEcEnergy1:
                case Type.QIcEnergy1:
                case Type.PEcEnergy2:
                case Type.PIcEnergy2:
                case Type.QEcEnergy2:
                case Type.QIcEnergy2:
                case Type.PEcEnergy3:
                case Type.PIcEnergy3:
                case Type.QEcEnergy3:
                case Type.QIcEnergy3:
                case Type.PEcEnergy4:
                case Type.PIcEnergy4:
                case Type.QEcEnergy4:
                case Type.QIcEnergy4:
                    return Phase.C;

                // Line collects whole-line values: totals without a phase letter, their imbalance
                // types, tariff totals, PEnergyCalc, the neutral current In and Idiff.
                case Type.PEnergyCalc:
                case Type.PEEnergy:
                case Type.PIEnergy:
                case Type.QEEnergy:
                case Type.QIEnergy:
                case Type.PEnergy:
                case Type.QEnergy:
                case Type.SEnergy:
                case Type.PEEnergyImbalancePercentage:
                case Type.PIEnergyImbalancePercentage:
                case Type.QEEnergyImbalancePercentage:
                case Type.QIEnergyImbalancePercentage:
                case Type.PEEnergyImbalance:
                case Type.PIEnergyImbalance:
                case Type.QEEnergyImbalance:
                case Type.QIEnergyImbalance:
                case Type.PEPower:
                case Type.PIPower:
                case Type.QEPower:
                case Type.QIPower:
                case Type.PPower:
                case Type.QPower:
                case Type.SPower:
                case Type.In:
                case Type.Idiff:
                case Type.CosF:
                case Type.PEEnergy1:
                case Type.PIEnergy1:
                case Type.QEEnergy1:
                case Type.QIEnergy1:
                case Type.PEnergy1:
                case Type.SEnergy1:
                case Type.PEEnergy2:
                case Type.PIEnergy2:
                case Type.QEEnergy2:
                case Type.QIEnergy2:
                case Type.PEnergy2:
                case Type.SEnergy2:
                case Type.PEEnergy3:
                case Type.PIEnergy3:
                case Type.QEEnergy3:
                case Type.QIEnergy3:
                case Type.PEnergy3:
                case Type.SEnergy3:
                case Type.PEEnergy4:
                case Type.PIEnergy4:
                case Type.QEEnergy4:
                case Type.QIEnergy4:
                case Type.PEnergy4:
                case Type.SEnergy4:
                    return Phase.Line;

                // NA covers None and the types tied to no phase, such as frequency, temperature,
                // time difference, registers and the pumping quantities; None lands here rather
                // than throwing.
                case Type.None:
                case Type.DebitLiquid:
                case Type.DebitLiquidTn:
                case Type.InPressure:
                case Type.OutPressure:
                case Type.State:
                case Type.EffPumpCalc:
                case Type.EffPumpFact:
                case Type.MotorShaftPower:
                case Type.EffMotorOfLoad:
                case Type.Worktime:
                case Type.CalcChannel:
                case Type.DensityLiquid:
                case Type.F:
                case Type.T:
                case Type.TimeDiff:
                case Type.StatusRegister:
                case Type.HardwareFaltRegister:
                    return Phase.NA;

                default:
                    // Reached only by a value outside the listed members, such as a number cast to
                    // Type.
                    throw new System.ArgumentOutOfRangeException(
                        "type", type, "Неподдерживаемое значение");
            }
        }
    }

    /// <summary>
    /// Предоставляет информацию о связи типов измерений.
    /// </summary>
    internal class ImbalanceTypeLink
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ImbalanceTypeLink"/>.
        /// </summary>
        /// <param name="valueType">Тип измерения значения.</param>
        /// <param name="imbalanceType">Тип измерения дебаланса.</param>
        /// <param name="imbalancePercentageType">Тип измерения дебаланса, выраженного в процентах.</param>
        public ImbalanceTypeLink(Type valueType, Type imbalanceType, Type imbalancePercentageType)
        {
            // The setters are private, so a link never changes after the table is built.
            ValueType = valueType;
            ImbalanceType = imbalanceType;
            ImbalancePercentageType = imbalancePercentageType;
        }

        /// <summary>
        /// Тип измерения значения.
        /// </summary>
        public Type ValueType { get; private set; }

        /// <summary>
        /// Тип измерения дебаланса.
        /// </summary>
        public Type ImbalanceType { get; private set; }

        /// <summary>
        /// Тип измерения дебаланса, выраженного в процентах.
        /// </summary>
        public Type ImbalancePercentageType { get; private set; }
    }

    /// <summary>
    /// Предоставляет методы и свойства, описывающие связи типов измерений.
    /// </summary>
    internal static class ImbalanceTypesLinks
    {
        /// <summary>
        /// Предоставляет информацию о связи типов измерений.
        /// </summary>
        private static readonly ImbalanceTypeLink[] _links;

        /// <summary>
        /// Выполняет конструктор статического класса <see cref="ImbalanceTypesLinks"/>.
        /// </summary>
        static ImbalanceTypesLinks()
        {
            // Each row ties a value type to its absolute and its percentage imbalance type. The
            // lookups scan rows in order and stop at the first row holding the type in any column,
            // so a type must appear in one row only, or the earlier row wins. Tariff, power and
            // undirected energy types have no row, so every lookup maps them to None.
            _links = new[]
            {
                new ImbalanceTypeLink(Type.PEEnergy, Type.PEEnergyImbalance, Type.PEEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.PIEnergy, Type.PIEnergyImbalance, Type.PIEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.QEEnergy, Type.QEEnergyImbalance, Type.QEEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.QIEnergy, Type.QIEnergyImbalance, Type.QIEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.PEaEnergy, Type.PEaEnergyImbalance, Type.PEaEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.PIaEnergy, Type.PIaEnergyImbalance, Type.PIaEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.QEaEnergy, Type.QEaEnergyImbalance, Type.QEaEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.QIaEnergy, Type.QIaEnergyImbalance, Type.QIaEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.PEbEnergy, Type.PEbEnergyImbalance, Type.PEbEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.PIbEnergy, Type.PIbEnergyImbalance, Type.PIbEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.QEbEnergy, Type.QEbEnergyImbalance, Type.QEbEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.QIbEnergy, Type.QIbEnergyImbalance, Type.QIbEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.PEcEnergy, Type.PEcEnergyImbalance, Type.PEcEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.PIcEnergy, Type.PIcEnergyImbalance, Type.PIcEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.QEcEnergy, Type.QEcEnergyImbalance, Type.QEcEnergyImbalancePercentage),
                new ImbalanceTypeLink(Type.QIcEnergy, Type.QIcEnergyImbalance, Type.QIcEnergyImbalancePercentage),
            };
        }

        /// <summary>
        /// Возвращает тип измерения значения, соответствующий заданному типу измерения.
        /// </summary>
        /// <param name="type">Тип измерения.</param>
        /// <returns>Тип измерения значения, соответствующий заданному типу измерения;
        /// <see cref="Grid.Measures.Type.None"/>, если заданный тип измерения не является ни типом значения,
        /// ни типом показателя дебаланса в абсолютных единицах, ни типом показателя дебаланса, выраженного
        /// в процентах, либо если заданный тип не поддерживается.</returns>
        public static Type ToValueType(Type type)
        {
            // Linear scan over sixteen rows; a match in any of the three columns selects the row,
            // so PIbEnergyImbalancePercentage selects the PIbEnergy row and returns PIbEnergy.
            foreach (var k in _links)
            {
                if (k.ValueType == type || k.ImbalanceType == type || k.ImbalancePercentageType == type)
                    return k.ValueType;
            }

            // Type.None is in no row, so it maps to None, as does every type without imbalance
            // figures.
            return Type.None;
        }

        /// <summary>
        /// Возвращает тип измерения показателя дебаланса в абсолютных единицах,
        /// соответствующий заданному типу измерения.
        /// </summary>
        /// <param name="type">Тип измерения.</param>
        /// <returns>Тип измерения показателя дебаланса в абсолютных единицах, соответствующий заданному
        /// типу измерения; <see cref="Grid.Measures.Type.None"/>, если заданный тип измерения не является
        /// ни типом значения, ни типом показателя дебаланса в абсолютных единицах, ни типом показателя
        /// дебаланса, выраженного в процентах, либо если заданный тип не поддерживается.</returns>
        public static Type ToImbalanceType(Type type)
        {
            // Same row search as ToValueType, returning the middle column; for example QIEnergy
            // gives QIEnergyImbalance.
            foreach (var k in _links)
            {
                if (k.ValueType == type || k.ImbalanceType == type || k.ImbalancePercentageType == type)
                    return k.ImbalanceType;
            }

            return Type.None;
        }

        /// <summary>
        /// Возвращает тип измерения показателя дебаланса, выраженного в процентах,
        /// соответствующий заданному типу измерения.
        /// </summary>
        /// <param name="type">Тип измерения.</param>
        /// <returns>Тип измерения показателя дебаланса, выраженного в процентах, соответствующий заданному
        /// типу измерения; <see cref="Grid.Measures.Type.None"/>, если заданный тип измерения не является
        /// ни типом значения, ни типом показателя дебаланса в абсолютных единицах, ни типом показателя
        /// дебаланса, выраженного в процентах, либо если заданный тип не поддерживается.</returns>
        public static Type ToImbalancePercentageType(Type type)
        {
            // Same row search, returning the last column; a percentage type returns itself, which
            // IsPercentage relies on.
            foreach (var k in _links)
            {
                if (k.ValueType == type || k.ImbalanceType == type || k.ImbalancePercentageType == type)
                    return k.ImbalancePercentageType;
            }

            return Type.None;
        }
    }
}
