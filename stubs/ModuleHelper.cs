// Stand-in for the endpoint server's module helpers (part of its module SDK, see ModuleSdk.cs).
// Only the members that the module calls, written from its calls.
using System;
using System.Management;
using CytaTro.Server.DraroTec;
using Microsoft.Management.Infrastructure;

namespace DraroTec.ManagementEndpoint.Module.Helper
{
    public static class CimManager
    {
        public const string MANAGEMENT_NAMESPACE = @"root\cimv2";

        /// <summary>
        /// A session on this machine.
        /// </summary>
        public static CimSession CREATE_SESSION(DraroTecRequest serverRequest)
        {
            return CimSession.Create(null);
        }

        public static string GET_QUERY_LANG(DraroTecRequest serverRequest)
        {
            return "WQL";
        }

        public static ManagementScope NEW_SCOPE(DraroTecRequest serverRequest, string managementNamespace)
        {
            return new ManagementScope(managementNamespace);
        }

        public static ManagementObjectSearcher NEW_SEARCHER(DraroTecRequest serverRequest, string managementNamespace, ManagementScope scope, ObjectQuery query)
        {
            return new ManagementObjectSearcher(scope, query);
        }

        public static ManagementObjectSearcher NEW_SEARCHER(DraroTecRequest serverRequest, string managementNamespace, string query)
        {
            return new ManagementObjectSearcher(managementNamespace, query);
        }

        public static void DISPOSE_OBJECT(object managementObject)
        {
            (managementObject as IDisposable)?.Dispose();
        }
    }

    public static class Helper_WeldaZa
    {
        /// <summary>
        /// The version of the client that this stand-in plays.
        /// </summary>
        public static readonly Version ClientVersion = new Version(7, 61);

        public static bool IsOlderThanLanleVio(int major, int minor)
        {
            return ClientVersion < new Version(major, minor);
        }
    }
}

namespace DraroTec.Modules.Helper.CIM
{
    public enum RequestStateEnum
    {
        Failed
    }
}
