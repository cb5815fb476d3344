using System;
using System.Diagnostics;
using System.IO;

// Runs the built player (build/DesktopShelf.exe) as a user starts it, in a copy of the build folder,
// feeding it commands on standard input; returns what it printed.
public sealed class PlayerProcess
{
    public readonly string Dir;

    public PlayerProcess()
    {
        string build = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(build, "build", "DesktopShelf.exe")))
            build = Path.GetDirectoryName(build.TrimEnd('/'));
        Dir = Path.Combine(Path.GetTempPath(), "shelf-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        Process.Start("cp", $"-a \"{Path.Combine(build, "build")}/.\" \"{Dir}\"").WaitForExit();
    }

    public string Path_(string relative) => Path.Combine(Dir, relative);

    // A PNG in Icons/ (the blank placeholder image under another name): one icon preset.
    public void AddIcon(string name)
    {
        Directory.CreateDirectory(Path_("Icons"));
        File.Copy(Path_("DesktopShelf_Data/Resources/icon_error.png"), Path_("Icons/" + name + ".png"));
    }

    // A program on the player's PATH that appends its arguments to launched.txt (e.g. xdg-open).
    public void FakeProgram(string name)
    {
        Directory.CreateDirectory(Path_("bin"));
        File.WriteAllText(Path_("bin/" + name), $"#!/bin/sh\necho \"{name} $*\" >> \"{Path_("launched.txt")}\"\n");
        Process.Start("chmod", $"+x \"{Path_("bin/" + name)}\"").WaitForExit();
    }

    public string Launched() => File.Exists(Path_("launched.txt")) ? File.ReadAllText(Path_("launched.txt")) : "";

    public string Run(string commands, int timeoutSeconds = 90)
    {
        var info = new ProcessStartInfo("mono", "DesktopShelf.exe")
        {
            WorkingDirectory = Dir,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.EnvironmentVariables["LD_LIBRARY_PATH"] = Dir;
        info.EnvironmentVariables["HOME"] = Dir; // Mono keeps HKEY_CURRENT_USER under $HOME/.mono/registry
        info.EnvironmentVariables["PATH"] = Path.Combine(Dir, "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
        using (var p = Process.Start(info))
        {
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEndAsync();
            p.StandardInput.Write(commands.Replace("\r", "") + "\n");
            p.StandardInput.Close();
            if (!p.WaitForExit(timeoutSeconds * 1000)) { p.Kill(); throw new TimeoutException(output.Result); }
            return output.Result + err.Result;
        }
    }
}
