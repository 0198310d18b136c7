/*
 * Names the four channel numbers, 1 to 4, as integer constants.
 */
namespace CalleLia.Consts {
	public static class SigfoxChNumsTableConsts {
		public const int CH_NUM__1 = 1;
		public const int CH_NUM__2 = 2;
		public const int CH_NUM__3 = 3;
		public const int CH_NUM__4 = 4;
	}
}
