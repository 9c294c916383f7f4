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
            // arguments. An empty first line keeps the defaults.
            if(File.Exists(Application.StartupPath + "/properties.yg"))
                try{
                    FileStream xml = File.OpenRead(Application.StartupPath + "/properties.yg");
                    StreamReader reader = new StreamReader(xml);
                    String line = reader.ReadLine();
                    if(!String.IsNullOrEmpty(line)) {
                        bin = line;
                        args2 = reader.ReadLine();
                    }
                    reader.Close();
                    xml.Close();
                } catch(Exception) {
                    Application.Exit();
                    return;
                }

            Process.Start(bin, args2);
            Application.Exit();
        }
    }
}
