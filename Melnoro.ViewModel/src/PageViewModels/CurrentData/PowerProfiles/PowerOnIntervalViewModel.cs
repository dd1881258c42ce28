/*
 * Holds one read-only row of a power profile interval for display. The constructor stores the
 * profile type, time, energy group, tariff, state text and coefficient, and the properties hand
 * them out. Along the way they format the coefficient and replace a missing energy group with
 * zeros. The six byte flag fields are public and are not set by the constructor, so they stay 0
 * unless a caller assigns them.
 */
using System;
using Melnoro.Model.Services.PowerProfiles;
using Melnoro.Strings;

namespace Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles
{
    public class PowerOnIntervalViewModel
    {
        //после точки
        public byte Close;  //0- активности не было, 1 - был доступ или активность до закрытия
        public byte Part; //0-полный период интегрирования, 1 - не полный
        public byte ClearRec; //0-измерения не обнулялись, 1 - обнулялись
        public byte StateRec; //0-регистрограмма не изменялась, 1 - изменялась
        public byte CorrTime; //0-время корректировалось, 1 - нет
        public byte CRCErr; //0-сбоя оперативно памяти не было, 1 - был

        #region privates

        /// <summary>
        /// All private fields are readonly and set only in the constructor, so a row never changes
        /// after creation.
        /// </summary>
        private readonly string _state;
        private readonly DateTime _time;
        private readonly int _tarif;
        private readonly long _coeff;
        /// <summary>
        /// May be null, in which case every energy property below returns 0.
        /// </summary>
        private readonly Group_Energy _energy;
        private readonly TypeIntervalProfile _typeProfile;

        #endregion

        #region constructors

        public PowerOnIntervalViewModel(TypeIntervalProfile TypeProfile, DateTime Time, Group_Energy energy, int Tarif, string State, long Coeff)
        {
            _state = State;
            _typeProfile = TypeProfile;
            _time = Time;
            _energy = energy;
            _tarif = Tarif;
            _coeff = Coeff;
        }

        #endregion

        #region presentation

        public string State
        {
            get
            {
                return _state;
            }
        }

        public DateTime Time
        {
            get
            {
                return _time;
            }
        }

        public int Tarif
        {
            get
            {
                return _tarif;
            }
        }

        public long Coeff
        {
            get
            {
                return _coeff;
            }
        }

        public string CoeffTrans
        {
            get
            {
                // Only positive coefficients are shown as numbers: 40 gives "40", while 0 or a
                // negative value gives " - ".
                if (_coeff > 0)
                    return _coeff.ToString();
                return " - ";
            }
        }

        public string ProfileInfo
        {
            get
            {
                // The text comes from the profile type's own ToString.
                return _typeProfile.ToString();
            }
        }

        public double PowerActiveDirect
        {
            get
            {
                // Forward active energy comes from APlus; with no energy group the row shows 0
                // instead of failing.
                if (_energy != null)
                    return _energy.APlus;
                else
                    return 0;
            }
        }

        public double PowerActiveReverse
        {
            get
            {
                if (_energy != null)
                    return _energy.AMinus;
                else
                    return 0;
            }
        }

        public double PowerReactiveDirect
        {
            get
            {
                if (_energy != null)
                    return _energy.RPlus;
                else
                    return 0;
            }
        }

        public double PowerReactiveReverse
        {
            get
            {
                if (_energy != null)
                    return _energy.RMinus;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Raw impulse counts from the same energy group, returned as long values, with the same 0
        /// fallback when the group is missing.
        /// </summary>
        public long PowerActiveDirectImp
        {
            get { return _energy == null ? 0 : _energy.APlusImpulse; }
        }

        public long PowerActiveReverseImp
        {
            get { return _energy == null ? 0 : _energy.AMinusImpulse; }
        }

        public long PowerReactiveDirectImp
        {
            get { return _energy == null ? 0 : _energy.RPlusImpulse; }
        }

        public long PowerReactiveReverseImp
        {
            get { return _energy == null ? 0 : _energy.RMinusImpulse; }
        }

        public TypeIntervalProfile TypeProfile
        {
            get { return _typeProfile; }
        }
        #endregion
    }
}
