using System.ServiceProcess;

namespace Melvitia.Setup.Common
{
    public enum ServiceControlEnum
    {
        Start, Stop
    }

    /// <summary>
    /// Any state other than running or stopped falls into Other.
    /// </summary>
    public enum ServiceBaseState
    {
        Running,
        Stopped,
        Other
    }
}
