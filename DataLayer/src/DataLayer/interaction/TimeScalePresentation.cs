using System;
using System.Collections.Generic;

namespace DataLayer.interaction
{
    /// <summary>
    /// Static lookup tables for the timeline zoom levels; the four dictionaries are built together
    /// by load() on first access.
    /// </summary>
    static class TimeScalePresentation
    {
        /// <summary>
        /// Days covered by one unit of each zoom level; months and years use fixed day counts (365
        /// per year, 30 per month) rather than calendar lengths.
        /// </summary>
        private  static Dictionary<TimeScalePresenationType, float> numberOfDays;
        public static Dictionary<TimeScalePresenationType, float> NumberOfDays
        {
            get
            {
                // Each getter calls load(), which rebuilds all four tables at once, so a first
                // access through any getter also fills the others.
                if (numberOfDays == null) load();
                return numberOfDays;
            }
        }
        private static Dictionary<TimeScalePresenationType, TimeScalePresentationTag> presentationTypes;
        public static Dictionary<TimeScalePresenationType, TimeScalePresentationTag> PresentationTypes
        {
            get
            {
                if (presentationTypes == null) load();
                return presentationTypes;
            }
        }
        private static Dictionary<TimeScalePresenationType, TimeScalePresenationType> smallTagPresentation;
        public static Dictionary<TimeScalePresenationType, TimeScalePresenationType> SmallTagPresentation
        {
            get
            {
                if (smallTagPresentation == null) load();
                return smallTagPresentation;
            }
        }
        /// <summary>
        /// Keyed by the generic presentation codes (HOURLY, DAILY and so on), not by the zoom enum.
        /// </summary>
        private static Dictionary<int, int> minUnitWidths;
        public static Dictionary<int, int> MinUnitWidths
        {
            get
            {
                if (minUnitWidths == null) load();
                return minUnitWidths;
            }
        }
        /// <summary>
        /// MAX and MIN are public static fields, not constants, so any caller can reassign them at
        /// run time.
        /// </summary>
        public static TimeScalePresenationType MAX = TimeScalePresenationType._10Years;
        public static TimeScalePresenationType MIN = TimeScalePresenationType._1Month;
        /// <summary>
        /// Generic presentation codes returned by GenericPresentation and accepted by Format,
        /// Format2Lines and _2ndLineFormat.
        /// </summary>
        public const int HOURLY = 1;
        public const int DAILYEXTRA = 2;
        public const int WEEKLY = 3;
        public const int MONTHLY = 4;
        public const int YEARLY = 5;
        public const int DAILY = 6;

        public const int RIGHT_SIDE = 10;
        public const int LEFT_SIDE = 11;
        public const int CENTER = 12;
        public const int ERROR = 13;
        // My new directions
        public const int RIGHT_DIRECTION = 15;
        public const int LEFT_DIRECTION = 16;
        public const int RIGHT_BORDER = 17;
        public const int LEFT_BORDER = 18;
        public const int END_LEFT_BORDER = 19;
        public const int END_RIGHT_BORDER = 20;
        public const int NO_BORDER = 21;
        /// <summary>
        /// Zero is the same value GenericPresentation returns for an unmapped zoom level.
        /// </summary>
        public const int NO_SIDE = 0;

