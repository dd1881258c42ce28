/*
 * Exposes one retransmission addressing record to bindings as text: the source object identifier,
 * data source name, unique identifier and name. Setters for the source, identifier and name write
 * the new value to every relay object that the controller's addressing returns for the record's
 * UniqueTOI, not only to the wrapped record. The data source name goes only to the wrapped record.
 * The record's PropertyChanged event is relayed to RefreshMeasurementCfg, so changes made
 * elsewhere reach the view. With a null record, getters give null or empty text and setters do
 * nothing.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.Services;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.ViewModel.PageViewModels.Addressing.Components
{
    public class RetransmissionAddressingConfigViewModel : ViewModelBase
    {
        private readonly RetransmissionInputOutputAddressing _retransmission;
        private readonly Model.KP.Controller _controller;

        public RetransmissionAddressingConfigViewModel(Controller kp, RetransmissionInputOutputAddressing retransmission)
        {
            _controller = kp;
            _retransmission = retransmission;

            // Any property change on the record then re-raises every display property through
            // RefreshMeasurementCfg.
            if (_retransmission != null) _retransmission.PropertyChanged += _retransmission_PropertyChanged;
        }

        #region Objects

        public RetransmissionInputOutputAddressing Retransmission
        {
            get { return _retransmission; }
        }

        #endregion
        #region Binding properties (measurement configuration)

        public string SourceName
        {
            // The null-conditional guards only SourceOID. SourceTOI is read only after a separate
            // check that _retransmission is not null.
            get { return (_retransmission?.SourceOID + (_retransmission != null && ExtensionTOI.HaveTypeDescription(_retransmission.SourceTOI) ? " - " + ExtensionTOI.TypeDescription(_retransmission.SourceTOI) : string.Empty)); }
        }

        public string SourceData
        {
            get
            {
                return _retransmission?.SourceOID?.ToString();
            }
            set
            {
                if (_retransmission == null) return;

                // A null parse result is treated as unusable input, and the setter leaves every
                // record unchanged.
                OID newOid = OID.FromOidString(value.Trim());

                if (newOid == null) return;

                // All relay objects sharing the record's UniqueTOI get the same source, keeping
                // them consistent.
                foreach (RetransmissionInputOutputAddressing t in AllRelayObjects)
                {
                    t.SourceOID = newOid;
                }

                // Only the display name is raised here. SourceData refreshes when the record's own
                // PropertyChanged reaches RefreshMeasurementCfg.
                RaisePropertyChanged(() => SourceName);
            }
        }

        public string SourceDataName
        {
            get
            {
                if (_retransmission == null) return string.Empty;

                return _retransmission.DataSourceName;
            }
            set
            {
                if (_retransmission == null) return;

                _retransmission.DataSourceName = value;
                RaisePropertyChanged(() => SourceDataName);
            }
        }

        #endregion Binding properties (measurement configuration)

        #region Binding properties (measurement identification)

        public string IdentifierName
        {
            get
            {
                // The identifier text is followed by "-" and the type description only when
                // UniqueTOI is set. Otherwise the result is just the identifier, or empty text
                // when there is no record.
                string newIdentifier = _retransmission?.UniqueOID + (_retransmission?.UniqueTOI != null ? "-" + ExtensionTOI.TypeDescription(_retransmission.UniqueTOI) : string.Empty);
                return newIdentifier;
            }
        }

        public string Identifier
        {
            get
            {
                return _retransmission?.UniqueOID?.ToString();
            }
            set
            {
                if (_retransmission == null) return;

                OID newOid = OID.FromOidString(value.Trim());

                // Only identifiers whose module is IoaIec and whose device number is 0 are
                // accepted. Anything else is ignored without feedback.
                if (newOid == null ||
                    newOid.Module != IKPBasis.ObjId.Linux.module_t.IoaIec ||
                    newOid.Devnum != 0)
                    return;

                foreach (RetransmissionInputOutputAddressing t in AllRelayObjects)
                {
                    t.UniqueOID = newOid;
                }
                RaisePropertyChanged(() => Identifier);
            }
        }

        public string Name
        {
            get
            {
                return _retransmission?.Name;
            }
            set
            {
                if (_retransmission == null) return;

                foreach (RetransmissionInputOutputAddressing t in AllRelayObjects)
                {
                    t.Name = value;
                }
                RaisePropertyChanged(() => Name);
            }
        }

        #endregion Binding properties (measurement identification)

        /// <summary>
        /// Raises the identifier, source and name properties. SourceDataName is not part of this
        /// refresh.
        /// </summary>
        public void RefreshMeasurementCfg()
        {
            RaisePropertyChanged(() => IdentifierName);
            RaisePropertyChanged(() => Identifier);
            RaisePropertyChanged(() => SourceName);
            RaisePropertyChanged(() => SourceData);
            RaisePropertyChanged(() => Name);
        }

        #region Helpers

        /// <summary>
        /// Dereferences both the controller and the record, so callers read it only after
        /// confirming the record is not null.
        /// </summary>
        private System.Collections.Generic.IEnumerable<RetransmissionInputOutputAddressing> AllRelayObjects
        {
            get { return _controller.Addressing.GetRelayObjects(Retransmission.UniqueTOI); }
        }

        private void _retransmission_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshMeasurementCfg();
        }

        #endregion Helpers
    }
}
