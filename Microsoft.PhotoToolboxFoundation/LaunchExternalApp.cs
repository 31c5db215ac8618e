/*
 * Starts an external program, document or web link through Process.Start and reports success as a
 * bool instead of throwing.
 */
using System;
using System.Diagnostics;

namespace Microsoft.PhotoToolboxFoundation
{
    public class LaunchExternalApp
    {
        public static bool launchProcess( LaunchAppType appType, string commandLine )
        {
            try
            {
                if ((appType == LaunchAppType.InternetLink) && 
                    !commandLine.ToLower().StartsWith("http://", StringComparison.Ordinal) &&
                    !commandLine.ToLower().StartsWith("https://", StringComparison.Ordinal))
                {
                    commandLine = "http://" + commandLine;
                }
                Process.Start(commandLine);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
