/*
 * Pairs the id and name of each of the seven device series as constants. The ids run 1 to 7 in the
 * same order as DeviceSerieEnum, whose values run 0 to 6, so each id equals the enum value plus
 * one.
 */
namespace CalleLia.Consts {
	public static class SeriesTableConsts {
		public const int ID__SIGFOX = 1;
		public const string NAME__SIGFOX = "Sigfox";
		public const int ID__ULOGGER = 2;
		public const string NAME__ULOGGER = "ULogger";
		public const int ID__WIFISENSOR = 3;
		public const string NAME__WIFISENSOR = "WifiSensor";
		public const int ID__WEBSENSOR = 4;
		public const string NAME__WEBSENSOR = "WebSensor";
		public const int ID__MS = 5;
		public const string NAME__MS = "MS";
		public const int ID__LORASENSOR = 6;
		public const string NAME__LORASENSOR = "LoraSensor";
		public const int ID__WEBSENSOR2 = 7;
		public const string NAME__WEBSENSOR2 = "WebSensor2";
	}
}
