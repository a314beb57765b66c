/*
 * Turns a command line into a single call on OutlookApi. The first word names a public instance
 * method, the remaining words are converted to its parameter types, and the exit code reports the
 * result.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net.Config;

namespace OutlookConn
{
    public static class Program
    {
        /// <summary>
        /// OutlookConn.exe &lt;export method&gt; [its arguments...]: calls that public export of
        /// OutlookApi; exits 1 on a failure, 2 on an unknown command word or a wrong number of
        /// arguments.
        /// </summary>
        public static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            // A method matches when the argument count covers its required parameters without
            // exceeding all of them. For example, two parameters with one optional accept one or
            // two arguments.
            var method = args.Length == 0 ? null : typeof(OutlookApi).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == args[0] && m.GetParameters().Count(p => !p.IsOptional) <= args.Length - 1 && m.GetParameters().Length >= args.Length - 1);
            if (method == null)
            {
                Console.Error.WriteLine("usage: OutlookConn.exe ExportFolderList|ExportMailList|ExportMailMetaDataForList|ExportMailMetaData|ExportMailBody|ExportAttachmentFile <arguments>");
                return 2;
            }
            try
            {
                var parameters = method.GetParameters();
                // Missing trailing arguments take the parameter's default value, and a failed
                // conversion is caught like any other failure.
                var values = parameters.Select((p, i) => i + 1 < args.Length ? Convert.ChangeType(args[i + 1], p.ParameterType) : p.DefaultValue).ToArray();
                method.Invoke(new OutlookApi(), values);
                return 0;
            }
            catch (Exception e)
            {
                // Invoke wraps the method's own exception, so the inner message is printed when
                // there is one.
                Console.Error.WriteLine((e as TargetInvocationException)?.InnerException?.Message ?? e.Message);
                return 1;
            }
        }
    }
}
