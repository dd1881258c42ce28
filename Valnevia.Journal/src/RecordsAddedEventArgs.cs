/*
 * Carries a batch of newly added journal records as event arguments; LastRecords is fixed at
 * construction.
 */
using System;

namespace Valnevia.Journal
{
    public class RecordsAddedEventArgs : EventArgs
    {
        public RecordsAddedEventArgs(JournalReadRecord[] lastRecords)
        {
            LastRecords = lastRecords;
        }

        public JournalReadRecord[] LastRecords { get; private set; }
    }
}
