/*
 * Checks on Linux, under mono and a virtual X display, which program the built yJarStarter
 * launcher starts. Each test writes a properties.yg beside the launcher and puts a fake javaw.exe
 * first on PATH. Whatever gets started writes into a temporary file, and the test compares that
 * file's trimmed text. Launch deletes the properties file and the temporary folder in a finally
 * block, so this happens even when an assertion fails.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using Xunit;

namespace Tests
{
    [SupportedOSPlatform("linux")]
    public class LauncherTests
    {
        /// <summary>
        /// Runs the launcher with the given properties.yg beside it and a javaw.exe on the PATH
        /// that writes its arguments to a file; {0} in the properties is that file. Returns what
        /// the started program wrote there.
        /// </summary>
        static string Launch(string properties)
        {
            string launcher = Built.File("yJarStarter", "net48", "yJarStarter.exe");
            string propertiesFile = Path.Combine(Path.GetDirectoryName(launcher), "properties.yg");
            string bin = Directory.CreateTempSubdirectory().FullName;
            string started = Path.Combine(bin, "started");
            string javaw = Path.Combine(bin, "javaw.exe");
            // The fake javaw is a shell script that prints "javaw" followed by its arguments. With
            // no user execute bit set on the next line, starting it would fail.
            File.WriteAllText(javaw, "#!/bin/sh\necho javaw \"$@\" > " + started + "\n");
            File.SetUnixFileMode(javaw, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            File.WriteAllText(propertiesFile, string.Format(properties, started));
            try
            {
                // The -a option makes xvfb-run pick a free display number, so two runs do not
                // clash over one display.
                ProcessStartInfo info = new ProcessStartInfo("xvfb-run", "-a mono \"" + launcher + "\"");
                info.Environment["PATH"] = bin + ":" + info.Environment["PATH"];
                using Process process = Process.Start(info);
                Assert.True(process.WaitForExit(60000));
                // Polls for up to 100 × 100 ms = 10 s until the file exists and is not empty. This
                // lets the test see output that the started program writes after the launcher has
                // already exited.
                for (int wait = 0; wait < 100 && !(File.Exists(started) && new FileInfo(started).Length > 0); wait++)
                {
                    Thread.Sleep(100);
                }
                return File.ReadAllText(started).Trim();
            }
            finally
            {
                File.Delete(propertiesFile);
                Directory.Delete(bin, true);
            }
        }

        [Fact]
        public void StartsTheProgramThatPropertiesNames()
        {
            // The first properties line names the program and the second its arguments. After
            // string.Format, {0} becomes the path of the file that is read back.
            Assert.Equal("started", Launch("/bin/sh\n-c \"echo started > {0}\"\n"));
        }

        [Fact]
        public void StartsTheJarWithJavawWhenPropertiesIsEmpty()
        {
            Assert.Equal("javaw -jar MilaKartenleser.jar", Launch(""));
        }
    }
}
