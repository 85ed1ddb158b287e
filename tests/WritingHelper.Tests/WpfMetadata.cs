using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;

namespace WritingHelper.Tests
{
    /// <summary>
    /// Under Mono, which has no WPF, loads the framework's WPF metadata (copied beside the tests by the
    /// project file) so that a program type whose fields name a WPF type, such as Globals.MainWindow, can
    /// load. Only the metadata is there: a test that runs WPF code still fails.
    /// </summary>
    public class WpfMetadata
    {
        private static readonly Dictionary<string, Assembly> loaded = new Dictionary<string, Assembly>();

        public WpfMetadata()
        {
            lock (loaded)
            {
                if (loaded.Count > 0)
                {
                    return;
                }
                // Mono's own partial WindowsBase lacks types that the rest of WPF names, so all four are
                // loaded from here before anything asks for them.
                foreach (string name in new[] { "WindowsBase", "System.Xaml", "PresentationCore", "PresentationFramework" })
                {
                    loaded[name] = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WpfMetadata", name + ".dll"));
                }
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    loaded.TryGetValue(new AssemblyName(args.Name).Name, out Assembly assembly);
                    return assembly;
                };
            }
        }

        private static Assembly Load(string path)
        {
            // The runtime refuses to run a reference assembly, so the mark is taken off a copy in memory.
            using (AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(path))
            using (MemoryStream copy = new MemoryStream())
            {
                assembly.CustomAttributes.Remove(assembly.CustomAttributes.First(a => a.AttributeType.Name == "ReferenceAssemblyAttribute"));
                assembly.Write(copy);
                return Assembly.Load(copy.ToArray());
            }
        }
    }
}
