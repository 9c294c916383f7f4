using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Finds the repository and what the solution built, in the configuration that these tests
    /// were built in.
    /// </summary>
    static class Built
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!System.IO.File.Exists(Path.Combine(directory.FullName, "Program.slnx")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }

        public static string File(string project, string framework, string file)
        {
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            return Path.Combine(Root, project, "bin", configuration, framework, file);
        }
    }
}
