using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    public class LauncherTests
    {
        [Fact]
        public void StartsTheProgramThatPropertiesNames()
        {
            string launcher = Built.File("001_yJarStarter", "net48", "yJarStarter.exe");
            string properties = Path.Combine(Path.GetDirectoryName(launcher), "properties.yg");
            string started = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(properties, "/bin/sh\n-c \"echo started > " + started + "\"\n");
            try
            {
                using Process process = Process.Start("xvfb-run", "-a mono \"" + launcher + "\"");
                Assert.True(process.WaitForExit(60000));
                for (int wait = 0; wait < 100 && !File.Exists(started); wait++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(File.Exists(started));
            }
            finally
            {
                File.Delete(properties);
                File.Delete(started);
            }
        }
    }
}
