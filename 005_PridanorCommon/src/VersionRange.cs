using System;
using System.Linq;

namespace Pridanor.Common
{
    /// <summary>
    /// Represents a range of allowable version numbers.
    /// </summary>
    public struct VersionRange
    {
        /// <summary>
        /// Beginning of the range (inclusive).
        /// </summary>
        public long Start;
        /// <summary>
        /// End of the range (inclusive).
        /// </summary>
        public long End;

        /// <summary>
        /// Specifies whether the beginning of the range is inclusive (false) or exclusive (true).
        /// </summary>
        public bool StartIsExclusive;
        /// <summary>
        /// Specifies whether the end of the range is inclusive (false) or exclusive (true).
        /// </summary>
        public bool EndIsExclusive;

        /// <summary>
        /// Constant version to match exactly. null if this is a numeric range
        /// </summary>
        public string LiteralVersion;

        public VersionRange(long start = 0, long end = long.MaxValue, bool startIsExclusive = false, bool endIsExclusive = false)
        {
            Start = start;
            End = end;
            StartIsExclusive = startIsExclusive;
            EndIsExclusive = endIsExclusive;
            LiteralVersion = null;
        }

        /// <summary>
        /// Create a new VersionRange based on a text string in one of th following formats
        /// [x.y.z.w ]            matches the exact version x.y.z.w
        /// [x.y.z.w-a.b.c.d]     matches any version between x.y.z.w and a.b.c.d, inclusive
        /// (x.y.z.w-a.b.c.d]     matches any version between x.y.z.w and a.b.c.d, exclusive of x.y.z.w
        /// [x.y.z.w-a.b.c.d)     matches any version between x.y.z.w and a.b.c,d, exclusive of a.b.c.d
        /// (x.y.z.w-a.b.c.d)     matches any version between x.y.z.w and a.b.c.d, exclusive of both x.y.z.w and a.b.c.d
        /// </summary>
        public VersionRange(string range)
        {
            LiteralVersion = null;
            if (ExtractLiteral(range, out LiteralVersion))
            {
                Start = End = 0;
                StartIsExclusive = EndIsExclusive = false;
                return;// A literal version 
            }

            if (range.Contains('-'))
            {
                var splitRange = range.Split('-');
                StartIsExclusive = splitRange[0].StartsWith("(");
                EndIsExclusive = splitRange[1].EndsWith(")");
                Start = ToLong(splitRange[0].TrimStart('[', '('));
                End = ToLong(splitRange[1].TrimEnd(']', ')'));
            }
            else
            {
                var v = ToLong(range);
                End = Start = v;
                StartIsExclusive = EndIsExclusive = false;
            }
        }

        public bool Match(string value)
        {
            if (LiteralVersion != null)
                return value == LiteralVersion;
            if (value == "[")
                return Start == 0 && End == 0;

            var versionNumber = ToLong(value);
            if (End == 0)
                End = long.MaxValue;
            if (EndIsExclusive)
            {
                if (StartIsExclusive)
                    return Start < versionNumber && versionNumber < End;
                else
                    return Start <= versionNumber && versionNumber < End;
            }
            else
            {
                if (StartIsExclusive)
                    return Start < versionNumber && versionNumber <= End;
                else
                    return Start <= versionNumber && versionNumber <= End;
            }
        }

        public static long ToLong(string versionString)
        {
            if (!string.IsNullOrEmpty(versionString))
            {
                var v = versionString.Trim().Split('.', ',');
                long major = int.Parse(v[0]);
                long minor = v.Length > 1 ? int.Parse(v[1]) : 0;
                long release = v.Length > 2 ? int.Parse(v[2]) : 0;
                long build = v.Length > 3 ? int.Parse(v[3]) : 0;
                return (major << 48) + (minor << 32) + (release << 16) + build;
            }
            return 0;
        }

        public override string ToString()
        {
            if (LiteralVersion != null)
                return "[" + LiteralVersion + "]";
            return (StartIsExclusive ? "(" : "[") + Start + "-" + End + (EndIsExclusive ? ")" : "]");
        }

        /// <summary>
        /// Extract a constant/literal version specification if present
        /// </summary>
        public static bool ExtractLiteral(string version, out string literal)
        {
            literal = null;
            if (version != null && version.Length >= 2 && version.StartsWith("[") && version.EndsWith("]") && !version.Contains('-'))
            {
                literal = version.Substring(1, version.Length - 2);
                return true;
            }
            return false;
        }

    }
}
