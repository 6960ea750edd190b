using System;
using System.Text.RegularExpressions;

namespace AccountAlarm.Common.Global
{
    public class HtmlStrip
    {
        public static string StripHtml(string input)
        {
            // The non-greedy match stops at the first '>'. Without single-line mode, a tag that
            // spans a line break stays. A null input throws.
            input = Regex.Replace(input, "<.*?>", String.Empty);
            // &quot; is removed rather than turned into a quote mark.
            return Regex.Replace(input, "&quot;", String.Empty);
        }
    }
}
