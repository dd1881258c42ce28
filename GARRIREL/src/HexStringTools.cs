/*
 * Normalizes and validates text typed as hexadecimal byte pairs separated by single spaces.
 * SetCorrectSpaces breaks up any run of three non-space characters and collapses whitespace. The
 * TestAndFix methods run it, uppercase a to f, and reject any other character; the masked variants
 * also let '_' through. The caret overload first deletes a character with CheckCharPosition.
 * TestTextComplete builds on the basic check and verifies the pair-and-space layout, while
 * CheckMask is a plain regular-expression test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GARRIREL
{
    public class HexStringTools
    {
        /// <summary>
        /// Inserts a space wherever a character and the two before it are all non-spaces. For
        /// example, "ABCDE" becomes "AB CDE" at i = 2 and then "AB CD E" at i = 5. After an insert,
        /// the next index sees the new space, so each pair is split only once.
        /// </summary>
        public static string SetCorrectSpaces(string Text)
        {
            if (Text == null) return "";

            StringBuilder sb = new StringBuilder(Text);
            for (int i = 2; i < sb.Length; i++)
            {
                if ((sb[i] != ' ') && (sb[i - 1] != ' ') && (sb[i - 2] != ' '))
                    sb.Insert(i, ' ');
            }

            // Any run of spaces, tabs or newlines becomes one space. Leading and trailing
            // whitespace is shortened to a single space, not removed.
            return Regex.Replace(sb.ToString(), @"\s+", " ");
        }
        /// <summary>
        /// Null and empty text count as complete.
        /// </summary>
        public static bool TestTextComplete(string Text)
        {
            if (Text == null)
                return true;
            // This works on the method's own copy of Text, so the caller's string is unchanged.
            if (!TestAndFixTextSymbols(ref Text)) return false;
            // Every third position, counting from index 2, must be a space: "AB CD" passes, while
            // "A BC" fails because index 2 holds 'B'.
            for (int i = 2; i < Text.Length; i += 3)
            {
                if (Text[i] != ' ')
                    return false;
            }

            // A length of 3n+1 ends in a lone digit. "AB C" (length 4) is rejected, while "AB CD"
            // (5) and "AB CD " (6) pass.
            if ((Text.Length % 3) == 1)
                return false;

            return true;
        }
        public static bool TestAndFixTextSymbols(ref string Text)
        {
            if (Text == null)
                return true;
            // Text is reassigned before any check, so even when false is returned, the caller
            // receives the respaced, partly uppercased text.
            Text = SetCorrectSpaces(Text);
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] != ' ')
                {
                    // Each lowercase letter replaces the whole string with an uppercased copy, so
                    // "ab 1f" ends as "AB 1F".
                    if ((Text[i] >= 'a') && (Text[i] <= 'f'))
                    {
                        char[] newText = Text.ToCharArray();
                        switch (newText[i])
                        {
                            case 'a':
                                newText[i] = 'A';
                                break;
                            case 'b':
                                newText[i] = 'B';
                                break;
                            case 'c':
                                newText[i] = 'C';
                                break;
                            case 'd':
                                newText[i] = 'D';
                                break;
                            case 'e':
                                newText[i] = 'E';
                                break;
                            case 'f':
                                newText[i] = 'F';
                                break;
                        }
                        Text = new String(newText);
                    }
                    else if ((Text[i] >= '0') && (Text[i] <= '9'))
                        continue;
                    else if ((Text[i] >= 'A') && (Text[i] <= 'F'))
                        continue;
                    else
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same as TestAndFixTextSymbols, except that '_' is also let through.
        /// </summary>
        public static bool TestAndFixTextSymbolsMasked(ref string Text)
        {
            if (Text == null)
                return true;
            Text = SetCorrectSpaces(Text);
            for (int i = 0; i < Text.Length; i++)
            {
                // '_' is neither checked nor changed here, but SetCorrectSpaces counts it as a
                // non-space when grouping, so "A_B" becomes "A_ B".
                if ((Text[i] != ' ') && (Text[i] != '_'))
                {
                    if ((Text[i] >= 'a') && (Text[i] <= 'f'))
                    {
                        char[] newText = Text.ToCharArray();
                        switch (newText[i])
                        {
                            case 'a':
                                newText[i] = 'A';
                                break;
                            case 'b':
                                newText[i] = 'B';
                                break;
                            case 'c':
                                newText[i] = 'C';
                                break;
                            case 'd':
                                newText[i] = 'D';
                                break;
                            case 'e':
                                newText[i] = 'E';
                                break;
                            case 'f':
                                newText[i] = 'F';
                                break;
                        }
                        Text = new String(newText);
                    }
                    else if ((Text[i] >= '0') && (Text[i] <= '9'))
                        continue;
                    else if ((Text[i] >= 'A') && (Text[i] <= 'F'))
                        continue;
                    else
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Used with a caret position: deletes one character around the caret, respaces, then
        /// validates like the masked variant.
        /// </summary>
        internal static bool TestAndFixTextSymbolsMasked(ref string curText, int caretIndex)
        {
            if (curText == null)
                return true;
            // The deletion happens before respacing, so caretIndex refers to the text exactly as
            // passed in.
            curText = CheckCharPosition(curText, caretIndex);
            curText = SetCorrectSpaces(curText);
            for (int i = 0; i < curText.Length; i++)
            {
                if ((curText[i] != ' ') && (curText[i] != '_'))
                {
                    if ((curText[i] >= 'a') && (curText[i] <= 'f'))
                    {
                        char[] newText = curText.ToCharArray();
                        switch (newText[i])
                        {
                            case 'a':
                                newText[i] = 'A';
                                break;
                            case 'b':
                                newText[i] = 'B';
                                break;
                            case 'c':
                                newText[i] = 'C';
                                break;
                            case 'd':
                                newText[i] = 'D';
                                break;
                            case 'e':
                                newText[i] = 'E';
                                break;
                            case 'f':
                                newText[i] = 'F';
                                break;
                        }
                        curText = new String(newText);
                    }
                    else if ((curText[i] >= '0') && (curText[i] <= '9'))
                        continue;
                    else if ((curText[i] >= 'A') && (curText[i] <= 'F'))
                        continue;
                    else
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A caret past the end removes the last character. A caret on a space moves the preceding
        /// character into it and drops the one after it, if there is one. Otherwise the character at
        /// the caret is removed.
        /// </summary>
        private static String CheckCharPosition(String curText, int caretIndex)
        {
            // Examples: "ABCD" with caret 1 gives "ACD"; "AB" with caret 5 gives "A"; "AB CD" with
            // caret 2 first becomes "A BCD", and removing index 3 then gives "A BD". Empty text
            // with any caret of zero or more is returned empty.
            char[] arr = curText.ToCharArray();
            string res = curText;
            if (arr.Count() <= caretIndex)
            {
                if (res.Length > 0)
                    res = res.Remove(res.Count() - 1, 1);
                return res;
            }
            if (arr[caretIndex] == ' ')
            {
                arr[caretIndex] = arr[caretIndex - 1];
                arr[caretIndex - 1] = ' ';

                res = new string(arr);
                if (res.Length > caretIndex + 1)
                    res = res.Remove(caretIndex + 1, 1);
            }
            else
            {
                res = new string(arr).Remove(caretIndex, 1);
            }

            return res;
        }

        /// <summary>
        /// Text is the input and mask the pattern. The pattern is not anchored, so a match anywhere
        /// in text counts, and a null argument makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public static bool CheckMask(String mask, String text)
        {
            return Regex.IsMatch(text, mask);
        }
    }
}
