/*
 * Holds the detected deployment and frontend address, which only subclasses can set; IsProduction
 * compares Deployment with IsProduction.
 */
namespace CalleLia.Services.DeploymentDetector
{
    public class DeploymentDetectorBase : IDeploymentDetector
    {
        public DeploymentEnum Deployment { get; protected set; }

        public string FrontendAddress { get; protected set; }

        public bool IsProduction => Deployment == DeploymentEnum.IsProduction;
    }
}
