/*
 * Keeps firewall rules for the setup's eight ports: the SOAP, SSL, device server, diagnostic,
 * alarm notifier and web viewer service ports, the SQL Server instance port and the SQL Server
 * Browser port. Each rule is named with the brand's CdbName as a prefix. IsConfigured reports true
 * only when all eight rules are set with the expected protocol and port. Configure removes each
 * rule by name and then adds it again with the current ports from Parameters.
 */
using Melvitia.Setup.Common;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.VM;

namespace Melvitia.Setup.Installation
{
    sealed class FirewallRuleInstaller
    {
        /// <summary>
        /// These names are built once, when the class is first used, so Rebranding.Instance must be
        /// ready by then; for example, the SOAP rule is named "&lt;CdbName&gt; - SOAP Service
        /// port".
        /// </summary>
        private static readonly string RULE_NAME_MASK = Rebranding.Rebranding.Instance.Source.CdbName + " - {0}";
        private static readonly string SOAPSVC_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "SOAP Service port");
        private static readonly string SOAPSVC_SSL_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "SOAP Service SSL port");
        private static readonly string DATALINKSVC_DEVSERVERPORT_RULE_NAME = string.Format(RULE_NAME_MASK, "Datalink Service device server port");
        private static readonly string DATALINKSVC_DIAGPORT_RULE_NAME = string.Format(RULE_NAME_MASK, "Datalink Service diagnostic port");
        private static readonly string ALRMNTFRSVC_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "Alarm Notifier Service port");
        private static readonly string WEBVIEWERSVC_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "Cdb Web Viewer Service port");
        private static readonly string SQLSRV_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "MS SQL Server instance (CDBSQLSERVER) port");
        private static readonly string SQLSRVBROWSER_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "MS SQL Server Browser port");

        public bool IsConfigured(Parameters parameters)
        {
            // Returns false at the first rule that is missing or differs, so the later rules go
            // unchecked.
            if (!Firewall.IsRuleSet(SOAPSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.SoapSvcPort)) return false;
            if (!Firewall.IsRuleSet(SOAPSVC_SSL_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.SoapSvcSslPort)) return false;
            if (!Firewall.IsRuleSet(DATALINKSVC_DEVSERVERPORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.DatalinkSvcDevSrvPort)) return false;
            if (!Firewall.IsRuleSet(DATALINKSVC_DIAGPORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.DatalinkSvcDiagPort)) return false;
            if (!Firewall.IsRuleSet(ALRMNTFRSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.AlarmNtfrSvcPort)) return false;
            if (!Firewall.IsRuleSet(WEBVIEWERSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.WebViewerSvcPort)) return false;
            if (!Firewall.IsRuleSet(SQLSRV_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.InstanceInfo.Port)) return false;
            // UDP 1434 is the fixed port of the SQL Server Browser service, not a setting.
            if (!Firewall.IsRuleSet(SQLSRVBROWSER_PORT_RULE_NAME, Firewall.ProtocolEnum.Udp, 1434)) return false;
            
            return true;
        }

        public void Configure(Parameters parameters)
        {
            // Removing every rule by name before adding makes the new rules follow ports that have
            // changed since the last run.
            Firewall.RemoveRule(SOAPSVC_PORT_RULE_NAME);
            Firewall.RemoveRule(SOAPSVC_SSL_PORT_RULE_NAME);
            Firewall.RemoveRule(DATALINKSVC_DEVSERVERPORT_RULE_NAME);
            Firewall.RemoveRule(DATALINKSVC_DIAGPORT_RULE_NAME);
            Firewall.RemoveRule(ALRMNTFRSVC_PORT_RULE_NAME);
            Firewall.RemoveRule(WEBVIEWERSVC_PORT_RULE_NAME);
            Firewall.RemoveRule(SQLSRV_PORT_RULE_NAME);
            Firewall.RemoveRule(SQLSRVBROWSER_PORT_RULE_NAME);
            // Vytvorit nove pravidla
            Firewall.AddRule(SOAPSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.SoapSvcPort);
            Firewall.AddRule(SOAPSVC_SSL_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.SoapSvcSslPort);
            Firewall.AddRule(DATALINKSVC_DEVSERVERPORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.DatalinkSvcDevSrvPort);
            Firewall.AddRule(DATALINKSVC_DIAGPORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.DatalinkSvcDiagPort);
            Firewall.AddRule(ALRMNTFRSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.AlarmNtfrSvcPort);
            Firewall.AddRule(WEBVIEWERSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.WebViewerSvcPort);
            Firewall.AddRule(SQLSRV_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, parameters.InstanceInfo.Port);
            Firewall.AddRule(SQLSRVBROWSER_PORT_RULE_NAME, Firewall.ProtocolEnum.Udp, 1434);
        }
    }
}
