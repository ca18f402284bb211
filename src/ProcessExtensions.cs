using System.Diagnostics;

namespace MenuTester
{
    internal static class ProcessExtensions
    {
        /// <summary>
        /// The net48 form of Process.Kill(bool): a process that has already ended, or was never
        /// started, is no error. Child processes are not walked.
        /// </summary>
        public static void Kill(this Process process, bool entireProcessTree)
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
                // Already ended or never started
            }
        }
    }
}
