/*
 * Defines the event log module, which reports its ID and assembly version and registers its three
 * commands, together with two CIM helpers. CimMethodResultObserver collects the results of an
 * asynchronous CIM method call and blocks the caller in GetResult until the call completes or
 * fails. CimCallbacks holds static handlers that write CIM messages, progress, errors and prompts
 * to the console and answer Yes where an answer is returned.
 */
using System;
using System.Collections.Generic;
using DraroTec.ManagementEndpoint.Module;
using DraroTec.ManagementEndpoint.Modules;
using System.Reflection;
using System.Management;
using System.Threading;

namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    public class Module_EventLog : RalteBexModuleBase
    {
        public override string ModuleID
        {
            get { return "DraroTec.ManagementEndpoint.Module.EventLog"; }
        }

        public override string GetModuleVersion()
        {
            // The version comes from the assembly that contains this class, not from any command.
            return Assembly.GetAssembly(typeof(Module_EventLog)).GetName().Version.ToString();
        }

        /// <summary>
        /// Commands are added in this order: ModuleCommand_GetEntries,
        /// ModuleCommand_GetLogfileNames, then ModuleCommand_GetEntries2.
        /// </summary>
        public Module_EventLog()
        {
            this.Commands.Add(new ModuleCommand_GetEntries());
            this.Commands.Add(new ModuleCommand_GetLogfileNames());
            this.Commands.Add(new ModuleCommand_GetEntries2());
        }
    }

    internal class CimMethodResultObserver : IObserver<Microsoft.Management.Infrastructure.CimMethodResultBase>, IDisposable
    {
        /// <summary>
        /// _completed is set by both OnCompleted and OnError, which releases GetResult; _result and
        /// _state fill in as OnNext receives items.
        /// </summary>
        private readonly System.Threading.ManualResetEventSlim _completed = new System.Threading.ManualResetEventSlim(false);
        private readonly System.Collections.Generic.List<Microsoft.Management.Infrastructure.CimInstance> _result =
            new System.Collections.Generic.List<Microsoft.Management.Infrastructure.CimInstance>();
        /// <summary>
        /// Starts as Failed and changes only when a final method result carries a RequestState
        /// value, so a call that ends without one reports Failed.
        /// </summary>
        private DraroTec.Modules.Helper.CIM.RequestStateEnum _state = DraroTec.Modules.Helper.CIM.RequestStateEnum.Failed;
        private bool _disposed = false;

        public virtual void OnCompleted()
        {
            _completed.Set();
        }

        public virtual void OnError(System.Exception error)
        {
            // An error is written to the console and then treated as completion, so GetResult
            // returns whatever was collected along with the current state.
            System.Console.WriteLine("\r\nError occurred : {0}", error);
            _completed.Set();
        }

        public virtual void OnNext(Microsoft.Management.Infrastructure.CimMethodResultBase item)
        {
            if (item is Microsoft.Management.Infrastructure.CimMethodStreamedResult streamedResult)
            {
                if (String.Equals(streamedResult.ItemName, "InstancesOutput", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Streamed items named InstancesOutput, compared without regard to case, are
                    // cast to a CimInstance array and appended; other streamed items are ignored.
                    _result.AddRange((Microsoft.Management.Infrastructure.CimInstance[])streamedResult.ItemValue);
                }
            }
            if (item is Microsoft.Management.Infrastructure.CimMethodResult result)
            {
                if (result.OutParameters != null)
                {
                    Microsoft.Management.Infrastructure.CimInstance instance = null;
                    Microsoft.Management.Infrastructure.CimMethodParameter param = null;
                    // QuerySessionCore is read after DataCollector, so when both out parameters
                    // are present, its instance supplies the state.
                    param = result.OutParameters["DataCollector"];
                    if (param != null) instance = (Microsoft.Management.Infrastructure.CimInstance)param.Value;
                    param = result.OutParameters["QuerySessionCore"];
                    if (param != null) instance = (Microsoft.Management.Infrastructure.CimInstance)param.Value;
                    if (instance != null)
                    {
                        Microsoft.Management.Infrastructure.CimProperty stateProp = instance.CimInstanceProperties["RequestState"];
                        if (stateProp != null)
                        {
                            _state = (DraroTec.Modules.Helper.CIM.RequestStateEnum)stateProp.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until OnCompleted or OnError has run. The list handed out is the observer's own
        /// list, not a new one.
        /// </summary>
        public void GetResult(out System.Collections.Generic.List<Microsoft.Management.Infrastructure.CimInstance> result, out DraroTec.Modules.Helper.CIM.RequestStateEnum state)
        {
            _completed.Wait();
            result = _result;
            state = _state;
        }

        /// <summary>
        /// Disposes the wait handle only once; a GetResult call after this would wait on a disposed
        /// handle.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _completed.Dispose();
                _disposed = true;
            }
        }
    }

    /// <summary>
    /// Holds only static callbacks; the private constructor prevents instances.
    /// </summary>
    internal class CimCallbacks
    {
        private CimCallbacks()
        {
        }

        public static void WriteMessage(uint channel, string message)
        {
            System.Console.WriteLine("Message received");
            System.Console.WriteLine("Channel {0}: {1}", channel, message);
        }

        public static void WriteProgress(string activity, string currentOperation, string statusDescription, uint percentageCompleted, uint secondsRemaining)
        {
            System.Console.WriteLine("Progress received");
            // The activity argument is accepted but not printed; the line shows operation, status,
            // percent complete and seconds remaining.
            System.Console.WriteLine("{0} {1} {2}% {3}s", new object[] { currentOperation, statusDescription, percentageCompleted, secondsRemaining });
        }

        public static Microsoft.Management.Infrastructure.Options.CimResponseType WriteError(Microsoft.Management.Infrastructure.CimInstance instance)
        {
            System.Console.WriteLine("Error received");
            System.Console.WriteLine("Error instance ignored");
            // The error instance is only logged, and Yes is returned as the response.
            return Microsoft.Management.Infrastructure.Options.CimResponseType.Yes;
        }

        public static Microsoft.Management.Infrastructure.Options.CimResponseType PromptUser(string message, Microsoft.Management.Infrastructure.Options.CimPromptType promptType)
        {
            System.Console.WriteLine("Prompt received");
            System.Console.WriteLine("Prompt: {0}", message);
            // Every prompt is answered Yes without asking anyone.
            return Microsoft.Management.Infrastructure.Options.CimResponseType.Yes;
        }
    }
}
