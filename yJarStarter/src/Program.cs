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

            String executable = "javaw.exe";
            String arguments = "-jar MilaKartenleser.jar";

            // Defaults run the bundled jar with javaw.exe, which shows no console. A properties.yg
            // next to the launcher replaces both: first line is the executable, second line the
            // arguments. An empty first line keeps the defaults.
            if(File.Exists(Application.StartupPath + "/properties.yg"))
                try{
                    FileStream propertiesFile = File.OpenRead(Application.StartupPath + "/properties.yg");
                    StreamReader reader = new StreamReader(propertiesFile);
                    String line = reader.ReadLine();
                    if(!String.IsNullOrEmpty(line)) {
                        executable = line;
                        arguments = reader.ReadLine();
                    }
                    reader.Close();
                    propertiesFile.Close();
                } catch(Exception) {
                    Application.Exit();
                    return;
                }

            Process.Start(executable, arguments);
            Application.Exit();
        }
    }
}
