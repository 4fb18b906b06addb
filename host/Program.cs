// The program's start: loads a scene of the build list, then reads typed commands, one a line,
// from a script or standard input and prints what each shows. Debug logs go to standard error.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = null, script = null;
            int seed = 0;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": Application.persistentDataPath = args[++i]; break;
                    case "--seed": seed = int.Parse(args[++i]); break;
                    case "--script": script = args[++i]; break;
                    default: scene = args[i]; break;
                }
            }
            var shell = Shell.Start(scene, seed);
            var input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while (!shell.Quit && (line = input.ReadLine()) != null)
            {
                Console.Write(shell.Run(line));
                Console.Out.Flush();
            }
            return 0;
        }
    }
}
