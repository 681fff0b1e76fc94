// The start: does the host program's part for the plug-ins and reads commands from standard input
// (see the README).
using Example;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Example CONTENT_DIR");
    return 2;
}

var host = PluginHost.Start(args[0]);
string line;
while ((line = Console.ReadLine()) != null)
    host.Execute(line, Console.Out);
return 0;
