/*
 * Brings a per-user Piles install up to date from the files sitting beside the running executable.
 * Main first checks that Piles.exe is in that folder, then runs UpdateProgram before
 * UpdateInstance. UpdateProgram copies the shared program files into the Program Instances folder
 * under application data, and UpdateInstance then overwrites each older pile executable found
 * there. Both steps share the static UpdateFailed flag and the Log writer, which must be opened
 * before UpdateInstance writes to it. Main closes the log and starts SelectPileDirectory.exe with
 * a status argument, except when the update failed.
 */
namespace UpdatePiles
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    internal class Program
    {
        /// <summary>
        /// Opened in Main and closed after both update steps. UpdateInstance writes to it, so
        /// calling that method before Main opens it (null) or after the close throws.
        /// </summary>
        private static StreamWriter Log;
        // Set when a copy fails, so the update is not reported to the selector as successful.
        private static bool UpdateFailed;

        private static void Main(string[] args)
        {
            // The log sits in the Program Instances folder, which must already exist or the writer
            // throws, so CheckIfDirecotriesExist creates it first.
            CheckIfDirecotriesExist();
            // The StreamWriter(string) constructor overwrites an existing file, so each run
            // replaces the previous log rather than appending to it.
            Log = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\UpdateLog.txt");
            Console.WriteLine("UpdatePiles.exe - part of Piles application");
            Console.WriteLine("Used to update Piles");
            Console.WriteLine("(c) 2010 by Zallenor Studios");
            Console.WriteLine("");
            Console.WriteLine("Updating Piles...");
            Log.WriteLine("UpdatePiles.exe - part of Piles application");
            Log.WriteLine("Used to update Piles");
            Log.WriteLine("(c) 2010 by Zallenor Studios");
            Log.WriteLine("");
            Log.WriteLine("Updating Piles...");
            // The folder of the running executable is the source of every copy. A Piles.exe there
            // is taken as the sign that the program runs from the main directory.
            string directoryName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            if (File.Exists(directoryName + @"\Piles.exe"))
            {
                // UpdateInstance reads the main version from the source Piles.exe in this folder,
                // not from the copy that UpdateProgram places in Program Instances. That copy is
                // named Piles.exe without "Piles-", so the instance loop skips it.
                UpdateProgram();
                UpdateInstance();
                Log.Close();
                // On failure no follow-up process starts, and only "Update error." lines show what
                // went wrong.
                if (!UpdateFailed)
                {
                    Process.Start(directoryName + @"\SelectPileDirectory.exe", "UpdateSuccessfull");
                }
            }
            else
            {
                Console.WriteLine("This program has to be run from main directory!");
                Log.Close();
                // No update is attempted in this branch. The selector is told to handle only the
                // main pile instead.
                Process.Start(directoryName + @"\SelectPileDirectory.exe", "OnlyMainPileUpdate");
            }
        }

        public static void CheckIfDirecotriesExist()
        {
            Console.WriteLine("Checking if piles directory exists...");
            // Directory.CreateDirectory also creates missing parent folders and does nothing when
            // the folder already exists, so repeated runs are harmless.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Shortcuts\");
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\");
        }

        public static void UpdateInstance()
        {
            string directoryName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            AssemblyName name = AssemblyName.GetAssemblyName(directoryName + @"\Piles.exe");
            // Packs the version into one comparable number. For example, 1.2.x.3 gives 1*1000 +
            // 2*100 + 3 = 1203. The Build part is not used, so versions that differ only in Build
            // compare as equal. MinorRevision is the low 16 bits of Revision.
            int mainVersion = name.Version.Major * 1000 + name.Version.Minor * 100 + name.Version.MinorRevision;
            Console.WriteLine("Main Piles.exe version: " + mainVersion.ToString());
            Console.WriteLine("Searching for program instances...");
            foreach (string instancePath in Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\"))
            {
                // Matches on the full path, so any file whose path contains "Piles-" and ends in
                // ".exe" is picked up, and not its .exe.config. Each match is loaded as an assembly,
                // and a non-.NET file would throw out of the whole loop.
                if (instancePath.Contains("Piles-") && instancePath.EndsWith(".exe"))
                {
                    FileInfo info = new FileInfo(instancePath);
                    AssemblyName instanceName = AssemblyName.GetAssemblyName(instancePath);
                    int instanceVersion = instanceName.Version.Major * 1000 + instanceName.Version.Minor * 100 + instanceName.Version.MinorRevision;
                    Console.WriteLine("Found: " + info.Name + ", version: " + instanceVersion.ToString());
                    Log.WriteLine("Found: " + info.Name + ", version: " + instanceVersion.ToString());
                    // Only strictly older instances are overwritten. Instances at the same or a
                    // newer packed version are left as they are.
                    if (mainVersion > instanceVersion)
                    {
                        try
                        {
                            // The copy keeps the instance's own file name, so each pile keeps its
                            // separate executable. A failure, such as a running instance locking
                            // the file, is reported and that instance is not counted as patched.
                            File.Copy(directoryName + @"\Piles.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\" + info.Name, true);
                        }
                        catch
                        {
                            Console.WriteLine("Update error.");
                            Log.WriteLine("Update error.");
                            UpdateFailed = true;
                            // Skips the "Patching..." message, so that message appears only after
                            // a copy has succeeded. The loop then goes on with the remaining
                            // instances.
                            continue;
                        }
                        Console.WriteLine("Patching...");
                        Log.WriteLine("Patching...");
                    }
                }
            }
        }

        public static void UpdateProgram()
        {
            Console.WriteLine("Updating main program files...");
            try
            {
                // The first failed copy aborts the rest; files after it in this list stay at their
                // old version, and the update is not reported as complete.
                string directoryName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                // Every copy passes overwrite true, so files from an earlier install are replaced
                // in place rather than causing an exception.
                File.Copy(directoryName + @"\Interop.IWshRuntimeLibrary.dll", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\Interop.IWshRuntimeLibrary.dll", true);
                File.Copy(directoryName + @"\Microsoft.WindowsAPICodePack.dll", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\Microsoft.WindowsAPICodePack.dll", true);
                File.Copy(directoryName + @"\Microsoft.WindowsAPICodePack.Shell.dll", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\Microsoft.WindowsAPICodePack.Shell.dll", true);
                File.Copy(directoryName + @"\CreateNewPile.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\CreateNewPile.exe", true);
                File.Copy(directoryName + @"\DeletePile.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\DeletePile.exe", true);
                File.Copy(directoryName + @"\ShellExtension.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\ShellExtension.exe", true);
                File.Copy(directoryName + @"\UpdatePiles.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\UpdatePiles.exe", true);
                File.Copy(directoryName + @"\SelectPileDirectory.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\SelectPileDirectory.exe", true);
                // Piles.exe is copied last, so it is skipped whenever any earlier file fails to
                // copy.
                File.Copy(directoryName + @"\Piles.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\Piles.exe", true);
            }
            catch
            {
                // Unlike the instance step, this failure is written only to the console and not to
                // the log, even though the log is open at this point.
                Console.WriteLine("Update error.");
                UpdateFailed = true;
                return;
            }
            Console.WriteLine("Main program files update complete.");
        }

        /// <summary>
        /// Starts CreateNewPile.exe from the Program Instances folder without a window and passes
        /// one fixed argument string. It returns as soon as the process has started and does not
        /// wait for it to exit.
        /// </summary>
        public void CreatePile()
        {
            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zallenor Studios\Piles\Program Instances\CreateNewPile.exe";
            process.StartInfo.Arguments = @"[Pile Name] [Direcotry Path] [Icon Path]";
            process.Start();
        }
    }
}
