using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace yJarStarter {
    static class Program {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(String[] args) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            String bin = "javaw.exe";
            String args2 = "-jar MilaKartenleser.jar";

            // Defaults run the bundled jar with javaw.exe, which shows no console. A properties.yg
            // next to the launcher replaces both: first line is the executable, second line the
            // arguments.
            if(File.Exists(Application.StartupPath + "/properties.yg"))
                try{
                    FileStream xml = File.OpenRead(Application.StartupPath + "/properties.yg");
                    StreamReader reader = new StreamReader(xml);
                    bin = reader.ReadLine();
                    args2 = reader.ReadLine();
                    reader.Close();
                    xml.Close();
                } catch(Exception) {
                    // Application.Exit does not leave Main here, so Process.Start still runs with
                    // whatever values were read before the failure.
                    Application.Exit();
                }

            Process.Start(bin, args2);
            Application.Exit();
        }
    }
}