        /// <summary>
        /// This is the main method creator for all time scales to determine all infromation
        /// </summary>
        public static void load()
        {
            // Calling load() again replaces every table with fresh instances, so references taken
            // earlier stop seeing later changes.
            numberOfDays = new Dictionary<TimeScalePresenationType, float>();
            numberOfDays.Add(TimeScalePresenationType._50Years, 365f * 50f);
            numberOfDays.Add(TimeScalePresenationType._25Years, 365f * 25f);
            numberOfDays.Add(TimeScalePresenationType._20Years, 365f * 20f);
            numberOfDays.Add(TimeScalePresenationType._10Years, 365f * 10f);
            numberOfDays.Add(TimeScalePresenationType._5Years, 365f * 5f);
            numberOfDays.Add(TimeScalePresenationType._2Years, 365f * 2);
            numberOfDays.Add(TimeScalePresenationType._1Year, 365f);
            // Half and quarter years are rounded down to whole days: 365 / 2 gives 182 and 365 / 4
            // gives 91.
            numberOfDays.Add(TimeScalePresenationType._6Months, 182f);
            numberOfDays.Add(TimeScalePresenationType._3Months, 91f);
            numberOfDays.Add(TimeScalePresenationType._2Months, 60f);
            numberOfDays.Add(TimeScalePresenationType._1Month, 30f);
            numberOfDays.Add(TimeScalePresenationType._15Days, 15f);
            numberOfDays.Add(TimeScalePresenationType._5Days, 5f);
            numberOfDays.Add(TimeScalePresenationType._2Days, 2f);
            numberOfDays.Add(TimeScalePresenationType._1Day, 1f);
            numberOfDays.Add(TimeScalePresenationType._12Hours, 0.5f);

            // Only DAILYEXTRA, DAILY, MONTHLY and YEARLY have entries; MinUnitWidth throws
            // KeyNotFoundException for HOURLY and for the 0 returned for unmapped levels.
            minUnitWidths = new Dictionary<int, int>();
            minUnitWidths.Add(DAILYEXTRA, 22);
            minUnitWidths.Add(DAILY, 22);
            minUnitWidths.Add(MONTHLY, 22);
            minUnitWidths.Add(YEARLY, 22);


            // Maps each large-tag level to the finer level used for its small tags. _25Years,
            // _12Hours and NA have no entry, so MinSmallTagUnitWidth throws for them.
            smallTagPresentation = new Dictionary<TimeScalePresenationType, TimeScalePresenationType>();
            smallTagPresentation.Add(TimeScalePresenationType._50Years, TimeScalePresenationType._25Years);
            smallTagPresentation.Add(TimeScalePresenationType._20Years, TimeScalePresenationType._10Years);
            smallTagPresentation.Add(TimeScalePresenationType._10Years, TimeScalePresenationType._5Years);
            smallTagPresentation.Add(TimeScalePresenationType._5Years, TimeScalePresenationType._1Year);
            smallTagPresentation.Add(TimeScalePresenationType._2Years, TimeScalePresenationType._1Year);
            smallTagPresentation.Add(TimeScalePresenationType._1Year, TimeScalePresenationType._6Months);
            smallTagPresentation.Add(TimeScalePresenationType._6Months, TimeScalePresenationType._3Months);
            smallTagPresentation.Add(TimeScalePresenationType._3Months, TimeScalePresenationType._1Month);
            smallTagPresentation.Add(TimeScalePresenationType._2Months, TimeScalePresenationType._1Month);
            smallTagPresentation.Add(TimeScalePresenationType._1Month, TimeScalePresenationType._15Days);
            smallTagPresentation.Add(TimeScalePresenationType._15Days, TimeScalePresenationType._5Days);
            smallTagPresentation.Add(TimeScalePresenationType._5Days, TimeScalePresenationType._1Day);
            smallTagPresentation.Add(TimeScalePresenationType._2Days, TimeScalePresenationType._1Day);
            smallTagPresentation.Add(TimeScalePresenationType._1Day, TimeScalePresenationType._12Hours);

            // NA is listed only in this table, so NA lookups in the other tables throw.
            presentationTypes = new Dictionary<TimeScalePresenationType, TimeScalePresentationTag>();
            presentationTypes.Add(TimeScalePresenationType._50Years, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._25Years, TimeScalePresentationTag.SmallTag);
            presentationTypes.Add(TimeScalePresenationType._20Years, TimeScalePresentationTag.LargeTag);
            presentationTypes.Add(TimeScalePresenationType._10Years, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._5Years, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._2Years, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._1Year, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._6Months, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._3Months, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._2Months, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._1Month, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._15Days, TimeScalePresentationTag.SmallTag);
            presentationTypes.Add(TimeScalePresenationType._5Days, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._2Days, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._1Day, TimeScalePresentationTag.Both);
            presentationTypes.Add(TimeScalePresenationType._12Hours, TimeScalePresentationTag.SmallTag);
            presentationTypes.Add(TimeScalePresenationType.NA, TimeScalePresentationTag.NA);
        }
        /// <summary>
        /// This is the method used by the time scale and the associated controls(slider ,current time) to determine the general presentation
        /// which in turn determines the format of the dates inside the controls and the position of the years.
        /// </summary>
        /// <param name="presentation">The required presentation.</param>
        /// <returns> This determine one the presentation with the types : 
        /// Hourly, Daily, Monthly , yearly </returns>
        public static int GenericPresentation(TimeScalePresenationType presentation)
        {
            // Stays 0 for NA or any level not listed below; Format then builds an empty pattern
            // for it.
            int p = 0;
            // Every year-based level maps to YEARLY (5), month-based levels to MONTHLY (4), 1 to
            // 15 days to DAILYEXTRA (2) and 12 hours to HOURLY (1). DAILY (6) is never returned.
            if ((presentation == TimeScalePresenationType._50Years
            || presentation == TimeScalePresenationType._25Years
            || presentation == TimeScalePresenationType._20Years
            || presentation == TimeScalePresenationType._10Years
            || presentation == TimeScalePresenationType._5Years
            || presentation == TimeScalePresenationType._2Years
            || presentation == TimeScalePresenationType._1Year))
                p = YEARLY;
            else if (presentation == TimeScalePresenationType._6Months
            || presentation == TimeScalePresenationType._3Months
            || presentation == TimeScalePresenationType._2Months
            || presentation == TimeScalePresenationType._1Month)
                p = MONTHLY;
            else if (presentation == TimeScalePresenationType._15Days
            || presentation == TimeScalePresenationType._5Days
            || presentation == TimeScalePresenationType._2Days
            || presentation == TimeScalePresenationType._1Day)
                p = DAILYEXTRA;
            else if (presentation == TimeScalePresenationType._12Hours)
                p = HOURLY;
            return p;
        }
        /// <summary>
        /// This method get the presentation general type and the number of steps.
        /// </summary>
        /// <param name="presentaion">is the presentation that will be used to get the general information</param>
        /// <param name="steps">this is the steps done in a given time scale presentation</param>
        /// <param name="generalPresentation">This is the type of the generic 
        /// presentation (Hourly,Daily,Monthly,Yearly)</param>
        public static void GetGeneralPresetnationAndSteps(TimeScalePresenationType presentaion, out int steps, out int generalPresentation)
        {
            switch (presentaion)
            {
                case TimeScalePresenationType._50Years: { steps = 50; break; }
                case TimeScalePresenationType._25Years: { steps = 25; break; }
                case TimeScalePresenationType._20Years: { steps = 20; break; }
                case TimeScalePresenationType._10Years: { steps = 10; break; }
                case TimeScalePresenationType._5Years: { steps = 5; break; }
                case TimeScalePresenationType._2Years: { steps = 2; break; }
                case TimeScalePresenationType._1Year: { steps = 1; break; }
                case TimeScalePresenationType._6Months: { steps = 6; break; }
                case TimeScalePresenationType._3Months: { steps = 3; break; }
                case TimeScalePresenationType._2Months: { steps = 2; break; }
                case TimeScalePresenationType._1Month: { steps = 1; break; }
                case TimeScalePresenationType._15Days: { steps = 15; break; }
                case TimeScalePresenationType._5Days: { steps = 5; break; }
                case TimeScalePresenationType._2Days: { steps = 2; break; }
                case TimeScalePresenationType._1Day: { steps = 1; break; }
                case TimeScalePresenationType._12Hours: { steps = 12; break; }
                // The value written to generalPresentation here is always overwritten below.
                default: { generalPresentation = 0; steps = 0; break; }
            }
            // Always taken from GenericPresentation, so both out parameters are set for every
            // input.
            generalPresentation = GenericPresentation(presentaion);
        }
        /// <summary>
        /// This method is used to get the minimum with of unit inside the time scale taking into consideration
        /// the general presentation
        /// </summary>
        /// <param name="presentation">TimeScale presenation</param>
        /// <returns>integer for the min unit width for the given presentation</returns>
        public static int MinUnitWidth(TimeScalePresenationType presentation)
        {
           // Throws KeyNotFoundException for 12 hours (HOURLY) and for NA, since MinUnitWidths has
           // no entry for those codes.
           return MinUnitWidths[ GenericPresentation(presentation)];
        }
        /// <summary>
        /// This Method is used to format the Date String in the TimeScalePresentation.cs.
        /// taking into consideration the general presetnation and the date itself
        /// </summary>
        /// <param name="point">The date</param>
        /// <param name="type">The generic presetnation for the given presentation</param>
        /// <param name="smallTag">This flag is used to determine the format in the case of the small and large tag</param>
        /// <returns>it returns the format for the label of a given date inside the unit</returns>
        public static string Format(DateTime point, int type, bool smallTag)
        {
            // If type matches no case, the pattern stays empty and the result is the date's
            // default string form.
            string format = "";
            string outDate = "";
            switch (type)
            {
                // The smallTag parameter is not read anywhere in this method.
                case YEARLY: { format = "yy"; break; }
                case MONTHLY: { format = "MMM yy"; break; }
                case DAILYEXTRA:
                    {
                        format = "dd.MM.yy";
                        break;
                    }
                case DAILY:
                    {
                        format = "dd.MM.yy";
                        break;
                    }
                case HOURLY:
                    {
                        format = "HH:mm";
                        break;
                    }
            }
            // The pattern is spliced into a composite format item, so "MMM yy" produces "{0:MMM
            // yy}" and uses the current culture's month names.
            outDate = string.Format("{0:" + format + "}", point);
            return outDate;

        }
        /// <summary>
        /// This method formats the label of a date for the two lines presentation
        /// </summary>
        /// <param name="point">The date</param>
        /// <param name="type">The generic presetnation for the given presentation</param>
        /// <param name="smallTag">This flag is used to determine the format in the case of the small and large tag</param>
        /// <returns>it returns the format for the label of a given date</returns>
        public static string Format2Lines(DateTime point, int type, bool smallTag)
        {
            string format = "";
            string outDate = "";
            switch (type)
            {
                // Single-line counterpart of Format; the month and year go on a second line built
                // with _2ndLineFormat.
                case YEARLY: { format = "yy"; break; }
                case MONTHLY: { format = "MMM"; break; }
                case DAILYEXTRA:
                    {
                        format = "dd";
                        break;
                    }
                case DAILY:
                    {
                        format = "dd";
                        break;
                    }
                case HOURLY:
                    {
                        format = "HH:mm";
                        break;
                    }
            }
            outDate = string.Format("{0:" + format + "}", point);
            // Large year tags get a leading apostrophe, so 2015 prints as "'15" while small tags
            // print "15".
            if (type == YEARLY && !smallTag)
                outDate = "'" + outDate;
            // For days 1 to 9, "{0:d }" gives the day with no leading zero followed by a space, so
            // the 5th shows as "5 " instead of "05", keeping the same two-character width.
            if (type == DAILYEXTRA && point.Day < 10)
                outDate = string.Format("{0:d }", point);
            if (type == DAILY && point.Day < 10)
                outDate = string.Format("{0:d }", point);
            return outDate;

        }

