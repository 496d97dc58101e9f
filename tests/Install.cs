using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Piles.Tests
{
    /// <summary>
    /// Runs the built programs in bin/ as a user does, each test with its own empty AppData
    /// (XDG_CONFIG_HOME) and its own Mono registry holding HKCR\Directory, as Windows always has.
    /// </summary>
    public abstract class Install : IDisposable
    {
        /// <summary>The files an install puts into Program Instances.</summary>
        protected static readonly string[] MainFiles =
        {
            "CreateNewPile.exe", "Piles.exe", "DeletePile.exe", "ShellExtension.exe", "UpdatePiles.exe", "SelectPileDirectory.exe",
            "Interop.IWshRuntimeLibrary.dll", "Microsoft.WindowsAPICodePack.dll", "Microsoft.WindowsAPICodePack.Shell.dll",
        };

        protected static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "piles-" + Guid.NewGuid().ToString("N"));

        protected Install()
        {
            Directory.CreateDirectory(Path.Combine(Registry, "ClassesRoot", "directory"));
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        protected string AppData => Path.Combine(Root, "config");
        protected string Registry => Path.Combine(Root, "registry");
        protected string Instances => Path.Combine(AppData, "Zallenor Studios", "Piles", "Program Instances");
        protected string Shortcuts => Path.Combine(AppData, "Zallenor Studios", "Piles", "Shortcuts");

        /// <summary>A folder for a pile, made under this test's own root.</summary>
        protected string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }

        protected string Run(string program, params string[] args)
        {
            return RunIn(Bin, program, args);
        }

        /// <summary>Starts program (a name in dir, or a full path) with dir as its working folder and returns all that it and what it starts print.</summary>
        protected string RunIn(string dir, string program, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(dir, program), string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = AppData;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            using (Process process = Process.Start(start))
            {
                var errors = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + errors.Result;
            }
        }

        /// <summary>A shell link's bytes read as UTF-16, where its strings stand.</summary>
        protected static string LinkText(string path)
        {
            return Encoding.Unicode.GetString(File.ReadAllBytes(path));
        }

        /// <summary>A string as the link's StringData holds it: its length, then its characters.</summary>
        protected static string Counted(string value)
        {
            return (char)value.Length + value;
        }
    }
}
