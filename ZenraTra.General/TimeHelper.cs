using System;

namespace ZenraTra.General
{
	/// <summary>
	/// TimeHelper provides a collection of static functions which operate on
	/// or return data abouttime.
	/// </summary>
	static public class TimeHelper
	{
		#region Enumerations
		/// <summary>
		/// The EScale enumeration provides items representing the four units 
		/// of measurement recognized by this system.
		/// </summary>
		public enum EScale { Days, Hours, Minutes, Seconds };
		#endregion
		#region Grid Constants and Definitions

		/// <summary>
		/// Settings for spacing chart grid lines; the constructor takes the inputs and
		/// ParameterizeGrid fills cUnitsPerGrid and cGridDrawMax.
		/// </summary>
		public struct GridHelper
		{
			public float fRangeMax;			/// The bottomed-out range maximum
			public float cGridWidth;		/// width of a grid in pixels
			public float cDataMax;			/// number of available values for plotting
			public float fDeltaUnit;		/// the data unit in units
			public float fRangeSize;		/// the range in units

			public float cUnitsPerGrid;		/// the "mantissa" of a grid unit
			public float cGridDrawMax;		/// upper limit of grid drawing

			public GridHelper(float fRangeMax, float cGridWidth, float cDataMax, float fDeltaUnit, float fRangeSize)
			{
				this.fRangeMax = fRangeMax;
				this.cGridWidth = cGridWidth;
				this.cDataMax = cDataMax;
				this.fDeltaUnit = fDeltaUnit;
				this.fRangeSize = fRangeSize;

				this.cUnitsPerGrid = 0.0f;
				this.cGridDrawMax = 0.0f;
			}

			/// <summary>
			/// Picks a step of 1, 2 or 5 times a power of ten data units per grid line so the count
			/// of lines fits the pixel width. For example, fRangeSize 500, cGridWidth 50 and
			/// fDeltaUnit 1 allow 10 grids at 50 units each, and 50 snaps to a step of 50.
			/// </summary>
			public void ParameterizeGrid()
			{
				// The grid count is capped at one more than the number of data values, so there
				// are never more lines than points to mark.
				float fMaxGrids = fRangeSize / cGridWidth;
				if (fMaxGrids > cDataMax + 1)
					fMaxGrids = cDataMax + 1;

				// determine correct grid configuration
				float fGridsAtUnit = fRangeSize / fDeltaUnit;
				cGridDrawMax = fMaxGrids;
				cUnitsPerGrid = fGridsAtUnit / cGridDrawMax;
				// Under one unit per grid, the step is held at one whole unit and at least two
				// lines are drawn.
				if (cUnitsPerGrid < 1)
				{
					// too small... must be equal to 2
					cUnitsPerGrid = 1;
					if (cGridDrawMax < 2)
						cGridDrawMax = 2;
				}
				else
				{
					float cunitsper = cUnitsPerGrid;

					// Each pass snaps the step to a round value and tests whether it fits. If too
					// many lines would be drawn, the raw step grows by 10 percent and the snap is
					// tried again.
					do
					{
						cUnitsPerGrid = cunitsper;
						DoubleExplicit dnumunits = cUnitsPerGrid;
						dnumunits.Round(2, true);
						float cpersec = (float)dnumunits * fGridsAtUnit;

						if (cDataMax <= cpersec)
						{
							if (!dnumunits.IsInteger)
								dnumunits.Round(1, false);
						}

						// Snap thresholds: a mantissa of 7.5 or more goes to 10, 3 or more to 5, 2
						// or more to 2, and anything less to 1.
						double dv = dnumunits.Mantissa;
						if (dv >= 7.5)
							dv = 10.0;
						else if (dv >= 3.0)
							dv = 5.0;
						else if (dv >= 2.0)
							dv = 2.0;
						else
							dv = 1.0;

						if (dv < 10d)
						{
							dnumunits.Mantissa = dv;
						}
						else
						{
							// move up to 1 order of magnitude up and 
							// do the algorithm again...
							dnumunits = new DoubleExplicit(1.0, 0.0, dnumunits.Exponent + 1);
						}

						cUnitsPerGrid = (float)dnumunits;
						cGridDrawMax = fGridsAtUnit / cUnitsPerGrid;
						if(cGridDrawMax <= fMaxGrids)
							break;
						cunitsper *= 1.1f;

					} while (true);
				}
				// Only whole grid lines are drawn, so the count is floored after the loop.
				cGridDrawMax = (float)Math.Floor(cGridDrawMax);
			}
		}

