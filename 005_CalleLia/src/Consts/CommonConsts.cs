namespace CalleLia.Consts {
	using CalleLia.Enums;

	/// <summary>
	/// Settings shared by all table-name builders.
	/// </summary>
	public static class CommonConsts {
		/// <summary>
		/// Every aggregation interval that has its own tables.
		/// </summary>
		public static readonly AggregationIntervalEnum[] AggregationIntervals = new AggregationIntervalEnum[] {
			AggregationIntervalEnum.OneHour,
			AggregationIntervalEnum.OneDay
		};

		/// <summary>
		/// Evaluation idents that have an aggregation table each (1 = average, 2 = minimum, 3 = maximum).
		/// </summary>
		public static readonly int[] AllowedIntEvalIdents = new int[] { 1, 2, 3 };
	}
}
