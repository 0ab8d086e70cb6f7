// The start: `--nebula` says the multiplayer API is installed; then one command a line.
var host = new Host(args.Contains("--nebula"));
string line;
while ((line = Console.ReadLine()) != null)
    host.Run(line);
