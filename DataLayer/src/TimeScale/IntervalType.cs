namespace TimeScale
{
	public enum UnitType
	{
		Minute, Hour, Day,Month, Year, None
	};

	/// <summary>
	/// Interval treats minPxPerDay as the smallest pixels-per-day this layout accepts. Prefixes
	/// s, l and t select small, large and top tick units.
	/// </summary>
	public struct IntervalType
	{
		public double minPxPerDay;
		public UnitType sUnit;
		public int sUnitCount;
		public int sUnitRepeat;
		public UnitType lUnit;
		public int lUnitCount;
		public int lUnitRepeat;
		public UnitType tUnit;
		public string LargeTagLabel;
		public string TopLabel;

		public IntervalType(double minPxPerDay, UnitType sUnit, int sUnitCount,int sUnitRepeat, UnitType lUnit, int lUnitCount, int lUnitRepeat, UnitType tUnit, string LargeTagLabel, string TopLabel)
		{
			this.minPxPerDay = minPxPerDay;
			this.sUnit = sUnit;
			this.sUnitCount = sUnitCount;
			this.sUnitRepeat = sUnitRepeat;
			this.lUnit = lUnit;
			this.lUnitCount = lUnitCount;
			this.lUnitRepeat = lUnitRepeat;
			this.tUnit = tUnit;
			this.LargeTagLabel = LargeTagLabel;
			this.TopLabel = TopLabel;
		}
	}
}