        /// <summary>
        /// This method is used to get the minimum with of unit of the small tag when it is two tags
        /// based on the minimum width of the large tag and the dates
        /// </summary>
        /// <param name="largeTagPres">The large tag in the 2 tags present</param>
        /// <param name="unitWidth">The unit width</param>
        /// <returns>it returns the min unit width for thesmall tag</returns>
        public static float MinSmallTagUnitWidth(TimeScalePresenationType largeTagPres, float unitWidth)
        {
            // Scales the width by the ratio of the two levels' day counts. Example: 1 year over 6
            // months is 365 / 182 ≈ 2.005, so a unit width of 100 gives ≈ 49.9. Reads through the
            // property getters, so the tables are loaded on first use.
            return unitWidth / (NumberOfDays[largeTagPres] / NumberOfDays[SmallTagPresentation[largeTagPres]]);
        }
        /// <summary>
        /// This method is used to append the second line inside the unit and give a format based on the given 
        /// generic presentaion.
        /// </summary>
        /// <param name="type">The generic presetnation for the given presentation</param>
        /// <returns>it returns the required format for the second string with a specific given generic presentation</returns>
        public static string _2ndLineFormat(int type)
        {
            // YEARLY and DAILY have no second line and fall through to the empty string.
            switch (type)
            {
                case MONTHLY: { return "yyyy"; }
                case DAILYEXTRA: { return "MMM yyyy"; }
                case HOURLY: { return "ddd,dd"; }
            }
            return "";
        }
    }
}
