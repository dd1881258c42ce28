/*
 * Assigns fixed integer codes, 1 through 8, to UDP command kinds.
 */
namespace Melnoro.UDPclient {
    public enum UDPCommands {
        HELLO = 1,
        RUN = 2,
        GET_FILE = 3,
        PUT_FILE = 4,
        GET_CLTDIR = 5,
        ACK_HELLO = 6,
        GET_FILE_EX = 7,
        PUT_FILE_EX = 8
    }
}
