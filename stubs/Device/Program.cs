// The stand-in phone's console: dotnet run --project stubs/Device -- [DIR] [Url=...]
using System;
using System.Linq;
using System.Reflection;

var dir = args.FirstOrDefault(a => !a.Contains('=')) ?? "device-data";
var device = new Android.Device(dir, Assembly.Load("PauseIt"));
Console.Write(device.Boot(args.Where(a => a.Contains('=')).ToArray()));
string line;
while (!device.Ended && (line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    Console.Write(device.Run(line));
}
