/*
 * These tests run the commands of Module_EventLog the way the host does. Run builds a request with
 * the worker ID "w1", the given provider, skip, max and "name=value" arguments, then hands back
 * the filled ResponseBuilder. Column collects one field's values across all rows by the field's
 * position in the header. Parallel runs are turned off, so no two tests touch the static
 * CimSession.OpenSessions count or the log4net configuration at once.
 */
using System;
using System.Linq;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.EventLog;
using log4net.Appender;
using Microsoft.Management.Infrastructure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EventLog.Tests
{
    /// <summary>
    /// The commands as the host runs them, on the CIM stand-in's sample data (stubs/cim-data.txt).
    /// </summary>
    public class ModuleTests
    {
        /// <summary>
        /// Every argument must contain '=', or pair[1] throws. Each call builds a new
        /// Module_EventLog, so no command state carries from one run to the next.
        /// </summary>
        private static ResponseBuilder Run(string command, string provider = "", int skip = 0, int max = 0, params string[] arguments)
        {
            var request = new DraroTecRequest { Provider = provider, SkipFirstN = skip, MaxPackets = max, WorkerID = "w1" };
            foreach (string argument in arguments)
            {
                string[] pair = argument.Split(new[] { '=' }, 2);
                request.Arguments[pair[0]] = pair[1];
            }
            var response = new ResponseBuilder();
            new Module_EventLog().Commands.Single(c => c.Name == command).HandleRequest(request, response);
            return response;
        }

        private static object[] Column(ResponseBuilder response, string field)
        {
            // An unknown field gives -1 here, and row[-1] then throws, so a misspelled field fails
            // loudly.
            int index = response.Fields.IndexOf(field);
            return response.Rows.Select(row => row[index]).ToArray();
        }

        [Fact]
        public void ModuleListsItsCommandsWithTheirArguments()
        {
            var module = new Module_EventLog();

            Assert.Equal("DraroTec.ManagementEndpoint.Module.EventLog", module.ModuleID);
            // Sequences compare position by position, so this checks the order of the commands and
            // of each command's arguments. ListLogfileNames declares none, which leaves the
            // trailing ": ".
            Assert.Equal(
                new[] { "ListEntries: LogFileName MessageMode OutputTimeZone", "ListLogfileNames: ", "GetEntries2: ComputerName BeginTime" },
                module.Commands.Select(c => c.Name + ": " + string.Join(" ", c.Arguments.Select(a => a.Name))));
        }

        [Fact]
        public void ListEntriesReadsOneLogByItsEscapedNameOrAllLogsAndClosesItsSession()
        {
            // The static count is taken before both runs and compared after them. This shows that
            // every session each run created was disposed.
            int openSessions = CimSession.OpenSessions;
            // The name holds both a quote and a backslash, which WQL escapes as \' and \\. An
            // unescaped quote would make the query fail to parse, and the row matches only once
            // both characters are restored.
            var oneLog = Run("ListEntries", arguments: @"LogFileName=O'Brien\Ops");
            Assert.Equal(new object[] { @"O'Brien\Ops" }, Column(oneLog, "LogFileName"));
            Assert.Equal(new object[] { "w1" }, Column(oneLog, "StoreCommandWorkerID"));
            // Result is 1 for the one matching log. Without LogFileName, every log is read and
            // Result is 5.
            Assert.Equal(1, oneLog.Result);

            Assert.Equal(5, Run("ListEntries").Result);
            Assert.Equal(openSessions, CimSession.OpenSessions);
        }

        [Fact]
        public void ListEntriesPagesWithSkipAndMaxAndTellsOnlyWhenMoreRowsExist()
        {
            // Application's records are 1, 2 and 3. Skipping 1 with a maximum of 1 leaves record 2
            // alone, and the information line appears because record 3 is left over. The uint
            // literal matters, since a boxed int does not equal a boxed uint.
            var limited = Run("ListEntries", skip: 1, max: 1, arguments: "LogFileName=Application");
            Assert.Equal(new object[] { 2u }, Column(limited, "RecordNumber"));
            Assert.Equal(new[] { "Limiting results to 1" }, limited.Information);
            Assert.Equal(1, limited.Result);

            // Skip 1 with a maximum of 2 reaches the last record exactly, so no rows are left over
            // and no information line is added.
            var toTheEnd = Run("ListEntries", skip: 1, max: 2, arguments: "LogFileName=Application");
            Assert.Equal(new object[] { 2u, 3u }, Column(toTheEnd, "RecordNumber"));
            Assert.Empty(toTheEnd.Information);
        }

        [Fact]
        public void ListEntriesCutsMessagesOnlyInShortMessageMode()
        {
            // The value "yes" leaves the message whole, while "True" cuts it to its first 80
            // characters.
            var full = (string)Column(Run("ListEntries", arguments: new[] { "LogFileName=Application", "MessageMode=yes" }), "Message")[0];
            var cut = (string)Column(Run("ListEntries", arguments: new[] { "LogFileName=Application", "MessageMode=True" }), "Message")[0];

            Assert.True(full.Length > 80);
            Assert.Equal(full.Substring(0, 80), cut);
        }

        [Fact]
        public void ListEntriesConvertsOutputTimeToAKnownZoneOnly()
        {
            var tokyo = Run("ListEntries", arguments: new[] { "LogFileName=Application", "OutputTimeZone=Asia/Tokyo" });
            Assert.Equal(new DateTime(2026, 12, 1, 19, 0, 0), (DateTime)Column(tokyo, "OutputTime")[0]);

            // A zone name that the system does not know leaves OutputTime equal to TimeGenerated
            // instead of failing.
            var unknown = Run("ListEntries", arguments: new[] { "LogFileName=Application", "OutputTimeZone=Nowhere/Zone" });
            Assert.Equal(Column(unknown, "TimeGenerated"), Column(unknown, "OutputTime"));
        }

        [Fact]
        public void ListEntriesFallsBackToTypeAndBlanksInsertionStringsThatRepeatTheMessage()
        {
            var response = Run("ListEntries", arguments: "LogFileName=Application");

            Assert.Equal(new object[] { "1", "Warning", "3" }, Column(response, "EventType"));
            // An entry whose insertion strings repeat its message gets a one-element array holding
            // "", not null or an empty array. Arrays compare element by element here.
            Assert.Equal(new object[] { new[] { "app.exe", "1.0" }, new[] { "" }, new[] { "" } }, Column(response, "InsertionStrings"));
        }

        [Fact]
        public void ListLogfileNamesListsEveryLog()
        {
            var response = Run("ListLogfileNames");

            // Logs come back in the data's order, and Result equals their count.
            Assert.Equal(new object[] { "Application", "System", @"O'Brien\Ops" }, Column(response, "LogfileName"));
            Assert.Equal(3, response.Result);
        }

        [Theory]
        [InlineData("ListEntries")]
        [InlineData("ListLogfileNames")]
        public void WmiProviderTakesTheSystemManagementPathThatStopsOffWindows(string command)
        {
            // Only the provider "wmi" goes through System.Management, which throws
            // PlatformNotSupportedException off Windows. Any other value, "" included, takes the
            // CIM path.
            Assert.Throws<PlatformNotSupportedException>(() => Run(command, provider: "wmi"));
        }

        [Fact]
        public void GetDomainFromStringGivesTheDomainAndLogsAFailureBeforeRethrowing()
        {
            // The domain is the text before the backslash, and a name without one gives "".
            Assert.Equal("corp", ModuleCommand_GetEntries2.GetDomainFromString(@"corp\jsmith"));
            Assert.Equal("", ModuleCommand_GetEntries2.GetDomainFromString("jsmith"));

            var log = new MemoryAppender();
            // The appender is attached to the module assembly's repository, where LogFailure
            // writes. Assert.Throws sees the rethrown exception, and the appender holds the event
            // that was logged before it.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Module_EventLog).Assembly), log);
            Assert.Throws<NullReferenceException>(() => ModuleCommand_GetEntries2.GetDomainFromString(null));
            Assert.Contains(log.GetEvents(), e => e.ExceptionObject is NullReferenceException);
        }
    }
}
