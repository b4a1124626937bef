// Stand-in for the management endpoint server's module SDK: the server is the host that loads
// this plug-in and is not part of this repository. Only the members that the module calls,
// written from its calls; the host example (examples/Host) plays the server.
using System;
using System.Collections.Generic;
using CytaTro.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Modules
{
    public abstract class RalteBexModuleBase
    {
        public abstract string ModuleID { get; }

        public abstract string GetModuleVersion();

        public List<RalteBexModuleCommandBase> Commands { get; } = new List<RalteBexModuleCommandBase>();
    }

    public abstract class RalteBexModuleCommandBase
    {
        public abstract string Name { get; }

        public List<RalteBexModuleCommandArgument> Arguments { get; } = new List<RalteBexModuleCommandArgument>();

        /// <summary>
        /// A command with no handling of its own answers with no rows.
        /// </summary>
        public virtual void HandleRequest(DraroTecRequest serverRequest, ResponseBuilder responseBuilder)
        {
            responseBuilder.SetResult(0);
        }
    }

    public abstract class RalteBexModuleCIMCommandBase : RalteBexModuleCommandBase
    {
        /// <summary>
        /// The provider that the request asks for ("wmi", or anything else for CIM); set by DraroTecInvoke.
        /// </summary>
        protected string CommandProvider { get; private set; } = "";

        protected void DraroTecInvoke(DraroTecRequest serverRequest, ResponseBuilder responseBuilder)
        {
            CommandProvider = serverRequest.Provider ?? "";
        }

        protected IDictionary<string, string> GetArgumentValue(DraroTecRequest serverRequest)
        {
            return serverRequest.Arguments;
        }

        protected string StoreCommandWorkerID(DraroTecRequest serverRequest)
        {
            return serverRequest.WorkerID;
        }
    }

    public class RalteBexModuleCommandArgument
    {
        public string Name { get; }
        public string Description { get; }
        public string DefaultValue { get; }

        public RalteBexModuleCommandArgument(string name, string description, bool required, string defaultValue, bool visible)
        {
            Name = name;
            Description = description;
            DefaultValue = defaultValue;
        }

        public RalteBexModuleCommandArgument(string name, bool required, string description, bool visible)
            : this(name, description, required, "", visible)
        {
        }

        /// <summary>
        /// The request's value for this argument, else the default.
        /// </summary>
        public string GetValue(IDictionary<string, string> requestValues)
        {
            string value;
            return requestValues.TryGetValue(Name, out value) ? value : DefaultValue;
        }
    }
}

namespace CytaTro.Server.DraroTec
{
    public class DraroTecRequest
    {
        public Dictionary<string, string> Arguments { get; } = new Dictionary<string, string>();
        public string Provider { get; set; } = "";
        public string WorkerID { get; set; } = "";
        public int SkipFirstN { get; set; }
        /// <summary>
        /// The most rows to answer with; 0 means no limit.
        /// </summary>
        public int MaxPackets { get; set; }
    }

    /// <summary>
    /// Keeps what a command answers, for the host to print.
    /// </summary>
    public class ResponseBuilder
    {
        public List<string> Fields { get; } = new List<string>();
        public List<object[]> Rows { get; } = new List<object[]>();
        public List<string> Information { get; } = new List<string>();
        public int Result { get; private set; }

        public void AddVisibleResultField(string name, string caption, Type type, bool visible, bool key)
        {
            Fields.Add(name);
        }

        public void AddResult(params object[] values)
        {
            Rows.Add(values);
        }

        public void AddInformation(string information)
        {
            Information.Add(information);
        }

        public void SetResult(int result)
        {
            Result = result;
        }
    }
}
