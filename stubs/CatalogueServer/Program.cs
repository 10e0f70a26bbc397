// Stand-in for the catalogue server and relay service, which cannot be had here.
using System.Runtime.InteropServices;
using CatalogueServer;

var port = args.Length > 0 ? int.Parse(args[0]) : 5580;
var dataFolder = args.Length > 1 ? args[1] : CatalogueHost.DefaultDataFolder;

using var host = new CatalogueHost($"http://127.0.0.1:{port}/", dataFolder);
host.Start();
Console.WriteLine($"Catalogue stand-in on {host.Prefix} serving {string.Join(", ", host.SystemCodes())} from {dataFolder}");
Console.WriteLine("Stops on Ctrl+C, SIGTERM or end of piped standard input.");

var stop = new ManualResetEventSlim();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
// Standard input is watched only when it is redirected and not /dev/null, which is what a
// background job of a script gets.
if (Console.IsInputRedirected && new FileInfo("/proc/self/fd/0").LinkTarget != "/dev/null")
{
    new Thread(() =>
    {
        while (Console.In.ReadLine() != null) { }
        stop.Set();
    }) { IsBackground = true }.Start();
}
stop.Wait();
Console.WriteLine("Stopping");
