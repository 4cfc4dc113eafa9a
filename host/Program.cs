// The host example of the stand-in, not the real host: it does the host's part and no more. It
// opens a new design file, loads BraviLia.dll and runs each command-line argument as a key-in,
// printing the messages and prompts that follow and any failure.
//   HostExample [--addin PATH] "key-in" ...
// Without --addin the add-in is the BraviLia.dll built beside the exe.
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

        /// <summary>The add-in built beside the exe.</summary>
        static string FindAddIn()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BraviLia.dll");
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
