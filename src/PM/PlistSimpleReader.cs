/*
 * Pulls flat key/value pairs out of plist XML with a single regex instead of an XML parser.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace PM.Utils {
    public static class PlistSimpleReader {
        private static readonly Regex entry = new Regex(
            @"<key>(?<key>[^<]*)</key>\s*(?:<(?<type>string|integer|real)>(?<value>[^<]*)</\k<type>>|<(?<flag>true|false)\s*/>)");

        // the <key>/<value> pairs of a plist's dict; true/false become "true"/"false"
        public static Dictionary<string, string> LoadPlist(string text) {
            var result = new Dictionary<string, string>();
            foreach (Match match in entry.Matches(text)) {
                string value = match.Groups["flag"].Success ? match.Groups["flag"].Value : WebUtility.HtmlDecode(match.Groups["value"].Value);
                // Keys and values are HTML-decoded, so &amp; becomes &. A repeated key keeps its
                // last value.
                result[WebUtility.HtmlDecode(match.Groups["key"].Value)] = value;
            }
            return result;
        }
    }
}
