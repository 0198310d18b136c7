/*
 * Generates the installation report PDF from parameters carrying passwords, ports, an instance and
 * two page results, one with a failed step. The target path lies under a temporary folder that
 * does not exist yet, so the generator has to create the folders. Only the PDF header is checked,
 * and the folder is removed afterwards.
 */
using Melvitia.Setup.Common;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.Reporting;
using Melvitia.Setup.VM;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

namespace Setup.Tests
{
    public class InstallationReportGeneratorTests
    {
        [Fact]
        public void ReportIsWrittenIntoANewFolder()
        {
            // Windows' fonts are not on every machine: the package's own fonts stand in for them.
            GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
            // A GUID in the name gives each run its own folder.
            var documents = Path.Combine(Path.GetTempPath(), "cdb-report-" + Guid.NewGuid().ToString("N"));
            var source = Rebranding.Instance.Source;
            // Follows the report's layout of documents folder, product name subfolder, and prefix
            // with a timestamp.
            var file = Path.Combine(documents, source.CdbName, $"{source.ReportFileNamePrefix}_{DateTime.Now:yyyy_MM_dd__HH-mm-ss}.pdf");
            var parameters = new Parameters
            {
                SaPwd = "Sa1;Pwd", WriterPwd = "Wr1ter;Pwd", WriterCreated = true, ReaderPwd = "Re4der;Pwd",
                InstanceInfo = new MssqlInstanceInfo { Name = "CDBSQLSERVER", Port = 1433 },
                SoapSvcPort = 8080, SoapSvcSslPort = 8443, WebViewerSvcPort = 8090,
            };
            parameters.PageResults.Add(new PageResult { PageTitle = "Prerequisities", SuccDone = true, Steps = [] });
            parameters.PageResults.Add(new PageResult
            {
                PageTitle = "Create database",
                Steps = [new StepInfo { Task = "Create reader", Result = "Failed" }],
            });
            try
            {
                new InstallationReportGenerator().Generate(parameters, file);

                // A PDF file begins with the five characters %PDF-.
                Assert.Equal("%PDF-", File.ReadAllText(file)[..5]);
            }
            finally
            {
                // The whole tree is removed, even when generation failed partway.
                if (Directory.Exists(documents))
                    Directory.Delete(documents, true);
            }
        }
    }
}
