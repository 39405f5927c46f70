/*
 * Tests AsyncShellCmd by running sh commands. One test calls StartProcess on the test thread and
 * reads the results after it returns. One reads lines on the test thread while StartProcess runs
 * on a task. One stops a running command with EndProcess.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BBCProvider
{
    public class AsyncShellCmdTests
    {
        [Fact]
        public void CollectsStdoutLinesInOrderAndStderrText()
        {
            using (AsyncShellCmd cmd = new AsyncShellCmd("sh", "-c \"echo one; echo two >&2; pwd\""))
            {
                // Runs synchronously, so the command has exited when this returns.
                cmd.StartProcess();

                Assert.True(cmd.IsFinished);
                Assert.Equal("one", cmd.GetLine);
                // pwd prints the working directory, which is expected to be the temp directory
                // without a trailing separator.
                Assert.Equal(Path.TrimEndingDirectorySeparator(Path.GetTempPath()), cmd.GetLine);
                Assert.False(cmd.IsLineAvailable);
                // Stderr comes back as raw text with its newline, unlike stdout lines.
                Assert.Equal("two\n", cmd.GetStdError);
            }
        }

        [Fact]
        public void AnotherThreadReadsEveryLineInOrderWhileTheCommandRuns()
        {
            // Writes a full pipe of stderr before stdout, so stderr must be read while stdout is.
            using (AsyncShellCmd cmd = new AsyncShellCmd("sh", "-c \"head -c 100000 /dev/zero >&2; seq 1 300000\""))
            {
                Task run = Task.Run(cmd.StartProcess);
                List<string> lines = new List<string>();
                Stopwatch clock = Stopwatch.StartNew();

                // Keeps draining after IsFinished, so lines queued before the exit are not lost.
                while (!cmd.IsFinished || cmd.IsLineAvailable)
                {
                    // A throwing StartProcess faults the task; failing here stops endless polling.
                    Assert.Null(run.Exception);
                    Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "the command did not finish");
                    if (cmd.IsLineAvailable)
                        lines.Add(cmd.GetLine);
                }

                Assert.Equal(300000, lines.Count);
                for (int i = 0; i < lines.Count; i++)
                    Assert.Equal((i + 1).ToString(), lines[i]);
                Assert.Equal(100000, cmd.GetStdError.Length);
            }
        }

        [Fact]
        public async Task EndProcessEndsARunningCommand()
        {
            using (AsyncShellCmd cmd = new AsyncShellCmd("sh", "-c \"echo started; sleep 30; echo after\""))
            {
                Task run = Task.Run(cmd.StartProcess);
                SpinWait.SpinUntil(() => cmd.IsLineAvailable, TimeSpan.FromSeconds(10));
                Assert.Equal("started", cmd.GetLine);

                cmd.EndProcess();

                // WaitAsync throws if StartProcess has not returned within 10 seconds, well before
                // the 30-second sleep ends.
                await run.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.True(cmd.IsFinished);
            }
        }
    }
}
