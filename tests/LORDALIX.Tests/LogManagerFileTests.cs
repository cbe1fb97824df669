/*
 * Exercises cLogManagerFile, the file-backed logger that the static cLogManager entry points write
 * to. Each test installs it through Start or CreateInstance, which replaces
 * cLogManager.DefaultLogger. The test then logs through the static methods and calls Flush before
 * reading the file, so that buffered blocks are on disk first. Dispose closes the current manager
 * and puts a fresh cLogManager back as Instance and DefaultLogger, so no test inherits another's
 * logger. All files live under a per-instance temp folder that is deleted at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LORDALIX.Logging;
using Xunit;

namespace LORDALIX.Tests
{
    public class LogManagerFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder
        /// under the temp path.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "lordalix-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Close runs before the folder is deleted so the log file is no longer held; any
            // failure of the delete itself is swallowed.
            cLogManager.Instance.Close();
            cLogManager.Instance = new cLogManager();
            cLogManager.DefaultLogger = cLogManager.Instance.GetLogger();
            try { Directory.Delete(Dir, true); } catch { }
        }

        private static List<string> ReadLines(string FileName)
        {
            var Lines = new List<string>();
            // FileShare.ReadWrite lets the test read the file while the logger may still hold it
            // open for writing.
            using (var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var r = new StreamReader(fs))
            {
                string L;
                while ((L = r.ReadLine()) != null)
                    Lines.Add(L);
            }
            return Lines;
        }

        /// <summary>
        /// CreateInstance is expected to make the file manager the default logger; the cast throws
        /// if it did not, as happens when the file cannot be opened.
        /// </summary>
        private cLogManagerFile Start(string FileName, LogLevels Level)
        {
            cLogManagerFile.CreateInstance(FileName);
            var LM = (cLogManagerFile)cLogManager.DefaultLogger.Manager;
            LM.Level = Level;
            return LM;
        }

        [Fact]
        public void WritesBlocksAboveLevelWithHeaderOnFirstLines()
        {
            // The sub folder does not exist yet, so the logger must also create missing
            // directories.
            var FileName = Path.Combine(Dir, "sub", "app.log");
            var LM = Start(FileName, LogLevels.Info);
            cLogManager.LogMethodBegin(MethodBase.GetCurrentMethod());
            cLogManager.LogEntry("first\r\nsecond", LogLevels.Warning);
            cLogManager.LogException(new InvalidOperationException("outer", new ArgumentException("inner")));
            LM.Flush();

            Assert.Equal(FileName, LM.GetLogFileName());
            var Lines = ReadLines(FileName);
            // The method-begin entry is filtered out at Info level. That leaves the warning's two
            // lines and one line for each exception in the chain.
            Assert.Equal(4, Lines.Count);
            // Fields are tab separated: the second is a number, a colon, a possibly negative
            // number and a number in parentheses; from the third on come kind, level and text.
            var F = Lines[0].Split('\t');
            Assert.Equal(new[] { "Entry", "Warning", "first" }, F.Skip(2));
            Assert.Matches(@"^\d+:-?\d+\(\d+\)$", F[1]);
            // A continuation line leaves the four leading fields empty so its text lines up with
            // the text column.
            Assert.Equal("\t\t\t\tsecond", Lines[1]);
            // The outer exception is written first and its inner exception after it, each as Error
            // with the type name and message.
            Assert.Equal(new[] { "Exception", "Error", "System.InvalidOperationException: outer" }, Lines[2].Split('\t').Skip(2));
            Assert.Equal(new[] { "Exception", "Error", "System.ArgumentException: inner" }, Lines[3].Split('\t').Skip(2));
        }

        [Fact]
        public void LogFileThatCannotBeOpenedKeepsTheCurrentLogger()
        {
            var FileName = Path.Combine(Dir, "app.log");
            // A directory with the log file's exact name makes opening the file impossible.
            Directory.CreateDirectory(FileName);
            var Current = cLogManager.Instance;
            cLogManagerFile.CreateInstance(FileName);
            Assert.Same(Current, cLogManager.Instance);
            // Logging must still work through the previous logger after the failed switch.
            cLogManager.LogEntry("still logging");
        }

        [Fact]
        public void DebugMarkerFileTurnsOnDebugLevel()
        {
            Directory.CreateDirectory(Dir);
            // An empty file named debug in the log folder is the marker that switches Create to
            // Debug level and the debug size limit.
            File.WriteAllText(Path.Combine(Dir, "debug"), "");
            var LM = cLogManagerFile.Create(Path.Combine(Dir, "app.log"));
            Assert.Equal(LogLevels.Debug, LM.Level);
            Assert.Equal(cLogManagerFile.DefMaxFileSizeDebug, LM.MaxFileSize);
            LM.Close();
        }

        [Fact]
        public void RotatesAtBlockStartKeepingOneOldCopy()
        {
            Directory.CreateDirectory(Dir);
            // After rotation exactly one app-*.log copy may remain, so this older copy must be
            // removed.
            File.WriteAllText(Path.Combine(Dir, "app-older.log"), "old");
            var FileName = Path.Combine(Dir, "app.log");
            var LM = Start(FileName, LogLevels.Info);
            // Ten bytes is smaller than any block, so the second block starts a rotation: block
            // one moves to a copy and the live file holds only block two.
            LM.MaxFileSize = 10;
            cLogManager.LogEntry("block one");
            LM.Flush();
            cLogManager.LogEntry("block two");
            LM.Flush();

            Assert.EndsWith("\tblock two", Assert.Single(ReadLines(FileName)));
            var Old = Assert.Single(Directory.GetFiles(Dir, "app-*.log"));
            Assert.EndsWith("\tblock one", Assert.Single(ReadLines(Old)));
        }

        [Fact]
        public void FailingWriteDoesNotBlockLaterProducers()
        {
            var LM = Start(Path.Combine(Dir, "app.log"), LogLevels.Info);
            // With a buffer of two and a release mark of one, the ten entries logged after Close
            // must still return within ten seconds instead of waiting for space.
            LM.MaxBuffer = 2;
            LM.ReleaseBuffer = 1;
            LM.Close();
            var Producer = Task.Run(() =>
            {
                for (int i = 0; i < 10; i++)
                    cLogManager.LogEntry("after close " + i);
            });
            Assert.True(Producer.Wait(10000));
        }

        [Fact]
        public void FullBufferBlocksProducersWithoutLosingOrSplittingBlocks()
        {
            var FileName = Path.Combine(Dir, "app.log");
            var LM = Start(FileName, LogLevels.Info);
            // Four producers each log 50 two-line entries whose lines share the same text. The
            // tiny buffer makes them wait on each other, and 400 lines with 200 distinct pairs
            // prove every block arrived whole.
            LM.MaxBuffer = 2;
            LM.ReleaseBuffer = 1;
            var Tasks = Enumerable.Range(0, 4).Select(t => Task.Run(() =>
            {
                for (int i = 0; i < 50; i++)
                    cLogManager.LogEntry(t + "-" + i + "\n" + t + "-" + i);
            })).ToArray();
            Assert.True(Task.WaitAll(Tasks, 60000));
            LM.Flush();

            var Lines = ReadLines(FileName);
            Assert.Equal(400, Lines.Count);
            // Each pair starting at an even index must end in the same text; a line from another
            // thread inside a block would break a pair.
            for (int i = 0; i < Lines.Count; i += 2)
                Assert.Equal(Lines[i].Split('\t').Last(), Lines[i + 1].Split('\t').Last());
            Assert.Equal(200, Lines.Where((l, i) => i % 2 == 0).Select(l => l.Split('\t').Last()).Distinct().Count());
        }
    }
}
