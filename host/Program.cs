// The host example of the stand-in, not the real host: it does the host's part and no more. It
// opens a new design file, loads BraviLia.dll and runs each command-line argument as a key-in,
// printing the messages and prompts that follow and any failure.
//   HostExample [--addin PATH] "key-in" ...
// Without --addin the add-in is src/bin/Debug/net48/BraviLia.dll of the repository the exe is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Bentley.StandIn;

namespace HostExample
{
    static class Program
    {
        static int messagesShown;
        static int promptsShown;

        static int Main(string[] args)
        {
            string dllPath = null;
            var keyins = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--addin" && i + 1 < args.Length)
                {
                    dllPath = args[++i];
                }
                else
                {
                    keyins.Add(args[i]);
                }
            }
            if (dllPath == null)
            {
                dllPath = FindAddIn();
            }

            Host.NewDesignFile();
            Console.WriteLine("load: " + dllPath);
            try
            {
                Host.LoadAddIn(dllPath);
            }
            catch (Exception ex)
            {
                PrintFailure(ex);
                return 1;
            }
            PrintNewLines();

            foreach (var keyin in keyins)
            {
                Console.WriteLine("keyin: " + keyin);
                try
                {
                    Host.RunKeyin(keyin);
                }
                catch (Exception ex)
                {
                    PrintFailure(ex);
                }
                PrintNewLines();
            }
            return 0;
        }

        /// <summary>The add-in built in the repository: src/bin/Debug/net48/BraviLia.dll in the
        /// nearest folder above the exe that has it (else above the working folder, for an exe
        /// built outside the repository).</summary>
        static string FindAddIn()
        {
            var relative = Path.Combine("src", "bin", "Debug", "net48", "BraviLia.dll");
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Environment.CurrentDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var path = Path.Combine(dir.FullName, relative);
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return relative;
        }

        static void PrintNewLines()
        {
            for (; messagesShown < Host.Messages.Count; messagesShown++)
            {
                Console.WriteLine("  message: " + Host.Messages[messagesShown]);
            }
            for (; promptsShown < Host.Prompts.Count; promptsShown++)
            {
                Console.WriteLine("  prompt: " + Host.Prompts[promptsShown]);
            }
        }

        static void PrintFailure(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            Console.WriteLine("failed: " + ex.GetType().FullName + ": " + ex.Message);
        }
    }
}
