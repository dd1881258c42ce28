/*
 * Carries a title and text as a message asking for a balloon tip.
 */
namespace Melnoro.Import.OPC.Messages
{
    class ShowBalloonTip
    {
        public readonly string Title;
        public readonly string Text;

        public ShowBalloonTip(string title, string text)
        {
            Title = title;
            Text = text;
        }
    }
}
