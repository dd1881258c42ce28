/*
 * Formats text as "text: explanation", returning text alone when explanation is null, empty or
 * whitespace.
 */
namespace Melnoro.Strings
{
    public static class PermamentTemplates
    {
        public const string TextColonExplanation = "{0}: {1}";

        public static string GetTextWithExplanation(string text, string explanation)
        {
            return string.IsNullOrWhiteSpace(explanation) ? text : string.Format(TextColonExplanation, text, explanation);
        }
    }
}
