// Stand-in for the game's launcher, Binaries\MassEffect2.exe: the game is a host program and is not
// part of this project. Building src/ModManager.csproj compiles this file into
// stubs/game/Binaries/MassEffect2.exe. Started, it prints one line and adds it to started.log beside it.
using System;
using System.IO;

class MassEffect2
{
    static void Main()
    {
        string line = "Stand-in game started.";
        Console.WriteLine(line);
        // Started by a path with backslashes under Mono, its own location still holds them.
        string folder = Path.GetDirectoryName(typeof(MassEffect2).Assembly.Location.Replace('\\', '/'));
        File.AppendAllText(Path.Combine(folder, "started.log"), line + Environment.NewLine);
    }
}
