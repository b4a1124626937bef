/*
 * Declares a module command named GetEntries2 that registers two arguments, ComputerName and
 * BeginTime, and adds two static string helpers. Each member wraps its work in a try block. On
 * failure it passes its local state to ModuleSupport.LogFailure and rethrows, so callers still see
 * the original exception.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Principal;
using DraroTec.ManagementEndpoint.Modules;

namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    public class ModuleCommand_GetEntries2 : RalteBexModuleCommandBase
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Contructor creating the metatdata of the command, i.e. the arguments here
        /// </summary>
        public ModuleCommand_GetEntries2()
        {
            // argument/field definitions/setup
            this.Arguments.Add(new RalteBexModuleCommandArgument(ComputerName, false, "", false));
            // The verbatim string keeps its line break and leading spaces inside the description
            // text.
            this.Arguments.Add(new RalteBexModuleCommandArgument(BeginTime, false, @"The beginning time of the search. Will use either 
FileTime (64bit integer), Date Time (parseable string), or TimeSpan (parseable string relative to current time)", false));
        }

        static readonly string ComputerName = "ComputerName";
        static readonly string BeginTime = "BeginTime";

        public override string Name
        {
            get
            {
                string result = null;
                try
                {
                    result = "GetEntries2";
                    return result;
                }
                catch (Exception ex)
                {
                    ModuleSupport.LogFailure(ex, this, result);
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies the string into a new SecureString one char at a time. A null password throws at
        /// pwd.Length, and that exception is logged and rethrown. The log call passes "***" and '*'
        /// in place of the password and the current char, so neither reaches the log.
        /// </summary>
        private static System.Security.SecureString ConvertToSecureString(string password)
        {
            System.Security.SecureString secStr = null;
            string pwd = null;
            int i = 0;
            char c = '\0';
            System.Security.SecureString _returnValue = null;
            try
            {
                secStr = new System.Security.SecureString();
                pwd = password;
                for (i = 0; i < pwd.Length; i++)
                {
                    c = pwd[i];
                    secStr.AppendChar(c);
                }
                _returnValue = secStr;
                return _returnValue;
            }
            catch (Exception ex)
            {
                ModuleSupport.LogFailure(ex, "***", secStr, "***", i, '*', _returnValue);
                throw;
            }
        }

        /// <summary>
        /// Returns the text before the first backslash: "DOM\name" gives "DOM", and "name" gives an
        /// empty string. "\name" also gives an empty string, because Split yields an empty first
        /// element. A null username throws, and the exception is logged and rethrown.
        /// </summary>
        public static string GetDomainFromString(string username)
        {
            bool hasDomain = false;
            string domain = null;
            try
            {
                hasDomain = username.Contains(@"\");
                if (hasDomain)
                    domain = username.Split(@"\".ToCharArray())[0];
                else domain = string.Empty;
                return domain;
            }
            catch (Exception ex)
            {
                ModuleSupport.LogFailure(ex, username, hasDomain, domain);
                throw;
            }
        }
    }
}
