// Starts the game as the engine would: builds the Battle scene and plays it from commands typed
// on standard input, one a line, until the input ends. Options: --language Korean|Chinese (the
// device language; any other than Korean gets the Chinese labels), --prefs FILE (the saved data).
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var language = SystemLanguage.Korean;
        string prefs = "playerprefs.txt";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--language") { language = args[i + 1] == "Korean" ? SystemLanguage.Korean : SystemLanguage.Chinese; }
            else if (args[i] == "--prefs") { prefs = args[i + 1]; }
            else { System.Console.Error.WriteLine("usage: --language Korean|Chinese --prefs FILE"); return 2; }
        }
        Host.Boot(language, Path.GetFullPath(prefs));
        string line;
        while ((line = System.Console.ReadLine()) != null) { Host.Execute(line, System.Console.Out); }
        PlayerPrefs.Save();
        return 0;
    }
}
