using System;
using UnityEngine;

namespace VioletSpace21Deluxe
{
    public partial class VioletSpace21DeluxePlugin
    {
        /// <summary>
        /// Maps a red, orange or green colour to ColorRedViolet, ColorOrangeViolet or
        /// ColorGreenViolet, keeping its alpha, and returns true. Every other colour returns false
        /// and is left as it is: greys, dark and pale colours, blues and the violets themselves, so
        /// that the passes that run again and again change nothing further. For example #FF8000
        /// becomes #4A03A6 and #00FF00 becomes #5F15BF.
        /// </summary>
        public static bool TryTransformColor(Color color, out Color result)
        {
            result = color;
            float max = Math.Max(color.r, Math.Max(color.g, color.b));
            float delta = max - Math.Min(color.r, Math.Min(color.g, color.b));
            // Too dark or too grey to read as a hue.
            if (max < 0.2f || delta / max < 0.35f) return false;

            float hue;
            if (max == color.r) hue = 60f * ((color.g - color.b) / delta);
            else if (max == color.g) hue = 60f * ((color.b - color.r) / delta + 2f);
            else hue = 60f * ((color.r - color.g) / delta + 4f);
            if (hue < 0f) hue += 360f;

            Color target;
            if (hue < 15f || hue >= 340f) target = ColorRedViolet;
            else if (hue < 50f) target = ColorOrangeViolet;
            else if (hue >= 75f && hue < 165f) target = ColorGreenViolet;
            else return false;

            result = new Color(target.r, target.g, target.b, color.a);
            return true;
        }
    }
}
