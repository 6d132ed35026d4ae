/*
 * Maps a time span linearly onto a pixel range and builds three levels of ticks for it: top, large
 * and small. The constructor computes pixels per day and picks the first intervalTypes row whose
 * threshold that value meets. It then steps through top units, large units inside each top unit,
 * and small units inside each large unit, keeping only tags strictly inside the span. TimeToPixel
 * and PixelToTime use the same linear mapping both ways.
 */
using System;
using System.Collections.Generic;

namespace TimeScale
{
	public class Interval
	{
		/// <summary>
		/// DragableBorder also uses this as the minimum gap between borders.
		/// </summary>
		public const float minPxPerTag = 7f;
		public DateTime fromTime;
		public DateTime toTime;
		public int fromPx;
		public int toPx;
		private double pxsPerDay;
		public IntervalType intervalType;
		public List<Tag> topTags = new List<Tag>(10);
		public List<Tag> largeTags = new List<Tag>(20);
		public List<Tag> smallTags = new List<Tag>(50);

		/// <summary>
		/// Each row holds a pixels-per-day threshold, then small unit/count/repeat, large
		/// unit/count/repeat, top unit, large-label format and top-label format. A large repeat of
		/// 0 means the count is derived from the days in the month. The constructor takes the first
		/// row whose threshold is met, so row order decides the choice.
		/// </summary>
		public static IntervalType[] intervalTypes = new IntervalType[]
			{
				new IntervalType(
										1008,	// 1,41 week/px
										UnitType.Minute, 15, 4,
										UnitType.Hour, 1, 24,
										UnitType.Day,
										"HH:mm",
										"d.MMM yyyy"
									),
				new IntervalType(
										168,		// 1 week/px
										UnitType.Hour, 1, 6,
										UnitType.Hour, 6, 4,
										UnitType.Day,
										"HH:mm",
										"d.MMM yyyy"
									),
				new IntervalType(
										28,		// 1/4 week/px
										UnitType.Hour, 6, 4,
										UnitType.Day, 1, 0,
										UnitType.Month,
										"d ",
										"MMM yyyy"
									),
				new IntervalType(
										 HTimeScale.dayLabelWidth / 1f,	// 1 day/px
										UnitType.Hour, 12, 2,
										UnitType.Day, 1, 0,
										UnitType.Month,
										"d ",
										"MMM yyyy"
									),
				new IntervalType(
										Math.Max(HTimeScale.dayLabelWidth / 5f, Interval.minPxPerTag),	// 5 day/px
										UnitType.Day, 1, 5,
										UnitType.Day, 5, 0,
										UnitType.Month,
										"d ",
										"MMM yyyy"
									),
				new IntervalType(
										HTimeScale.dayLabelWidth / 10f,	// 10 day/px
										UnitType.Day, 5, 2,
										UnitType.Day, 10, 0,
										UnitType.Month,
										"d ",
										"MMM yyyy"
									),
				new IntervalType(
										 HTimeScale.monthLabelWidth / 30f,	// 1 month / px
										UnitType.Day, 10, 3,
										UnitType.Month, 1, 12,
										UnitType.Year,
										"MMM",
										"yyyy"
									),
				new IntervalType(
										 HTimeScale.monthLabelWidth / 90f,	// 1 month /3 px
										UnitType.Month, 1, 3,
										UnitType.Month, 3, 4,
										UnitType.Year,
										"MMM",
										"yyyy"
									),
				new IntervalType(
										 0.07777777777777778,
										UnitType.Month, 3, 4,
										UnitType.Year, 1, 1000,
										UnitType.None,
										"yyyy",
										null
									),
				new IntervalType(
										 0.019178082191780823,
										UnitType.Year, 1, 5,
										UnitType.Year, 5, 1000,
										UnitType.None,
										"yyyy",
										null
									),
				new IntervalType(
										 HTimeScale.yearLabelWidth / 3650f,
										UnitType.Year, 5, 2,
										UnitType.Year, 10, 1000,
										UnitType.None,
										"yyyy",
										null
									),
				new IntervalType(
										 0.0019178082191780822,
										UnitType.Year, 10, 5,
										UnitType.Year, 50, 1000,
										UnitType.None,
										"yyyy",
										null
									),
				new IntervalType(
										 0.0009589041095890411,
										UnitType.Year, 20, 5,
										UnitType.Year, 100, 1000,
										UnitType.None,
										"yyyy",
										null
									),
				new IntervalType(
										 0.0003835616438356164,
										UnitType.Year, 50, 4,
										UnitType.Year, 200, 1000,
										UnitType.None,
										"yyyy",
										null
									),
				new IntervalType(
										 0.0001917808219178082,
										UnitType.Year, 100, 5,
										UnitType.Year, 500, 1000,
										UnitType.None,
										"yyyy",
										null
									)
			};

