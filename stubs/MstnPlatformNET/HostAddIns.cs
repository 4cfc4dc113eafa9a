// Stand-in for the CAD host (not the real host), written from the add-in's calls: the host side that
// loads an add-in dll, runs its key-ins through the key-in table the add-in embeds, and records what
// the .NET view draws in dynamics.
//
// Key-in table: an embedded resource of the add-in whose name ends with "KeyinTree.xml":
//   <KeyinTree>
//     <Keyin text="BRAVILIA LOAD" method="BraviLia.Keyin.CmdLoadMain" />
//   </KeyinTree>
// A key-in runs the public static method(string unparsed) of the longest text it starts with
// (case-insensitive), given the rest of the key-in, trimmed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Bentley.MstnPlatformNET;

namespace Bentley.StandIn
{
    public static partial class Host
    {
        /// <summary>Ids of the elements drawn by RedrawElems.DoRedraw (dynamics), in order.</summary>
        public static readonly List<long> DynamicsDrawn = new List<long>();

        /// <summary>The add-ins loaded by LoadAddIn, in order.</summary>
        public static readonly List<AddIn> LoadedAddIns = new List<AddIn>();

        /// <summary>Loads the dll, constructs its [AddIn] class with IntPtr.Zero and calls its Run.</summary>
        public static AddIn LoadAddIn(string dllPath)
        {
            Assembly assembly = Assembly.LoadFrom(dllPath);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that cannot load here (WPF on Mono) are left out.
                types = ex.Types.Where(t => t != null).ToArray();
            }
            Type addInType = types.FirstOrDefault(t => IsAddInClass(t));
            if (addInType == null)
                throw new ArgumentException("No [AddIn] class in " + dllPath);
            var addIn = (AddIn)Activator.CreateInstance(addInType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { IntPtr.Zero }, null);
            LoadedAddIns.Add(addIn);
            addIn.RunFromHost(new string[0]);
            return addIn;
        }

        /// <summary>Reads the attribute from the metadata only: on Mono, setting up a type that
        /// cannot load (WPF) would also fail the add-in class that names it in a field.</summary>
        static bool IsAddInClass(Type t)
        {
            return t.CustomAttributes.Any(a => a.AttributeType == typeof(AddInAttribute)) && t.IsSubclassOf(typeof(AddIn));
        }

        /// <summary>Runs a key-in of a loaded add-in; an unknown key-in throws ArgumentException, and
        /// what the key-in's method throws comes through.</summary>
        public static void RunKeyin(string keyin)
        {
            string bestText = null;
            string bestMethod = null;
            Assembly bestAssembly = null;
            foreach (AddIn addIn in LoadedAddIns)
            {
                Assembly assembly = addIn.GetType().Assembly;
                foreach (string resource in assembly.GetManifestResourceNames().Where(n => n.EndsWith("KeyinTree.xml", StringComparison.OrdinalIgnoreCase)))
                {
                    XDocument table;
                    using (var stream = assembly.GetManifestResourceStream(resource))
                        table = XDocument.Load(stream);
                    foreach (XElement entry in table.Descendants("Keyin"))
                    {
                        string text = (string)entry.Attribute("text");
                        if (string.IsNullOrEmpty(text) || !keyin.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (bestText == null || text.Length > bestText.Length)
                        {
                            bestText = text;
                            bestMethod = (string)entry.Attribute("method");
                            bestAssembly = assembly;
                        }
                    }
                }
            }
            if (bestText == null)
                throw new ArgumentException("Unknown key-in: " + keyin);

            int dot = bestMethod.LastIndexOf('.');
            Type type = bestAssembly.GetType(bestMethod.Substring(0, dot), true);
            MethodInfo method = type.GetMethod(bestMethod.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (method == null)
                throw new ArgumentException("No key-in method " + bestMethod);
            try
            {
                method.Invoke(null, new object[] { keyin.Substring(bestText.Length).Trim() });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
