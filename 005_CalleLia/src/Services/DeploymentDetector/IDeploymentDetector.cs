/*
 * Exposes the deployment kind, a production flag and a frontend address as read-only values.
 */
namespace CalleLia.Services.DeploymentDetector {
	public interface IDeploymentDetector {
		DeploymentEnum Deployment {
			get;
		}
		bool IsProduction {
			get;
		}
		string FrontendAddress {
			get;
		}
	}
}
