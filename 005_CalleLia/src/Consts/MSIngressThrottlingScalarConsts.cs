/*
 * Holds one integer constant, ID, equal to 1, for MS ingress throttling.
 */
namespace CalleLia.Consts {
	public static class MSIngressThrottlingScalarConsts {
		public const int ID = 1;
	}
}
