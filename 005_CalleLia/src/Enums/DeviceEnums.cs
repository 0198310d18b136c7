namespace CalleLia.Enums {
	public enum AggregationIntervalEnum {
		OneDay,
		OneHour
	}
	public enum ConfigurationTransferEnum {
		oneWay,
		confirmed
	}
	public enum DeviceRightsEnum {
		notFound /* for online devices who have not user deposited in OnlineAccess table*/,
		noRights /* in devices tree cannot be*/,
		readOnlyRights,
		manageRights
	}
	/// <summary>
	/// Zero-based, unlike the SeriesTableConsts ids; EnumToSerieId converts to the table id.
	/// </summary>
	public enum DeviceSerieEnum {
		Sigfox = 0,
		ULogger,
		WifiSensor,
		WebSensor,
		MS,
		LoraSensor,
		WebSensor2
	}
	public enum HistoryDataReaderBehaviour {
		AllDeviceChannels,
		ParticularChannel
	}
	public enum SortOrderEnum {
		Asc, Desc
	}
}
