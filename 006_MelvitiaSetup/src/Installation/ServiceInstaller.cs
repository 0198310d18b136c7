/*
 * Checks and writes the registry settings of four services: the SOAP server, DataLink, the alarm
 * notifier and the web viewer. It works under HKEY_LOCAL_MACHINE in the 32-bit registry view.
 * Check handles them in that order, and each stage starts only after the one before it passes. It
 * fills a ServiceCheckResult with status texts and ports and copies prepared flags and ports into
 * the shared Parameters. Each Configure method stops its service, writes connection parameters,
 * ports and fixed values through the private Write helpers, then starts it again.
 * ConfigureWebViewer needs the SOAP ports to be stored first.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using Melvitia.Setup.Common;
using Melvitia.Setup.VM;

namespace Melvitia.Setup.Installation
{
	/// <summary>
	/// Holds Check's outcome for each service: a prepared flag, a localized status text, and the
	/// ports read from the registry.
	/// </summary>
	internal sealed class ServiceCheckResult
	{
		public bool IsSoapSrvPrepared { get; set; }
		public bool IsDatalinkSvcPrepared { get; set; }
		public bool IsAlrmNtfrSvcPrepared { get; set; }
		public bool IsWebViewerSvcPrepared { get; set; }
		public string SoapSrvText { get; set; }
		public string DatalinkSvcText { get; set; }
		public string AlrmNtfrSvcText { get; set; }
		public string WebViewerSvcText { get; set; }
		public int SoapSrvPort { get; set; }
		public int SoapSrvSslPort { get; set; }
		public int DatalinkSvcDiagPort { get; set; }
		public int DatalinkSvcDevSrvPort { get; set; }
		public int AlrmNtfrSvcDiagPort { get; set; }
		public int WebViewerSvcPort { get; set; }
	}

	internal sealed class ServiceInstaller
	{
		/// <summary>
		/// Returns at the first failed check and does not throw. The failing stage keeps its
		/// Notconfigured or service-state text, every later stage keeps its waiting text, and all
		/// later prepared flags stay false. Example: if the SOAP Processor key is missing,
		/// OpenSubKey returns null and GetValue throws. The catch then returns, so SoapSrvText
		/// stays Notconfigured and DatalinkSvcText stays WaitingforSOAPServerpreparation.
		/// </summary>
		public void Check(Parameters parameters, ServiceCheckResult result)
		{
			// Runs before any stage; the stages below set parameters' prepared flags and ports
			// again only when they pass.
			parameters.ClearParsAboutServices();

			result.IsSoapSrvPrepared
				= result.IsDatalinkSvcPrepared
				= result.IsAlrmNtfrSvcPrepared
				= result.IsWebViewerSvcPrepared
				= false;
			result.WebViewerSvcPort = 0;

			result.WebViewerSvcText = LocalStr.Waitingforconfigure;

			//
			// 1/4 SoapSrv
			//
			result.SoapSrvText
				= LocalStr.Notconfigured;
			// Each later service shows a waiting text, and a stage replaces the next service's
			// text only when it gets that far.
			result.DatalinkSvcText
				= result.AlrmNtfrSvcText
				= LocalStr.WaitingforSOAPServerpreparation;
			try
			{
				// RegistryView.Registry32 sends reads through the 32-bit view, which is
				// WOW6432Node on 64-bit Windows. Every stage and every Configure method opens this
				// same view, so the check sees what the Configure methods wrote.
				using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
				{
					// Check DB conn pars
					if (!CheckConnPars(rk, @"software\MelvitiaLoggers\DldbSoapServer\DbConnPars", parameters, "writer", parameters.WriterPwd))
					{
						// Returning here leaves parameters without SOAP values and leaves the
						// three later services at their waiting texts.
						return;
					}

					// Check HTTP port
					int checkedPort;
					// Both current and deprecated SOAP ports are accepted, so an installation
					// still on an older port counts as configured.
					if (!CheckHttpPort(rk, @"software\MelvitiaLoggers\DldbSoapServer\HttpServer", "Port",
						Consts.SOAPSVC_POSSIBLE_PORTS.Concat(Consts.SOAPSVC_DEPRECATED_BUT_POSSIBLE_PORTS).ToArray(),
						out checkedPort))
					{
						return;
					}
					else
					{
						result.SoapSrvPort = checkedPort;
					}

					// Check HTTPS port
					if (!CheckHttpPort(rk, @"software\MelvitiaLoggers\DldbSoapServer\HttpServer", "PortSsl",
						Consts.SOAPSVC_POSSIBLE_SSL_PORTS.Concat(Consts.SOAPSVC_DEPRECATED_POSSIBLE_SSL_PORTS).ToArray(),
						out checkedPort))
					{
						return;
					}
					else
					{
						result.SoapSrvSslPort = checkedPort;
					}

					// Check SOAP service processor
					using (RegistryKey subRk = rk.OpenSubKey(@"software\MelvitiaLoggers\DldbSoapServer\Processor", false))
					{
						// Values are read as strings. A missing Processor key makes subRk null and
						// this call throw, and a non-string value makes the cast throw. In both
						// cases the catch below ends the stage.
						string valueStr = (string)subRk.GetValue("MaxStoreDbAttempts", "");
						if (valueStr != "5")
						{
							return;
						}

						valueStr = (string)subRk.GetValue("MaxWaitingMsgs", "");
						if (valueStr != "1000")
						{
							return;
						}

						valueStr = (string)subRk.GetValue("ThreadCnt", "");
						if (valueStr != "8")
						{
							return;
						}
					}
				}
			}
			catch
			{
				// Any registry exception in this stage ends Check quietly, with SoapSrvText left
				// at Notconfigured.
				return;
			}

			// Check SOAP service finally
			string text;
			// Reached only after every registry value matched; a stopped service or a failed state
			// query replaces the text with CheckSvcRunning's message.
			if (!CheckSvcRunning("dldbsoapsrv", out text))
			{
				result.SoapSrvText = text;
				return;
			}
			result.IsSoapSrvPrepared = true;
			result.SoapSrvText = LocalStr.Prepared;

			// Copied into parameters only after the whole stage passed, so parameters holds SOAP
			// ports only for a matching, running service.
			parameters.IsSoapSvcPrepared = true;
			parameters.SoapSvcPort = result.SoapSrvPort;
			parameters.SoapSvcSslPort = result.SoapSrvSslPort;


			//
			// 2/4 DatalinkSvc
			//
			result.DatalinkSvcText = LocalStr.Notconfigured;
			// From here on, the alarm notifier waits on DataLink rather than on the SOAP server.
			result.AlrmNtfrSvcText = LocalStr.WaitingforDatalinkServiceconfiguration;
			try
			{
				using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
				{
					// Check DB conn pars
					if (!CheckConnPars(rk, @"software\MelvitiaLoggers\DatalinkSvc\DbConnPars", parameters, "writer", parameters.WriterPwd))
					{
						return;
					}

					// Check HTTP port
					int checkedPort;
					// DataLink has no deprecated port lists, so only current diagnostic and
					// device-server candidates pass.
					if (!CheckHttpPort(rk, @"software\MelvitiaLoggers\DataLinkSvc\HttpServer", "Port",
						Consts.DATALINKSVC_DIAG_POSSIBLE_PORTS, out checkedPort))
					{
						return;
					}
					else
					{
						result.DatalinkSvcDiagPort = checkedPort;
					}

					// Check device server port
					if (!CheckHttpPort(rk, @"software\MelvitiaLoggers\DataLinkSvc\DataLinkCommConf", "DeviceServerPort",
						Consts.DATALINKSVC_DEVSRV_POSSIBLE_PORTS, out checkedPort))
					{
						return;
					}
					else
					{
						result.DatalinkSvcDevSrvPort = checkedPort;
					}

					// The expected values are the same literals ConfigureDatalink writes, and both
					// ends of the 50110–50199 range must match exactly as strings.
					using (RegistryKey subRk = rk.CreateSubKey(@"software\MelvitiaLoggers\DataLinkSvc\DataLinkCommConf"))
					{
						var valueStr = (string)subRk.GetValue("ProgramServerMaxStartAttempts", "");
						if (valueStr != "3")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("ProgramServerPortRangeFrom", "");
						if (valueStr != "50110")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("ProgramServerPortRangeTo", "");
						if (valueStr != "50199")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("ClientConnectionHealthCheckDelayInMs", "");
						if (valueStr != "1000")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("DataFilesRootDir", "");
						// The expected root is built from this machine's common documents folder,
						// trailing backslash included, so only an exact string match passes.
						if (valueStr != Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"Cometloggers\Datalink\"))
						{
							return;
						}
					}
				}
			}
			catch
			{
				return;
			}

			// Check DataLink service finally
			if (!CheckSvcRunning("DataLinkSvc", out text))
			{
				result.DatalinkSvcText = text;
				return;
			}
			result.IsDatalinkSvcPrepared = true;
			result.DatalinkSvcText = LocalStr.Prepared;

			parameters.IsDatalinkSvcPrepared = true;
			parameters.DatalinkSvcDevSrvPort = result.DatalinkSvcDevSrvPort;
			parameters.DatalinkSvcDiagPort = result.DatalinkSvcDiagPort;

			//
			// 3/4 AlarmNotifier
			//
			result.AlrmNtfrSvcText = LocalStr.Notconfigured;
			try
			{
				using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
				{
					// Check DB conn pars
					if (!CheckConnPars(rk, @"software\MelvitiaLoggers\DldbAlarmNotifier\DbConnPars", parameters, "writer", parameters.WriterPwd))
					{
						return;
					}

					// Check HTTP port
					int checkedPort;
					if (!CheckHttpPort(rk, @"software\MelvitiaLoggers\DldbAlarmNotifier\HttpServer", "Port",
						Consts.ALARMNTFRSVC_POSSIBLE_PORTS, out checkedPort))
					{
						return;
					}
					else
					{
						result.AlrmNtfrSvcDiagPort = checkedPort;
					}

					using (RegistryKey subRk = rk.CreateSubKey(@"software\MelvitiaLoggers\DldbAlarmNotifier\SendersConfs"))
					{
						// The fixed sender ports, 50001 and 50002, must match what
						// ConfigureAlarmNotifier writes.
						var valueStr = (string)subRk.GetValue("SmsSenderPort", "");
						if (valueStr != "50001")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("SmsLogEnabled", "");
						if (valueStr != "1")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("SmsLogFolder", "");
						// GetValue returns the "" default for an absent value, so a missing
						// SmsLogFolder passes just like one set to an empty string.
						if (valueStr != "")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("EmailSenderPort", "");
						if (valueStr != "50002")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("EmailLogEnabled", "");
						if (valueStr != "1")
						{
							return;
						}
						valueStr = (string)subRk.GetValue("EmailLogFolder", "");
						if (valueStr != "")
						{
							return;
						}
					}
				}
			}
			catch
			{
				return;
			}

			// Check AlarmNotifier service finally
			if (!CheckSvcRunning("DldbAlarmNotifierService", out text))
			{
				result.AlrmNtfrSvcText = text;
				return;
			}
			result.IsAlrmNtfrSvcPrepared = true;
			result.AlrmNtfrSvcText = LocalStr.Prepared;

			parameters.IsAlrmNtfrSvcPrepared = true;
			parameters.AlarmNtfrSvcPort = result.AlrmNtfrSvcDiagPort;


			//
			// 4/4 WebViewer
			//
			result.WebViewerSvcText = LocalStr.Notconfigured;
			try
			{
				using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
				{
					// Check DB conn pars
					if (!CheckConnPars(rk, @"software\MelvitiaLoggers\CdbWebViewerService\DbConnPars", parameters, "reader", parameters.ReaderPwd))
					{
						return;
					}

					// Check HTTP port
					int checkedPort;
					if (!CheckHttpPort(rk, @"software\MelvitiaLoggers\CdbWebViewerService\HttpServer", "Port",
						Consts.WEBVIEWERSVC_POSSIBLE_PORTS, out checkedPort))
					{
						return;
					}
					// Here ReadWebViewerCppPort has no default. A missing or invalid CppServer
					// Port therefore throws, and the catch below leaves the web viewer not
					// configured. A port equal to either SOAP port or the C++ port fails the
					// stage.
					if (checkedPort == result.SoapSrvPort || checkedPort == result.SoapSrvSslPort || checkedPort == ReadWebViewerCppPort(rk, false))
					{
						return;
					}
					else
					{
						result.WebViewerSvcPort = checkedPort;
					}
				}
			}
			catch
			{
				return;
			}

			// Check WebViewer service finally
			if (Consts.START_CDB_WEB_VIEWER_SERVICE && !CheckSvcRunning("cdbwebviewer", out text))
			{
				result.WebViewerSvcText = text;
				return;
			}
			// When Consts.START_CDB_WEB_VIEWER_SERVICE is false, the service state is never
			// queried, so passing the registry check alone marks the web viewer prepared.
			result.IsWebViewerSvcPrepared = true;
			result.WebViewerSvcText = LocalStr.Prepared;

			parameters.IsWebViewerSvcPrepared = true;
			parameters.WebViewerSvcPort = result.WebViewerSvcPort;
		}

		/// <summary>
		/// Stops the service, rewrites its settings, then restarts it. Any write failure throws a
		/// localized message before the restart, so the service stays stopped.
		/// </summary>
		public void ConfigureSoap(Parameters parameters)
		{
			ServiceHelper.StartStopService("dldbsoapsrv", "Datalogger database SOAP server service", ServiceControlEnum.Stop);

			using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				// Write DB conn pars
				WriteConnPars(
					parameters: parameters,
					rk: rk,
					subKey: @"software\MelvitiaLoggers\DldbSoapServer\DbConnPars",
					svcFriendlyName: "Datalogger database SOAP server service",
					userName: "writer",
					password: parameters.WriterPwd
				);

				// Write HTTP port
				WriteHttpPort(
					rk: rk,
					subKey: @"software\MelvitiaLoggers\DldbSoapServer\HttpServer",
					key: "Port",
					possiblePorts: Consts.SOAPSVC_POSSIBLE_PORTS,
					svcFriendlyName: "Datalogger database SOAP server service",
					deprecatedPossiblePorts: Consts.SOAPSVC_DEPRECATED_BUT_POSSIBLE_PORTS
				);

				// Write HTTPS port
				WriteHttpPort(
					rk: rk,
					subKey: @"software\MelvitiaLoggers\DldbSoapServer\HttpServer",
					key: "PortSsl",
					possiblePorts: Consts.SOAPSVC_POSSIBLE_SSL_PORTS,
					svcFriendlyName: "Datalogger database SOAP server service",
					deprecatedPossiblePorts: Consts.SOAPSVC_DEPRECATED_POSSIBLE_SSL_PORTS
				);

				// Write SOAP service processor configuration
				try
				{
					// These strings are exactly the values stage 1 of Check expects.
					using (RegistryKey subRk = rk.CreateSubKey(@"software\MelvitiaLoggers\DldbSoapServer\Processor"))
					{
						subRk.SetValue("MaxStoreDbAttempts", "5", RegistryValueKind.String);
						subRk.SetValue("MaxWaitingMsgs", "1000", RegistryValueKind.String);
						subRk.SetValue("ThreadCnt", "8", RegistryValueKind.String);
					}
				}
				catch (Exception ex)
				{
					throw new Exception(
						string.Format(LocalStr.FMT_ConfiguringSOAPserverprocessorfailedX1,
						ex.Message));
				}

				ServiceHelper.StartStopService("dldbsoapsrv", "Datalogger database SOAP server service", ServiceControlEnum.Start);
			}
		}

		public void ConfigureDatalink(Parameters parameters)
		{
			// Follows the same stop, write, start pattern; the device server port is written
			// before the diagnostic port.
			ServiceHelper.StartStopService("DataLinkSvc", "DataLink Service", ServiceControlEnum.Stop);

			using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				// Write DB conn pars
				WriteConnPars(
					parameters: parameters,
					rk: rk,
					subKey: @"software\MelvitiaLoggers\DatalinkSvc\DbConnPars",
					svcFriendlyName: "DataLink Service",
					userName: "writer",
					password: parameters.WriterPwd
				);

				// Write device server port
				WriteHttpPort(
					rk: rk,
					subKey: @"software\MelvitiaLoggers\DataLinkSvc\DataLinkCommConf",
					key: "DeviceServerPort",
					possiblePorts: Consts.DATALINKSVC_DEVSRV_POSSIBLE_PORTS,
					svcFriendlyName: "DataLink Service"
				);

				// Write HTTP port
				WriteHttpPort(
					rk: rk,
					subKey: @"software\MelvitiaLoggers\DataLinkSvc\HttpServer",
					key: "Port",
					possiblePorts: Consts.DATALINKSVC_DIAG_POSSIBLE_PORTS,
					svcFriendlyName: "DataLink Service"
				);

				// Write DataLink service processor configuration
				try
				{
					// Opens the key WriteHttpPort just wrote DeviceServerPort into and adds the
					// fixed values beside it.
					using (RegistryKey subRk = rk.CreateSubKey(@"software\MelvitiaLoggers\DataLinkSvc\DataLinkCommConf"))
					{
						subRk.SetValue("ProgramServerMaxStartAttempts", "3", RegistryValueKind.String);
						subRk.SetValue("ProgramServerPortRangeFrom", "50110", RegistryValueKind.String);
						subRk.SetValue("ProgramServerPortRangeTo", "50199", RegistryValueKind.String);
						subRk.SetValue("ClientConnectionHealthCheckDelayInMs", "1000", RegistryValueKind.String);
						subRk.SetValue("DataFilesRootDir",
							Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"Cometloggers\Datalink\"),
							RegistryValueKind.String);
					}
				}
				catch (Exception ex)
				{
					throw new Exception(
						string.Format(LocalStr.FMT_ConfiguringDatalinkserviceprocessorfailedX1,
						ex.Message));
				}
			}

			ServiceHelper.StartStopService("DataLinkSvc", "DataLink Service", ServiceControlEnum.Start);
		}

		public void ConfigureAlarmNotifier(Parameters parameters)
		{
			// The senders configuration is written before the HTTP port here, and a failure in
			// either step throws and skips the restart.
			ServiceHelper.StartStopService("DldbAlarmNotifierService", "DldbAlarmNotifierService", ServiceControlEnum.Stop);

			using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				// Write DB conn pars
				WriteConnPars(
					parameters: parameters,
					rk: rk,
					subKey: @"software\MelvitiaLoggers\DldbAlarmNotifier\DbConnPars",
					svcFriendlyName: "Datalogger Database Alarm Notifier service",
					userName: "writer",
					password: parameters.WriterPwd
				);

				// Write SMS and email senders configurations
				try
				{
					// The ports and empty log folders written here are the ones stage 3 of Check
					// compares against.
					using (RegistryKey subRk = rk.CreateSubKey(@"software\MelvitiaLoggers\DldbAlarmNotifier\SendersConfs"))
					{
						// SMS
						subRk.SetValue("SmsSenderPort", "50001", RegistryValueKind.String);
						subRk.SetValue("SmsLogEnabled", "1", RegistryValueKind.String);
						subRk.SetValue("SmsLogFolder", "", RegistryValueKind.String);

						// Email
						subRk.SetValue("EmailSenderPort", "50002", RegistryValueKind.String);
						subRk.SetValue("EmailLogEnabled", "1", RegistryValueKind.String);
						subRk.SetValue("EmailLogFolder", "", RegistryValueKind.String);
					}
				}
				catch (Exception ex)
				{
					throw new Exception(
						string.Format(LocalStr.FMT_ConfiguringAlarmNotifierserviceprocessorfailedX1,
						ex.Message));
				}

				// Write HTTP port
				WriteHttpPort(
					rk: rk,
					subKey: @"software\MelvitiaLoggers\DldbAlarmNotifier\HttpServer",
					key: "Port",
					possiblePorts: Consts.ALARMNTFRSVC_POSSIBLE_PORTS,
					svcFriendlyName: "Datalogger Database Alarm Notifier service"
				);
			}

			ServiceHelper.StartStopService("DldbAlarmNotifierService", "DldbAlarmNotifierService", ServiceControlEnum.Start);
		}

		/// <summary>
		/// Reads the C++ port and both SOAP ports before stopping anything, so a missing SOAP port
		/// throws while the web viewer is still running.
		/// </summary>
		public void ConfigureWebViewer(Parameters parameters)
		{
			using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				// With useDefault true, an absent CppServer Port yields 54880; a value that is
				// present but unparsable or out of range still throws.
				int cppPort = ReadWebViewerCppPort(rk, useDefault: true);
				int soapPort;
				int soapSslPort;

				if (!CheckHttpPort(rk, @"software\MelvitiaLoggers\DldbSoapServer\HttpServer", "Port",
					Consts.SOAPSVC_POSSIBLE_PORTS.Concat(Consts.SOAPSVC_DEPRECATED_BUT_POSSIBLE_PORTS).ToArray(),
					out soapPort))
				{
					throw new Exception("SOAP service HTTP port must be configured before configuring WebViewer.");
				}

				if (!CheckHttpPort(rk, @"software\MelvitiaLoggers\DldbSoapServer\HttpServer", "PortSsl",
					Consts.SOAPSVC_POSSIBLE_SSL_PORTS.Concat(Consts.SOAPSVC_DEPRECATED_POSSIBLE_SSL_PORTS).ToArray(),
					out soapSslPort))
				{
					throw new Exception("SOAP service HTTPS port must be configured before configuring WebViewer.");
				}

				// Stopped only after validation passes. The port write below filters out the C++
				// port and both SOAP ports. Example: a stored web viewer port equal to soapPort is
				// no longer a candidate, so WriteHttpPort falls back to GetAvailPort over the
				// remaining ports.
				ServiceHelper.StartStopService("cdbwebviewer", "CdbWebViewerService", ServiceControlEnum.Stop);

				// Write DB conn pars
				WriteConnPars(
					parameters: parameters,
					rk: rk,
					subKey: @"software\MelvitiaLoggers\CdbWebViewerService\DbConnPars",
					svcFriendlyName: "CdbWebViewerService",
					userName: "reader",
					password: parameters.ReaderPwd
				);

				// Write HTTP port
				WriteHttpPort(
					rk: rk,
					subKey: @"software\MelvitiaLoggers\CdbWebViewerService\HttpServer",
					key: "Port",
					possiblePorts: Consts.WEBVIEWERSVC_POSSIBLE_PORTS
						.Where(port => port != cppPort && port != soapPort && port != soapSslPort)
						.ToArray(),
					svcFriendlyName: "CdbWebViewerService"
				);

				// Preserve an existing C++ server port and set the default only when the key is absent.
				using (RegistryKey cppRk = rk.CreateSubKey(@"software\MelvitiaLoggers\CdbWebViewerService\CppServer"))
				{
					// cppPort is either the stored value or 54880, so writing it only when absent
					// persists the default the filtering above already assumed.
					if (cppRk.GetValue("Port") == null)
					{
						cppRk.SetValue("Port", cppPort.ToString(), RegistryValueKind.String);
					}
				}
			}

			// Gated by the same flag that makes Check skip the running-state test.
			if (Consts.START_CDB_WEB_VIEWER_SERVICE)
			{
				ServiceHelper.StartStopService("cdbwebviewer", "CdbWebViewerService", ServiceControlEnum.Start);
			}
		}

		/// <summary>
		/// An absent CppServer key leaves cppRk null and counts the same as an absent value.
		/// </summary>
		private static int ReadWebViewerCppPort(RegistryKey rk, bool useDefault)
		{
			object value;
			using (RegistryKey cppRk = rk.OpenSubKey(@"software\MelvitiaLoggers\CdbWebViewerService\CppServer", false))
			{
				value = cppRk?.GetValue("Port");
			}

			if (value == null && useDefault)
			{
				return 54880;
			}

			// Example: a stored "70000" or "abc" throws. So does an absent value when useDefault
			// is false, because TryParse(null) fails.
			if (!int.TryParse(value != null ? value.ToString() : null, out int port) || port < 1 || port > 65535)
			{
				throw new Exception("WebViewer C++ server port must be configured and be between 1 and 65535.");
			}

			return port;
		}

		/// <summary>
		/// Writes six string values. Server uses SQL Server's "host,port" form, pointing at the
		/// loopback address and the instance port. Failures are rethrown with the service's
		/// friendly name.
		/// </summary>
		private static void WriteConnPars(Parameters parameters, RegistryKey rk, string subKey,
			string svcFriendlyName, string userName, string password)
		{
			try
			{
				using (RegistryKey subRk = rk.CreateSubKey(subKey))
				{
					subRk.SetValue("DriverID", "MSSQL", RegistryValueKind.String);
					subRk.SetValue("Server", $"127.0.0.1,{parameters.InstanceInfo.Port}", RegistryValueKind.String);
					subRk.SetValue("OSAuthent", "No", RegistryValueKind.String);
					subRk.SetValue("User_Name", userName, RegistryValueKind.String);
					// CheckConnPars runs the expected password through this same call and compares
					// the results, so the two must stay in step.
					subRk.SetValue("Password", CommonHelper.EncDecConnParsRegistryPwd(password), RegistryValueKind.String);

					subRk.SetValue("Database", Consts.DATABASE, RegistryValueKind.String);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(
					string.Format(LocalStr.FMT_ConfiguringX1DBconnectionparametersfailedX2,
						svcFriendlyName,
						ex.Message));
			}
		}

		/// <summary>
		/// Keeps the stored port when it parses and is in possiblePorts or deprecatedPossiblePorts.
		/// Otherwise it takes one from possiblePorts through CommonHelper.GetAvailPort. A
		/// deprecated port can therefore be kept but is never newly chosen.
		/// </summary>
		private static void WriteHttpPort(RegistryKey rk, string subKey, string key,
			int[] possiblePorts, string svcFriendlyName, int[] deprecatedPossiblePorts = null)
		{
			int port = -1;
			bool portFound = false;
			try
			{
				try
				{
					// Errors in this first attempt are swallowed, including a throw from
					// GetAvailPort on the stored port, so the fallback below still runs.
					using (RegistryKey subRk = rk.OpenSubKey(subKey))
					{
						if (subRk != null && int.TryParse((string)subRk.GetValue(key), out port)
							&& (possiblePorts.Contains(port) || deprecatedPossiblePorts != null
								&& deprecatedPossiblePorts.Contains(port)))
						{
							// Example: with a stored "8080" that is in the list, this passes
							// {8080} alone; if that call throws, portFound stays false.
							port = CommonHelper.GetAvailPort(new int[] { port });
							portFound = true;
						}
					}
				}
				catch
				{
					// Nothing to do.
				}

				if (!portFound)
				{
					port = CommonHelper.GetAvailPort(possiblePorts);
				}
			}
			catch
			{
				// Only a failed fallback reaches here, reported as no available port for the
				// service.
				throw new Exception(string.Format(
					LocalStr.FMT_NoavailableportfoundforX1, svcFriendlyName));
			}

			try
			{
				using (RegistryKey subRk = rk.CreateSubKey(subKey))
				{
					// RegistryValueKind.String stores the int as text, which CheckHttpPort and the
					// cast in the first attempt read back.
					subRk.SetValue(key, port, RegistryValueKind.String);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(
					string.Format(LocalStr.ConfiguringX1listeningportfailedX2,
					svcFriendlyName,
					ex.Message));
			}
		}

		/// <summary>
		/// Returns false at the first mismatch, including when the key is missing. Absent values
		/// read as "", so they fail every non-empty expectation. Exceptions such as a non-string
		/// value reach the caller's catch.
		/// </summary>
		private static bool CheckConnPars(RegistryKey rk, string subKey, Parameters parameters,
			string userName, string password)
		{
			using (RegistryKey subRk = rk.OpenSubKey(subKey, false))
			{
				if (subRk == null)
				{
					return false;
				}

				if ((string)subRk.GetValue("DriverID", "") != "MSSQL")
				{
					return false;
				}
				if ((string)subRk.GetValue("Server", "") != $"127.0.0.1,{parameters.InstanceInfo.Port}")
				{
					return false;
				}
				if ((string)subRk.GetValue("OSAuthent", "") != "No")
				{
					return false;
				}
				if ((string)subRk.GetValue("User_Name", "") != userName)
				{
					return false;
				}
				if ((string)subRk.GetValue("Password", "") != CommonHelper.EncDecConnParsRegistryPwd(password))
				{
					return false;
				}
				if ((string)subRk.GetValue("Database", "") != Consts.DATABASE)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads with ToString, so either a string or a DWORD value is accepted. port is -1 on
		/// every false return.
		/// </summary>
		private static bool CheckHttpPort(RegistryKey rk, string subKey, string key,
			int[] possiblePorts, out int port)
		{
			port = -1;
			using (RegistryKey subRk = rk.OpenSubKey(subKey, false))
			{
				string s;
				if ((s = subRk?.GetValue(key)?.ToString()) == null)
				{
					return false;
				}
				int parsedPort;
				if (!int.TryParse(s, out parsedPort))
				{
					return false;
				}
				// The value must be one of possiblePorts; a valid but unlisted port such as 8080
				// counts as not configured.
				if (!possiblePorts.Any(x => x == parsedPort))
				{
					return false;
				}
				port = parsedPort;
			}
			return true;
		}

		/// <summary>
		/// text is empty only when the service is running.
		/// </summary>
		private static bool CheckSvcRunning(string svcProgName, out string text)
		{
			text = "";

			try
			{
				// A failed state query becomes a status text rather than an exception, so Check
				// never throws from this step.
				if (ServiceHelper.GetServiceState(svcProgName) != ServiceBaseState.Running)
				{
					text = LocalStr.NotStarted;
					return false;
				}
			}
			catch (Exception ex)
			{
				text = string.Format(LocalStr.FMT_CannotobtainservicestateX1, ex.Message);
				return false;
			}
			return true;
		}
	}
}
