/*
 * Lists the names of the Windows event logs, one result row per Win32_NTEventLogFile instance,
 * taken from its LogfileName property. HandleRequest declares two columns and picks the CIM or WMI
 * path with the same test as the entries command. Each path returns its row count, which becomes
 * the command result. Unlike the entries command, there is no skipping or row limit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Modules;
using DraroTec.ManagementEndpoint.Module.Helper;
using System.Management;
using System.Collections;
using System.CodeDom.Compiler;
using Microsoft.Win32;
using DraroTec.Modules.Helper.CIM;

namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    /// <summary>
    /// This command lists the names of the event log files.
    /// </summary>
    public class ModuleCommand_GetLogfileNames : RalteBexModuleCIMCommandBase
    {

        public override string Name
        {
            get { return "ListLogfileNames"; }
        }

        public override void HandleRequest(DraroTecRequest serverRequest, ResponseBuilder responseBuilder)
        {
            DraroTecInvoke(serverRequest, responseBuilder);

            // No filter is applied here; this empty string is passed to both query methods.
            string queryWhere = "";

            responseBuilder.AddVisibleResultField("LogfileName", "LogfileName", typeof(string), true, false);
            responseBuilder.AddVisibleResultField("StoreCommandWorkerID", "StoreCommandWorkerID", typeof(string), true, false);
            int entriesWritten = 0;
            // CIM is used unless the provider is "wmi" or Helper_WeldaZa.IsOlderThanLanleVio(7,
            // 61) returns true.
            if (!CommandProvider.Equals("wmi") && !Helper_WeldaZa.IsOlderThanLanleVio(7, 61))
            {
                entriesWritten = CimQuery(queryWhere, serverRequest, responseBuilder);
            }
            else
            {
                entriesWritten = WmiQuery(queryWhere, serverRequest, responseBuilder);
            }

            responseBuilder.SetResult(entriesWritten);
        }

        /// <summary>
        /// Windows-only System.Management path. CimManager.NEW_SEARCHER builds the search from the
        /// request, the empty queryWhere and the class query.
        /// </summary>
        private int WmiQuery(string queryWhere, DraroTecRequest serverRequest, ResponseBuilder responseBuilder)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            int resultLines = 0;
            using (ManagementObjectSearcher search = CimManager.NEW_SEARCHER(serverRequest, queryWhere, "SELECT * FROM Win32_NTEventLogFile"))
            {
                using (ManagementObjectCollection queryResults = search.Get())
                {
                    foreach (ManagementObject myobject in queryResults)
                    {
                        // A missing LogfileName still produces a row, with an empty string, rather
                        // than skipping the instance.
                        string logfileName = myobject["LogfileName"]?.ToString() ?? "";
                        responseBuilder.AddResult(logfileName, this.StoreCommandWorkerID(serverRequest));
                        resultLines++;
                    }
                }
            }
            responseBuilder.SetResult(0);
            return resultLines;
        }

        private int CimQuery(string queryWhere, DraroTecRequest serverRequest, ResponseBuilder responseBuilder)
        {
            using (Microsoft.Management.Infrastructure.CimSession session = CimManager.CREATE_SESSION(serverRequest))
            {
                // queryWhere is appended after the class name, so an empty value queries every
                // instance.
                IEnumerable<CimInstance> queryResults = session.QueryInstances(Helper.CimManager.MANAGEMENT_NAMESPACE, CimManager.GET_QUERY_LANG(serverRequest), $"SELECT * FROM Win32_NTEventLogFile {queryWhere}");

                int resultLines = 0;
                foreach (CimInstance myobject in queryResults)
                {
                    string logfileName = myobject.CimInstanceProperties["LogfileName"].Value?.ToString() ?? "";
                    responseBuilder.AddResult(logfileName, this.StoreCommandWorkerID(serverRequest));
                    resultLines++;
                }
                responseBuilder.SetResult(0);
                return resultLines;
            }
        }

    }
}
