using System;

namespace CdbService.Common.Diagnostics
{
    /// <summary>
    /// Version checking for specific project.
    /// It will be implemented in project it self. so each project can customize its version compatibility logic.
    /// </summary>
    public interface IDbVersionManager
    {
        /// <summary>
        /// Returns true when this service can work with a database at the given major and minor
        /// version.
        /// </summary>
        bool IsVerSupported(int major, int minor);
    }
}
