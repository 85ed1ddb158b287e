using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;

namespace WritingHelper.Tests
{
    /// <summary>
    /// Under Mono, which has no WPF, hands the runtime the framework's WPF metadata when it asks for a WPF
    /// assembly, so that a program type whose fields name a WPF type (Globals.MainWindow) can load. Only
    /// the metadata is there: a test that runs WPF code still fails.
    /// </summary>
    public class WpfMetadata
    {
        private static readonly string[] names = { "PresentationFramework", "PresentationCore", "WindowsBase", "System.Xaml" };

        public WpfMetadata()
        {
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WpfMetadata", name + ".dll");
            if (!names.Contains(name) || !File.Exists(path))
            {
                return null;
            }
            // The runtime refuses to run a reference assembly, so the mark is taken off a copy in memory.
            using (AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(path))
            using (MemoryStream copy = new MemoryStream())
            {
                var mark = assembly.CustomAttributes.FirstOrDefault(a => a.AttributeType.Name == "ReferenceAssemblyAttribute");
                assembly.CustomAttributes.Remove(mark);
                assembly.Write(copy);
                return Assembly.Load(copy.ToArray());
            }
        }
    }
}