		#endregion
		#region Date Helpers
		/// <summary>
		/// Return the midnight of the given day.
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		static public DateTime Midnight(DateTime dt)
		{
			return new DateTime(dt.Year, dt.Month, dt.Day,
								0, 0, 0, 0);
		}
		#endregion
		#region Span Conversion Helpers
		/// <summary>
		/// Conveert a given timespan and scale to a DoubleExplicit
		/// number, which can be passed into rounding and other 
		/// numeric functions.
		/// </summary>
		/// <param name="esc">Scale of the span</param>
		/// <param name="ts">Actual time span</param>
		/// <returns></returns>
		static public DoubleExplicit ConvertToExplicit(EScale esc, TimeSpan ts)
		{
			Double dblRet = 0.0;
			switch (esc)
			{
				case EScale.Days: dblRet = ts.TotalDays; break;
				// An unknown scale is treated as hours.
				case EScale.Hours: default: dblRet = ts.TotalHours; break;
				case EScale.Minutes: dblRet = ts.TotalMinutes; break;
				case EScale.Seconds: dblRet = ts.TotalSeconds; break;
			}

			DoubleExplicit
				dblx = new DoubleExplicit(dblRet);
			return dblx;
		}

		/// <summary>
		/// Convert the given time span and scale into a TimeSpan,
		/// using the specified scale.
		/// </summary>
		/// <param name="esc">Scale of the reutrning span</param>
		/// <param name="dblx">Span to convert</param>
		/// <returns></returns>
		static public TimeSpan ConvertToSpan(EScale esc, DoubleExplicit dblx)
		{
			Double dblRet = dblx.Value;
			long cTicks = 0;
			switch (esc)
			{
				// The cast to long truncates, so a fraction of a tick is dropped.
				case EScale.Days: cTicks = (long)(dblRet * TimeSpan.TicksPerDay); break;
				case EScale.Hours: default: cTicks = (long)(dblRet * TimeSpan.TicksPerHour); break;
				case EScale.Minutes: cTicks = (long)(dblRet * TimeSpan.TicksPerMinute); break;
				case EScale.Seconds: cTicks = (long)(dblRet * TimeSpan.TicksPerSecond); break;
			}
			return new TimeSpan(cTicks);
		}
		#endregion
		#region Rounding for Time Spans

		/// <summary>
		/// Convert a DateTime object into a string which contains the complete time specification,
		/// including an hour designation with AM/PM and milliseconds.
		/// </summary>
		/// <param name="dt">Time value to convert</param>
		/// <returns>Time string and the specific time</returns>
		static public string FullTime(DateTime dt)
		{
			// This relies on the culture's long time string having a space before the AM/PM part.
			// If there is no space, an empty string is returned.
			string stime = dt.ToLongTimeString();
			string[] time = stime.Split(' ');
			if (time.Length < 2)
				return "";
			return string.Format("{0} {1}.{2:000} {3}", dt.ToShortDateString(), time[0], dt.Millisecond, time[1]);
		}

