/*
 * Fixed integer ids for five well-known organization rows, including the admin, unsorted and
 * client roots.
 */
namespace CalleLia.Consts {
	public static class OrganizationsTableConsts {
		public const int ID__ADMINROOT = 1;
		public const int ID__UNSORTEDROOT = 2;
		public const int ID__CLIENTROOT = 3;
		public const int ID__DEMO_DATA = 4;
		public const int ID__MELDAVIA = 12;
	}
}
