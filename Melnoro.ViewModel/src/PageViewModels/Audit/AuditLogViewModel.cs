/*
 * Loads the audit journal from the IAudit service into a queue of display records in reverse of
 * the order the service returns them. It exposes that queue for binding, together with a save
 * command taken from the service view model. Services are resolved through the common service
 * locator, and in design mode nothing is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using Melnoro.Model.Services.Audit;
using Melnoro.ViewModel.PageViewModels.Service;
using NLog;

namespace Melnoro.ViewModel.PageViewModels.Audit
{
    public class AuditLogRecordViewModel : ViewModelBase
    {
        public int Index { get; set; }
        public DateTime Timestamp { get; set; }
        public string Text { get; set; }
        public string Object { get; set; }
        public string Username { get; set; }
    }

    public class AuditLogViewModel : ViewModelBase
    {
        private Queue<AuditLogRecordViewModel> _records;
        private readonly ViewModelState _viewState;
        private readonly IAudit _audit;

        public AuditLogViewModel()
        {
            _records = new Queue<AuditLogRecordViewModel>();

            // In design mode the services stay null and Refresh is not called, which leaves an
            // empty record list.
            if (IsInDesignMode) return;

            _viewState = Locator().GetInstance<ViewModelState>();
            _audit = Locator().GetInstance<IAudit>();

            Refresh();
        }

        /// <summary>
        /// Builds a fresh queue and fills it from the audit records in reverse order. If
        /// enumeration fails part way, the records already added stay in the queue, the error is
        /// logged, and the change notification is still raised.
        /// </summary>
        public void Refresh()
        {
            _records = new Queue<AuditLogRecordViewModel>();
            try
            {
                foreach (var record in Enumerable.Reverse(_audit.Records()))
                {
                    AddRecord(record);
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e, "Сбой при обработке журнала аудита");
            }
            RaisePropertyChanged(() => Records);
        }

        public IEnumerable<AuditLogRecordViewModel> Records { get { return _records; } }

        /// <summary>
        /// A null Object or Username becomes an empty string, so bindings never receive null for
        /// those fields.
        /// </summary>
        private void AddRecord(RecordAudit record)
        {
            _records.Enqueue(new AuditLogRecordViewModel
            {
                Index = record.Index,
                Text = record.Text,
                Object = record.Object == null ? string.Empty : record.Object,
                Username = record.Username == null ? string.Empty : record.Username,
                Timestamp = record.Timestamp,
            });
        }

        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }

        public System.Windows.Input.ICommand SaveAuditJournalInFileCommand
        {
            get
            {
                return Locator().GetInstance<ServiceViewModel>().SaveAuditJournalInFileCommand;
            }
        }
    }
}
