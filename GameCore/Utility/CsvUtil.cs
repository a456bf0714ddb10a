using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GameCore
{
    public static class CsvUtil
    {
        public static List<List<string>> Parse(string content, char delimiter = ',', char qualifier = '"',
            bool includeEmptyRows = false)
        {
            using var reader = new StringReader(content);
            return Parse(reader, delimiter, qualifier, includeEmptyRows).ToList();
        }

        private static IEnumerable<List<string>> Parse(TextReader reader, char delimiter, char qualifier,
            bool includeEmptyRows = false)
        {
            bool inQuote = false;
            var record = new List<string>();
            var sb = new StringBuilder();
            while (reader.Peek() != -1)
            {
                var ch = (char) reader.Read();

                if (ch == '\n' || ch == '\r' && reader.Peek() == '\n')
                {
                    //cr+lf is consumed as a single line break
                    if (ch == '\r')
                        reader.Read();

                    //if we are inside a quoted string we need to just add the characters and move on
                    if (inQuote)
                    {
                        if (ch == '\r')
                            sb.Append('\r');
                        sb.Append('\n');
                    }
                    else
                    {
                        //add the final field and get ready for another record
                        if (record.Count > 0 || sb.Length > 0)
                        {
                            record.Add(sb.ToString());
                            sb.Clear();
                        }

                        if (includeEmptyRows || record.Count > 0)
                            yield return record.ToList();
                        record = new List<string>(record.Count);
                    }
                }
                else if (sb.Length == 0 && !inQuote)
                {
                    //handle qualified strings and empty values
                    if (ch == qualifier)

                        inQuote = true;
                    else if (ch == delimiter)
                    {
                        record.Add(sb.ToString());
                        sb.Clear();
                    }
                    else
                        sb.Append(ch);
                }
                else if (ch == delimiter)
                {
                    //fields are delimited
                    //if we are inQuote we need to just add it the char as it was intended to be
                    if (inQuote)
                        sb.Append(delimiter);
                    else
                    {
                        record.Add(sb.ToString());
                        sb.Clear();
                    }
                }
                else if (ch == qualifier)
                {
                    //if we are inQuote there are two possibilities
                    //A) we are closing the quote
                    //B) we have a escaped/dbl quote "" in a field  that needs to be 
                    //turned in a single quote in our string e.g. "he said ""I'm out of here"" and left".
                    if (inQuote)
                    {
                        if ((char) reader.Peek() == qualifier)
                        {
                            reader.Read();
                            sb.Append(qualifier);
                        }
                        else
                            inQuote = false;
                    }
                    else
                        sb.Append(ch);
                }
                else
                {
                    //all other cases
                    sb.Append(ch);
                }
            }

            //add the last record
            if (record.Count > 0 || sb.Length > 0)
                record.Add(sb.ToString());

            if (includeEmptyRows || record.Count > 0)
                yield return record.ToList();
        }

        public static string ToCsvString(this List<List<string>> rows, char delimiter = ',')
        {
            var fbuilder = new StringBuilder();

            for (int i = 0; i < rows.Count; ++i)
            {
                if (i > 0)
                {
                    fbuilder.AppendLine();
                }

                for (int j = 0; j < rows[i].Count; ++j)
                {
                    var text = rows[i][j];
                    if (text != null)
                    {
                        if (text.Contains(",") || text.IndexOf(delimiter) >= 0 || text.Contains("\"") || text.Contains("\n"))
                        {
                            text = "\"" + text.Replace("\"", "\"\"") + "\"";
                        }
                    }

                    fbuilder.Append(text);

                    if (j < rows[i].Count - 1)
                    {
                        fbuilder.Append(delimiter);
                    }
                }
            }

            return fbuilder.ToString();
        }
    }
}
