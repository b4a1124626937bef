// Host example: plays the endpoint server's part for one run. It creates the module, prints its ID,
// version and commands with their arguments, then runs the command named on the command line:
//   mono Host.exe ListEntries LogFileName=Application MessageMode=true --skip=1 --max=2 --provider=cim --worker=w1
using System;
using System.Linq;
using CytaTro.Server.DraroTec;
using DraroTec.ManagementEndpoint.Module.EventLog;

namespace Host
{
    /// <summary>
    /// Exits with 0 after listing only or after a command ran, with 2 for an unknown command name,
    /// and with 1 when the command threw.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With this configuration, log4net writes to the console, so failures that
            // ModuleSupport.LogFailure logs show up beside the output.
            log4net.Config.BasicConfigurator.Configure();
            var module = new Module_EventLog();
            Console.WriteLine("Module {0}, version {1}", module.ModuleID, module.GetModuleVersion());
            foreach (var command in module.Commands)
            {
                Console.WriteLine("Command {0}", command.Name);
                foreach (var argument in command.Arguments)
                    Console.WriteLine("  {0} (default \"{1}\"): {2}", argument.Name, argument.DefaultValue, argument.Description);
            }
            // With no arguments, the run stops after the listing.
            if (args.Length == 0) return 0;

            var request = new DraroTecRequest();
            // args[0] names the command, so only the arguments after it fill the request.
            foreach (string arg in args.Skip(1))
            {
                // A count of 2 splits at the first '=' only, so "Filter=a=b" gives the name
                // "Filter" and the value "a=b". An argument without '=' gets the value "".
                string[] pair = arg.Split(new[] { '=' }, 2);
                string value = pair.Length > 1 ? pair[1] : "";
                switch (pair[0])
                {
                    case "--skip": request.SkipFirstN = int.Parse(value); break;
                    case "--max": request.MaxPackets = int.Parse(value); break;
                    case "--provider": request.Provider = value; break;
                    case "--worker": request.WorkerID = value; break;
                    // Any other name goes into the request's arguments, even one that no command
                    // declares. A declared argument that is left out reads as its default through
                    // GetValue.
                    default: request.Arguments[pair[0]] = value; break;
                }
            }
            // Names compare with ==, which is ordinal and case-sensitive, so "listentries" is not
            // found.
            var selected = module.Commands.FirstOrDefault(command => command.Name == args[0]);
            if (selected == null)
            {
                Console.Error.WriteLine("No command named " + args[0]);
                return 2;
            }
            var response = new ResponseBuilder();
            try
            {
                // If the command throws, none of its partly filled response is printed.
                selected.HandleRequest(request, response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error: " + ex);
                return 1;
            }
            // The header lists the field names in the order the command added them, and each row's
            // values line up with it by position.
            Console.WriteLine(string.Join("\t", response.Fields));
            foreach (object[] row in response.Rows)
                Console.WriteLine(string.Join("\t", row.Select(Show)));
            foreach (string information in response.Information)
                Console.WriteLine("Information: " + information);
            Console.WriteLine("Result: " + response.Result);
            return 0;
        }

        /// <summary>
        /// String arrays such as InsertionStrings print as "[a|b]". A DateTime prints to the second
        /// with no zone. Anything else goes through Convert.ToString, which turns null into "".
        /// </summary>
        private static string Show(object value)
        {
            if (value is string[] list) return "[" + string.Join("|", list) + "]";
            if (value is DateTime time) return time.ToString("yyyy-MM-dd HH:mm:ss");
            return Convert.ToString(value);
        }
    }
}
