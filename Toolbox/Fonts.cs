/*
 * Converts fonts between WPF settings and a comma-separated Win32 LOGFONT text form. A FontItem
 * from the font dialog becomes a LOGFONT, and its ToString gives the stored text. The string
 * constructor parses that text back, and SetFontFromLogFontString applies it to a TextBlock
 * together with a brush. WPFFont supplies the GDI family name, so the face name written is the one
 * Win32 knows when a typeface provides it, rather than the WPF family source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Toolbox
{
    /// <summary>The font a BasicFontDialog applied.</summary>
    public class FontItem
    {
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public bool IsUnderline { get; set; }
        public bool IsStrikeout { get; set; }
        /// <summary>
        /// Foreground is not part of the LOGFONT, so it travels separately;
        /// SetFontFromLogFontString takes the brush as its own parameter.
        /// </summary>
        public SolidColorBrush Foreground { get; set; }
    }

    /// <summary>
    /// Carries the applied FontItem to DialogAppliedEventHandler subscribers; the item cannot be
    /// replaced after construction.
    /// </summary>
    public class DialogAppliedEventsArgs : EventArgs
    {
        public DialogAppliedEventsArgs(FontItem fontItem)
        {
            FontItem = fontItem;
        }

        public FontItem FontItem { get; private set; }
    }

    public delegate void DialogAppliedEventHandler(object sender, DialogAppliedEventsArgs e);

    /// <summary>
    /// A Win32 LOGFONT kept as the comma-separated string the program stores:
    /// height,width,escapement,orientation,weight,italic,underline,strikeout,charset,
    /// outprecision,clipprecision,quality,pitchandfamily,facename
    /// (e.g. "-29,0,0,0,400,0,0,0,0,3,2,1,34,Arial"). A negative height is the character
    /// height in pixels at 96 DPI, i.e. the WPF font size.
    /// </summary>
    public class LOGFONT
    {
        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public int lfItalic;
        public int lfUnderline;
        public int lfStrikeOut;
        public int lfCharSet;
        public int lfOutPrecision = 3;      // OUT_STROKE_PRECIS
        public int lfClipPrecision = 2;     // CLIP_STROKE_PRECIS
        public int lfQuality = 1;           // DRAFT_QUALITY
        public int lfPitchAndFamily = 34;   // VARIABLE_PITCH | FF_SWISS
        public string lfFaceName = "Arial";

        public LOGFONT(FontItem fontItem)
        {
            // Math.Round uses banker's rounding by default, so 14.5 gives -14 and 14.6 gives -15.
            lfHeight = -(int)Math.Round(fontItem.FontSize);
            // OpenType weight of the WPF weight, e.g. Bold gives 700 and Normal 400.
            lfWeight = fontItem.FontWeight.ToOpenTypeWeight();
            // Any style other than Normal counts as italic, Oblique included.
            lfItalic = (fontItem.FontStyle == FontStyles.Normal) ? 0 : 1;
            lfUnderline = fontItem.IsUnderline ? 1 : 0;
            lfStrikeOut = fontItem.IsStrikeout ? 1 : 0;
            string sName;
            // Without a family, the default face stays. Otherwise the English Win32 name is
            // preferred, and the family's Source is the fallback when no typeface yields one.
            if (fontItem.FontFamily != null)
                lfFaceName = WPFFont.GetWin32FamilyName(fontItem.FontFamily, false, out sName) ? sName : fontItem.FontFamily.Source;
        }

        /// <summary>Parses a LOGFONT string; throws FormatException when it is not one.</summary>
        public LOGFONT(string sLogFont)
        {
            // The split limit of 14 leaves any further commas in the last part, so a face name
            // containing commas survives. A null string is treated as empty and so fails the check
            // below.
            string[] parts = (sLogFont ?? "").Split(new char[] { ',' }, 14);
            if (parts.Length != 14 || parts[13].Trim().Length == 0)
                throw new FormatException("Not a LOGFONT string: " + sLogFont);
            int[] n = new int[13];
            for (int i = 0; i < 13; i++)
                n[i] = int.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            lfHeight = n[0]; lfWidth = n[1]; lfEscapement = n[2]; lfOrientation = n[3]; lfWeight = n[4];
            lfItalic = n[5]; lfUnderline = n[6]; lfStrikeOut = n[7]; lfCharSet = n[8]; lfOutPrecision = n[9];
            lfClipPrecision = n[10]; lfQuality = n[11]; lfPitchAndFamily = n[12];
            lfFaceName = parts[13].Trim();
        }

        public override string ToString()
        {
            // Writes fields in the same order the string constructor reads them, so text from
            // ToString parses back to equal fields.
            return string.Join(",", new string[] {
                I(lfHeight), I(lfWidth), I(lfEscapement), I(lfOrientation), I(lfWeight), I(lfItalic), I(lfUnderline),
                I(lfStrikeOut), I(lfCharSet), I(lfOutPrecision), I(lfClipPrecision), I(lfQuality), I(lfPitchAndFamily), lfFaceName });
        }

        private static string I(int n)
        {
            return n.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Gives target the font of the LOGFONT string and the brush as foreground.</summary>
        public static void SetFontFromLogFontString(string sLogFont, SolidColorBrush brush, TextBlock target)
        {
            // Parsing happens before the target is touched, so a bad string throws without
            // changing the TextBlock.
            LOGFONT lf = new LOGFONT(sLogFont);
            target.FontFamily = new FontFamily(lf.lfFaceName);
            // A zero height leaves the target's size as it is. The sign is dropped, so 29 and -29
            // both give 29.
            if (lf.lfHeight != 0)
                target.FontSize = Math.Abs(lf.lfHeight);
            // FontWeight.FromOpenTypeWeight accepts only 1 to 999, hence the clamp and the Normal
            // fallback for zero or negative weights; e.g. 1200 becomes 999.
            target.FontWeight = (lf.lfWeight <= 0) ? FontWeights.Normal : FontWeight.FromOpenTypeWeight(Math.Min(lf.lfWeight, 999));
            target.FontStyle = (lf.lfItalic != 0) ? FontStyles.Italic : FontStyles.Normal;
            // A new collection replaces any earlier decorations, so a font without underline or
            // strikeout clears them.
            TextDecorationCollection deco = new TextDecorationCollection();
            if (lf.lfUnderline != 0)
                deco.Add(TextDecorations.Underline);
            if (lf.lfStrikeOut != 0)
                deco.Add(TextDecorations.Strikethrough);
            target.TextDecorations = deco;
            // A null brush keeps the current foreground.
            if (brush != null)
                target.Foreground = brush;
        }
    }

    public static class WPFFont
    {
        /// <summary>
        /// The Win32 (GDI) family name of a WPF font family: the English name, or the name in the
        /// current UI language when bLocalized is set. False when the family has no such font.
        /// </summary>
        public static bool GetWin32FamilyName(FontFamily family, bool bLocalized, out string sName)
        {
            sName = null;
            if (family == null)
                return false;
            // Returns the name from the first typeface that has a glyph typeface and a non-empty
            // name; typefaces without a glyph typeface are skipped.
            foreach (Typeface typeface in family.GetTypefaces())
            {
                GlyphTypeface glyph;
                if (!typeface.TryGetGlyphTypeface(out glyph))
                    continue;
                CultureInfo culture = bLocalized ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo("en-us");
                // When the wanted culture is missing, the first entry of the dictionary is taken,
                // whatever its language.
                if (!glyph.Win32FamilyNames.TryGetValue(culture, out sName))
                {
                    foreach (var pair in glyph.Win32FamilyNames)
                    {
                        sName = pair.Value;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(sName))
                    return true;
            }
            return false;
        }
    }
}