		/// <summary>
		/// Determine a rounded-off value for this timespan in which "two or three" orders of magnitude
		/// are shown for time span. In this range should ideally be, for days, hours and minutes.
		/// For the case of the default for rounding to -300 (2 Mantissa Digits), the ranges transition
		/// at 1.25, .125 and .0125. So... 1.25d in time span terms transitions from days to hours, 
		/// .125 from h:m to m:s, and .0125 to 0m:s1.
		/// 
		/// Time spans which have a fractioinal part right off the bat will be somewhat off as a separate
		/// consideration will be taken to shift the scales so that only integral parts are shown. If
		/// the span is less than one second, then there will be more than two digits shown for the fraction.
		/// If it's more than one second, then in fact there will be considerable fractional rounding off.
		/// </summary>
		/// <param name="ts">Timespan to round to a single integral part</param>
		/// <returns>Rounded timespan</returns>
		static public TimeSpan SpanFloor(TimeSpan ts)
		{
			// The scale is the largest unit the span reaches, so 30 hours is floored in days to 1
			// day.
			TimeHelper.EScale escaleIn = TimeHelper.GetScale(ts);
			DoubleExplicit dblxIn = TimeHelper.ConvertToExplicit(escaleIn, ts);
			dblxIn.Fraction = 0.0d;
			ts = TimeHelper.ConvertToSpan(escaleIn, dblxIn);
			return ts;
		}

		/// <summary>
		/// Determine a rounded-off value for this timespan in which "two or three" orders of magnitude
		/// are shown for time span. In this range should ideally be, for days, hours and minutes.
		/// For the case of the default for rounding to -300 (2 Mantissa Digits), the ranges transition
		/// at 1.25, .125 and .0125. So... 1.25d in time span terms transitions from days to hours, 
		/// .125 from h:m to m:s, and .0125 to 0m:s1.
		/// 
		/// Time spans which have a fractioinal part right off the bat will be somewhat off as a separate
		/// consideration will be taken to shift the scales so that only integral parts are shown. If
		/// the span is less than one second, then there will be more than two digits shown for the fraction.
		/// If it's more than one second, then in fact there will be considerable fractional rounding off.
		/// </summary>
		/// <param name="ts">Timespan to round to a single integral part</param>
		/// <returns>Rounded timespan</returns>
		static public TimeSpan SpanCeiling(TimeSpan ts)
		{
			TimeHelper.EScale escaleIn = TimeHelper.GetScale(ts);
			DoubleExplicit dblxIn = TimeHelper.ConvertToExplicit(escaleIn, ts);
			// A fraction up to 0.009 of the unit is counted as zero and not rounded up. For
			// example, 1.005 days ceils to 1 day, but 1.02 days ceils to 2.
			if (dblxIn.Fraction > .009)
				dblxIn.Integer += 1.0d;
			dblxIn.Fraction = 0.0d;
			ts = TimeHelper.ConvertToSpan(escaleIn, dblxIn);
			return ts;
		}

		/// <summary>
		/// Round a date so that it goes to the nearest day, hour, minute or second
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="ts">Unit to bias the rounding to,
		/// if &gt;= 0.5 units, it rounds to the next
		/// unit up in the order of values</param>
		/// <param name="bUp">True to round up</param>
		/// <returns></returns>
		static public DateTime RoundTime(DateTime dt, TimeSpan ts, bool bUp)
		{
			// A zero-length unit would divide by zero, so the date is returned unchanged.
			if (ts.Ticks == 0)
				return dt;
			// Integer division floors toward zero. When bUp is set, the result moves up one unit
			// only if the remainder exceeds half a unit, so an exact half stays down.
			long cratio = dt.Ticks / ts.Ticks;
			long cticksFraction = ts.Ticks / 2;
			long cticksTruncated = cratio * ts.Ticks;
			if (bUp && (Math.Abs(dt.Ticks - cticksTruncated) > cticksFraction))
				cticksTruncated += ts.Ticks;
			return new DateTime(cticksTruncated);
		}

		/// <summary>
		/// Round a date by calculating a scale for the time span and
		/// computing the fractional part. Set parameters to look at the
		/// rate per unit of time... the parameters are set to determine
		/// +0.4, .04, .004 ... -0.4, -0.04, -0.004 (2 digits mantissa, -1 epsiln)
		/// or
		/// 4000, 400, 40, .4, .04, .004... -400, -40, -.4, -.04, .004, -.0004
		/// (3 Mantissa digits, -2 epsilon)
		/// </summary>
		/// <param name="esc"></param>
		/// <param name="ts"></param>
		/// <param name="cUnityParts">Specify as 1 to round to xy.psqr (2 decimal pts
		/// 3 integral parts.. Specify as 2 for xyz.pr, 3 for xyz.p, or 4 for
		/// whole numbers. 4 for the maximum cunit is effectively the same as
		/// doing a Floor, but won't bite off a cunit of exponent power too much (!)</param>
		static public TimeSpan RoundScaledSpan(EScale esc, TimeSpan ts, int cUnityParts, bool bForce)
		{
			DoubleExplicit dblx = ConvertToExplicit(esc, ts);
			dblx.Round(cUnityParts, bForce);
			return ConvertToSpan(esc, dblx);
		}

