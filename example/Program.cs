using System;
using System.Linq;
using System.Threading;

namespace BBCProvider
{
    /// <summary>
    /// Runs the command named on the command line and prints its stdout lines as they arrive.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            using (AsyncShellCmd cmd = new AsyncShellCmd(args[0], string.Join(" ", args.Skip(1))))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    cmd.EndProcess();
                };
                new Thread(cmd.StartProcess).Start();

                while (!cmd.IsFinished || cmd.IsLineAvailable)
                {
                    if (cmd.IsLineAvailable)
                        Console.WriteLine(cmd.GetLine);
                    else
                        Thread.Sleep(10);
                } //while
                Console.Error.Write(cmd.GetStdError);
            }
        }
    }
}
