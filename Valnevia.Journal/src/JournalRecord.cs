/*
 * Holds a queued record together with its module name, which JournalWriter turns into a module id
 * just before sending.
 */
namespace Valnevia.Journal {
    internal class JournalRecord {
        public JournalRecord(string module, Record record) {
            Module = module;
            Record = record;
        }
        
        public string Module { get; }
        public Record Record { get; }
    }
}
