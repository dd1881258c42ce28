/*
 * Default connection settings that Config uses when no settings file can be read.
 */
namespace Valnevia.Journal {
    public static class Consts {
        public const bool Activity = true;
        public const int RecordQueueSize = 5000;
        public const int TcpPort = 7082;
        public const string Host = "localhost";
    }
}
