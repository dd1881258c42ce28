/*
 * Byte-level helpers for XML text: removing CR bytes, and re-wrapping long lines by breaking them
 * after quoted attribute values and indenting continuation lines under the first attribute.
 * ToNormalizedXmlData splits on LF bytes, rewrites only rows at least lineSize bytes long whose
 * whole text can be cut into matching chunks, and joins the rows again with LF.
 */
namespace Melnoro.CfgFiles.Common.Wrappers.Xml
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;

  using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

  public static class XmlNormalizer
  {
    private const char NextLineSeparator = '\n';

    private const char SpaceSymbol = ' ';

    private const int DefaultLineSize = 100;

    // regular expression для тэгов
    private const string RegExpStartXmlTagPattern = @"(\s*\<[^\s]+\s+)";

    /// <summary>
    /// Together with lineSize these form a chunk pattern: optional whitespace, 1 to lineSize
    /// non-newline characters ending in a double quote, then one or more whitespace, '/' or '&gt;'
    /// characters.
    /// </summary>
    private const string RegExpLimitLineXmlDataGroupPart1 = @"(\s*[^\n]{1,";

    private const string RegExpLimitLineXmlDataGroupPart2 = @"}\"")[\s/>]+";

    public static byte[] ToLinuxXmlData(byte[] data)
    {
      if (data.IsNullOrEmpty())
      {
        return data;
      }

      return data.Where(b => b != '\r').ToArray();
    }

    public static T[] SubArray<T>(this T[] data, int index, int length)
    {
      // Returns null, not an empty array, when data is empty or the range runs past its end.
      if (data.IsNullOrEmpty() || index + length > data.Length)
      {
        return null;
      }

      T[] result = new T[length];
      Array.Copy(data, index, result, 0, length);
      return result;
    }

    public static byte[] ToNormalizedXmlData(byte[] data, Encoding encoding, int lineSize = DefaultLineSize)
    {
      if (data.IsNullOrEmpty())
      {
        return data;
      }

      List<byte[]> rows = new List<byte[]>();

      int i = 0, lastLineBegin = 0;
      foreach (byte b in data)
      {
        if (b == NextLineSeparator)
        {
          // Empty lines are dropped, so consecutive LFs collapse into one break.
          byte[] iterRow = data.SubArray(lastLineBegin, i - lastLineBegin);
          if (!iterRow.IsNullOrEmpty())
          {
            rows.Add(iterRow);
          }

          lastLineBegin = i + 1;
        }

        i++;
      }

      if (lastLineBegin < data.Length)
      {
        byte[] iterRowLast = data.SubArray(lastLineBegin, i - lastLineBegin);
        if (!iterRowLast.IsNullOrEmpty())
        {
          rows.Add(iterRowLast);
        }
      }

      if (rows.IsNullOrEmpty())
      {
        return data;
      }

      Regex startXmlTagRegex = new Regex(RegExpStartXmlTagPattern), regexLimitLineXmlDataGroup = new Regex(RegExpLimitLineXmlDataGroupPart1 + lineSize + RegExpLimitLineXmlDataGroupPart2);
      int countSpaceKeepPrefix = 0, countInvalid = 0;
      foreach (byte[] iterRow in rows.ToList())
      {
        if (iterRow.Length < lineSize)
        {
          // countInvalid advances for every row, short or not, so it is the index of the current
          // row in rows.
          countInvalid++;
          continue;
        }

        string rowValue = encoding.GetString(iterRow);
        Match startXmlTagMatch = startXmlTagRegex.Match(rowValue);
        if (startXmlTagMatch.Success)
        {
          // The opening tag plus the whitespace after it sets the indent; a row without a match
          // reuses the previous row's indent.
          countSpaceKeepPrefix = startXmlTagMatch.Length;
        }

        MatchCollection splitRowValues = regexLimitLineXmlDataGroup.Matches(rowValue);
        string newRowValue = string.Empty;
        int coveredLength = 0;

        for (int j = 0; j < splitRowValues.Count; j++)
        {
          Match matchformattedRow = splitRowValues[j];

          // Chunks must follow each other without gaps from the start of the row; otherwise the
          // row is left unchanged.
          if (!matchformattedRow.Success || matchformattedRow.Index != coveredLength)
          {
            newRowValue = string.Empty;
            break;
          }

          coveredLength += matchformattedRow.Length;

          if (j != 0)
          {
            for (int k = 0; k < countSpaceKeepPrefix; k++)
            {
              newRowValue += SpaceSymbol;
            }
          }

          newRowValue += matchformattedRow.Value;
          if (!string.IsNullOrWhiteSpace(newRowValue) && j + 1 != splitRowValues.Count)
          {
            newRowValue += NextLineSeparator;
          }
        }

        // With lineSize 10, '<x a="1111" b="2222"/>' (22 chars, indent 3 from '<x ') matches '<x
        // a="1111" ' and 'b="2222"/>', covering all 22 chars, and becomes '<x a="1111" ', an LF,
        // three spaces and 'b="2222"/>'.
        if (!string.IsNullOrWhiteSpace(newRowValue) && coveredLength == rowValue.Length)
        {
          rows[countInvalid] = encoding.GetBytes(newRowValue);
        }
        countInvalid++;
      }

      // Room for every row plus one LF between rows, so the output has no trailing LF even if the
      // input had one.
      byte[] formattedData = new byte[rows.Aggregate(0, (total, next) => total + next.Length) + rows.Count - 1];
      lastLineBegin = 0;

      foreach (byte[] row in rows)
      {
        if (row.IsNullOrEmpty())
        {
          continue;
        }

        Array.Copy(row, 0, formattedData, lastLineBegin, row.Length);
        lastLineBegin += row.Length;

        if (lastLineBegin >= formattedData.Length)
        {
          continue;
        }

        formattedData[lastLineBegin++] = (byte)NextLineSeparator;
      }

      return formattedData;
    }
  }
}
