/*
 * Each test runs the built launcher DLL from a fresh temporary folder under util-linux script, so
 * that it has a terminal. It sends one key and returns the printed output and the exit code. A
 * test first builds the folder with NewAppFolder, then may add a package.json, the files from
 * stubs/app or a start.bat. It can also put the stubs directory first on PATH. Two tests share
 * machine-wide state through processes named electron: one kills them afterwards, and the other
 * waits for them to go before running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using Xunit;

namespace UkrainianDocumentProcessorLauncher.Tests
{
    // The launcher runs in a terminal given by util-linux script, so these tests run on Linux
    [UnsupportedOSPlatform("windows")]
    public class LauncherTests
    {
        /// <summary>
        /// Resolved once for the class; FindStubs walks upward from the test output directory.
        /// </summary>
        private static readonly string Stubs = FindStubs();

        [Fact]
        public void NoLauncherFound_ListsTheExpectedFiles()
        {
            // The folder holds only the launcher's own files, so none of the launchers it looks
            // for exist, yet it still exits with 0.
            var (output, exitCode) = RunLauncher(NewAppFolder(), stubsFirstOnPath: true);

            Assert.Contains("Cannot find application launcher!", output);
            Assert.Contains("Ukrainian-Document-Processor.bat", output);
            Assert.Contains("package.json (for Node.js project)", output);
            Assert.Contains("start.bat, launch.bat, or run.bat", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void PackageJsonOnly_RunsNpmStartThroughCmd()
        {
            // The start script prints "sum=" plus 6 * 7, so seeing "sum=42" proves the script
            // really ran.
            var (output, exitCode) = RunLauncher(NewNodeFolder(), stubsFirstOnPath: true);

            Assert.Contains("Found Node.js project (package.json)", output);
            Assert.Contains("sum=42", output);
            Assert.Contains("Application finished.", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void PackageJsonOnly_WithoutCmd_ShowsNpmLaunchError()
        {
            // PATH is inherited unchanged here, and the launcher is expected to report the npm
            // failure with its PATH hint.
            var (output, exitCode) = RunLauncher(NewNodeFolder(), stubsFirstOnPath: false);

            Assert.Contains("npm launch error", output);
            Assert.Contains("npm is available in PATH", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void BatchLauncher_StartsTheFirstLauncherAndSeesElectron()
        {
            string folder = NewAppFolder();
            // The assertions below expect these copied files to include
            // Ukrainian-Document-Processor.bat.
            foreach (string file in Directory.GetFiles(Path.Combine(Stubs, "app")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            // A start.bat is present too, so the test checks that Ukrainian-Document-Processor.bat
            // wins and start.bat is never reported.
            WriteStartBat(folder, executable: true);
            try
            {
                var (output, _) = RunLauncher(folder, stubsFirstOnPath: true);

                Assert.Contains("Found launcher: Ukrainian-Document-Processor.bat", output);
                Assert.DoesNotContain("Found launcher: start.bat", output);
                Assert.Contains("is now running!", output);
            }
            finally
            {
                // Kills every process named electron on the machine, with its children, so later
                // tests don't see one left over.
                foreach (Process electron in Process.GetProcessesByName("electron"))
                    electron.Kill(entireProcessTree: true);
            }
        }

        [Fact]
        public void BatchLauncher_WithoutElectron_MayStillBeStarting()
        {
            // Polls every 100 ms, at most 150 times (about 15 s), until no electron process
            // remains, because this test needs none running.
            for (int i = 0; i < 150 && Process.GetProcessesByName("electron").Length > 0; i++)
                Thread.Sleep(100);
            string folder = NewAppFolder();
            WriteStartBat(folder, executable: true);

            var (output, _) = RunLauncher(folder, stubsFirstOnPath: true);

            Assert.Contains("Found launcher: start.bat", output);
            Assert.Contains("may still be starting", output);
        }

        [Fact]
        public void BatchLauncher_ThatCannotStart_ShowsLaunchError()
        {
            string folder = NewAppFolder();
            // Without the execute bit the script cannot be started, which the launcher reports as
            // a launch error.
            WriteStartBat(folder, executable: false);

            var (output, exitCode) = RunLauncher(folder, stubsFirstOnPath: true);

            Assert.Contains("Launch error", output);
            Assert.Contains("Check that all application files are present", output);
            Assert.Equal(0, exitCode);
        }

        private static string FindStubs()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Stops at the first directory, starting with the base directory itself, that has a
            // stubs subfolder.
            while (!Directory.Exists(Path.Combine(directory.FullName, "stubs")))
                directory = directory.Parent;
            return Path.Combine(directory.FullName, "stubs");
        }

        // A fresh application folder holding the built launcher files
        private static string NewAppFolder()
        {
            // Each call gets a uniquely named folder with the prefix udp-launcher-, so tests share
            // no files.
            string folder = Directory.CreateTempSubdirectory("udp-launcher-").FullName;
            foreach (string file in new[] { "UkrainianDocumentProcessorLauncher.dll", "UkrainianDocumentProcessorLauncher.runtimeconfig.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            return folder;
        }

        private static string NewNodeFolder()
        {
            string folder = NewAppFolder();
            File.WriteAllText(Path.Combine(folder, "package.json"),
                "{ \"name\": \"sum\", \"scripts\": { \"start\": \"node -e \\\"console.log('sum=' + 6 * 7)\\\"\" } }");
            return folder;
        }

        // A start.bat that starts nothing
        private static void WriteStartBat(string folder, bool executable)
        {
            string path = Path.Combine(folder, "start.bat");
            // A shebang line alone, so the script exits at once without starting anything.
            File.WriteAllText(path, "#!/bin/sh\n");
            if (executable)
                File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute);
        }

        // Runs the launcher as its users do, in a terminal that script gives it,
        // answers its "Press any key" with one key and returns what it printed
        private static (string Output, int ExitCode) RunLauncher(string folder, bool stubsFirstOnPath)
        {
            // -q silences script, -e makes it return the child's exit code, -c gives the command,
            // and /dev/null discards the typescript; the quotes keep the folder path as one shell
            // word.
            var startInfo = new ProcessStartInfo("script", ["-qec", $"dotnet '{folder}/UkrainianDocumentProcessorLauncher.dll'", "/dev/null"])
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            if (stubsFirstOnPath)
                startInfo.Environment["PATH"] = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");

            using Process process = Process.Start(startInfo);
            // The key is buffered before reading starts and answers the launcher's final prompt.
            process.StandardInput.Write('x');
            process.StandardInput.Flush();
            // Reading starts before the wait, so a full output pipe cannot block the child while
            // WaitForExit waits.
            var output = process.StandardOutput.ReadToEndAsync();
            // 60000 ms is 60 s; on timeout the whole process tree is killed and the output read so
            // far goes into the failure message.
            if (!process.WaitForExit(60000))
            {
                process.Kill(entireProcessTree: true);
                Assert.Fail("The launcher did not end by itself:\n" + output.Result);
            }
            // With -e this is the launcher's exit code passed through script.
            return (output.Result, process.ExitCode);
        }
    }
}
