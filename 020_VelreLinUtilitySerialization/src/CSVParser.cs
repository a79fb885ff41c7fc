/*
 * Turns comma-separated text into a JSON array of objects. The first line supplies the property
 * names, and each later non-empty line becomes one JObject keyed by those names. ParseCSV passes
 * each line to SplitLine, which walks the characters while tracking quote state and the positions
 * of doubled quotes. Each finished field goes through RemoveQuote and then Unescape before
 * ParseLine pairs it with its header.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace VelreLin.Utility.Serialization
{
    public class CSVParser
    {
        private const char separator = ',';
        private const char quote = '"';
        /// <summary>
        /// 半角カンマ区切りのCSVファイルをパースして、
        /// (一行目の0列, n行目の0列), (一行目の1列, n行目の1列)...と対になる辞書情報が集まったListとして返す
        /// </summary>
        public JArray ParseCSV(string filePath)
        {
            // The whole file is read into memory before parsing, and its first line becomes the
            // header row.
            return ParseCSV(File.ReadAllLines(filePath));
        }
        public JArray ParseCSV(IEnumerable<string> lines)
        {
            var parsedCsv = new JArray();
            List<string> columns = null;
            foreach (var line in lines)
            {
                // The first line is always used as the header list and never produces a row, even
                // when it is empty.
                if (columns == null)
                {
                    columns = SplitLine(line);
                    continue;
                }
                var row = ParseLine(columns, line);

                // ParseLine returns null for empty lines, so blank lines are skipped instead of
                // being added as empty objects.
                if(row != null)
                    parsedCsv.Add(row);
            }
            return parsedCsv;
        }

        private JObject ParseLine(List<string> columns, string line)
        {
            if (string.IsNullOrEmpty(line)) return null;
            var parsedLine = new JObject();
            var values = SplitLine(line);
            for (int i = 0; i < values.Count && i < columns.Count; i++)
            {
                // JObject.Add throws if two headers share the same name.
                parsedLine.Add(columns[i], JToken.FromObject(values[i]));
            }
            return parsedLine;
        }

        /// <summary>
        /// 一行の文字データを単語ごとに区切る
        /// </summary>
        /// <param name="line">一列のテキスト</param>
        private List<string> SplitLine(string line)
        {
            var parsedLine = new List<string>();
            // start holds the index of the previous separator, so -1 makes the first field begin
            // at index 0.
            int start = -1;
            bool isQuoting = false;
            bool hasQuoting = false;
            //CSV形式で""エスケープされるquoteのindexを一時的に格納しておく
            var escapeIndices = new List<int>();

            for (int i = 0; i < line.Length; i++)
            {
                char chr = line[i];

                if (chr == quote)
                {
                    //ダブルクォートでエスケープされているかを判定する
                    if(isQuoting && i + 1 < line.Length && line[i+1] == quote)
                    {
                        // The index is stored relative to the field's first character so Unescape
                        // can apply it to the extracted word. The i++ skips the second quote of
                        // the pair so it does not toggle quoting.
                        escapeIndices.Add(i - (start + 1));
                        i++;
                    }
                    else
                    {
                        isQuoting = !isQuoting;
                        // Once any quoted section opens, hasQuoting stays true until the field
                        // ends, which tells the word step to strip the surrounding quotes.
                        hasQuoting |= isQuoting;
                    }
                }

                bool isEndOfLine = i == line.Length - 1;
                bool isSeparator = chr == separator;

                // A comma inside quotes is kept as data. A line ending in a comma yields no
                // trailing empty field, because the last word is emitted at the separator itself.
                if ((isSeparator && !isQuoting) || isEndOfLine)
                {
                    int wordStart = start + 1;
                    int wordEnd = isEndOfLine && !isSeparator ? i : i - 1;	//改行文字を無視する
                    string word = line.Substring(wordStart, wordEnd - wordStart + 1);

                    if (hasQuoting)
                    {
                        // For the field "a""b" including its outer quotes, the recorded escape
                        // index is 2. Stripping the quotes gives a""b, and removing index 2 gives
                        // a"b.
                        word = RemoveQuote(word);
                    }
                    if (escapeIndices.Count > 0)
                    {
                        word = Unescape(word, escapeIndices);
                    }

                    parsedLine.Add(word);

                    // Per-field state is reset, and start moves to this separator so the next word
                    // begins just after it.
                    hasQuoting = false;
                    start = i;
                    escapeIndices.Clear();
                    continue;
                }
            }
            return parsedLine;
        }

        private string RemoveQuote(string value)
        {
            var trimmedValue = value.Trim();
            // Whitespace is trimmed only to test for surrounding quotes. If the field is not
            // wrapped in quotes, the original untrimmed value is returned.
            var withQuote = trimmedValue.Length >= 2 && trimmedValue.First() == quote && trimmedValue.Last() == quote;

            if (withQuote) trimmedValue = trimmedValue.Substring(1, trimmedValue.Length - 2);
            else trimmedValue = value;

            return trimmedValue;
        }

        private string Unescape(string value, List<int> escapeIndices)
        {
            string unescapedValue = value;

            // Removal runs from the highest index down, so each removal leaves the lower indices
            // still valid.
            for (int j = escapeIndices.Count - 1; j >= 0; j--)
            {
                unescapedValue = unescapedValue.Remove(escapeIndices[j], 1);
            }

            return unescapedValue;
        }
    }
}
