/*
 * Lists Windows event log records from the Win32_NTLogEvent class as the "ListEntries" command.
 * HandleRequest declares the result columns and reads the log name, message mode and output time
 * zone arguments. It builds an optional WHERE clause and runs the query either through a CIM
 * session or through the System.Management (WMI) classes. Both query paths walk records the same
 * way: they skip the first SkipFirstN rows, stop after MaxPackets rows when that is non-zero, and
 * add one result row per record. The number of rows written becomes the command's result.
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
using System.ComponentModel;

namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    public class ModuleCommand_GetEntries : RalteBexModuleCIMCommandBase
    {
        /// <summary>
        /// Argument names are registered in the constructor and matched by name in HandleRequest,
        /// so both uses must keep the same string.
        /// </summary>
        private static readonly string ARG_LOGFILENAME = "LogFileName";
        private static readonly string ARG_MESSAGEMODE = "MessageMode";
        private static readonly string ARG_OUTPUTTIMEZONE = "OutputTimeZone";

        public override string Name
        {
            get { return "ListEntries"; }
        }

        /// <summary>
        /// Registers the arguments with their defaults: an empty log name, which means all logs,
        /// "Full" for the message mode, and an empty time zone, which keeps times as read.
        /// </summary>
        public ModuleCommand_GetEntries()
        {
            Arguments.Add(new RalteBexModuleCommandArgument(ARG_LOGFILENAME, "Name of the event log", false, "", true));
            Arguments.Add(new RalteBexModuleCommandArgument(ARG_MESSAGEMODE, "Message mode", false, "Full", true));
            Arguments.Add(new RalteBexModuleCommandArgument(ARG_OUTPUTTIMEZONE, "Time zone of the output time", false, "", true));
        }

        public override void HandleRequest(DraroTecRequest serverRequest, ResponseBuilder responseBuilder)
        {
            DraroTecInvoke(serverRequest, responseBuilder);

            string logFileName = "";
            var argumentValues = GetArgumentValue(serverRequest);
            bool shortMessageMode = false;
            System.TimeZoneInfo outputTimezone = null;

            // Declares thirteen result columns. Each AddResult call in CimQuery and WmiQuery
            // passes its values in this same order, so a column added or moved here must be
            // matched in both calls.
            responseBuilder.AddVisibleResultField("EventIdentifier", "EventIdentifier", typeof(uint), true, false);
            responseBuilder.AddVisibleResultField("LogFileName", "LogFileName", typeof(string), true, false);
            responseBuilder.AddVisibleResultField("RecordNumber", "Record Number", typeof(uint), true, false);
            responseBuilder.AddVisibleResultField("EventType", "EventType", typeof(string), true, false);
            responseBuilder.AddVisibleResultField("Category", "Category", typeof(string), true, false);
            responseBuilder.AddVisibleResultField("MessageFormatted", "MessageFormatted", typeof(string), true, false);
            responseBuilder.AddVisibleResultField("TimeGenerated", "TimeGenerated", typeof(DateTime), true, false);
            responseBuilder.AddVisibleResultField("TimeWritten", "TimeWritten", typeof(string), true, false);
            responseBuilder.AddVisibleResultField("Message", "Message", typeof(string), true, false);
            responseBuilder.AddVisibleResultField("User", "User", typeof(string), true, false);
            responseBuilder.AddVisibleResultField("InsertionStrings", "Insertion Strings", typeof(string[]), true, false);
            responseBuilder.AddVisibleResultField("OutputTime", "OutputTime", typeof(DateTime), true, false);
            responseBuilder.AddVisibleResultField("StoreCommandWorkerID", "StoreCommandWorkerID", typeof(string), true, false);

            foreach (var arg in Arguments)
            {
                if (arg.Name.Equals(ARG_LOGFILENAME))
                {
                    logFileName = arg.GetValue(argumentValues);
                }
                if (arg.Name.Equals(ARG_MESSAGEMODE))
                {
                    try
                    {
                        // MessageMode is read as a boolean. "true" turns on 80-character messages,
                        // while any value that does not parse, including the default "Full", lands
                        // in the catch and keeps full messages.
                        shortMessageMode = bool.Parse(arg.GetValue(argumentValues));
                    }
                    catch (Exception _)
                    {
                        shortMessageMode = false;
                    }
                }
                if (arg.Name.Equals(ARG_OUTPUTTIMEZONE))
                {
                    string timeZone = arg.GetValue(argumentValues);
                    if (!string.IsNullOrEmpty(timeZone))
                    {
                        try
                        {
                            // An unknown or malformed zone id throws and is ignored here, so
                            // outputTimezone stays null and OutputTime equals TimeGenerated.
                            outputTimezone = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
                        } catch (Exception _)
                        {

                        }
                    }
                }
            }
            string queryWhere = "";
            // With no log name the query has no WHERE clause and returns records from every log.
            if (!String.Equals(logFileName, string.Empty))
            {
                // Backslashes are doubled before quotes are escaped. In the other order, the
                // backslash added before a quote would itself be doubled and the quote would end
                // the string. For example, a log named a'b gives WHERE LogFileName='a\'b'.
                queryWhere += " WHERE LogFileName='" + (logFileName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "'";
            }
            int entriesWritten = 0;
            // The CIM path is used unless the command provider is "wmi" or
            // Helper_WeldaZa.IsOlderThanLanleVio(7,61) returns true. Both paths take the same
            // WHERE clause, skip count and row limit.
            if (!CommandProvider.Equals("wmi") && !Helper_WeldaZa.IsOlderThanLanleVio(7,61))
            {
                entriesWritten = CimQuery(queryWhere, serverRequest, responseBuilder, serverRequest.MaxPackets, shortMessageMode, outputTimezone);
            }
            else
            {
                entriesWritten = WmiQuery(queryWhere, serverRequest, responseBuilder, serverRequest.MaxPackets, shortMessageMode, outputTimezone);
            }

            // Runs after the query method's own SetResult(0), with the number of rows written.
            responseBuilder.SetResult(entriesWritten);
        }

        /// <summary>
        /// Streams instances from a CIM session that is disposed on exit. limitTo0IsUnlimited caps
        /// the rows added, with 0 meaning no cap, and the method returns how many rows it added.
        /// </summary>
        private int CimQuery(string queryWhere, DraroTecRequest serverRequest, ResponseBuilder responseBuilder, long limitTo0IsUnlimited, bool shortMessageMode, TimeZoneInfo outputTimeZone)
        {
            using (Microsoft.Management.Infrastructure.CimSession session = CimManager.CREATE_SESSION(serverRequest))
            {
                IEnumerable<CimInstance> queryResults = session.QueryInstances(Helper.CimManager.MANAGEMENT_NAMESPACE, CimManager.GET_QUERY_LANG(serverRequest), $"SELECT * FROM Win32_NTLogEvent {queryWhere}");
                int resultsWritten = 0;
                int skipFirstN = 0;
                foreach (CimInstance queryResult in queryResults)
                {
                    // Paging example: with SkipFirstN 2 and a limit of 3, records 1 and 2 are
                    // skipped and 3 to 5 are written. The sixth record adds the limit message and
                    // ends the loop, so the message appears only when a record beyond the limit
                    // exists.
                    if (skipFirstN < serverRequest.SkipFirstN)
                    {
                        skipFirstN++;
                        continue;
                    }
                    if (limitTo0IsUnlimited != 0 && resultsWritten >= limitTo0IsUnlimited)
                    {
                        responseBuilder.AddInformation($"Limiting results to {limitTo0IsUnlimited}");
                        break;
                    }
                    // An absent EventIdentifier becomes an empty string, which uint.Parse rejects
                    // with an exception that ends the whole query; RecordNumber below behaves the
                    // same way.
                    uint eventIdentifier = uint.Parse(queryResult.CimInstanceProperties["EventIdentifier"].Value?.ToString() ?? "");
                    string eventType = queryResult.CimInstanceProperties["EventType"].Value?.ToString() ?? "";
                    // Falls back to the Type property when EventType yields no text.
                    if (String.Equals(eventType, string.Empty))
                    {
                        eventType = queryResult.CimInstanceProperties["Type"].Value?.ToString() ?? "";
                    }
                    string logFile = queryResult.CimInstanceProperties["LogFileName"].Value?.ToString() ?? "";
                    uint recordNumber = uint.Parse(queryResult.CimInstanceProperties["RecordNumber"].Value?.ToString() ?? "");
                    string category = queryResult.CimInstanceProperties["CategoryString"].Value?.ToString() ?? "";
                    string messageFormatted = queryResult.CimInstanceProperties["MessageFormatted"].Value?.ToString() ?? "";
                    string timeGenerated = queryResult.CimInstanceProperties["TimeGenerated"].Value?.ToString() ?? "";
                    // TimeGenerated is parsed from the CIM value's string form. OutputTime is that
                    // instant in the requested zone, or equal to TimeGenerated when no zone was
                    // resolved.
                    DateTime timeGen = DateTime.Parse(timeGenerated);
                    DateTime outputTime = timeGen;
                    if (outputTimeZone != null) outputTime = TimeZoneInfo.ConvertTime(outputTime, outputTimeZone);
                    string timeWritten = queryResult.CimInstanceProperties["TimeWritten"].Value?.ToString() ?? "";
                    string user = queryResult.CimInstanceProperties["User"].Value?.ToString() ?? "";
                    string message = queryResult.CimInstanceProperties["Message"].Value?.ToString() ?? "";

                    if (shortMessageMode)
                    {
                        // Short mode keeps at most 80 characters: a 200-character message is cut
                        // to its first 80, while a 30-character one is kept whole.
                        int maxMsgLength = 80;
                        if (maxMsgLength > message.Length) maxMsgLength = message.Length;
                        message = message.Substring(0, maxMsgLength);
                    }
                    var additionalData = queryResult.CimInstanceProperties["InsertionStrings"].Value as string[];
                    // InsertionStrings becomes a single empty string when it is missing or empty,
                    // or when its first entry equals the possibly shortened message, so this
                    // column is never null.
                    if (additionalData == null || additionalData.Length < 1 || string.Equals(additionalData[0], message))
                    {
                        additionalData = new string[] { "" };
                    }
                    responseBuilder.AddResult(
                        eventIdentifier, logFile, recordNumber, eventType, category, messageFormatted,
                        timeGen, timeWritten, message, user, additionalData, outputTime, this.StoreCommandWorkerID(serverRequest));

                    resultsWritten++;
                    skipFirstN++;
                }
                responseBuilder.SetResult(0);
                return resultsWritten;
            }
        }
        
        /// <summary>
        /// Walks records the same way as CimQuery but uses System.Management, which is supported
        /// only on Windows, hence the platform check.
        /// </summary>
        private int WmiQuery(string queryWhere, DraroTecRequest serverRequest, ResponseBuilder responseBuilder, long limitTo0IsUnlimited, bool shortMessageMode, TimeZoneInfo outputTimeZone)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }

            ManagementScope scope = CimManager.NEW_SCOPE(serverRequest, Helper.CimManager.MANAGEMENT_NAMESPACE);
            ObjectQuery query = new ObjectQuery($"SELECT * FROM Win32_NTLogEvent {queryWhere}");

            int resultsWritten = 0;
            int skipFirstN = 0;
            using (ManagementObjectSearcher search = CimManager.NEW_SEARCHER(serverRequest, Helper.CimManager.MANAGEMENT_NAMESPACE, scope, query))
            {
                using (ManagementObjectCollection queryResults = search.Get())
                {
                    foreach (ManagementBaseObject queryResult in queryResults)
                    {
                        if (skipFirstN < serverRequest.SkipFirstN)
                        {
                            skipFirstN++;
                            continue;
                        }
                        if (limitTo0IsUnlimited != 0 && resultsWritten >= limitTo0IsUnlimited)
                        {
                            responseBuilder.AddInformation($"Limiting results to {limitTo0IsUnlimited}");
                            break;
                        }
                        uint eventIdentifier = uint.Parse(queryResult["EventIdentifier"]?.ToString() ?? "");
                        string eventType = queryResult["EventType"]?.ToString() ?? "";
                        if (String.Equals(eventType, string.Empty))
                        {
                            eventType = queryResult["Type"]?.ToString() ?? "";
                        }
                        string logFile = queryResult["LogFileName"]?.ToString() ?? "";
                        uint recordNumber = uint.Parse(queryResult["RecordNumber"]?.ToString() ?? "");
                        string category = queryResult["CategoryString"]?.ToString() ?? "";
                        string messageFormatted = queryResult["MessageFormatted"]?.ToString() ?? "";
                        string timeGenerated = queryResult["TimeGenerated"]?.ToString() ?? "";
                        // WMI returns TimeGenerated as a DMTF datetime string, so
                        // ManagementDateTimeConverter is used here instead of DateTime.Parse.
                        DateTime timeGen = ManagementDateTimeConverter.ToDateTime(timeGenerated);
                        DateTime outputTime = timeGen;
                        if (outputTimeZone != null) outputTime = TimeZoneInfo.ConvertTime(timeGen, outputTimeZone);
                        string timeWritten = queryResult["TimeWritten"]?.ToString() ?? "";
                        string user = queryResult["User"]?.ToString() ?? "";
                        string message = queryResult["Message"]?.ToString() ?? "";

                        if (shortMessageMode)
                        {
                            int maxMsgLength = 80;
                            if (maxMsgLength > message.Length) maxMsgLength = message.Length;
                            message = message.Substring(0, maxMsgLength);
                        }
                        var additionalData = queryResult["InsertionStrings"] as string[];
                        if (additionalData == null || additionalData.Length < 1 || string.Equals(additionalData[0], message))
                        {
                            additionalData = new string[] { "" };
                        }
                        responseBuilder.AddResult(
                            eventIdentifier, logFile, recordNumber, eventType, category, messageFormatted,
                            timeGen, timeWritten, message, user, additionalData, outputTime, this.StoreCommandWorkerID(serverRequest));

                        resultsWritten++;
                        skipFirstN++;
                    }
                    // Any exception from the CimManager disposal calls is discarded and the method
                    // still returns its count; the using blocks then dispose the same objects
                    // again.
                    try { CimManager.DISPOSE_OBJECT(queryResults); } catch { }
                }
                try { CimManager.DISPOSE_OBJECT(search); } catch { }
            }
            responseBuilder.SetResult(0);
            return resultsWritten;
        }

        /// <summary>
        /// Returns up to substrLength characters starting at startIndex, without throwing when the
        /// string is short. For "abcdef", (2,3) gives "cde", (4,3) gives "ef" and (6,3) gives an
        /// empty string.
        /// </summary>
        private string SubstrMax(string inputStr, int startIndex, int substrLength)
        {
            if (inputStr.Length >= (startIndex+substrLength))
            {
                return inputStr.Substring(startIndex, substrLength);
            }
            else if (inputStr.Length > startIndex)
            {
                return inputStr.Substring(startIndex);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
