/*
 * Three deployment kinds with explicit values; production is 0 and so is the default.
 */
namespace CalleLia.Services.DeploymentDetector {
	public enum DeploymentEnum {
		IsProduction = 0,
		IsTesting = 1,
		IsDevelopment = 2
	}
}
