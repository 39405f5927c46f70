using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace BBCProvider
{
    /// <summary>
    /// Runs a shell command and collects its stdout lines and stderr text.
    /// </summary>
    class AsyncShellCmd : IDisposable
    {
        private string asyncCommand;
        private string commandArguments;
        private volatile bool hasFinished;
        private Queue<string> availableLines = new Queue<string>();
        private string standardError;

        private Process asyncProcess;
        private bool isDisposed;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="runCommand">Command to run</param>
        /// <param name="arguments">Command line options to pass to command</param>
        public AsyncShellCmd(string runCommand, string arguments)
        {
            asyncCommand = runCommand;
            commandArguments = arguments;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~AsyncShellCmd()
        {
            // Passing false means the Process is disposed only through Dispose(), never from the
            // finalizer.
            Dispose(false);
        }


        /// <summary>
        /// Get whether the command has finished.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                return hasFinished;
            }
        }

        /// <summary>
        /// Get whether there are more lines of output from the command.
        /// </summary>
        public bool IsLineAvailable
        {
            get
            {
                lock (availableLines)
                {
                    if (availableLines.Count > 0)
                        return true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Get a line of output from the command.
        /// </summary>
        public string GetLine
        {
            get
            {
                // Dequeue throws InvalidOperationException on an empty queue, so check
                // IsLineAvailable first.
                lock (availableLines)
                    return availableLines.Dequeue();
            }
        }

        /// <summary>
        /// Get any remaining text from stderr
        /// </summary>
        public string GetStdError
        {
            get
            {
                // Null until StartProcess has read stderr to its end.
                return standardError;
            }
        }


        /// <summary>
        /// Start the command running
        /// </summary>
        public void StartProcess()
        {
            asyncProcess = new Process();
            ProcessStartInfo sInfo = new ProcessStartInfo();
            sInfo.CreateNoWindow = true;
            // Redirecting the streams requires UseShellExecute to be false, and CreateNoWindow
            // only takes effect with it.
            sInfo.UseShellExecute = false;
            sInfo.RedirectStandardOutput = true;
            sInfo.RedirectStandardError = true;
            sInfo.Arguments = commandArguments;
            // Relative paths in the arguments resolve against the temporary folder.
            sInfo.WorkingDirectory = System.IO.Path.GetTempPath();
            sInfo.FileName = asyncCommand;

            asyncProcess.StartInfo = sInfo;
            asyncProcess.Start();

            string tLine = null;

            // Get output lines
            System.IO.StreamReader stdOut = asyncProcess.StandardOutput;
            // Read stderr meanwhile, so that a command which fills its pipe doesn't wait forever.
            System.Threading.Tasks.Task<string> stdErr = asyncProcess.StandardError.ReadToEndAsync();

            do
            {
                // ReadLine returns null only when the tool closes stdout, so this loop blocks
                // until then, and queued lines can be read only from another thread while it runs.
                tLine = stdOut.ReadLine();
                if (tLine != null)
                {
                    lock (availableLines)
                        availableLines.Enqueue(tLine);
                } //if tLine
            } while (tLine != null);

            // get stderr
            standardError = stdErr.Result;

            // Set only after both streams have ended; the process exit itself is not awaited.
            hasFinished = true;
        }


        /// <summary>
        /// End the command
        /// </summary>
        public void EndProcess()
        {
            // Throws if StartProcess has not been called, since asyncProcess is still null then.
            // Ends the command's child processes too, since they can hold stdout open.
            asyncProcess.Kill(true);
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Dispose of managed resources, if any
                    if (asyncProcess != null)
                        asyncProcess.Dispose();
                } //if disposing
            }
            // Later calls to Dispose do nothing.
            isDisposed = true;
        }
    }
}
