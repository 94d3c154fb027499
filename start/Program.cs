using System;
using System.IO;

/// <summary>
/// Plays the game from typed commands: one a line from standard input, or from the file given.
/// Options set what Unity's inspector would: --test-mode, --left PREFAB, --right PREFAB.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var options = new Options();
        string file = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--test-mode": options.TestMode = true; break;
                case "--left": options.Left = args[++i]; break;
                case "--right": options.Right = args[++i]; break;
                default: file = args[i]; break;
            }
        }

        var commands = new Commands(options);
        var input = file == null ? Console.In : new StreamReader(file);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (file != null)
            {
                Console.WriteLine("> " + line);
            }
            if (!commands.Run(line))
            {
                break;
            }
        }
    }
}

public class Options
{
    public bool TestMode;
    public string Left;
    public string Right;
}
