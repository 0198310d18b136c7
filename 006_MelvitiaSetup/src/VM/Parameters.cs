using System.Collections.Generic;
using Melvitia.MelvitiaDatabase;
using Melvitia.Setup.Common;

namespace Melvitia.Setup.VM
{
    /// <summary>
    /// Parameters which are gathered, computed in individual pages and exchanged between them.
    /// 
    /// NOTE: Set of these parameters shall be typical for every installer
    /// NOTE: Installation itself use them, because some parts are common to all installers
    /// </summary>
    public class Parameters
    {
        public Parameters()
        {
            Clear();
        }

        public void Clear()
        {
            ClearParsAboutDb();
            ClearParsAboutReaderWriter();
            ClearParsAboutServices();

            // Ports are reset here as well as in ClearParsAboutServices, so the page-level clear
            // leaves most ports set.
            SoapSvcPort = 0;
            SoapSvcSslPort = 0;
            DatalinkSvcDevSrvPort = 0;
            DatalinkSvcDiagPort = 0;
            AlarmNtfrSvcPort = 0;
            WebViewerSvcPort = 0;


            //Control variables
            SuccCompleted = false;
            // ExcMsg stays null until a failure; it holds the text shown on the final page after
            // an interrupt.
            ExcMsg = null;


            //Support for reporting (to be exported to .ini file and eventually to rich text ourput
            ReportFileOnly = null;  // Only name, without the whole path
            ReportFile = null;  // Name with whole path
            ReportGeneratedAt = null;


            //List of pages results used in report
            PageResults = new List<PageResult>(); // List of PageResult i.e. PageTitle, SuccDone and List of StepInfo with Task and Result
        }


        #region Information about MelvitiaDatabase - A U T O
        public bool CorrectCdbSqlServerInstanceFound { get; set; }

        /// <summary>
        /// Set only when a matching SQL Server instance is found; null otherwise.
        /// </summary>
        public MssqlInstanceInfo InstanceInfo { get; set; }  // Only name and full name


        public bool SaPwdSetNotVerified { get; set; }
        public bool SaPwdSetAndVerified { get; set; }
        public string SaPwd { get; set; }


        /// <summary>
        /// Two connection sets, one without a database and one with it, because the database may
        /// not exist yet.
        /// </summary>
        public ConnPars ConnParsSaNoDb { get; set; }  // Without database
        public ConnPars ConnParsSa { get; set; }  // With database
        #endregion


        #region Clear*
        public void ClearParsAboutDb()
        {
            CorrectCdbSqlServerInstanceFound = false;

            InstanceInfo = null;

            SaPwdSetNotVerified = false;
            SaPwdSetAndVerified = false;
            SaPwd = null;

            ConnParsSaNoDb = null;
            ConnParsSa = null;
        }
        #endregion






        #region Infomation about Reader - A U T O
        public bool MelvitiaDatabaseFound { get; set; }

        public bool ReaderCreated { get; set; }
        public string ReaderPwd { get; set; }
        public bool ReaderExtraCreated { get; set; }
        public string ReaderExtraPwd { get; set; }

        public bool WriterCreated { get; set; }
        public string WriterPwd { get; set; }
        #endregion


        #region Clear*
        public void ClearParsAboutReaderWriter()
        {
            MelvitiaDatabaseFound = false;

            ReaderCreated = false;
            ReaderPwd = null;
            ReaderExtraCreated = false;
            ReaderExtraPwd = null;

            WriterCreated = false;
            WriterPwd = null;
        }
        #endregion




        #region Service
        public bool IsSoapSvcPrepared { get; set; }
        public int SoapSvcPort { get; set; }
        public int SoapSvcSslPort { get; set; }

        public bool IsDatalinkSvcPrepared { get; set; }
        public int DatalinkSvcDevSrvPort { get; set; }
        public int DatalinkSvcDiagPort { get; set; }


        public bool IsAlrmNtfrSvcPrepared { get; set; }
        public int AlarmNtfrSvcPort { get; set; }


        public bool IsWebViewerSvcPrepared { get; set; }
        public int WebViewerSvcPort { get; set; }
        #endregion


        #region Clear*
        /// <summary>
        /// Clears the prepared flags but only the web viewer port; the other service ports are
        /// cleared by Clear.
        /// </summary>
        public void ClearParsAboutServices()
        {
            IsSoapSvcPrepared = false;
            IsDatalinkSvcPrepared = false;
            IsAlrmNtfrSvcPrepared = false;
            IsWebViewerSvcPrepared = false;
            WebViewerSvcPort = 0;
        }
        #endregion




        #region Control parameters (Control parameters are global control parameters, not used in pages)
        /// <summary>
        /// False until the whole wizard succeeds; set back to false on any failure or interrupt.
        /// </summary>
        public bool SuccCompleted { get; set; }
        public string ExcMsg { get; set; }
        #endregion




        #region Reporitng
        /// <summary>
        /// 1 page info: Page title, list of actions, results, success
        /// Succes i.e. SuccDone states for pages is in pageResults[i].SuccDone;
        /// </summary>
        public List<PageResult> PageResults { get; set; }


        /// <summary>
        /// Report name only (without path) - one value for the whole installation even though there may be multiple reports (interrupt + finish page)
        /// </summary>
        public string ReportFileOnly { get; set; } // Only name, without the whole path


        /// <summary>
        /// Report with path - one value for the whole installation even though there may be multiple reports (interrupt + finish page)
        /// </summary>
        public string ReportFile { get; set; } // Name with whole path


        /// <summary>
        /// Timestamp of the last write of rich text report - one value for the whole installation even though there may be multiple reports (interrupt + finish page)
        /// </summary>
        public string ReportGeneratedAt { get; set; }
        #endregion
    }



    #region Class Pages Results for reporting purposes
    public class PageResult
    {
        public string PageTitle { get; set; }
        public bool SuccDone { get; set; }

        public List<StepInfo> Steps { get; set; }
    }

    public class StepInfo
    {
        public string Task { get; set; }
        public string Result { get; set; }
        public bool SuccDone { get; set; }
    }
    #endregion
}
