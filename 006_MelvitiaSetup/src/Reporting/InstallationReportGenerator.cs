/*
 * Generate first builds a list of text lines, each marked bold or not, from Parameters. It then
 * writes them top to bottom onto PDF pages, starting a new page when a line would pass the bottom
 * margin. It also stores the generation time in parameters, so the caller's object is changed. The
 * static constructor sets up font lookup before any XFont is created.
 */
namespace Melvitia.Setup.Reporting {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Common;
    using PdfSharp.Drawing;
    using PdfSharp.Fonts;
    using PdfSharp.Pdf;
    using Properties;
    using Rebranding;
    using VM;

    /// <summary>
    /// Writes the PDF installation report: the result, each wizard page with its steps, the
    /// database accounts, the ports and the states of the services.
    /// </summary>
    internal sealed class InstallationReportGenerator {
        private const double Margin = 50;

        static InstallationReportGenerator() {
            // PDFsharp's Core build finds no font until told to take the fonts of Windows.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }

        public void Generate(Parameters parameters, string file) {
            // The time is formatted in the current culture's general form and kept in parameters
            // as well as printed.
            parameters.ReportGeneratedAt = DateTime.Now.ToString("G", CultureInfo.CurrentCulture);

            var lines = new List<(string Text, bool Bold)> {
                (string.Format(Resources.FMT_X1oneclickinstallerfinalpage, Rebranding.Instance.Source.CdbName), true),
                (parameters.ReportGeneratedAt, false),
                (parameters.SuccCompleted ? "Result: OK" : "Result: not completed", true),
            };
            if (!string.IsNullOrEmpty(parameters.ExcMsg))
                lines.Add((Resources.ErrorWithDoubleColon + " " + parameters.ExcMsg, false));

            lines.Add(("", false));
            foreach (var page in parameters.PageResults) {
                lines.Add(($"{page.PageTitle}: {(page.SuccDone ? "OK" : "not done")}", true));
                // A page with null Steps prints only its title line.
                foreach (var step in page.Steps ?? new List<StepInfo>())
                    lines.Add(($"    {step.Task}: {step.Result}", false));
            }

            lines.Add(("", false));
            lines.Add((Resources.SQLServerinstanceCDBSQLSERVER + ": " + (parameters.InstanceInfo == null ? Resources.NotInstalled
                : $"{parameters.InstanceInfo.Name}, {parameters.InstanceInfo.VerInfo?.Name}, port {parameters.InstanceInfo.Port}"), false));
            // The report prints the sa password, and the password of each account marked created;
            // an account not created shows the not-created text.
            lines.Add(($"sa: {parameters.SaPwd}", false));
            lines.Add(($"writer ({Resources.Readwrite}): {(parameters.WriterCreated ? parameters.WriterPwd : Resources.Notcreatedyet)}", false));
            lines.Add(($"reader ({Resources.Readonly}): {(parameters.ReaderCreated ? parameters.ReaderPwd : Resources.Notcreatedyet)}", false));
            lines.Add(($"reader_extra ({Resources.Readrestrictedwrite}): {(parameters.ReaderExtraCreated ? parameters.ReaderExtraPwd : Resources.Notcreatedyet)}", false));

            lines.Add(("", false));
            lines.Add(($"SOAP service: {State(parameters.IsSoapSvcPrepared)}, HTTP {parameters.SoapSvcPort}, HTTPS {parameters.SoapSvcSslPort}", false));
            lines.Add(($"Datalink service: {State(parameters.IsDatalinkSvcPrepared)}, device server {parameters.DatalinkSvcDevSrvPort}, diagnostics {parameters.DatalinkSvcDiagPort}", false));
            lines.Add(($"Alarm Notifier service: {State(parameters.IsAlrmNtfrSvcPrepared)}, port {parameters.AlarmNtfrSvcPort}", false));
            lines.Add(($"Web Viewer service: {State(parameters.IsWebViewerSvcPrepared)}, port {parameters.WebViewerSvcPort}", false));

            using (var document = new PdfDocument()) {
                document.Info.Title = Rebranding.Instance.Source.CdbName;
                var regular = new XFont("Arial", 10);
                var bold = new XFont("Arial", 10, XFontStyleEx.Bold);
                XGraphics gfx = null;
                double y = 0, height = 0;
                foreach (var (text, isBold) in lines) {
                    // Lines are 16 points apart from y = 50. On a page 842 points high, a line at
                    // y 802 exceeds 792, so 47 lines fit on each page.
                    if (gfx == null || y > height - Margin) {
                        // The previous page's graphics are disposed before the next page is drawn
                        // on; the last page's graphics are disposed after the loop.
                        gfx?.Dispose();
                        var page = document.AddPage();
                        gfx = XGraphics.FromPdfPage(page);
                        height = page.Height.Point;
                        y = Margin;
                    }
                    gfx.DrawString(text, isBold ? bold : regular, XBrushes.Black, Margin, y);
                    y += 16;
                }
                gfx?.Dispose();
                // file must include a folder part, since CreateDirectory throws on the empty
                // string GetDirectoryName returns for a bare file name.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                document.Save(file);
            }
        }

        private static string State(bool prepared) {
            return prepared ? Resources.Prepared : Resources.Notconfigured;
        }
    }
}
