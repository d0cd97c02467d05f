/*
 * Static text helpers for the game's UI. They parse numbers, ranges, enum names and modifier
 * strings such as "+10%(3)" into values, and they turn values back into rich-text strings with
 * <color>, <nobr> and <line-height> tags. Colour choices go through a Colorize style, which
 * selects the VisualTweak plain palette, the Tooltip palette or the Vagrus palette. The parsers
 * share a few primitives: Sub for index arithmetic, IsInteger and the character tests for
 * validation, and SeparateList to grow a comma-separated error string that callers pass by ref.
 * Apart from the two fixed Roman numeral tables, no state is kept between calls.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// This class sits in the global namespace, so it takes precedence over System.String imported by
/// using System, and String.X calls resolve here. The keyword string still means System.String.
/// </summary>
public static class String {

  // *** STRING HANDLING ***

    public static bool IsNullOrEmpty(string str) => string.IsNullOrEmpty(str);

    /// <summary>
    /// Ordinal comparison orders by UTF-16 code units, independent of culture, so "B" sorts before
    /// "a".
    /// </summary>
    public static int CompareOrder(string a, string b) => string.CompareOrdinal(a, b);

    /// <summary>
    /// Joins with separator1 between items and separator2 before the last item: {"a","b","c"} gives
    /// "a, b, and c". Two items give "a, and b", because the loop runs only for the middle items.
    /// </summary>
    public static string JoinAnd(object[] list, string separator1 = ", ", string separator2 = ", and ") {

        // An empty array yields "", and a single item is returned without any separator.
        if (list.Length == 0) return "";
        if (list.Length == 1) return list[0].ToString();

        StringBuilder sb = new StringBuilder();

        sb.Append(list[0].ToString());

        for (int n = 1; n < list.Length - 1; n++) {
            sb.Append(separator1);
            sb.Append(list[n].ToString());
        }

        sb.Append(separator2);

        sb.Append(list[list.Length - 1].ToString());

        return sb.ToString();

    }

    /// <summary>
    /// Takes the subject by ref and writes the result back, because string.Replace returns a new
    /// string and leaves the original unchanged.
    /// </summary>
    public static void Replace(ref string subject, string search, string replace) {

        subject = subject.Replace(search, replace);

    }

    /// <summary>
    /// Same as the overload above, with the number converted through Convert.ToString, which
    /// formats with the current culture.
    /// </summary>
    public static void Replace(ref string subject, string search, int replace) {

        subject = subject.Replace(search, Convert.ToString(replace));

    }

    /// <summary>
    /// Roman numeral digits indexed by value. romanList1 holds units 0 to 9 and romanList2 holds
    /// tens 0 to 10, where index 10 is "C" so that ToRoman can reach 100. Index 0 is empty, so a
    /// zero digit adds nothing.
    /// </summary>
    static string[] romanList1 = { "", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX"  };
    static string[] romanList2 = { "", "X", "XX", "XXX", "XL", "L", "LX", "LXX", "LXXX", "XC", "C"  };

    /// <summary>
    /// Keeps only ASCII letters and digits, dropping spaces and punctuation, then lowercases:
    /// "Hello, World 2!" becomes "helloworld2".
    /// </summary>
    public static string CleanLowerTrim(string subject) {

        string newSubject = "";

        foreach (char ch in subject) {
            if (IsAlphaNumeric(ch)) newSubject += Convert.ToString(ch);
        }

        return newSubject.ToLower().Trim();
    }

    /// <summary>
    /// Rewrites bracket colour tags into rich-text &lt;color=...&gt; tags. Paper takes the plain
    /// VisualTweak palette, Tooltip takes Tooltip's colours, and any other style, None included,
    /// takes the Vagrus palette. Outside Tooltip, yellow, orange, purple and gray all map to black.
    /// </summary>
    public static void ReplaceColors(ref string subject, Colorize colorize = Colorize.Tooltip) {
        subject = subject.Replace("[white]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Black : (
                colorize == Colorize.Tooltip ? Tooltip.white : VisualTweak.VagrusBlack
            ))
        ) + ">");

        subject = subject.Replace("[black]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Black : (
                colorize == Colorize.Tooltip ? Tooltip.white : VisualTweak.VagrusBlack
            ))
        ) + ">");

        subject = subject.Replace("[red]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Red : (
                colorize == Colorize.Tooltip ? Tooltip.red : VisualTweak.VagrusRed
            ))
        ) + ">");

        subject = subject.Replace("[green]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Green : (
                colorize == Colorize.Tooltip ? Tooltip.green : VisualTweak.VagrusGreen
            ))
        ) + ">");

        subject = subject.Replace("[blue]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Blue : (
                colorize == Colorize.Tooltip ? Tooltip.blue : VisualTweak.VagrusBlue
            ))
        ) + ">");

        subject = subject.Replace("[yellow]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Black : (
                colorize == Colorize.Tooltip ? Tooltip.yellow : VisualTweak.VagrusBlack
            ))
        ) + ">");

        subject = subject.Replace("[orange]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Black : (
                colorize == Colorize.Tooltip ? Tooltip.orange : VisualTweak.VagrusBlack
            ))
        ) + ">");

        subject = subject.Replace("[purple]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Black : (
                colorize == Colorize.Tooltip ? Tooltip.purple : VisualTweak.VagrusBlack
            ))
        ) + ">");

        subject = subject.Replace("[gray]", "<color=" + (
            (colorize == Colorize.Paper ? VisualTweak.Black : (
                colorize == Colorize.Tooltip ? Tooltip.gray : VisualTweak.VagrusBlack
            ))
        ) + ">");

        // Each opening tag is closed in the source text by a plain "[]", which becomes a generic
        // closing tag.
        subject = subject.Replace("[]", "</color>");

    }


  // *** NUMBER TO STRING ***

    // return substring. Support for negative index and length.
    public static string Sub(this string str, int _start, int _len = 0) {
        // A negative start counts from the end, and a length of zero or less means "stop that many
        // characters before the end". Sub("abcdef", -2) gives "ef" and Sub("abcdef", 1, -1) gives
        // "bcde". Out-of-range values are clamped or give "" instead of throwing.
        int    len = str.Length;
        int start = 0;

        start = (_start < 0)?len + _start : _start;
        if (start < 0) start = 0;

        int sublen = (_len <= 0)?len + _len - start : _len;

        if (sublen <= 0) return "";
        if (start >= len) return "";
        // Clamps an over-long length: Sub("abc", 1, 10) returns "bc".
        if (start + sublen > len) sublen = len - start;

        return str.Substring(start, sublen);
    }

    /// <summary>
    /// Accepts only plain ASCII digits, so signs, spaces and decimal points fail, and an empty
    /// string is not an integer. The 10-character cap matches the digit count of int.MaxValue.
    /// </summary>
    public static bool IsInteger(string str) {

        int len = str.Length;

        if (len == 0 || len > 10) return false;

        foreach (char ch in str) {
            if (ch < '0' || ch > '9') return false;
        }

        return true;
    }

    /// <summary>
    /// Integer parsing is tried first, so whole-number text builds an integer MinMax. Other text
    /// falls to the float overload, which reports success even when a part does not parse and
    /// leaves that part at 0.
    /// </summary>
    public static MinMax ParseMinMax(string str) {
        int _min, _max;

        if (ParseValueRange(str, out _min, out _max)) return new MinMax(_min, _max);

        float __min, __max;

        if (ParseValueRange(str, out __min, out __max)) return new MinMax(__min, __max);

        return null;
    }

    // valid strings: "123" -> (123, 123), "123 - 100" -> (123, 100), "-125" -> (-125, -125).
    public static bool ParseValueRange(string str, out float v1, out float v2) {
        v1 = 0; v2 = 0;

        string s = str.Trim();

        // A leading minus is noted and stripped first, so Split('-') sees only the dash between
        // the two bounds.
        bool negative = s.Length > 0 && s[0] == '-';

        if (negative) s = Sub(s, 1, 0);
        // ignore dash at the beginning

        string[] unit = s.Split('-');

        // Exactly two parts means a range. Text with two or more inner dashes splits into three or
        // more parts and is parsed whole in the else branch; there TryParse fails and v1 stays 0.
        if (unit.Length == 2) {
            string S1 = unit[0].Trim();
            string S2 = unit[1].Trim();

            // NumberStyles.AllowDecimalPoint permits a decimal point but no sign, and
            // InvariantCulture makes "1.5" parse the same in every locale.
            float.TryParse(S1, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v1);
            float.TryParse(S2, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v2);

            return true;
        } else {
            float.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v1);

            // Restores the stripped sign for a single value: "-125" is parsed as 125, then becomes
            // -125.
            if (negative) v1 = -v1;

            v2 = v1;

            return true;
        }
    }


    // valid strings: "123" -> (123, 123), "123 - 100" -> (123, 100), "-125" -> (-125, -125).
    public static bool ParseValueRange(string str, out int v1, out int v2, char separator = '-') {
        // Unlike the float overload, this one checks every part with IsInteger and returns false
        // otherwise, so "1.5" or "abc" fail. The separator can be changed, e.g. ':' for "3:7".
        v1 = 0; v2 = 0;

        string s = str.Trim();

        bool negative = s.Length > 0 && s[0] == '-';

        if (negative) s = Sub(s, 1, 0);
        // ignore dash at the beginning

        string[] unit = s.Split(separator);

        if (unit.Length == 2) {
            string S1 = unit[0].Trim();
            string S2 = unit[1].Trim();
            if (!IsInteger(S1) || !IsInteger(S2)) return false;

            int.TryParse(S1, out v1);
            int.TryParse(S2, out v2);

            return true;
        } else {
            if (!IsInteger(s)) return false;

            int.TryParse(s, out v1);

            if (negative) v1 = -v1;

            v2 = v1;

            return true;
        }
    }

    /// <summary>
    /// Uses the same grammar as the integer ParseValueRange, but the ref outputs are written only
    /// on success, so a failure leaves the caller's previous values unchanged. range tells whether
    /// two parts were given: "4-9" sets 4, 9 and true, while "7" sets 7, 7 and false.
    /// </summary>
    public static bool ParseValueRangeIfValid(string str, ref int v1, ref int v2, ref bool range, char separator = '-') {
        int _v1 = 0, _v2 = 0;

        string s = str.Trim();

        bool negative = s.Length > 0 && s[0] == '-';

        if (negative) s = Sub(s, 1, 0);

        string[] unit = s.Split(separator);

        if (unit.Length == 2) {
            string S1 = unit[0].Trim();
            string S2 = unit[1].Trim();
            if (!IsInteger(S1) || !IsInteger(S2)) {
                return false;
            }

            int.TryParse(S1, out _v1);
            int.TryParse(S2, out _v2);

            v1 = _v1;
            v2 = _v2;
            range = true;

            return true;
        } else {
            if (!IsInteger(s)) {
                return false;
            }

            int.TryParse(s, out _v1);

            if (negative) _v1 = -_v1;

            _v2 = _v1;

            v1 = _v1;
            v2 = _v2;
            range = false;

            return true;
        }
    }

    /// <summary>
    /// An empty string returns true, because no character fails the test.
    /// </summary>
    public static bool IsAlphaNumeric(string str) {
        foreach (char ch in str) {
            if (!IsAlphaNumeric(ch)) return false;
        }

        return true;
    }

    public static bool IsAlphaNumericUnderscore(string str) {
        foreach (char ch in str) {
            if (!IsAlphaNumericUnderscore(ch)) return false;
        }

        return true;
    }


    /// <summary>
    /// These character tests are ASCII-only: accented letters and non-ASCII digits return false.
    /// </summary>
    public static bool IsCapital(char ch) {
        if (ch < 'A' || ch > 'Z') return false;
        return true;
    }

    public static bool IsAlpha(char ch) {
        if ((ch < 'a' || ch > 'z') && (ch < 'A' || ch > 'Z')) return false;
        return true;
    }

    public static bool IsAlphaNumeric(char ch) {
        // The nested ifs act as an AND of three out-of-range tests, so a character is rejected
        // only when it lies outside a–z, A–Z and 0–9 alike.
        if (ch < 'a' || ch > 'z')
            if (ch < 'A' || ch > 'Z')
                if (ch < '0' || ch > '9') return false;

        return true;
    }

    public static bool IsAlphaNumericUnderscore(char ch) {
        // Uses the same nesting with a fourth test, so '_' is the one extra character accepted.
        if (ch < 'a' || ch > 'z')
            if (ch < 'A' || ch > 'Z')
                if (ch < '0' || ch > '9')
                if (ch != '_') return false;

        return true;
    }

    public static bool IsNumber(char ch) {
        if (ch < '0' || ch > '9') return false;
        return true;
    }

    /// <summary>
    /// Only these seven marks count; ':', '-' and brackets do not.
    /// </summary>
    public static bool IsPunct(char ch) {

        switch(ch) {
            case '.':
            case ',':
            case '!':
            case '?':
            case ';':
            case '\'':
            case '"':
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only the first character changes: "hello world" gives "Hello world", and "" gives "".
    /// </summary>
    public static string UppercaseFirst(string str) {
        if (str.Length == 0) return "";

        return Char.ToUpper(str[0]) + Sub(str, 1, 0);
    }

    /// <summary>
    /// Supports 0 to 100. Negatives clamp to 0 and give "". 47 splits into tens 4 and units 7,
    /// giving "XL" + "VII". 100 uses the tens entry "C". Anything larger yields "?".
    /// </summary>
    public static string ToRoman(this int _num) {
        int num = _num;

        if (num < 0) num = 0;

        int units = num % 10;
        int tens = num / 10;

        if (num <= 100) {
            return romanList2[tens] + romanList1[units];
        } else {
            return "?";
        }
    }

    /// <summary>
    /// Drops everything from '&lt;' to the next '&gt;', tags included, so "a&lt;b&gt;c" gives "ac".
    /// A '&lt;' with no closing '&gt;' drops the rest of the text, while a stray '&gt;' outside a
    /// tag is kept.
    /// </summary>
    public static string RemoveRichFormat(string text) {
        string newText = "";
        bool skip = false;

        foreach (char ch in text) {
            if (!skip && ch == '<') skip = true;
            else if (skip && ch == '>') skip = false;
            else if (!skip) newText += Convert.ToString(ch);
        }

        return newText;
    }

    /// <summary>
    /// Spaces are removed and case is ignored, so ParseEnum("set value", ModType.Unknown) gives
    /// ModType.SetValue.
    /// </summary>
    public static T ParseEnum<T>(string value, T defaultValue) {
        string v = value.Replace(" ", "");

        // Enum.Parse would accept a numeric string even when no member has that value, and would
        // also accept comma-separated member lists; the digit and alphanumeric checks turn both
        // into defaultValue. An empty string passes both checks, then throws in Enum.Parse, which
        // also gives defaultValue.
        if (IsInteger(v)) return defaultValue;
        if (!IsAlphaNumeric(v)) return defaultValue;

        T result;

        try {
            result = (T)System.Enum.Parse(typeof(T), v, true);
        } catch (System.ArgumentException) {
            return defaultValue;
        }

        return result;
    }

    /// <summary>
    /// Inserts a space before each capital after the first character, so SetValue gives "Set
    /// Value". Runs of capitals are split letter by letter: "ABC" gives "A B C".
    /// </summary>
    public static string EnumToReadable<T>(T value) {

        string str = value.ToString();
        string s = "";

        for (int i = 0; i < str.Length; i++) {

            char ch = str[i];

            if (IsCapital(ch) && i > 0) s += " ";

            s += ch;

        }

        return s;
    }

    /// <summary>
    /// Returns 0 both for "0" and for text that int.TryParse rejects, so callers cannot tell the
    /// two apart.
    /// </summary>
    public static int ToInteger(string str) {
        int val; 
        if (!int.TryParse(str, out val)) return 0;
        return val;
    }

    /// <summary>
    /// Maps a Colorize style to a hex colour string for use inside a &lt;color=...&gt; tag.
    /// </summary>
    public static string RedColorize(Colorize colorize) {
        if (colorize == Colorize.Paper) return VisualTweak.Red;
        if (colorize == Colorize.Vagrus) return VisualTweak.VagrusRed;
        if (colorize == Colorize.Tooltip) return Tooltip.red;
        // The None style and any other unlisted style get black.
        return "#000";
    }

    /// <summary>
    /// Same mapping as RedColorize, using the green entries, with the same black fallback.
    /// </summary>
    public static string GreenColorize(Colorize colorize) {
        if (colorize == Colorize.Paper) return VisualTweak.Green;
        if (colorize == Colorize.Vagrus) return VisualTweak.VagrusGreen;
        if (colorize == Colorize.Tooltip) return Tooltip.green;
        return "#000";
    }

    /// <summary>
    /// Wraps each '+' or '-' directly followed by a digit, together with the digits after it, in a
    /// green or red tag. The tag closes before the first non-digit, so "gain +5 gold" colours only
    /// "+5", and "+1.5" closes at the point, colouring only "+1". A sign with a space after it, as
    /// in "a - 3", stays plain.
    /// </summary>
    public static string ColorizeSigned(string input, Colorize colorize = Colorize.Paper) {
        string output = "";
        int len = input.Length;

        bool startedChange = false;

        for (int i = 0; i < len; i++) {
            char ch = input[i];
            // '\0' is used past the end of the input, so a trailing sign never opens a tag.
            char chNext = i < len - 1 ? input[i + 1] : '\0';

            if (IsNumber(chNext)) {
                if (ch == '+') {
                    output += "<color=" + GreenColorize(colorize) + ">" + ch;
                    startedChange = true;
                    continue;
                } else if (ch == '-') {
                    output += "<color=" + RedColorize(colorize) + ">" + ch;
                    startedChange = true;
                    continue;
                }

            }

            if (startedChange && !IsNumber(ch)) {
                output += "</color>" + ch;
                startedChange = false;
            } else output += Convert.ToString(ch);
        }

        // Closes a tag still open when the input ends on a digit.
        if (startedChange) output += "</color>";

        return output;
    }

    public static string RemoveAdd(bool remove, string post) {
        return (remove ? "remove " : "add ") + post ;
    }

    /// <summary>
    /// Prepends ch until the length reaches minlen, so PrePad("7") gives "07". Strings already long
    /// enough are returned unchanged.
    /// </summary>
    public static string PrePad (string str, int minlen = 2, char ch = '0') {
        string s = str;
        while (s.Length < minlen) s = Convert.ToString(ch) + s;
        return s;
    }

    /// <summary>
    /// Returns only the sign character and treats zero as "+".
    /// </summary>
    public static string ForceSign(int val) {
        return val < 0 ? "-" : "+";

    }

    /// <summary>
    /// Zero gives "0", or "+0" when noZeroSign is false. Negatives keep the minus from ToString.
    /// </summary>
    public static string Sign(this int val, bool noZeroSign = true) {
        if (val == 0 && noZeroSign) return "0";
        return val < 0 ? val.ToString() : "+" + val.ToString();
    }

    public static string Sign(float val, bool noZeroSign = true, int digits = 2) {
        if (val == 0 && noZeroSign) return "0";

        string s = "";
        // Rounds to the given number of decimals: 1.2345 with digits 2 becomes RoundToInt(123.45)
        // = 123, then 1.23, shown as "+1.23". The zero check runs before rounding, so -0.001
        // rounds to 0 and is shown as "+0".
        val = Mathf.RoundToInt(val * Mathf.Pow(10, digits)) / Mathf.Pow(10, digits);

        if (val >= 0) s += "+";

        s += Convert.ToString(val);

        return s;
    }

    /// <summary>
    /// Hides a magnitude of one: 0 and 1 give "", -1 gives "-", 2 or more get a "+", and -2 or
    /// below print as they are.
    /// </summary>
    public static string Show2orMore (int val) {
        if (val == 0 || val == 1) return "";
        else if (val == -1) return "-";
        else if (val >= 2) return "+" + val.ToString();
        else return val.ToString();
    }

    /// <summary>
    /// Appends the suffix unless num is exactly 1, so both S("day", 0) and S("day", -1) give
    /// "days".
    /// </summary>
    public static string S (string str, int num, string post = "s") {
        return str + (num == 1 ? "" : post);
    }

    /// <summary>
    /// Treats 1 and -1 as singular, and wraps the result in &lt;nobr&gt; so the number and word
    /// stay on one line: Plural(3, "day") gives "&lt;nobr&gt;3 days&lt;/nobr&gt;".
    /// </summary>
    public static string Plural(int num, string str, string post = "s") {
        return num == -1 || num == 1 ? "<nobr>" + num + " " + str + "</nobr>" : "<nobr>" + num + " " + str + post + "</nobr>";
    }

    /// <summary>
    /// The number goes through Sign, so PluralSign(2, "day") gives "&lt;nobr&gt;+2
    /// days&lt;/nobr&gt;" and zero shows as "0 days".
    /// </summary>
    public static string PluralSign(int num, string str, string post = "s") {
        return num == -1 || num == 1 ? "<nobr>" + Sign(num) + " " + str + "</nobr>" : "<nobr>" + Sign(num) + " " + str + post + "</nobr>";
    }

    /// <summary>
    /// Adds the separator only when src already has text, so the first entry gets no leading comma.
    /// The parsers collect their error messages this way.
    /// </summary>
    public static void SeparateList(ref string src, string add, string separator = ", ") {
        if (src.Length > 0) src += separator;
        src += add;
    }

    /// <summary>
    /// Reads whitespace-separated tokens in pairs: a modifier such as "+5" or "-10%", then an enum
    /// property name. Each bad pair adds a message to error and is skipped, so the list holds only
    /// the pairs that parsed. A trailing token without a partner is ignored silently.
    /// </summary>
    public static List<ImpactBlock> ParseImpactField(string field, ref string error) {
        List<ImpactBlock> impactBlocks = new List<ImpactBlock>();

        // Split() with no arguments splits on any whitespace and keeps empty entries. An empty
        // modifier token is the case reported as "missing value".
        string[] blocks = field.Split();

        for (int i = 0; i < blocks.Length; i += 2) {
            string modString = blocks[i].Trim();
            string parString = i + 1 < blocks.Length ? blocks[i + 1].Trim() : "";

            if (parString.Length == 0) continue;
            if (modString.Length == 0) {
                String.SeparateList(ref error, "missing value", ", ");
                continue;
            }

            ModValue mod;

            if (!String.ParseModification(modString, out mod, ref error)) continue;

            // Any name that is not a member comes back as Unknown and is reported as an unknown
            // property.
            ImpactProperty par = String.ParseEnum(parString, ImpactProperty.Unknown);

            if (par == ImpactProperty.Unknown) {
                String.SeparateList(ref error, "unknown property (" + parString + ")", ", ");
                continue;
            }

            impactBlocks.Add(new ImpactBlock(par, mod));
        }

        return impactBlocks;
    }

    /// <summary>
    /// Overload that discards the error text and returns only success.
    /// </summary>
    public static bool ParseModification(string input, out ModValue mod) {
        string error = "";
        return ParseModification(input, out mod, ref error);
    }

    /// <summary>
    /// Expects one leading sign character, then a whole number, or a function name after '@'. A '%'
    /// marks a percentage, and an integer in parentheses sets the limit. Tracing "+10%(3)": cutting
    /// out the limit 3 leaves "+10%", removing the '%' leaves "+10", and '+' picks AddPercent, so
    /// the value is 10 with limit 3.
    /// </summary>
    public static bool ParseModification(string input, out ModValue mod, ref string error) {
        mod = new ModValue(0, ModType.Unknown);
        string str = input.Trim();

        // Blank input counts as success, with value 0 and type Unknown.
        if (str.Length == 0) return true;

        int percent = str.IndexOf("%");
        int parOpen = str.IndexOf("(");
        int parClose = str.IndexOf(")");

        // The limit text is taken only when '(' comes before ')' with something between them. If
        // that text is not an integer, the parentheses stay in str and the later number parse
        // fails.
        string limitStr = (parOpen != -1 && parClose != -1 && parOpen + 1 < parClose) ? String.Sub(str, parOpen + 1, parClose - (parOpen + 1)) : "";

        int limit = 0;

        if (limitStr.Length > 0 && int.TryParse(limitStr, out limit)) {
            // A negative limit is clamped to 0, which is the same as no limit.
            if (limit < 0) limit = 0;
            str = String.Sub(str, 0, parOpen) + String.Sub(str, parClose + 1);
        }

        bool percented = percent != -1;

        if (percented)
            str = String.Sub(str, 0, percent) + String.Sub(str, percent + 1);

        int dir = 0;
        ModType type = ModType.Unknown;

        // The digits stay unsigned in str, and dir carries the direction, multiplying the parsed
        // value later. '=' sets a value and clears any limit, '~' gives a target value, and '@'
        // names a function.
        if (str[0] == '=') { dir = 1; type = ModType.SetValue; limit = 0; }
        else if (str[0] == '+') { dir = 1; type = percented ? ModType.AddPercent : ModType.AddValue; }
        else if (str[0] == '-') { dir = -1; type = percented ? ModType.AddPercent : ModType.AddValue; }
        else if (str[0] == '~') { dir = 1; type = ModType.TargetValue; }
        else if (str[0] == '@') type = ModType.Function;
        else {
            String.SeparateList(ref error, "unknown sign (" + str[0] + ")", ", ");
            return false;
        }

        mod.limit = limit;

        if (type != ModType.Unknown)
            str = str.Substring(1, str.Length - 1);

        if (type == ModType.Function) {
            mod.custom = str;
            mod.type = ModType.Function;
        } else {
            int val;
            // The sign character is already gone at this point, so "-5" reaches here as "5" and
            // dir turns it into -5.
            if (!int.TryParse(str, out val)) {
                String.SeparateList(ref error, "invalid numeric (" + str + ")", ", ");
                return false;
            }
            mod.value = val * dir;
            mod.type = type;
        }

        return true;

    }

    /// <summary>
    /// When the effect's property has lowerIsBetter, the colours are flipped, so a rise shows red
    /// and a fall shows green. With no property, the normal colours are kept.
    /// </summary>
    public static string FormatEffect(Effect effect, int qty = 1, Colorize colorize = Colorize.Paper) {
        return FormatModValue(effect.mod, qty, colorize, effect.property != null && effect.property.lowerIsBetter);
    }

    /// <summary>
    /// Colours the effect title by the sign of its mod value. A title with '|' is split there: the
    /// first part takes the sign colour, the second part always takes Tooltip.white, and any text
    /// after a second '|' is dropped.
    /// </summary>
    public static string FormatCustomEffect(Effect effect, Colorize colorize = Colorize.Paper) {
        string title = effect.GetTitle();

        if (colorize == Colorize.None) return title;

        string colorDefault = colorize == Colorize.Paper ? VisualTweak.Black : (colorize == Colorize.Tooltip ? Tooltip.white : VisualTweak.VagrusBlack);
        string colorGreen = colorize == Colorize.Paper ? VisualTweak.Green : (colorize == Colorize.Tooltip ? Tooltip.green : VisualTweak.VagrusGreen);
        string colorRed = colorize == Colorize.Paper ? VisualTweak.Red : (colorize == Colorize.Tooltip ? Tooltip.red : VisualTweak.VagrusRed);

        string s = colorDefault;

        if (effect.mod.value > 0) s = colorGreen;
        else if (effect.mod.value < 0) s = colorRed;

        if (title.Contains("|")) {
            string[] pair = title.Split('|');
            return "<color=" + s + ">" + pair[0] + "</color><color=" + Tooltip.white + ">" + pair[1] + "</color>";
        }

        return "<color=" + s + ">" + title + "</color>";
    }

    /// <summary>
    /// The shown number is mod.value * qty * extraMultiplier rounded to an int, so an AddPercent of
    /// 5 with qty 3 gives "+15%". Additive types always print. Set, target and function types, and
    /// the limit suffix, print only when verbose; otherwise only an empty colour tag remains.
    /// </summary>
    public static string FormatModValue(ModValue mod, int qty = 1, Colorize colorize = Colorize.Paper, bool flipColor = false, bool verbose = true, bool showsign = true, float extraMultiplier = 1f) {

        string output = "";

        int value = Mathf.RoundToInt(mod.value * qty * extraMultiplier);

        if (mod.type == ModType.AddPercent) {
            // Sign(value, false) prints zero as "+0". With showsign off, only the magnitude is
            // shown, so -5 becomes "5%".
            if (showsign) output += Sign(value, false) + "%";
            else output += Mathf.Abs(value).ToString() + "%";

        } else if (mod.type == ModType.AddValue) {
            if (showsign) output += Sign(value, false);
            else output += Mathf.Abs(value).ToString();
        } else {
            if (verbose) {
                if (mod.type == ModType.SetValue) output += "=" + value;
                else if (mod.type == ModType.TargetValue) output += "~" + value;
                else if (mod.custom.Length > 0) output += "@" + mod.custom + " " + value;
                else if (mod.method) output += "@" + mod.method.GetName() + " " + value;
                else output +="+0";
            }
        }

        if (verbose) if (mod.limit > 0) output += "(" + mod.limit + ")";

        if (colorize == Colorize.None) return output;

        string colorDefault = colorize == Colorize.Paper ? VisualTweak.Black : (colorize == Colorize.Tooltip ? Tooltip.white : VisualTweak.VagrusBlack);
        string colorGreen = colorize == Colorize.Paper ? VisualTweak.Green : (colorize == Colorize.Tooltip ? Tooltip.green : VisualTweak.VagrusGreen);
        string colorRed = colorize == Colorize.Paper ? VisualTweak.Red : (colorize == Colorize.Tooltip ? Tooltip.red : VisualTweak.VagrusRed);

        string s = colorDefault;

        // Only additive types are coloured by sign. Set, target and function values, and zero,
        // keep the default colour.
        if (mod.type == ModType.AddPercent || mod.type == ModType.AddValue) {
            if (value > 0) s = flipColor ? colorRed : colorGreen;
            else if (value < 0) s = flipColor ? colorGreen : colorRed;
        }

        return "<color=" + s + ">" + output + "</color>";
    }

    /// <summary>
    /// Renders the assignment as text, e.g. "prop += value". An unlisted relation gives "", where
    /// FormatRelation would give "?".
    /// </summary>
    public static string FormatVariableAction (VariableAction variableAction) {
        string var = "";

        switch (variableAction.relation) {
            case SetRelation.Equal:      var = variableAction.prop + " = " + variableAction.value; break;
            case SetRelation.PlusEqual:  var = variableAction.prop + " += " + variableAction.value; break;
            case SetRelation.MinusEqual: var = variableAction.prop + " -= " + variableAction.value; break;
            case SetRelation.DivEqual:  var = variableAction.prop + " /= " + variableAction.value; break;
            case SetRelation.MultiplyEqual: var = variableAction.prop + " *= " + variableAction.value; break;
            default: var = ""; break;
        }

        return var;
    }

    public static string FormatRelation (SetRelation relation) {
        switch (relation) {
            case SetRelation.Equal:      return "=";
            case SetRelation.PlusEqual:  return "+=";
            case SetRelation.MinusEqual: return "-=";
            case SetRelation.DivEqual: return "/=";
            case SetRelation.MultiplyEqual: return "*=";
            default: return "?";
        }
    }

    /// <summary>
    /// TimeSpan splits the total: 3725 seconds gives "01:02:05", and 90061 seconds includes a day
    /// and gives "1d 01:01:01". Hours wrap at 24 because days are shown separately.
    /// </summary>
    public static string FormatElapsedSeconds (int seconds) {

        System.TimeSpan t = System.TimeSpan.FromSeconds( seconds );

        string s = "";

        if (t.Days == 0) s = string.Format("{0:D2}:{1:D2}:{2:D2}",
                        t.Hours,
                        t.Minutes,
                        t.Seconds);
        else s = string.Format("{0}d {1:D2}:{2:D2}:{3:D2}",
                        t.Days,
                        t.Hours,
                        t.Minutes,
                        t.Seconds);

        return s;
    }

    /// <summary>
    /// Produces an empty line whose height is the given percentage of a normal line, used as a
    /// small vertical gap.
    /// </summary>
    public static string GetHalfLine(int height = 40) {
        return "<line-height=" + height + "%>\n</line-height>";
    }

    public static string TestBlock(string text, bool underline = false) {
        // Outside test mode this returns "", so nothing is shown.
        if (! Game.IsTest()) return "";
        return "<color=#f44>" + (underline ? "<u>" : "") + text + (underline ? "</u>" : "") + "</color>";
    }

    /// <summary>
    /// Fixed-point format with precision decimals: 1.5f with precision 3 gives "1.500", with the
    /// decimal mark of the current culture.
    /// </summary>
    public static string DebugFloat(this float val, int precision = 3) {
        return val.ToString("F" + precision);
    }

    public static string DebugVector(this Vector2 vec, int precision = 3) {
        return "x:" + vec.x.ToString("F" + precision) + "  y:" + vec.y.ToString("F" + precision);
    }

    /// <summary>
    /// Prints only x and y; the z component is left out.
    /// </summary>
    public static string DebugVector(this Vector3 vec, int precision = 3) {
        return "x:" + vec.x.ToString("F" + precision) + "  y:"+vec.y.ToString("F" + precision);
    }

    /// <summary>
    /// UTF8Encoding.GetBytes writes no byte-order mark, so the result holds only the encoded
    /// characters.
    /// </summary>
    public static byte[] ToBytes(string str) {
        return new UTF8Encoding().GetBytes(str);
    }


}