		public DragableBorder dragableBorder;
		public Interval(DateTime fromTime, int fromPx, DateTime toTime, int toPx)
		{
			this.fromTime = fromTime;
			this.toTime = toTime;
			this.fromPx = fromPx;
			this.toPx = toPx;
			// For example, 700 px over 7 days gives 100 px/day. The first row met is the one at
			// 28, which gives 6-hour small ticks, daily large ticks and month top ticks.
			pxsPerDay = (toPx - fromPx) / (toTime - fromTime).TotalDays;

			int i;
			for (i = 0; i < intervalTypes.Length; i++)
			{
				this.intervalType = intervalTypes[i];
				// If no row matches, the loop leaves the last row selected.
				if (this.intervalType.minPxPerDay <= pxsPerDay) break;
			}

			DateTime topDt = topStart();

			DateTime smallDt;
			DateTime largeDt;
			int j;

			// The top and large lists always begin with the span's start and end with its end.
			// Inner tags must lie strictly between them.
			topTags.Add(new Tag(fromPx, fromTime));
			largeTags.Add(new Tag(fromPx, fromTime));
			while (topDt < toTime)
			{
				if (topDt > fromTime)
					topTags.Add(new Tag(TimeToPixel(topDt), topDt));

				DateTime topTopDt = AddUnit(topDt, intervalType.tUnit, 1);

				largeDt = topDt;

				int repeat = intervalType.lUnitRepeat;
				// With a derived repeat, daily large ticks in a 31-day month give 31/1 = 31.
				// Overshooting steps are dropped by the largeDt < topTopDt test.
				if (repeat <= 0) repeat = DateTime.DaysInMonth(topDt.Year, topDt.Month) / intervalType.lUnitCount;

				for (j = 0; j <= repeat; j++)
				{
					if (largeDt > fromTime && largeDt < toTime && largeDt < topTopDt)
						largeTags.Add(new Tag(TimeToPixel(largeDt), largeDt));

					DateTime largeTopDt = AddUnit(largeDt, intervalType.lUnit, intervalType.lUnitCount);
					smallDt = AddUnit(largeDt, intervalType.sUnit, intervalType.sUnitCount);

					int m;
					// m starts at 1, so each large step gets sUnitRepeat - 1 small ticks. For
					// example, 6-hour steps with repeat 4 give 06:00, 12:00 and 18:00.
					for (m = 1; m < intervalType.sUnitRepeat; m++)
					{
						if (smallDt > fromTime && smallDt < toTime &&
							smallDt < largeTopDt && smallDt < topTopDt)
							smallTags.Add(new Tag(TimeToPixel(smallDt), smallDt));
						smallDt = AddUnit(smallDt, intervalType.sUnit, intervalType.sUnitCount);
					}

					largeDt = largeTopDt;
					if (largeDt >= toTime)
						break;
				}

				topDt = topTopDt;
			}
			topTags.Add(new Tag(toPx, toTime));
			largeTags.Add(new Tag(toPx, toTime));
		}

		const int firstYear = 1;

		DateTime topStart()
		{
			switch(intervalType.tUnit)
			{
				case UnitType.Day:
					return new DateTime(fromTime.Year, fromTime.Month, fromTime.Day);

				case UnitType.Month:
					return new DateTime(fromTime.Year, fromTime.Month, 1);

				case UnitType.Year:
					return new DateTime(fromTime.Year, 1, 1);

				default:
					// The start year is rounded down to a multiple of the large count and clamped
					// to year 1. For example, 1987 with a count of 50 gives 1950.
					int yr = fromTime.Year - (fromTime.Year % intervalType.lUnitCount);

					if (yr < firstYear) yr = firstYear;
					return new DateTime(yr, 1, 1);
			}
		}

		DateTime AddUnit(DateTime dt, UnitType unitType, int unitCount)
		{
			try
			{
				switch (unitType)
				{
					case UnitType.Minute:
						return dt.AddMinutes(unitCount);

					case UnitType.Hour:
						return dt.AddHours(unitCount);

					case UnitType.Day:
						// From the 1st of a month, a multi-day step adds one day less, so 5-day
						// steps run 1, 5, 10, 15.
						return dt.AddDays(dt.Day == 1 && unitCount > 1 ? unitCount - 1 : unitCount);

					case UnitType.Month:
						return dt.AddMonths(unitCount);

					case UnitType.Year:
						return dt.AddYears(unitCount);

					default:
						// With no unit, the result lands past toTime, so the top loop ends after a
						// single pass.
						return toTime.AddDays(1);
				}
			}
			catch (Exception)
			{
				// If the addition throws, for example past DateTime's range, dt is returned
				// unchanged.
				return dt;
			}
		}

		public int TimeToPixel(DateTime dt)
		{
			// The cast truncates toward zero.
			return (int) ((dt - fromTime).TotalDays * pxsPerDay + fromPx);
		}

		public DateTime PixelToTime(int px)
		{
			// This is the inverse of TimeToPixel, without its rounding.
			return fromTime.AddDays((px - fromPx)/ pxsPerDay);	
		}
	}

	public struct Tag
	{
		public int pixel;
		public DateTime dt;

		public Tag(int px, DateTime dt)
		{
			pixel = px;
			this.dt = dt;
		}
	}
}
