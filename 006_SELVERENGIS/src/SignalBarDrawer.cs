/*
 * Draws one horizontal bar per satellite inside a rectangle, with the satellite Id printed to its
 * left and the bar's length proportional to its signal-to-noise ratio. A caller builds the drawer
 * with a font and colours, calls Draw on each repaint, and disposes it to release the font,
 * brushes and pen it owns. The label width is measured on the first Draw and reused afterwards.
 * Bar colour comes from the Id range, and falls back to whether the satellite is used in the fix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using SELVEREN.GIS.Positioning;

namespace SELVEREN.Gis
{
	/// <summary>
	/// Draws signal bars for a list of satellites
	/// </summary>
	public class SignalBarDrawer : IDisposable
	{
		private const int MaxBarHeight = 40;
		private const int Padding = 3;
		private readonly Brush _inFixBrush;
		private readonly Pen _barPen = new Pen(Color.Black, 2.0f);
	    private readonly Font _prnFont;
		private readonly Brush _prnBrush = new SolidBrush(Color.Black);
		/// <summary>
		/// Width of "000" in the label font, measured once on the first Draw and reused for every
		/// later call.
		/// </summary>
		private SizeF? _prnTextSize;
		private readonly SolidBrush _notInFixBrush;
		private readonly SolidBrush _sbasColor;
		private readonly SolidBrush _gpsColor;
	    private readonly SolidBrush _glonassColor;

	    public SignalBarDrawer()
			: this(new Font(FontFamily.GenericSansSerif, 8.0f), Color.LimeGreen, Color.Red, Color.DodgerBlue, Color.LimeGreen, Color.Gold)
	    {
	    }

	    public SignalBarDrawer(Font idFont, Color inFixBarColor, Color notInFixBarColor, Color sbasColor, Color gpsColor, Color glonassColor)
	    {
	        // The font, whether passed in or created here, is disposed along with the brushes.
	        _prnFont = idFont ?? new Font(FontFamily.GenericSansSerif, 9.0f);
	        _inFixBrush = new SolidBrush(inFixBarColor);
	        _notInFixBrush = new SolidBrush(notInFixBarColor);
	        _sbasColor = new SolidBrush(sbasColor);
	        _gpsColor = new SolidBrush(gpsColor);
	        _glonassColor = new SolidBrush(glonassColor);
	    }

	    public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public bool Draw(
			Graphics graphics,
			Rectangle bounds,
			IList<Satellite> satellites)
		{
			// Fix satellites come first, then those with a positive ratio; Union skips repeats, so
			// a fix satellite with signal is drawn once.
			var satsToDraw = satellites.Where(s => s.UsedInFix == true).Union(satellites.Where(s => s.SignalToNoiseRatio > 0)).ToList();

			if (satsToDraw.Count == 0)
			{
				// Nothing to draw
				return false;
			}

			double maxSNR = satsToDraw.Select(s => s.SignalToNoiseRatio).Max();

			// A floor of 60 keeps weak signals short: a best ratio of 45 fills only 45/60 of the
			// bar width.
			if (maxSNR < 60)
			{
				maxSNR = 60;
			}

			int numSatellites = satsToDraw.Count;
			// Example: 5 satellites in 100 pixels gives 3 + 5*4 = 23 padding, leaving 77, so each
			// bar is 15 high.
			int totalPadding = Padding + (numSatellites * (Padding + 1));
			int totalHeightForBars = bounds.Height - totalPadding;
			int barHeight = totalHeightForBars / numSatellites;

			if (barHeight > MaxBarHeight)
			{
				barHeight = MaxBarHeight;
			}

			if (!_prnTextSize.HasValue)
			{
				// Calculate the maximum size
				_prnTextSize = graphics.MeasureString("000", _prnFont);
			}

			// Bars start after the label column plus two paddings; barMaxWidth is what remains
			// minus the right padding.
			int barLeft = bounds.X + (int)_prnTextSize.Value.Width + Padding * 2;
			int barMaxWidth = bounds.Width - Padding - (barLeft - bounds.X);

		    using (var fmt = new StringFormat(StringFormatFlags.NoClip) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far })
		    {
		        int barY = bounds.Y + Padding;

		        foreach (Satellite sat in satsToDraw)
				{
					graphics.DrawString(sat.Id.ToString(CultureInfo.CurrentCulture), _prnFont, _prnBrush, new RectangleF(bounds.X + Padding, barY + Padding, _prnTextSize.Value.Width, barHeight), fmt);

					// Determine the bar width
					int barWidth = (int)(barMaxWidth * (sat.SignalToNoiseRatio / maxSNR));

					var barRect = new Rectangle(barLeft, barY, barWidth, barHeight);

					Brush barBrush;

					// Ids 1 to 96 always take a system colour, so the fix colours apply only to
					// Ids outside that range.
					if(sat.Id >= 1 && sat.Id <= 32)
					{
						barBrush = _gpsColor;
					}
                    else if (sat.Id >= 33 && sat.Id <= 64)
					{
						barBrush = _sbasColor;
					}
                    else if (sat.Id >= 65 && sat.Id <= 96)
                    {
                        barBrush = _glonassColor;
                    }
					else
					{
						barBrush = sat.UsedInFix == true ? _inFixBrush : _notInFixBrush;                        
					}

					graphics.FillRectangle(barBrush, barRect);
					// The outline spans the full width, so the unfilled part shows how far the
					// signal is below the maximum.
					graphics.DrawRectangle(_barPen, barLeft, barY, barMaxWidth, barHeight);

					// The step of Padding + 1 matches the per-satellite term in totalPadding.
					barY += barHeight + Padding + 1;
				}
			}

			return true;
		}

		/// <summary>
		/// Only a call with disposing true releases anything.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
			    if (_prnFont != null)
				{
					_prnFont.Dispose();
				}

				if(_inFixBrush != null)
				{
					_inFixBrush.Dispose();
				}

				if(_barPen != null)
				{
					_barPen.Dispose();
				}

				if(_prnBrush != null)
				{
					_prnBrush.Dispose();
				}

				if(_notInFixBrush != null)
				{
					_notInFixBrush.Dispose();
				}

				if(_sbasColor != null)
				{
					_sbasColor.Dispose();
				}

				if(_gpsColor != null)
				{
					_gpsColor.Dispose();
				}

				if(_glonassColor != null)
				{
					_glonassColor.Dispose();
				}
			}
		}
	}
}
