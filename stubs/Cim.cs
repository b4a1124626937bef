// Stand-in for the CIM client library (Microsoft.Management.Infrastructure) and the CIM server
// behind its sessions: the real net48 library wraps a Windows DLL and needs a CIM server, and
// neither runs here. Only the members that the module calls, written from its calls, and the server's
// count of open sessions.
// The server reads its instances from a plain text data file, named by the environment variable
// CIM_DATA_FILE, else cim-data.txt beside the program (the sample in stubs/), and answers
// SELECT * FROM <class> with an optional WHERE <property>='<text>' (WQL escapes \\ and \').
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Management.Infrastructure
{
    public class CimSession : IDisposable
    {
        /// <summary>
        /// Sessions created and not yet disposed: the server holds each one until it is disposed.
        /// </summary>
        internal static int OpenSessions;

        private bool disposed;

        private static readonly Regex Query = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)')?\s*$", RegexOptions.IgnoreCase);

        public static CimSession Create(string computerName)
        {
            OpenSessions++;
            return new CimSession();
        }

        public void Dispose()
        {
            if (!disposed) OpenSessions--;
            disposed = true;
        }

        /// <summary>
        /// Strings compare without regard to letter case, as in WQL.
        /// </summary>
        public IEnumerable<CimInstance> QueryInstances(string namespaceName, string queryDialect, string queryExpression)
        {
            Match query = Query.Match(queryExpression);
            if (!query.Success) throw new ArgumentException("Invalid query: " + queryExpression);
            string property = query.Groups[2].Value;
            string text = Regex.Replace(query.Groups[3].Value, @"\\(.)", "$1");
            return ReadInstances().Where(instance =>
                string.Equals(instance.ClassName, query.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                && (property.Length == 0 || string.Equals(instance.CimInstanceProperties[property].Value as string, text, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        /// <summary>
        /// One instance a block: "[Class]" first, then "Name=value" lines; "Name[]=value" adds value
        /// to a string array. Lines starting with # are comments.
        /// </summary>
        private static List<CimInstance> ReadInstances()
        {
            string path = Environment.GetEnvironmentVariable("CIM_DATA_FILE");
            if (string.IsNullOrEmpty(path)) path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cim-data.txt");
            var instances = new List<CimInstance>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.TrimEnd().EndsWith("]"))
                {
                    instances.Add(new CimInstance(line.Trim().Trim('[', ']')));
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 1 || instances.Count == 0) throw new FormatException(path + ": not a property of an instance: " + line);
                string name = line.Substring(0, equals);
                string value = line.Substring(equals + 1);
                Dictionary<string, object> values = instances[instances.Count - 1].CimInstanceProperties.Values;
                if (name.EndsWith("[]"))
                {
                    name = name.Substring(0, name.Length - 2);
                    object earlier;
                    values[name] = (values.TryGetValue(name, out earlier) ? (string[])earlier : new string[0]).Concat(new[] { value }).ToArray();
                }
                else values[name] = value;
            }
            return instances;
        }
    }

    public class CimInstance
    {
        internal readonly string ClassName;

        internal CimInstance(string className)
        {
            ClassName = className;
        }

        public CimPropertyIndex CimInstanceProperties { get; } = new CimPropertyIndex();
    }

    /// <summary>
    /// An instance's properties by name; one that the instance was given no value for reads as null.
    /// </summary>
    public class CimPropertyIndex
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public CimProperty this[string name] => new CimProperty { Value = Values.TryGetValue(name, out object value) ? value : null };
    }

    public class CimProperty
    {
        public object Value { get; internal set; }
    }

    public abstract class CimMethodResultBase
    {
    }

    public class CimMethodResult : CimMethodResultBase
    {
        public CimMethodParameterIndex OutParameters { get; } = new CimMethodParameterIndex();
    }

    /// <summary>
    /// A method's out parameters by name; null for a name that the method did not return.
    /// </summary>
    public class CimMethodParameterIndex
    {
        internal readonly Dictionary<string, CimMethodParameter> Parameters = new Dictionary<string, CimMethodParameter>(StringComparer.OrdinalIgnoreCase);

        public CimMethodParameter this[string name] => Parameters.TryGetValue(name, out CimMethodParameter parameter) ? parameter : null;
    }

    public class CimMethodParameter
    {
        public object Value { get; internal set; }
    }

    public class CimMethodStreamedResult : CimMethodResultBase
    {
        public string ItemName { get; internal set; }
        public object ItemValue { get; internal set; }
    }
}

namespace Microsoft.Management.Infrastructure.Options
{
    public enum CimResponseType
    {
        Yes
    }

    public enum CimPromptType
    {
    }
}
