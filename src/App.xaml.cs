/*
 * Lets the application load dependency assemblies that are embedded as manifest resources. The
 * constructor registers an AssemblyResolve handler, so whenever the runtime cannot find an
 * assembly, it searches this executable's resources for one whose name ends with the requested
 * simple name plus ".dll" and loads that resource's bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace SampleApp
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((s, args) =>
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                List<string> resources = new List<string>(myAssembly.GetManifestResourceNames());

                string assemblyName = new AssemblyName(args.Name).Name;
                string fileName = string.Format("{0}.dll", assemblyName);

                // Matching is a suffix test, so a request for "Foo" takes the first resource
                // ending in "Foo.dll", which could also be "X.MyFoo.dll".
                string rsName = resources.Where(ern => ern.EndsWith(fileName)).FirstOrDefault();
                Assembly asm = null;
                if (!string.IsNullOrWhiteSpace(rsName))
                {
                    using (Stream stream = myAssembly.GetManifestResourceStream(rsName))
                    {
                        byte[] assembly = new byte[stream.Length];
                        stream.Read(assembly, 0, assembly.Length);
                        Assembly asmTemp = Assembly.Load(assembly);
                        string nsName = asmTemp.GetTypes().Where(t => t.Name == assemblyName).Select(t => t.Namespace).FirstOrDefault();
                        asm = Assembly.Load(assembly);
                    }
                }

                // A null result, when no resource matches, lets the runtime report its usual load
                // failure.
                return asm;
            });
        }
    }
}
