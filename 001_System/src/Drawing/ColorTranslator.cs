/*
 * Converts between Color values and packed ARGB integers, HTML hex strings and Win32 color
 * integers. Each method packs or unpacks the four 8-bit channels with shifts and masks and keeps
 * no state. ToArgb undoes FromArgb, ToWin32 undoes FromWin32, and ToHtml writes a string that
 * FromHtml reads back.
 */
using System;

namespace System.Drawing
{
	public static class ColorTranslator
	{
      /// <summary>
      /// Packs alpha into the top byte, then red, green and blue. For example a=255, r=16, g=32,
      /// b=48 gives 0xFF102030, which is negative as an Int32. Channels are expected in 0–255,
      /// because a larger value carries into the next byte.
      /// </summary>
      public static Color FromArgb(Int32 a, Int32 r, Int32 g, Int32 b)
      {
         Int32 color = a << 24;
         color += r << 16;
         color += g << 8;
         color += b;
         return Color.FromArgb (color);
      }
      
      /// <summary>
      /// Accepts "#" followed by 8, 6, 4 or 3 hex digits. A null or empty string, a missing "#" or
      /// any other length returns Color.Empty. A non-hex digit makes Convert.ToInt32 throw a
      /// FormatException. The 8- and 4-digit forms carry alpha first.
      /// </summary>
      public static Color FromHtml (String htmlColor)
      {
         Color color = Color.Empty;
         if (!String.IsNullOrEmpty (htmlColor))
         {
            if (htmlColor.StartsWith ("#"))
            {
               if (htmlColor.Length == 9)
               {
                  Int32 a = Convert.ToInt32 (htmlColor.Substring(1, 2), 16);
                  Int32 r = Convert.ToInt32 (htmlColor.Substring(3, 2), 16);
                  Int32 g = Convert.ToInt32 (htmlColor.Substring(5, 2), 16);
                  Int32 b = Convert.ToInt32 (htmlColor.Substring(7, 2), 16);
                  
                  Int32 color2 = a << 24;
                  color2 += r << 16;
                  color2 += g << 8;
                  color2 += b;
                  color = Color.FromArgb (color2);
               }
               else if (htmlColor.Length == 7)
               {
                  Int32 r = Convert.ToInt32 (htmlColor.Substring(1, 2), 16);
                  Int32 g = Convert.ToInt32 (htmlColor.Substring(3, 2), 16);
                  Int32 b = Convert.ToInt32 (htmlColor.Substring(5, 2), 16);
                  
                  color = Color.FromArgb (r, g, b);
               }
               else if (htmlColor.Length == 5)
               {
                  String tempA = Char.ToString (htmlColor[1]);
                  String tempR = Char.ToString (htmlColor[2]);
                  String tempG = Char.ToString (htmlColor[3]);
                  String tempB = Char.ToString (htmlColor[4]);
                  
                  Int32 a = Convert.ToInt32 (tempA + tempA, 16);
                  Int32 r = Convert.ToInt32 (tempR + tempR, 16);
                  Int32 g = Convert.ToInt32 (tempG + tempG, 16);
                  Int32 b = Convert.ToInt32 (tempB + tempB, 16);
                  
                  Int32 color2 = a << 24;
                  color2 += r << 16;
                  color2 += g << 8;
                  color2 += b;
                  color = Color.FromArgb (color2);
               }
               else if (htmlColor.Length == 4)
               {
                  String tempR = Char.ToString (htmlColor[1]);
                  String tempG = Char.ToString (htmlColor[2]);
                  String tempB = Char.ToString (htmlColor[3]);
                  
                  Int32 r = Convert.ToInt32 (tempR + tempR, 16);
                  Int32 g = Convert.ToInt32 (tempG + tempG, 16);
                  Int32 b = Convert.ToInt32 (tempB + tempB, 16);
                  
                  color = Color.FromArgb (r, g, b);
               }
            }
         }
         return color;
      }

      /// <summary>
      /// Win32 order puts red in the low byte and blue in the third byte, and no alpha is read. For
      /// example 0x00FF8000 gives r=0x00, g=0x80, b=0xFF.
      /// </summary>
      public static Color FromWin32(Int32 color)
      {
         Int32 r = color & 0xFF;
         Int32 g = (color & 0xFF00) >> 8;
         Int32 b = (color & 0xFF0000) >> 16;
      
         return Color.FromArgb (r, g, b);
      }
      
      public static Int32 ToArgb (Color color)
      {
         Int32 argb = color.A << 24;
         argb += color.R << 16;
         argb += color.G << 8;
         argb += color.B;
         return argb;
      }
      
      /// <summary>
      /// A fully opaque color drops alpha and gives the 6-digit form. Any other alpha gives 8
      /// digits, with alpha first as FromHtml expects.
      /// </summary>
      public static String ToHtml (Color color)
      {
         if (color.A == 255)
         {
            return "#" + color.R.ToString ("X2") + color.G.ToString ("X2") + color.B.ToString ("X2");
         }
         else
         {
            return "#" + color.A.ToString ("X2") + color.R.ToString ("X2") + color.G.ToString ("X2") + color.B.ToString ("X2");
         }
      }
      
      /// <summary>
      /// This is the inverse of FromWin32, and the color's alpha is discarded.
      /// </summary>
      public static Int32 ToWin32(Color color)
      {
         return (Int32)color.R | ((Int32)color.G << 8) | ((Int32)color.B << 16);
      }
	}
}
