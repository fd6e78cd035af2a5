// Host example entry: `dotnet run --project example -- desk|garage [--windows|--android]`, then one
// command a line on standard input (see README). End of input quits as `quit` does.
using System;
using UnityEngine;

var mode = args.Length > 0 ? args[0] : "desk";
var host = new Host(mode, Array.IndexOf(args, "--windows") >= 0 ? RuntimePlatform.WindowsPlayer
    : Array.IndexOf(args, "--android") >= 0 ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer);
string line;
bool running = true;
while (running && (line = Console.ReadLine()) != null)
{
    try { running = host.Run(line, Console.WriteLine); }
    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("? " + line); }
}
if (running) host.Quit();
