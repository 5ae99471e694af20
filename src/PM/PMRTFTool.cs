/*
 * Exports a list of console messages to an RTF file, escaping each text for RTF along the way.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace PM.Utils {
    public static class PMRTFTool {
        // writes the console's log as an RTF document: title, info line, then one line a message coloured by its type
        public static void SaveLogToRTF(string dirPath, string fileName, List<Console.ConsoleMessage> log, string title, string info) {
            var rtf = new StringBuilder();
            rtf.Append(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Courier New;}}");
            // Entry 0 of the colour table is the empty automatic entry, so ColorIndex picks 1
            // (black) for normal messages, 2 (red) for errors and exceptions, and 3 (dark yellow)
            // for warnings.
            rtf.Append(@"{\colortbl;\red0\green0\blue0;\red200\green0\blue0;\red180\green120\blue0;}");
            rtf.Append(@"\f0\fs20{\b\fs28 ").Append(Escape(title)).Append(@"}\par ");
            rtf.Append(Escape(info)).Append(@"\par\par ");
            for (int i = 0; i < log.Count; i++) {
                rtf.Append(@"\cf").Append(ColorIndex(log[i].type)).Append(' ');
                rtf.Append(Escape("[" + i + "] " + log[i].message)).Append(@"\par ");
            }
            rtf.Append('}');
            File.WriteAllText(Path.Combine(dirPath, fileName), rtf.ToString());
        }

        private static int ColorIndex(LogType type) {
            switch (type) {
                case LogType.Error:
                case LogType.Exception:
                    return 2;
                case LogType.Warning:
                    return 3;
                default:
                    return 1;
            }
        }

        private static string Escape(string text) {
            var result = new StringBuilder();
            foreach (char c in text) {
                if (c == '\\' || c == '{' || c == '}') {
                    result.Append('\\').Append(c);
                } else if (c == '\n') {
                    result.Append(@"\line ");
                } else if (c > 127) {
                    result.Append(@"\u").Append((int)(short)c).Append('?');
                } else if (c != '\r') {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
