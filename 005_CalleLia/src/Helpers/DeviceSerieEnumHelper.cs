namespace CalleLia.Helpers {
	using CalleLia.Enums;

	public static class DeviceSerieEnumHelper {
		/// <summary>
		/// The Series table id of a serie: the enum value + 1 (SeriesTableConsts.ID__*).
		/// </summary>
		public static int EnumToSerieId(this DeviceSerieEnum serie) {
			return (int)serie + 1;
		}
	}
}
