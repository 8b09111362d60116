// Stand-in for Android.Graphics.Color (Mono.Android): an ARGB colour.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }

        public Color(byte r, byte g, byte b, byte a)
        {
            argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);

        public int ToArgb() => argb;

        public static Color ParseColor(string colorString)
        {
            var s = colorString?.TrimStart('#') ?? "";
            // Only hex parses here, failing with a FormatException; Android's parseColor also
            // accepts names such as red and throws IllegalArgumentException otherwise.
            uint v = uint.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color((int)(s.Length == 6 ? v | 0xFF000000 : v));
        }

        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public static implicit operator int(Color c) => c.argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }
}
