/*
 * Turns comma-separated text into a JSON array of objects, one object per data row, keyed by the
 * cells of the first line. ParseCSV takes the first line it sees as the header and splits it with
 * SplitLine. Each later line then goes through ParseLine, which splits it the same way and pairs
 * its cells with the header names. SplitLine walks the characters once while tracking quote state,
 * and hands each finished cell to RemoveQuote and Unescape. Every value stays a string, and each
 * line is split on its own, so quote state never carries from one line into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace VelreLin.Utility.GoogleSheet {
    public class CSVParser {
        private const char separator = ',';
        private const char quote = '"';

        public JArray ParseCSV (string filePath) {
            return ParseCSV (File.ReadAllLines (filePath));
        }

        public JArray ParseCSV (IEnumerable<string> lines) {
            JArray root = new JArray ();
            List<string> fields = null;
            foreach (string line in lines) {
                // The first line is the header even when it is empty; an empty header gives no
                // columns, so every data row becomes an empty object.
                if (fields == null) {
                    fields = SplitLine (line);
                } else {
                    JObject jsonRow = ParseLine (fields, line);
                    if (jsonRow != null) {
                        root.Add (jsonRow);
                    }
                }
            }
            return root;
        }

        /// <summary>
        /// Returns null for an empty line, and ParseCSV drops it. Cells past the header's count are
        /// ignored, and missing trailing cells leave their keys out: with header id,name, the row 7
        /// gives {"id":"7"}.
        /// </summary>
        private JObject ParseLine (List<string> columns, string line) {
            if (string.IsNullOrEmpty (line)) {
                return null;
            }
            var jsonRow = new JObject ();
            List<string> items = SplitLine (line);
            for (var j = 0; j < items.Count && j < columns.Count; j++) {
                // With duplicate header names the first column keeps the key and later ones only
                // log a warning.
                if (jsonRow.ContainsKey (columns[j])) {
                    Debug.LogWarning ("Cell[" + line + "," + j + "](" + columns[j] + ") : Can not add property.  Property with the same name already exists on object.");
                } else {
                    jsonRow.Add (columns[j], JToken.FromObject (items[j]));
                }
            }
            return jsonRow;
        }

        /// <summary>
        /// Example: the line "a""b",c splits into a"b and c.
        /// </summary>
        private List<string> SplitLine (string line) {
            var items = new List<string> ();
            var isInsideQuote = false;
            var quoted = false;
            var lastSplitIndex = -1;
            var escapeIndices = new List<int> ();
            for (var i = 0; i < line.Length; i++) {
                var current = line[i];

                switch (current) {
                    case quote:
                        {
                            var nextIndex = i + 1;
                            // Inside a quoted cell a doubled quote is an escaped quote: the toggle
                            // is skipped and the pair's offset is recorded.
                            var isNextQuote = isInsideQuote && (nextIndex < line.Length) && line[nextIndex] == quote;
                            if (!isNextQuote) {
                                isInsideQuote = !isInsideQuote;
                                quoted |= isInsideQuote;
                            } else {
                                // This is the offset of the pair's first quote within the raw
                                // cell. Once RemoveQuote drops the opening quote, the same offset
                                // points at the pair's second quote. In "a""b" the pair sits at 2,
                                // and the stripped a""b loses index 2 to become a"b.
                                var index = i - (lastSplitIndex + 1);

                                escapeIndices.Add (index);
                                // Steps past the second quote so it neither toggles the state nor
                                // counts as the closing quote.
                                i++;
                            }
                            break;
                        }
                }

                var isLastLine = i == line.Length - 1;
                var isSeparator = current == separator;
                var isSplitPoint = (isSeparator && !isInsideQuote) || isLastLine;

                if (isSplitPoint) {
                    var beginIndex = lastSplitIndex + 1;
                    // On the last character the cell includes it unless it is a comma; otherwise
                    // the cell ends just before the separator at i.
                    var endIndex = isLastLine && !isSeparator ? i : i - 1;
                    var length = endIndex - beginIndex + 1;

                    var item = line.Substring (beginIndex, length);

                    if (quoted) {
                        item = RemoveQuote (item);
                    }

                    var hasEscaping = escapeIndices.Count > 0;
                    if (hasEscaping) {
                        item = Unescape (item, escapeIndices);
                    }

                    items.Add (item);

                    // State is reset per cell so quoting and escapes never leak into the next
                    // cell.
                    quoted = false;
                    lastSplitIndex = i;
                    escapeIndices.Clear ();
                }
            }
            return items;
        }

        /// <summary>
        /// Trims and unwraps only when both ends are quotes; otherwise the untrimmed input comes
        /// back, so " x " stays " x ".
        /// </summary>
        private string RemoveQuote (string value) {
            var text = value.Trim ();
            var quoted = text.Length >= 2 && text.First () == quote && text.Last () == quote;

            if (quoted) {
                text = text.Substring (1, text.Length - 2);
            } else {
                text = value;
            }
            return text;
        }

        private string Unescape (string value, List<int> escapeIndices) {
            string text = value;

            // Removes from the highest offset down so that each removal leaves the lower offsets
            // still valid.
            for (int i = escapeIndices.Count - 1; i >= 0; i--) {
                text = text.Remove (escapeIndices[i], 1);
            }

            return text;
        }

    }
}
