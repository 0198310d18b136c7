/*
 * Supplies the brand-specific display name, database name and report file prefix for one company.
 * A single static instance is fixed to one company, and its Source property looks that company up
 * in a static table.
 */
using System.Collections.Generic;

namespace Melvitia.Setup.Rebranding
{
    /// <summary>
    /// Names that differ between the brands; Instance holds the brand this build is for.
    /// </summary>
    public sealed class Rebranding
    {
        public sealed class BrandSource
        {
            public string CdbName { get; set; }
            public string DatabaseName { get; set; }
            public string ReportFileNamePrefix { get; set; }
        }

        /// <summary>
        /// Both brands use the same database name; only the display name and report prefix differ.
        /// </summary>
        private static readonly Dictionary<Company, BrandSource> Sources = new Dictionary<Company, BrandSource>
        {
            { Company.Melvitia, new BrandSource { CdbName = "Melvitia CDB", DatabaseName = "dldb", ReportFileNamePrefix = "MelvitiaCdbInstallationReport" } },
            { Company.Dalrozo, new BrandSource { CdbName = "Dalrozo CDB", DatabaseName = "dldb", ReportFileNamePrefix = "DalrozoCdbInstallationReport" } },
        };

        public static Rebranding Instance { get; } = new Rebranding(Company.Melvitia);

        private Rebranding(Company company)
        {
            Company = company;
        }

        public Company Company { get; }

        /// <summary>
        /// Looked up on each access; a company missing from Sources throws KeyNotFoundException.
        /// </summary>
        public BrandSource Source => Sources[Company];
    }
}
