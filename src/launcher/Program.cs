/*
 * Finds and starts a desktop application that sits in the same folder as this launcher's assembly,
 * then reports on the console how the start went. Main checks four batch file names in a fixed
 * order and hands the first one that exists to LaunchBatFile. If none exists but a package.json
 * does, it calls LaunchWithNpm instead; otherwise it lists the expected files and waits for a key.
 * Both launch methods start the child through the shell with that folder as working directory,
 * catch their own exceptions, and end by waiting on the user or on the child process.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UkrainianDocumentProcessorLauncher
{
 public class Program
 {
 [STAThread]
 public static void Main(string[] args)
 {
 Console.Title = "Ukrainian Document Processor v1.0.0 - Launcher";
 Console.ForegroundColor = ConsoleColor.DarkBlue;
 Console.WriteLine("=====================================");
 Console.WriteLine("  Ukrainian Document Processor v1.0.0");
 Console.WriteLine("=====================================");
 Console.ResetColor();
 Console.WriteLine();
 
 try
 {
 // Get the current executable directory
 string exePath = Assembly.GetExecutingAssembly().Location;
 // Every candidate file below is looked up in this folder, so the launcher must sit beside the
 // application files rather than be run from elsewhere.
 string exeDirectory = Path.GetDirectoryName(exePath);
 
 Console.WriteLine($"🔍 Application directory: {exeDirectory}");
 Console.WriteLine("🔍 Looking for launcher files...");
 
 // Check for different possible launcher files
 string[] possibleLaunchers = {
 Path.Combine(exeDirectory, "Ukrainian-Document-Processor.bat"),
 Path.Combine(exeDirectory, "start.bat"),
 Path.Combine(exeDirectory, "launch.bat"),
 Path.Combine(exeDirectory, "run.bat")
 };
 
 string foundLauncher = null;
 // The array order sets priority: if both start.bat and run.bat exist, start.bat is chosen because
 // the loop breaks at the first hit.
 foreach (string launcher in possibleLaunchers)
 {
 if (File.Exists(launcher))
 {
 foundLauncher = launcher;
 Console.WriteLine($"✅ Found launcher: {Path.GetFileName(launcher)}");
 break;
 }
 }
 
 // The npm route is tried only when no batch file was found, so a batch file always takes
 // precedence over package.json; the return after LaunchWithNpm keeps the error text from
 // printing.
 if (foundLauncher == null)
 {
 // Try alternative approach - look for package.json and run directly
 string packageJson = Path.Combine(exeDirectory, "package.json");
 if (File.Exists(packageJson))
 {
 Console.WriteLine("✅ Found Node.js project (package.json)");
 LaunchWithNpm(exeDirectory);
 return;
 }
 
 Console.ForegroundColor = ConsoleColor.Red;
 Console.WriteLine("❌ ERROR: Cannot find application launcher!");
 Console.ResetColor();
 Console.WriteLine();
 Console.WriteLine("Expected files:");
 Console.WriteLine("  • Ukrainian-Document-Processor.bat");
 Console.WriteLine("  • package.json (for Node.js project)");
 Console.WriteLine("  • start.bat, launch.bat, or run.bat");
 Console.WriteLine();
 Console.WriteLine("Please ensure this EXE is in the same directory as the application files.");
 Console.WriteLine();
 Console.Write("Press any key to exit...");
 Console.ReadKey();
 return;
 }
 
 // Launch the batch file
 LaunchBatFile(foundLauncher, exeDirectory);
 }
 catch (Exception ex)
 {
 // This catches failures in Main's own lookup; exceptions thrown while launching are handled
 // inside the launch methods and do not reach here.
 Console.ForegroundColor = ConsoleColor.Red;
 Console.WriteLine($"❌ Unexpected error: {ex.Message}");
 Console.ResetColor();
 Console.WriteLine();
 Console.Write("Press any key to exit...");
 Console.ReadKey();
 }
 }
 
 /// <summary>
 /// Starts the batch file through the shell in its own normal window, then reports success based on
 /// a timed check rather than on the batch file's outcome.
 /// </summary>
 private static void LaunchBatFile(string batPath, string workingDirectory)
 {
 Console.WriteLine();
 Console.ForegroundColor = ConsoleColor.Green;
 Console.WriteLine("🚀 Starting Ukrainian Document Processor...");
 Console.ResetColor();
 Console.WriteLine($"   Launcher: {Path.GetFileName(batPath)}");
 Console.WriteLine($"   Directory: {workingDirectory}");
 Console.WriteLine();
 
 try
 {
 // Start the batch file
 ProcessStartInfo startInfo = new ProcessStartInfo
 {
 FileName = batPath,
 WorkingDirectory = workingDirectory,
 UseShellExecute = true,
 WindowStyle = ProcessWindowStyle.Normal
 };
 
 // With shell execute, Process.Start can return null when no new process is created, which leads
 // to the failure message below.
 Process process = Process.Start(startInfo);
 
 if (process != null)
 {
 Console.WriteLine("✅ Application launcher started successfully!");
 Console.WriteLine();
 Console.WriteLine("⏳ Waiting for application to initialize...");
 
 // Give the application time to start
 Thread.Sleep(3000);
 
 // Check whether electron processes are running (indicating a successful launch)
 Process[] electronProcesses = Process.GetProcessesByName("electron");
 // Any process named electron on the machine counts here, including ones this launcher did not
 // start. An application that needs more than the 3000 ms wait falls to the warning branch.
 if (electronProcesses.Length > 0)
 {
 Console.ForegroundColor = ConsoleColor.Green;
 Console.WriteLine("✅ Ukrainian Document Processor is now running!");
 Console.ResetColor();
 Console.WriteLine("   📱 The main application window should be visible.");
 Console.WriteLine("   🔧 You can close this launcher window.");
 Console.WriteLine();
 Console.WriteLine("   ℹ\uFE0F  The application will continue running independently.");
 }
 else
 {
 Console.ForegroundColor = ConsoleColor.Yellow;
 Console.WriteLine("⚠\uFE0F Application may still be starting...");
 Console.ResetColor();
 Console.WriteLine("   Please check if the main window appeared.");
 }
 
 Console.WriteLine();
 Console.Write("Press any key to close this launcher... ");
 // The launcher does not wait for the batch process itself; only a keypress ends it.
 Console.ReadKey();
 }
 else
 {
 Console.ForegroundColor = ConsoleColor.Red;
 Console.WriteLine("❌ Failed to start the application process.");
 Console.ResetColor();
 }
 }
 catch (Exception ex)
 {
 Console.ForegroundColor = ConsoleColor.Red;
 Console.WriteLine($"❌ Launch error: {ex.Message}");
 Console.ResetColor();
 Console.WriteLine();
 Console.WriteLine("Possible solutions:");
 Console.WriteLine("  • Run this launcher as Administrator");
 Console.WriteLine("  • Check that all application files are present");
 Console.WriteLine("  • Ensure Node.js is installed (if required)");
 Console.WriteLine();
 Console.Write("Press any key to exit...");
 Console.ReadKey();
 }
 }
 
 /// <summary>
 /// Runs npm start through cmd.exe /c, so the command shell resolves npm from PATH and exits when
 /// npm start returns.
 /// </summary>
 private static void LaunchWithNpm(string appDirectory)
 {
 Console.WriteLine();
 Console.ForegroundColor = ConsoleColor.Green;
 Console.WriteLine("🚀 Starting Node.js application...");
 Console.ResetColor();
 Console.WriteLine($"   Directory: {appDirectory}");
 Console.WriteLine("   Command: npm start");
 Console.WriteLine();
 
 try
 {
 ProcessStartInfo startInfo = new ProcessStartInfo
 {
 FileName = "cmd.exe",
 Arguments = "/c npm start",
 WorkingDirectory = appDirectory,
 UseShellExecute = true,
 WindowStyle = ProcessWindowStyle.Normal
 };
 
 Process process = Process.Start(startInfo);
 
 if (process != null)
 {
 Console.WriteLine("✅ Node.js application started!");
 Console.WriteLine("   You can close this launcher window now.");
 Console.WriteLine();
 Console.WriteLine("Waiting for application to finish...");
 
 // Unlike the batch route, this blocks until cmd.exe exits, so the launcher stays open for the
 // application's whole run. If Process.Start returned null, the method prints nothing and returns.
 process.WaitForExit();
 
 Console.ForegroundColor = ConsoleColor.Green;
 Console.WriteLine("✅ Application finished.");
 Console.ResetColor();
 }
 }
 catch (Exception ex)
 {
 // An npm that is missing from PATH is reported inside cmd's own window, not here, because cmd.exe
 // itself still starts.
 Console.ForegroundColor = ConsoleColor.Red;
 Console.WriteLine($"❌ npm launch error: {ex.Message}");
 Console.ResetColor();
 Console.WriteLine();
 Console.WriteLine("Please ensure:");
 Console.WriteLine("  • Node.js is installed");
 Console.WriteLine("  • npm is available in PATH");
 Console.WriteLine("  • Dependencies are installed (npm install)");
 Console.WriteLine();
 Console.Write("Press any key to exit...");
 Console.ReadKey();
 }
 }
 }
}