		/// <summary>
		/// Round a time span so that it's useful for presentation 
		/// to humans
		/// </summary>
		/// <param name="ts">span to round</param>
		/// <param name="cUnityParts">Specify as 1 to round to xy.psqr (2 decimal pts
		/// 3 integral parts.. Specify as 2 for xyz.pr, 3 for xyz.p, or 4 for
		/// whole numbers. 4 for the maximum cunit is effectively the same as
		/// doing a Floor, but won't bite off a cunit of exponent power too much (!)</param>
		static public TimeSpan RoundSpan(TimeSpan ts, int cUnityParts)
		{
			TimeHelper.EScale esc = TimeHelper.GetScale(ts);
			return RoundScaledSpan(esc, ts, cUnityParts, true);
		}

		/// <summary>
		/// Round a time span so that it's useful for presentation 
		/// to humans
		/// </summary>
		/// <param name="ts">span to round</param>
		static public TimeSpan RoundSpan(TimeSpan ts)
		{
			return RoundSpan(ts, 2);
		}

		#endregion
		#region Pretty Printing Timespans
		/// <summary>
		/// Chooses the largest unit in which the span is at least 1. Negative spans and zero fall
		/// through to seconds.
		/// </summary>
		static public EScale GetScale(TimeSpan ts)
		{
			if (ts.TotalDays >= 1.0)
				return EScale.Days;
			else if (ts.TotalHours >= 1.0)
				return EScale.Hours;
			else if (ts.TotalMinutes >= 1.0)
				return EScale.Minutes;
			return EScale.Seconds;
		}

		/// <summary>
		/// Retrieve a multiple to change values into days, minutes, seconds
		/// </summary>
		/// <param name="esc">Scale selector</param>
		/// <param name="bPlural">Use plural names</param>
		/// <param name="sPeriodName">Plural or singular name</param>
		/// <returns>cunit to multiply by</returns>
		static public double ScaleInfo(EScale esc, bool bPlural, out string sPeriodName)
		{
			double dmultiplier = 0.0;
			string fastr = "", odstr = "";
			switch (esc)
			{
				case EScale.Days:
					fastr = "days";
					odstr = "day";
					// These are tick multipliers, 10,000,000 ticks per second, so seconds give 1e7
					// and days give 8.64e11. An unknown scale returns 0 with an empty name.
					dmultiplier = TimeSpan.TicksPerDay;
					break;
				case EScale.Hours:
					fastr = "hours";
					odstr = "hour";
					dmultiplier = TimeSpan.TicksPerHour;
					break;
				case EScale.Minutes:
					fastr = "minutes";
					odstr = "minute";
					dmultiplier = TimeSpan.TicksPerMinute;
					break;
				case EScale.Seconds:
					fastr = "seconds";
					odstr = "second";
					dmultiplier = TimeSpan.TicksPerSecond;
					break;
			}

			sPeriodName = (bPlural) ? fastr : odstr;
			return dmultiplier;
		}

		/// <summary>
		/// Determine a scale on which to print the timespan as a fractional
		/// multiple with the units of measure attached.
		/// </summary>
		/// <param name="ts">Span to use</param>
		/// <param name="dSpan">Resulting value</param>
		/// <returns>Scale to use</returns>
		static public EScale SpanInfo(TimeSpan ts, out double dSpan)
		{
			EScale esc = EScale.Days;
			double d = ts.TotalDays;

			// Steps down the units until the value reaches at least 1. Below one second the value
			// stays fractional seconds, for example 0.25.
			if (d < 1.0)
			{
				esc = EScale.Hours;
				d = ts.TotalHours;
				if (d < 1)
				{
					esc = EScale.Minutes;
					d = ts.TotalMinutes;
					if (d < 1)
					{
						esc = EScale.Seconds;
						d = ts.TotalSeconds;
					}
				}
			}
			dSpan = d;
			return esc;
		}

