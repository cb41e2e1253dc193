/*
 * Builds a FontStyle flag set by checking whether the text contains each flag's enum name, so
 * "Bold, Italic" yields Bold | Italic.
 */
using System;
using System.Linq;
using System.Drawing;

namespace LorbeTec
{
  public class FontStyleHelper
  {
    public static FontStyle FontStyleFromName(string fontStyle)
    {
      // Regular is the starting value, so text matching no name returns Regular. Matching is a
      // case-sensitive substring test, and null input throws on Contains.
      FontStyle newFontStyle = FontStyle.Regular;

      if (fontStyle.Contains(FontStyle.Bold.ToString()))
        newFontStyle |= FontStyle.Bold;

      if (fontStyle.Contains(FontStyle.Italic.ToString()))
        newFontStyle |= FontStyle.Italic;

      if (fontStyle.Contains(FontStyle.Underline.ToString()))
        newFontStyle |= FontStyle.Underline;

      if (fontStyle.Contains(FontStyle.Strikeout.ToString()))
        newFontStyle |= FontStyle.Strikeout;

      return newFontStyle;
    }
  }
}
