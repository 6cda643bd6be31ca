// The host's part: `dotnet run --project examples/Play` loads the Game scene, `-- editor` the Editor
// scene; then one typed command a line, each answered with the screen.
using System;
using System.Linq;

public static class Program
{
    public static void Main(string[] args)
    {
        var host = new Host(args.Contains("editor"));
        Console.Write(host.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "") continue;
            Console.WriteLine("> " + line);
            Console.Write(host.Run(line));
        }
    }
}