		static public EScale SpanScale(TimeSpan ts)
		{
			double d;
			return SpanInfo(ts, out d);
		}

		/// <summary>
		/// Go through each scale to get the decimal number which will be most
		/// aesthetically pleasing. Note, that this process assumes that
		/// the "Round" method has been called on the DoubleExplicit
		/// presented.
		/// </summary>
		/// <param name="din">Decimal number</param>
		/// <returns>Scale at which to present units of time</returns>
		static public EScale RescaleDecimal(EScale esc, double din, out double dout)
		{
			TimeSpan
				esin = SpanScale(esc);
			double dv = din;
			EScale
				escOut = esc;

			// Tries each other unit and keeps the one whose value's power of ten has the smallest
			// magnitude. On a tie it prefers a positive power. This relies on the EScale members
			// being ordered Days through Seconds.
			for (EScale epass = EScale.Days; epass <= EScale.Seconds; epass++)
			{
				if (epass == esc)
					continue;
				TimeSpan
					es = SpanScale(epass);
				// Converts a rate per esc unit into a rate per epass unit by the ratio of their
				// lengths. For example, 2 per minute is 120 per hour.
				double dRescale = (din * es.Ticks) / esin.Ticks;
				int cpowerRescale = DoubleExplicit.PowerOf10(dRescale),
					cpowerCurrent = DoubleExplicit.PowerOf10(dv);
				int cpowerDifference = Math.Abs(cpowerRescale) - Math.Abs(cpowerCurrent);

				if ((cpowerDifference < 0) ||
					((cpowerDifference == 0) && (cpowerRescale > 0)))
				{
					dv = dRescale;
					escOut = epass;
				}
			}

			dout = dv;
			return escOut;
		}

		/// <summary>
		/// Provide a pretty printed per second sort of result.
		/// </summary>
		/// <param name="dRate"></param>
		/// <param name="escaleIn"></param>
		/// <returns></returns>
		static public string PrettyRate(double dRate, EScale escaleIn)
		{
			double d = 0;
			EScale escaleOut = TimeHelper.RescaleDecimal(escaleIn, dRate, out d);
			string sUnused;
			string sPer;

			TimeHelper.ScaleInfo(escaleIn, false, out sUnused);
			TimeHelper.ScaleInfo(escaleOut, false, out sPer);

			// The "#.###" format prints nothing before the point for values under 1, so 0.5 shows
			// as ".5"; zero itself shows as "0".
			return string.Format("{0:#.###;-#.###;0} per {1}", d, sPer);
		}

		/// <summary>
		/// Turn a timespan pretty. This means to reduce the magnitude of 
		/// the number to a human readable, rounded off value and change
		/// the base of the time unit to the most prominent one.
		/// </summary>
		/// <param name="ts">timespan to reduce</param>
		/// <param name="sOut">string of the prettified output</param>
		static public EScale PrettySpan(TimeSpan ts, out string sOut)
		{
			double d;
			string sPeriod;

			EScale es = SpanInfo(ts, out d);
			ScaleInfo(es, true, out sPeriod);
			sOut = string.Format("{0:#.###;-#.###;0} {1}", d, sPeriod);

			return es;
		}
		static public string PrettySpan(TimeSpan ts)
		{
			string s;

			PrettySpan(ts, out s);
			return s;
		}

		#endregion
		#region Pretty Printing Size Numbers
		/// <summary>
		/// Print the details of a size in Bytes (1000B per KB, etc.)
		/// </summary>
		/// <param name="lSize"></param>
		/// <returns></returns>
		static public string PrettySize(long lSize)
		{
			// Decimal thresholds, checked from largest to smallest; the first one not above the
			// size wins.
			long[] alpwrs = { 1000000000000000000, 1000000000000000, 1000000000000, 1000000000, 1000000, 1000, 1 };
			string[] spwrs = { "XB", "PB", "TB", "GB", "MB", "KB", "B" };

			return prettySizeHelper(lSize, alpwrs, spwrs);
		}

