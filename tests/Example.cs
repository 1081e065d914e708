// Runs the example (the start) as a child process fed a command script, with its own PlayerPrefs
// and relay registry files, and reads what it prints.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

static class Example
{
    /// <summary>Alice hosts a game.</summary>
    public const string Host = "frames 1\ntype NameField Alice\nclick HostButton\nframes 1\n";
    /// <summary>Alice hosts and starts the match; her guns are ready (equip time 30 ticks).</summary>
    public const string Playing = Host + "press O\nframes 31\n";

    static readonly string Dll = Locate();

    static string Locate()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/', '\\'));
        string configuration = dir.Parent.Name;
        return Path.Combine(dir.Parent.Parent.Parent.Parent.FullName, "example", "bin", configuration, dir.Name, "Example.dll");
    }

    public static string Temp() => Path.Combine(Path.GetTempPath(), "fps-test-" + Guid.NewGuid().ToString("N"));

    public static string Run(string script, string scene = "game", string prefs = null, string relay = null)
    {
        var start = new ProcessStartInfo("dotnet", "\"" + Dll + "\" " + scene)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        string ownPrefs = prefs == null ? Temp() : null, ownRelay = relay == null ? Temp() : null;
        start.Environment["PLAYERPREFS_FILE"] = prefs ?? ownPrefs;
        start.Environment["RELAY_REGISTRY_FILE"] = relay ?? ownRelay;
        using Process process = Process.Start(start);
        process.StandardInput.Write(script);
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        foreach (string file in new[] { ownPrefs, ownRelay }) if (file != null) File.Delete(file);
        return output.Replace("\r", "");
    }

    /// <summary>The values of an inspected field, in the order printed.</summary>
    public static string[] Field(string output, string name) =>
        Regex.Matches(output, "^    " + Regex.Escape(name) + " = (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

    public static float[] Floats(string output, string name) => Field(output, name).Select(Number).ToArray();

    public static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>The lines that start with a prefix, without it.</summary>
    public static string[] Lines(string output, string prefix) =>
        output.Split('\n').Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length)).ToArray();

    /// <summary>The inspect blocks of objects of that name, one string each.</summary>
    public static string[] Blocks(string output, string name) =>
        Regex.Matches(output, "^" + Regex.Escape(name) + @" \(\w+\) position .*\n(  .*\n)*", RegexOptions.Multiline).Select(m => m.Value).ToArray();

    /// <summary>The world positions printed by inspect for objects of that name.</summary>
    public static float[][] Positions(string output, string name) =>
        Regex.Matches(output, "^" + Regex.Escape(name) + @" \(\w+\) position \(([^)]*)\)", RegexOptions.Multiline)
            .Select(m => m.Groups[1].Value.Split(", ").Select(Number).ToArray()).ToArray();
}
