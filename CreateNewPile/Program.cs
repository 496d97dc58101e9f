/*
 * Creates a pile for a folder. It copies the companion programs and libraries from this
 * executable's own folder into a per-user application-data folder, and saves a renamed copy of
 * Piles.exe plus a text file holding the folder path, both named after the pile. A .lnk shortcut
 * to that copy is then written into a Shortcuts folder. The number of arguments selects the mode,
 * and the static Recursive flag must be set before the shortcut is built, because the shortcut
 * methods read it. On success the Shortcuts folder is opened and SelectPileDirectory.exe is
 * started with "PileCreated"; the one-argument "base" mode only installs the companion files.
 */
using System;
using IWshRuntimeLibrary;
using System.IO;

namespace CreateNewPile
{
    class Program
    {
        /// <summary>
        /// Set to true only when the first of three or four arguments is "-r". It stays false
        /// otherwise, and AddShortcutToTakbarPin reads it to add "-r" to the shortcut's arguments.
        /// </summary>
        static bool Recursive;
        static void Main(string[] args)
        {
            // Two arguments are the pile name and the folder path. For example, "Docs C:\Docs"
            // yields Piles-Docs.exe, Piles-Docs.txt containing C:\Docs, and Docs.lnk.
            if (args.Length == 2)
            {
                Console.WriteLine("CreateNewPile.exe - part of Piles application");
                Console.WriteLine("Used to create new piles");
                Console.WriteLine("(c) 2010 by Zallenor Studios");
                Console.WriteLine("");

                Console.WriteLine("Creating Pile...");

                // The folders must exist first, because File.Copy, StreamWriter and the shortcut's
                // Save do not create missing folders.
                CheckIfDirecotriesExist();

                // CreateNewProgramInstance is evaluated as an argument, so the copies and the path
                // file exist before the shortcut pointing at them is saved.
                AddShortcutToTakbarPin(args[0], CreateNewProgramInstance(args[0], args[1]));

                Console.WriteLine("Pile created.");

                // The selection tool is located next to this running executable, as are the
                // companion files.
                string myPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                System.Diagnostics.Process.Start(myPath + "\\SelectPileDirectory.exe", "PileCreated");
            }
            else if (args.Length == 3)
            {
                Console.WriteLine("CreateNewPile.exe - part of Piles application");
                Console.WriteLine("Used to create new piles");
                Console.WriteLine("(c) 2010 by Zallenor Studios");
                Console.WriteLine("");

                Console.WriteLine("Creating Pile...");

                CheckIfDirecotriesExist();

                // With three arguments, a literal "-r" in the first place is taken as the flag and
                // the rest as name and path; otherwise the third argument is an icon path for the
                // overload that takes one.
                if (args[0] == "-r")
                {
                    // This must be assigned before AddShortcutToTakbarPin runs, since the shortcut
                    // reads the flag while it is built.
                    Recursive = true;
                    AddShortcutToTakbarPin(args[1], CreateNewProgramInstance(args[1], args[2]));
                }
                else
                {
                    AddShortcutToTakbarPin(args[0], CreateNewProgramInstance(args[0], args[1]), args[2]);
                }

                Console.WriteLine("Pile created.");

                string myPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                System.Diagnostics.Process.Start(myPath + "\\SelectPileDirectory.exe", "PileCreated");
            }
            else if (args.Length == 4)
            {
                Console.WriteLine("CreateNewPile.exe - part of Piles application");
                Console.WriteLine("Used to create new piles");
                Console.WriteLine("(c) 2010 by Zallenor Studios");
                Console.WriteLine("");

                Console.WriteLine("Creating Pile...");

                CheckIfDirecotriesExist();

                // Four arguments are "-r", the name, the path and an icon path.
                if (args[0] == "-r")
                {
                    Recursive = true;
                    AddShortcutToTakbarPin(args[1], CreateNewProgramInstance(args[1], args[2]), args[3]);
                }
                else
                {
                    AddShortcutToTakbarPin(args[1], CreateNewProgramInstance(args[1], args[2]), args[3]);
                }
                

                Console.WriteLine("Pile created.");

                string myPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                System.Diagnostics.Process.Start(myPath + "\\SelectPileDirectory.exe", "PileCreated");
            }
            else if (args.Length == 1)
            {
                Console.WriteLine("CreateNewPile.exe - part of Piles application");
                Console.WriteLine("Used to create new piles");
                Console.WriteLine("(c) 2010 by Zallenor Studios");
                Console.WriteLine("");
                // "base" installs the companion files into the Program Instances folder without
                // creating any pile, shortcut or folder window.
                if (args[0] == "base")
                {
                    CheckIfDirecotriesExist();
                    string myPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                    try
                    {
                        // File.Copy without the overwrite flag throws when the target exists, and
                        // the empty catch swallows it, so files already installed are kept.
                        File.Copy(myPath + "\\Microsoft.WindowsAPICodePack.dll", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Microsoft.WindowsAPICodePack.dll");
                    }
                    catch
                    {
                    }
                    // This is the only copy here that passes overwrite true, so the interop
                    // library is replaced on every base run, while the other files keep their
                    // installed versions.
                    try
                    {
                        File.Copy(myPath + "\\Interop.IWshRuntimeLibrary.dll", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Interop.IWshRuntimeLibrary.dll", true);
                    }
                    catch
                    {
                    }
                    try
                    {
                        File.Copy(myPath + "\\Microsoft.WindowsAPICodePack.Shell.dll", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Microsoft.WindowsAPICodePack.Shell.dll");
                    }
                    catch
                    {
                    } 
                    try
                    {
                        File.Copy(myPath + "\\CreateNewPile.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\CreateNewPile.exe");
                    }
                    catch
                    {
                    }
                    try
                    {
                        File.Copy(myPath + "\\Piles.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Piles.exe");
                    }
                    catch
                    {
                    }
                    try
                    {
                        File.Copy(myPath + "\\DeletePile.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\DeletePile.exe");
                    }
                    catch
                    {
                    }
                    try
                    {
                        File.Copy(myPath + "\\ShellExtension.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\ShellExtension.exe");
                    }
                    catch
                    {
                    }
                    try
                    {
                        File.Copy(myPath + "\\UpdatePiles.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\UpdatePiles.exe");
                    }
                    catch
                    {
                    }
                    try
                    {
                        File.Copy(myPath + "\\SelectPileDirectory.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\SelectPileDirectory.exe");
                    }
                    catch
                    {
                    }
                }
                else
                {

                    Console.WriteLine("Creating Pile...");

                    CheckIfDirecotriesExist();

                    // Any other single argument is treated as a folder path. If that folder does
                    // not exist, nothing is created and the program ends after printing "Creating
                    // Pile...".
                    if (Directory.Exists(args[0]))
                    {

                        Console.WriteLine("Getting directory name from path...");

                        // The pile name is the last path segment, so C:\Users\me\Music gives the
                        // name "Music" and Music.lnk.
                        DirectoryInfo directoryInfo = new DirectoryInfo(args[0]);

                        AddShortcutToTakbarPin(directoryInfo.Name, CreateNewProgramInstance(directoryInfo.Name, args[0]));

                        Console.WriteLine("Pile created.");

                        string myPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                        System.Diagnostics.Process.Start(myPath + "\\SelectPileDirectory.exe", "PileCreated");

                    }

                    return;
                }
            }
            else
            {
                // Zero arguments, or five or more, print only the usage text.
                Console.WriteLine("CreateNewPile.exe - part of Piles application");
                Console.WriteLine("Used to create new piles");
                Console.WriteLine("(c) 2010 by Zallenor Studios");
                Console.WriteLine("");

                Console.WriteLine("Usage:");
                Console.WriteLine("CreateNewPile.exe [Pile name] [Directory path]");
                Console.WriteLine("CreateNewPile.exe (-r) [Pile name] [Directory path]");
                Console.WriteLine("CreateNewPile.exe [Pile name] [Directory path] [Icon path]");
                Console.WriteLine("CreateNewPile.exe (-r) [Pile name] [Directory path] [Icon path]");
                Console.WriteLine("CreateNewPile.exe [Directory path]");
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does nothing for a
        /// folder that already exists, so every mode can call it on each run.
        /// </summary>
        public static void CheckIfDirecotriesExist()
        {
            Console.WriteLine("Checking if piles directory exists...");

            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Shortcuts\\");

            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\");
        }
        /// <summary>
        /// Creates a new instance of the program
        /// </summary>
        public static string CreateNewProgramInstance(string Name, string Path)
        {
            // Each copy omits the overwrite flag, so files already present are kept and the
            // exception this raises is swallowed. A failure of any one copy does not stop the
            // others.
            string myPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            try
            {
                // The companion files are taken from this executable's folder, whatever the
                // working directory.
                File.Copy(myPath + "\\Microsoft.WindowsAPICodePack.dll", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Microsoft.WindowsAPICodePack.dll");
            }
            catch
            {
            }
            try
            {
                File.Copy(myPath + "\\Microsoft.WindowsAPICodePack.Shell.dll", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Microsoft.WindowsAPICodePack.Shell.dll");
            }
            catch
            {
            }
            try
            {
                File.Copy(myPath + "\\CreateNewPile.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\CreateNewPile.exe");
            }
            catch
            {
            }
            try
            {
                File.Copy(myPath + "\\DeletePile.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\DeletePile.exe");
            }
            catch
            {
            }
            try
            {
                File.Copy(myPath + "\\ShellExtension.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\ShellExtension.exe");
            }
            catch
            {
            }
            try
            {
                File.Copy(myPath + "\\UpdatePiles.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\UpdatePiles.exe");
            }
            catch
            {
            }
            try
            {
                File.Copy(myPath + "\\SelectPileDirectory.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\SelectPileDirectory.exe");
            }
            catch
            {
            }
            try
            {
                // Each pile gets its own copy of Piles.exe named Piles-<Name>.exe. If a pile with
                // the same name already exists, its executable is kept as it is.
                File.Copy(myPath + "\\Piles.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Piles-" + Name + ".exe");
            }
            catch
            {
            }
            try
            {
                // The text file shares the executable's base name, for example Piles-Docs.txt
                // beside Piles-Docs.exe. StreamWriter replaces any earlier content, so re-creating
                // a pile with the same name updates the stored path.
                StreamWriter ShortcutPathfile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Piles-" + Name + ".txt");
                ShortcutPathfile.WriteLine(Path);
                ShortcutPathfile.Close();
            }
            catch
            {
            }
            // The returned path is composed from the name regardless of whether the copies above
            // succeeded. It becomes the shortcut's target.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Program Instances\\Piles-" + Name + ".exe";
        }
        /// <summary>
        /// Adds a pile into the taskbar
        /// </summary>
        /// <param name="linkName">The name of the pile to be shown in the taskbar</param>
        /// <param name="app">The program instance the pile shortcut starts</param>
        public static void AddShortcutToTakbarPin(string linkName, string app)
        {
            // Shortcuts are kept in the Shortcuts folder that CheckIfDirecotriesExist creates, one
            // .lnk per pile name.
            string Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Shortcuts\\";

            Console.WriteLine(Path + "\\" + linkName + ".lnk");

            // WshShellClass is the Windows Script Host shell COM object, and its CreateShortcut
            // gives an editable shortcut object.
            WshShell wshShell = new WshShellClass();

            try
            {
                IWshRuntimeLibrary.IWshShortcut MyShortcut = null;

                // CreateShortcut loads the file if it exists or starts a new one. Nothing is
                // written until Save, which replaces any shortcut of the same name.
                MyShortcut = wshShell.CreateShortcut(Path + "\\" + linkName + ".lnk") as IWshRuntimeLibrary.IWshShortcut;

                MyShortcut.TargetPath = app;
                // In Windows Script Host, style 1 starts the target in a normal window rather than
                // a maximized or minimized one.
                MyShortcut.WindowStyle = 1;
                MyShortcut.Description = linkName;
                if (Recursive)
                {
                    // When the pile exe is started through the shortcut, it receives "-r" as its
                    // command-line argument.
                    MyShortcut.Arguments = "-r";
                }
                // The ", 0" suffix selects the first icon embedded in the pile's own executable.
                MyShortcut.IconLocation = app + ", 0";
                MyShortcut.Save();
            }
            catch (Exception)
            {
                // Without its shortcut the pile is not reported as created and no folder is opened.
                Console.WriteLine("Shortcut could not be created.");
                // Exiting here skips opening the folder below.
                Environment.Exit(1);
            }
            // Starting a folder path opens it in the shell, so the user sees the new shortcut to
            // pin.
            System.Diagnostics.Process.Start(Path);
        }
        /// <summary>
        /// Works like the two-argument overload, except that the icon comes from the caller's path.
        /// </summary>
        public static void AddShortcutToTakbarPin(string linkName, string app, string iconpath)
        {
            string Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zallenor Studios\\Piles\\Shortcuts\\";

            Console.WriteLine(Path + "\\" + linkName + ".lnk");

            WshShell wshShell = new WshShellClass();

            try
            {
                IWshRuntimeLibrary.IWshShortcut MyShortcut = null;

                MyShortcut = wshShell.CreateShortcut(Path + "\\" + linkName + ".lnk") as IWshRuntimeLibrary.IWshShortcut;

                MyShortcut.TargetPath = app;
                MyShortcut.WindowStyle = 1;
                MyShortcut.Description = linkName;
                if (Recursive)
                {
                    MyShortcut.Arguments = "-r";
                }
                // The caller's icon path is used as given, with no icon index appended, unlike the
                // ", 0" the other overload adds to the executable path.
                MyShortcut.IconLocation = iconpath;
                MyShortcut.Save();
            }
            catch (Exception)
            {
                // Without its shortcut the pile is not reported as created and no folder is opened.
                Console.WriteLine("Shortcut could not be created.");
                // On failure this exits with code 1, so "Pile created." is never printed and
                // SelectPileDirectory.exe is not started.
                Environment.Exit(1);
            }
            // Reached only when the shortcut was saved, because the catch above ends the process.
            System.Diagnostics.Process.Start(Path);
        }
    }
}