		/// <summary>
		/// Print the details of a size in Bytes (1024B per KB, etc.)
		/// </summary>
		/// <param name="lSize"></param>
		/// <returns></returns>
		static public string PrettySizeBinary(long lSize)
		{
			// Binary thresholds, from 2^60 down through 2^50, 2^40, 2^30, 2^20 and 2^10 to 1.
			long[] alpwrs =
				{
					0x1000000000000000,
					0x4000000000000,
					0x10000000000,	
					0x40000000, 0x100000, 0x400, 1
				};
			string[] spwrs = { "XB", "PB", "TB", "GB", "MB", "KB", "B" };

			return prettySizeHelper(lSize, alpwrs, spwrs);
		}

		static private string prettySizeHelper(long lSize, long[] alpwrs, string[] spwrs)
		{
			long lx = 1;
			string sx = "B";
			// A size below 1, including zero and negatives, matches no threshold and is printed in
			// bytes with divisor 1.
			for (int c = 0; c < alpwrs.Length; c++)
			{
				if (lSize >= alpwrs[c])
				{
					lx = alpwrs[c];
					sx = spwrs[c];
					break;
				}
			}

			Double dv = Convert.ToDouble(lSize) / Convert.ToDouble(lx);
			return string.Format("{0:#0.##}{1}", dv, sx.ToLower());
		}
		#endregion
		#region Scale Helpers
		static public TimeSpan SpanScale(EScale esc)
		{
			switch (esc)
			{
				case EScale.Days: return new TimeSpan(1, 0, 0, 0);
				case EScale.Hours: default: return new TimeSpan(1, 0, 0);
				case EScale.Minutes: return new TimeSpan(0, 1, 0);
				case EScale.Seconds: return new TimeSpan(0, 0, 1);
			}
		}

		static public DateTime ScaleDate(DateTime dt, EScale esc)
		{
			// implementation for minute scale and above
			int chour = dt.Hour, cminute = dt.Minute, csecond = dt.Second;
			switch (esc)
			{
				case EScale.Days: chour = 0; cminute = 0; csecond = 0; break;
				case EScale.Hours: cminute = 0; csecond = 0; break;
				case EScale.Minutes: csecond = 0; break;
				case EScale.Seconds: break;
			}
			// Seconds are kept, but milliseconds are always dropped, even at seconds scale.
			return new DateTime(dt.Year, dt.Month, dt.Day, chour, cminute, csecond);
		}

		static public DateTime IncrDate(DateTime dt, EScale esc)
		{
			return dt + UnitSpan(esc);
		}

		static public DateTime IncrDate(DateTime dt, EScale esc, int cParts)
		{
			return dt + UnitSpan(esc, cParts);
		}

		static public DateTime DecrDate(DateTime dt, EScale esc)
		{
			return dt - UnitSpan(esc);
		}

		static public DateTime DecrDate(DateTime dt, EScale esc, int cParts)
		{
			return dt - UnitSpan(esc, cParts);
		}

		static public TimeSpan UnitSpan(EScale esc)
		{
			long cticks = TimeHelper.TicksPer(esc);
			return new TimeSpan(cticks);
		}

		static public TimeSpan UnitSpan(EScale esc, int cParts)
		{
			long cticks = TimeHelper.TicksPer(esc);
			// The unit is divided into cParts pieces by integer division; a cParts of 0 throws.
			return new TimeSpan(cticks / cParts);
		}
		#endregion
		#region Ticks per Unit
		static public long TicksPer(EScale esc)
		{
			long cticksPer = 0;

			switch (esc)
			{
				case EScale.Days: cticksPer = TimeSpan.TicksPerDay; break;
				case EScale.Hours: cticksPer = TimeSpan.TicksPerHour; break;
				case EScale.Minutes: cticksPer = TimeSpan.TicksPerMinute; break;
				case EScale.Seconds: default: cticksPer = TimeSpan.TicksPerSecond; break;
			}
			return cticksPer;
		}
		#endregion
	}

}
