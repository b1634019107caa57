// Stand-in for XNA Framework 4.0 (Microsoft.Xna.Framework): Color, with R, G, B and A settable so that
// XmlSerializer keeps it, and the named colours the library uses. See README.md.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public Color(int r, int g, int b, int a) : this()
        {
            R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(Vector4 color) : this(ToByte(color.X), ToByte(color.Y), ToByte(color.Z), ToByte(color.W)) { }

        static int ToByte(float value) { return (int)Math.Round(MathHelper.Clamp(value, 0, 1) * 255); }

        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color Cyan { get { return new Color(0, 255, 255); } }
        public static Color Aqua { get { return new Color(0, 255, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color PaleGreen { get { return new Color(152, 251, 152); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }

        public static bool operator ==(Color a, Color b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }

        public bool Equals(Color other) { return this == other; }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return (R << 24) | (G << 16) | (B << 8) | A; }
        public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }
    }
}
