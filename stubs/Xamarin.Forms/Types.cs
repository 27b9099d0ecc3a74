// Stand-in for the Xamarin.Forms value types and enums the app and its XAML use: Color, Thickness, LayoutOptions, GridLength,
// Font, Keyboard, Easing and the alignment/orientation enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color
    {
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        public double R { get; private set; }
        public double G { get; private set; }
        public double B { get; private set; }
        public double A { get; private set; }
        /// <summary>
        /// Components are kept as given, and Default is recognized only by all four being -1, so
        /// new Color(-1, -1, -1, -1) counts as Default here. Xamarin.Forms clamps each component of
        /// a constructed colour to 0..1 and marks Default separately.
        /// </summary>
        public bool IsDefault { get { return R == -1 && G == -1 && B == -1 && A == -1; } }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color DimGray = FromRgb(105, 105, 105);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color LightSlateGray = FromRgb(119, 136, 153);
        public static readonly Color WhiteSmoke = FromRgb(245, 245, 245);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color IndianRed = FromRgb(205, 92, 92);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Yellow = FromRgb(255, 255, 0);

        public static Color FromRgb(int r, int g, int b)
        {
            return FromRgba(r, g, b, 255);
        }

        public static Color FromRgba(int r, int g, int b, int a)
        {
            return new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        }

        public static Color FromRgb(double r, double g, double b)
        {
            return new Color(r, g, b, 1);
        }

        public static Color FromRgba(double r, double g, double b, double a)
        {
            return new Color(r, g, b, a);
        }

        /// <summary>"#rgb", "#argb", "#rrggbb" or "#aarrggbb", with or without '#'.</summary>
        public static Color FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return Default;
            }
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = "";
                foreach (var c in hex)
                {
                    expanded += new string(c, 2);
                }
                hex = expanded;
            }
            uint v;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
            {
                return Default;
            }
            if (hex.Length == 6)
            {
                v |= 0xff000000;
            }
            else if (hex.Length != 8)
            {
                return Default;
            }
            return FromRgba((int)((v >> 16) & 0xff), (int)((v >> 8) & 0xff), (int)(v & 0xff), (int)(v >> 24));
        }

        public string ToHex()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
        }

        public override string ToString()
        {
            return IsDefault ? "Default" : ToHex();
        }

        public static implicit operator System.Drawing.Color(Color color)
        {
            if (color.IsDefault)
            {
                return System.Drawing.Color.Empty;
            }
            return System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }

        public static implicit operator Color(System.Drawing.Color color)
        {
            if (color.IsEmpty)
            {
                return Default;
            }
            return FromRgba(color.R, color.G, color.B, color.A);
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Color a, Color b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Color))
            {
                return false;
            }
            var o = (Color)obj;
            return R == o.R && G == o.G && B == o.B && A == o.A;
        }

        public override int GetHashCode()
        {
            return (R, G, B, A).GetHashCode();
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize)
        {
            return new Thickness(uniformSize);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill,
    }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto,
    }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        /// <summary>
        /// Negative and NaN values are accepted here; Xamarin.Forms throws ArgumentException for
        /// them.
        /// </summary>
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue)
        {
            return new GridLength(absoluteValue);
        }

        /// <summary>"*", "2*", "Auto" or a number.</summary>
        public static GridLength Parse(string s)
        {
            s = s.Trim();
            if (string.Equals(s, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return Auto;
            }
            if (s.EndsWith("*", StringComparison.Ordinal))
            {
                var n = s.Substring(0, s.Length - 1).Trim();
                return new GridLength(n.Length == 0 ? 1 : double.Parse(n, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal,
    }

    public enum ScrollOrientation
    {
        Vertical,
        Horizontal,
    }

    public enum ScrollToPosition
    {
        Start,
        Center,
        End,
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End,
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        /// <summary>
        /// Italic, which is 2 in Xamarin.Forms, is not defined here, so the text "Italic" cannot be
        /// parsed.
        /// </summary>
        Bold = 1,
    }

    [Flags]
    public enum TextDecorations
    {
        None = 0,
        /// <summary>
        /// Underline, which is 1 in Xamarin.Forms, is not defined here.
        /// </summary>
        Strikethrough = 2,
    }

    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        /// <summary>
        /// In Xamarin.Forms, HeadTruncation comes before this member and MiddleTruncation after it,
        /// so its number there is 4, not 3.
        /// </summary>
        TailTruncation,
    }

    public enum Aspect
    {
        AspectFit,
        /// <summary>
        /// Xamarin.Forms also has AspectFill between these two, so Fill is 2 there and 1 here.
        /// </summary>
        Fill,
    }

    public enum NamedSize
    {
        Default,
        Micro,
        Small,
        Medium,
        Large,
        Body,
        Header,
        Title,
        Subtitle,
        Caption,
    }

    public struct Font
    {
        public double FontSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }

        public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None)
        {
            return new Font { FontSize = size, FontAttributes = attributes };
        }

        public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes = FontAttributes.None)
        {
            return SystemFontOfSize(Device.GetNamedSize(size, typeof(Label)), attributes);
        }
    }

    public class Keyboard
    {
        readonly string name;

        Keyboard(string name)
        {
            this.name = name;
        }

        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Url { get; } = new Keyboard("Url");

        public override string ToString()
        {
            return name;
        }
    }

    public class Easing
    {
        readonly Func<double, double> f;

        /// <summary>
        /// A null function is accepted here and fails only in Ease; Xamarin.Forms throws
        /// ArgumentNullException at once.
        /// </summary>
        public Easing(Func<double, double> easingFunc)
        {
            f = easingFunc;
        }

        public double Ease(double v)
        {
            return f(v);
        }

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI * 0.5));
        public static readonly Easing SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI * 0.5));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? Math.Pow(x * 2, 3) / 2 : (Math.Pow((x - 1) * 2, 3) + 2) / 2);

        public static implicit operator Easing(Func<double, double> func)
        {
            return new Easing(func);
        }
    }
}
