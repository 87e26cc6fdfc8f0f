using System.Xml.Linq;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word
{
    /// <summary>
    /// Một màu trong tài liệu Word. Ở Word, một màu chỉ là một trong mười hai màu theme
    /// — <c>text1</c>, <c>accent1</c> — cộng với sắc thái <c>w:tint</c>/<c>w:shade</c>;
    /// muốn RGB cụ thể (#aabbcc) thì check phải tự phân giải qua theme của chính tài liệu.
    /// Bản rút gọn: <c>Theme</c>+<c>Darker</c>/<c>Lighter</c> theo cặp, hoặc <c>Rgb</c>
    /// cho màu hex, hoặc <c>Auto</c> ("Automatic").
    /// </summary>
    public sealed record WordColor
    {
        public string? Theme { get; init; }
        public double? Darker { get; init; }
        public double? Lighter { get; init; }
        public string? Rgb { get; init; }
        public bool Auto { get; init; }

        /// <summary>
        /// Auto wins over every other field here, then Rgb (upper-cased); a theme name gets its
        /// Darker or Lighter percentage appended.
        /// </summary>
        public override string ToString()
        {
            if (Auto) return "Automatic";
            return Rgb is not null ? Rgb.ToUpperInvariant()
                : Theme! + (Darker is { } d ? $", Darker {NumberMatcher.Format(d)}%" : "")
                         + (Lighter is { } l ? $", Lighter {NumberMatcher.Format(l)}%" : "");
        }

        internal IEnumerable<string> Validate(string name)
        {
            // Theme, Rgb and Auto are alternatives, so exactly one must be set; Resolve and
            // ToString rely on this.
            int primaries = (Theme is null ? 0 : 1) + (Rgb is null ? 0 : 1) + (Auto ? 1 : 0);
            if (primaries != 1) yield return $"{name} needs exactly one of theme, rgb or auto";
            if (Rgb is not null && !Matching.Rgb.TryParse(Rgb, out _)) yield return $"{name}.rgb '{Rgb}' is not a hex color";
            if (Darker is not null && Lighter is not null)
                yield return $"{name} takes darker or lighter, not both";
            if (Darker is < 0 or > 100 || Lighter is < 0 or > 100)
                yield return $"{name}.darker and {name}.lighter are percentages from 0 to 100";
        }

        /// <summary>
        /// RGB thực: tra theme của tài liệu rồi áp tint/shade. Word dùng tint/shade + HSL
        /// riêng (ISO 29500 Annex L.3.2.4) nên lệch vài đơn vị so với công thức của Office —
        /// sai số trong khuôn <see cref="ColorMatcher"/> cho phép.
        /// </summary>
        internal Rgb? Resolve(ThemeColors theme)
        {
            if (Auto) return null;
            if (Rgb is not null) return Matching.Rgb.Parse(Rgb);

            Rgb color = theme.Find(Theme!)
                ?? throw new CheckErrorException($"Theme của tài liệu không có màu '{Theme}'.");
            // The byte passed is the share kept, not the share removed. Darker 25 gives 75%, and
            // 255 × 0.75 = 191.25 rounds to 191.
            if (Darker is { } d)
                color = ColorMatcher.ApplyWordThemeShade(color, PercentByte(100 - d));
            else if (Lighter is { } l)
                color = ColorMatcher.ApplyWordThemeTint(color, PercentByte(100 - l));
            return color;
        }

        /// <summary>
        /// Element có tô màu này không (<c>w:rPr</c>, <c>w:shd</c>...). <c>Auto</c> khớp với
        /// bất kỳ thứ gì không tô màu ở đó — màu mặc định và "Automatic" là một.
        /// </summary>
        internal bool Matches(XElement element, ThemeColors theme)
        {
            (Rgb? color, bool automatic) = WordColors.Read(element, theme);
            if (Auto) return automatic;
            // Resolve gives null only for Auto, which returns above. Tolerance 4 absorbs the small
            // tint/shade gap, and an unknown theme name throws CheckErrorException.
            return !automatic && color is { } actual
                && ColorMatcher.Matches(Resolve(theme)!.Value, actual, 4);
        }

        /// <summary>0..100% theo <c>w:tint</c>/<c>w:shade</c> trên thang hex 00..FF.</summary>
        private static byte PercentByte(double percent)
            => (byte)Math.Round(255 * percent / 100, MidpointRounding.AwayFromZero);
    }
}
