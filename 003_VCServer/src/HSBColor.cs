/*
 * Converts hue, saturation and brightness values into opaque RGB colors. GetByDirt keeps a base
 * hue and saturation and picks brightness from a dirt fraction, so heavier dirt is drawn darker.
 */
using System;
using System.Drawing;

namespace VCServer
{
	public class HSBColor 
	{
		public float h;
		public float s;
		public float b;
		
		public HSBColor(float fh, float fs, float fb) 
		{
			h = fh;
			s = fs;
			b = fb;
		}
		
		public Color ToRGB()
		{
			return ColorConverter.ColorFromAhsb(h, s, b);
		}

		/// <summary>
		/// Dirt fractions map to brightness as follows: above 0.9 gives 0.1, 0.01 to 0.2 gives 0.9,
		/// and below 0.01 gives 1. Other values give 1 minus the fraction, so 0.5 gives 0.5.
		/// </summary>
		public Color GetByDirt(double db)
		{
			if (db > 0.9)
			{
				return ColorConverter.ColorFromAhsb(h, s, 0.1F);
			}
			float fDb = Convert.ToSingle(db);
			if (fDb <= 0.2 && fDb > 0.01)
			{
				return ColorConverter.ColorFromAhsb(h, s, 0.9F);
			}
			else if (fDb < 0.01)
			{
				return ColorConverter.ColorFromAhsb(h, s, 1F);
			}
			else
			{
				fDb = 1F - fDb;
				if (fDb < 0)
					fDb = 0;
				return ColorConverter.ColorFromAhsb(h, s, fDb);
			}
		}
	}
	
	class ColorConverter
	{
		/// <summary>
		/// C and E are the largest and smallest channel, and D is the middle one, interpolated
		/// inside sextant G. For example h=100, s=1, b=0.5 gives C=1, E=0, G=1, D≈0.333, which
		/// becomes RGB (85,255,0).
		/// </summary>
		public static Color ColorFromAhsb(float h, float s, float b)
		{
			int intA = 255;
			
			if (0 == s)
				return Color.FromArgb(
					intA,
					Convert.ToInt32(b * 255),
					Convert.ToInt32(b * 255),
					Convert.ToInt32(b * 255)
				);
			
			float C, D, E;	
			
			if (0.5 < b)
			{
				C = b - (b*s) + s;
				E = b + (b*s) - s;
			}
			else
			{
				C = b + (b*s);
				E = b - (b*s);
			}
			
			// Hues from 300 upward are shifted negative so the last sextant interpolates from its
			// far end.
			int G = (int)Math.Floor(h/60);
			if (300 <= h)
				h-=360;
			
			h /= 60;
			h -= 2 * (float)Math.Floor(((G+1) % 6) / 2.0);

			if (0 == G%2)
				D = h * (C - E) + E;
			else
				D = E - h * (C - E);
			
			int intMAX = Convert.ToInt32(C * 255);			
			int intMID = Convert.ToInt32(D * 255);
			int intMIN = Convert.ToInt32(E * 255);
			
			switch (G)
			{
				case 1:
					return Color.FromArgb(intA, intMID, intMAX, intMIN);
				case 2:
					return Color.FromArgb(intA, intMIN, intMAX, intMID);
				case 3:
					return Color.FromArgb(intA, intMIN, intMID, intMAX);
				case 4:
					return Color.FromArgb(intA, intMID, intMIN, intMAX);
				case 5:
					return Color.FromArgb(intA, intMAX, intMIN, intMID);
				default:
					return Color.FromArgb(intA, intMAX, intMID, intMIN);
			}
		}
	}
}
