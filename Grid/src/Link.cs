/*
 * Holds one directed, weighted relation between two objects, with install and uninstall times, and
 * reports changes to an IAddressSpaceInternals. The public setters for K, TimeInstall and
 * TimeUninstall pass each real change to that internals object. The ILinkInternals methods let
 * storage code assign the id, coefficient and times; of these, SetK skips notification. The
 * relation definition is looked up lazily from the source object's definition, and id changes
 * raise IdChanged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Thread.Utils;

namespace Grid
{
    public class Link : ILink, ILinkBase, ILinkInternals
    {
        #region ILinkBase Members
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IObject ILink.From
        {
            get
            {
                // The ILink view casts the stored IObjectBase to IObject, so an endpoint that is
                // not an IObject makes the cast throw InvalidCastException.
                return (IObject)From;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IObject ILink.To
        {
            get
            {
                return (IObject)To;
            }
        }
        #endregion
        bool ILink.ForOPC => Definition != null && Definition.ForOPC;

#region ILink Members
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Relation ILink.Relation
        {
            get
            {
                return this.Relation;
            }
            set
            {
                Relation = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ChangesState ILink.State
        {
            get
            {
                // The ILink view always reports the link as Unmodified.
                return ChangesState.Unmodified;
            }
        }
        #endregion

        #region ILinkBase Members
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IObjectRelation Definition
        {
            get
            {
                // Computed on the first read only: the relation of From's definition whose target
                // definition ID equals To's. The flag also caches a null result, and a null From
                // gives null.
                if (!_forDefCalculated)
                {
                    _forDefCalculated = true;
                    ILink link = (this as ILink);
                    _definition = link.From?.Definition.Relations.FirstOrDefault(r => r.Object.ID == link.To.Definition.ID);
                }
                return _definition;
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
            private set
            {
                // The event fires only on a real change and carries the previous and the new id.
                // For example, SetId(42) on a link with id -1 reports -1 then 42.
                if (_id != value)
                {
                    int prev = _id;
                    _id = value;
                    if (IdChanged != null)
                        new LinkBaseIdChangedEventArg(this, prev, _id).Raise(this, ref IdChanged);
                }
            }
        }

        public DateTime TimeInstall
        {
            get
            {
                return _timeInstall;
            }
            set
            {
                // Equal values return early, so the internals object hears only real changes, and
                // only once it has been assigned.
                if (_timeInstall == value)
                    return;
                _timeInstall = value;
                _addressSpaceInternals?.ProcessLinkInstallChanges(this, value);
            }
        }

        public DateTime? TimeUninstall
        {
            get
            {
                return _timeUninstall;
            }
            set
            {
                if (_timeUninstall == value)
                    return;
                _timeUninstall = value;
                _addressSpaceInternals?.ProcessLinkUninstallChanges(this, value);
            }
        }

        public IObjectBase From { get; private set; }
        public double K
        {
            get
            {
                return _k;
            }
            set
            {
                // Each change here is reported through ProcessLinkChanges; SetK writes the field
                // without that call.
                if (_k != value)
                {
                    _k = value;
                    _addressSpaceInternals?.ProcessLinkChanges(this, value);
                }
            }
        }
        public IObjectBase To { get; private set; }
        public Relation Relation { get; private set; }
        #endregion

        public Link(int id, IObjectBase from, IObjectBase to, Relation relation, IAddressSpaceInternals internals, double k = 1.0, DateTime? timeInstall = null, DateTime? timeUninstall = null)
        {
            // The internals object is assigned last, so setting TimeInstall and TimeUninstall here
            // triggers no ProcessLink call. Id goes through its setter, but IdChanged can have no
            // subscribers yet at this point.
            Id = id;
            From = from;
            To = to;
            Relation = relation;
            _k = k;
            // A missing install time becomes DateTime.MinValue.
            TimeInstall = timeInstall ?? DateTime.MinValue;
            if (timeUninstall != null)
                TimeUninstall = timeUninstall;
            _addressSpaceInternals = internals;
        }

        #region IObjectWithIdChangedEvent Members
        public event EventHandler<LinkBaseIdChangedEventArg> IdChanged;
        #endregion

        void ILink.Delete()
        {
            // Deleting through ILink is not supported and always throws.
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            return String.Format("{0}: {1} - {2} - {3}", base.ToString(), From.Name, Relation, To.Name);
        }

        private double _k;
        private int _id;
        private DateTime _timeInstall;
        private DateTime? _timeUninstall;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IObjectRelation _definition;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _forDefCalculated;

        private IAddressSpaceInternals _addressSpaceInternals;

        #region ILinkInternals Members

        public void SetAddressSpaceInternals(IAddressSpaceInternals internals)
        {
            _addressSpaceInternals = internals;
        }

        /// <summary>
        /// This goes through the Id setter, so a changed id raises IdChanged.
        /// </summary>
        public void SetId(int id)
        {
            Id = id;
        }

        public void SetK(double k)
        {
            _k = k;
        }

        /// <summary>
        /// These use the property setters, so, unlike SetK, they notify the internals object
        /// whenever the value changes.
        /// </summary>
        public void SetTimeInstall(DateTime time)
        {
            TimeInstall = time;
        }

        public void SetTimeUninstall(DateTime? time)
        {
            TimeUninstall = time;
        }

        #endregion
    }
}
