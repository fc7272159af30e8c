/*
 * Holds a display mode (width, height, bits per pixel, frame rate) that can be parsed from a
 * compact text code, compared by value and printed. The string constructor fills the properties
 * through DecodeSetting, and any part that fails to parse stays 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;

namespace Installer.Models
{
    public class DisplaySetting
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public short BitsPerPixel { get; set; }
        public int FrameRate { get; set; }

        public DisplaySetting()
        {
        }

        public DisplaySetting(string code)
        {
            // A null code skips decoding and leaves every property 0, the same as the
            // parameterless constructor.
            if (code != null)
                DecodeSetting(code);
        }

        #region METHODS

        public override bool Equals([AllowNull] object obj)
        {
            // Only the exact same runtime type qualifies, so a derived instance never equals a
            // base DisplaySetting even with the same four values.
            if (obj != null && obj.GetType() == GetType())
            {
                var o = obj as DisplaySetting;

                if (o != null && Width.Equals(o.Width))
                    if (Height.Equals(o.Height))
                        if (BitsPerPixel.Equals(o.BitsPerPixel))
                            if (FrameRate.Equals(o.FrameRate))
                                return true;
            }

            return false;
        }

        public override string ToString()
        {
            // Invariant culture keeps the digits independent of the current UI culture.
            var width = Width.ToString(CultureInfo.InvariantCulture);
            var height = Height.ToString(CultureInfo.InvariantCulture);
            var bitPerPixel = BitsPerPixel.ToString(CultureInfo.InvariantCulture);
            var frameRate = FrameRate.ToString(CultureInfo.InvariantCulture);

            return $"Width = {width}, Height = {height}, BitsPerPixel = {bitPerPixel}, FrameRate = {frameRate}";
        }

        private void DecodeSetting(string code)
        {
            try
            {
                // A blank code throws here only to reach the catch below, which logs it; the
                // object keeps its zero values.
                if (string.IsNullOrWhiteSpace(code))
                    throw new ArgumentNullException(nameof(code));

                // Lowercase 'x' separates the parts, e.g. "1920x1080x32x60" gives Width 1920,
                // Height 1080, BitsPerPixel 32, FrameRate 60; empty parts are dropped, so
                // "1920xx1080x32x60" parses the same.
                var elements = code.Split('x', StringSplitOptions.RemoveEmptyEntries);

                // Any other part count, e.g. "1920x1080", sets nothing.
                if (elements.Length == 4)
                {
                    if (int.TryParse(elements[0], out var w))
                        Width = w;

                    if (int.TryParse(elements[1], out var h))
                        Height = h;

                    // The parsed int is narrowed to short without a range check, so values above
                    // 32767 wrap around.
                    if (int.TryParse(elements[2], out var b))
                        BitsPerPixel = (short)b;

                    if (int.TryParse(elements[3], out var f))
                        FrameRate = f;
                }
            }
            catch(Exception exc)
            {
                Logger.Exception(exc);
            }
        }

        #endregion
    }
}
