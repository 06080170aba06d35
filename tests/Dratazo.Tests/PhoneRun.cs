using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Dratazo.Tests
{
    /// <summary>Starts the app on its own copy of the phone (a fresh load of every assembly, so no state is
    /// shared with another test) and types commands into the launcher.</summary>
    sealed class PhoneRun : IDisposable
    {
        readonly dynamic phone;
        readonly StringWriter output = new StringWriter();

        public PhoneRun(string dataDir, int backgroundUpdateTime = 30000)
        {
            var context = new Isolated();
            var launcher = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            context.LoadFromAssemblyName(new AssemblyName("DratazoDroid"))
                .GetType("Dratazo.Droid.BackgroundBLEUpdateService").GetField("BackgroundUpdateTime").SetValue(null, backgroundUpdateTime);
            phone = Activator.CreateInstance(launcher.GetType("Phone"), output, dataDir);
            phone.Launch();
        }

        public static string NewDataDir() => Directory.CreateTempSubdirectory("dratazo-test").FullName;

        /// <summary>Types the commands; returns what the phone printed meanwhile.</summary>
        public string Do(params string[] commands)
        {
            int start = output.ToString().Length;
            foreach (string command in commands) phone.Do(command);
            return output.ToString().Substring(start);
        }

        public void Dispose() { phone.Do("quit"); }

        sealed class Isolated : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
