/*
 * Copies text to the WPF clipboard, retrying up to ten times, 100 ms apart, when the call fails
 * with a COM exception.
 */
using System.Runtime.InteropServices;
using System.Threading;
using SysClipboard = System.Windows.Clipboard;

namespace Thread.Utils
{
    public static class Clipboard
    {

        public static void SetText(string text)
        {
            int retryCount = 10;
            while (retryCount-- > 0)
            {
                try
                {
                    SysClipboard.SetText(text);
                    break;
                }
                catch (COMException)
                {
                    // Post-decrement leaves 0 on the tenth attempt, so that failure is rethrown
                    // instead of sleeping again.
                    if (retryCount <= 0)
                        throw;

                    System.Threading.Thread.Sleep(100);
                }

            }
        }
    }
}
