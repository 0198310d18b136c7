namespace Melvitia.Setup.Reporting {
    using Common;
    using Properties;
    using Rebranding;
    using VM;

    /// <summary>
    /// Empty sealed class with no members.
    /// </summary>
    internal sealed class InstallationReportGenerator {
    }
}
