/*
 * Adds or removes a folder context-menu entry in the Windows registry under
 * HKEY_CLASSES_ROOT\Directory\shell. Main branches on the number of arguments and the first one:
 * "add" with an executable path writes the menu verb through AddContextMenuItem and then starts a
 * companion program with a status word, while "remove" calls DeleteContextMenuItem and turns any
 * exception into a "No integration Found" message. Other input prints usage text. Both helpers
 * open the class key for writing, so the process needs write access to HKEY_CLASSES_ROOT.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace ShellExtension
{
    class Program
    {
        static void Main(string[] args)
        {
            // With two arguments, the second is the executable path for "add" and is ignored for
            // "remove"; any other first word prints nothing.
            if (args.Length == 2)
            {
                if (args[0] == "add")
                {
                    Console.WriteLine("ShellExtension.exe - part of Piles application");
                    Console.WriteLine("Used to integrate Piles to Windows Explorer");
                    Console.WriteLine("(c) 2010 by Zallenor Studios");
                    Console.WriteLine("");
                    Console.WriteLine("Integrating...");
                    // The suffix check is case-sensitive, so a path whose file name differs only
                    // in letter case goes to the refusal branch.
                    if (args[1].EndsWith("Piles.exe"))
                    {
                        // Both the executable path and %1 are quoted. Explorer replaces %1 with
                        // the clicked folder, so paths with spaces arrive as single arguments:
                        // C:\App\Piles.exe becomes "C:\App\Piles.exe" "%1".
                        if (AddContextMenuItem("Directory", "Piles.CreatePile", "Create Pile from Folder", "\"" + args[1] + "\" \"%1\""))
                        {
                            Console.WriteLine("Integration Successfull");
                            // The companion program is found next to this process's own executable
                            // rather than in the working directory. If AddContextMenuItem returns
                            // false, nothing is printed and nothing is started.
                            string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                            Process.Start(path + "\\SelectPileDirectory.exe", "IntegrationSuccessful");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Integration possible only with main Piles executable.");
                        string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                        // The status argument tells the companion program which message to show,
                        // here that the given path was refused.
                        Process.Start(path + "\\SelectPileDirectory.exe", "OnlyMainPileIntegrate");
                    }
                }
                else if (args[0] == "remove")
                {
                    try
                    {
                        Console.WriteLine("ShellExtension.exe - part of Piles application");
                        Console.WriteLine("Used to integrate Piles to Windows Explorer");
                        Console.WriteLine("(c) 2010 by Zallenor Studios");
                        Console.WriteLine("");
                        Console.WriteLine("Removing integration...");
                        if (DeleteContextMenuItem("Directory", "Piles.CreatePile"))
                        {
                            Console.WriteLine("Deintegration Successfull");
                        }

                    }
                    catch { Console.WriteLine("No integration Found"); }
                }
            }
            else if (args.Length == 1)
            {
                // A single "remove" does the same as the two-argument form, so removal does not
                // need a path.
                if (args[0] == "remove")
                {
                    try
                    {
                        Console.WriteLine("ShellExtension.exe - part of Piles application");
                        Console.WriteLine("Used to integrate Piles to Windows Explorer");
                        Console.WriteLine("(c) 2010 by Zallenor Studios");
                        Console.WriteLine("");
                        Console.WriteLine("Removing integration...");
                        if (DeleteContextMenuItem("Directory", "Piles.CreatePile"))
                        {
                            Console.WriteLine("Deintegration Successfull");
                        }

                    }
                    catch { Console.WriteLine("No integration Found"); }
                }
                else
                {
                    Console.WriteLine("ShellExtension.exe - part of Piles application");
                    Console.WriteLine("Used to integrate Piles to Windows Explorer");
                    Console.WriteLine("(c) 2010 by Zallenor Studios");
                    Console.WriteLine("");
                    Console.WriteLine("Usage:");
                    Console.WriteLine("ShellExtension.exe [add|remove] [path to pile]");
                    Console.WriteLine("");
                    Console.WriteLine("add - integrates Piles with Windows Explorer");
                    Console.WriteLine("remove - removes integration with Windows Explorer");
                }
            }
            else
            {
                Console.WriteLine("ShellExtension.exe - part of Piles application");
                Console.WriteLine("Used to integrate Piles to Windows Explorer");
                Console.WriteLine("(c) 2010 by Zallenor Studios");
                Console.WriteLine("");
                Console.WriteLine("Usage:");
                Console.WriteLine("ShellExtension.exe [add|remove] [path to pile]");
                Console.WriteLine("");
                Console.WriteLine("add - integrates Piles with Windows Explorer");
                Console.WriteLine("remove - removes integration with Windows Explorer");
            }
        }

        /// <summary>
        /// Removes context menu with specified name for files with specified extension (f.e. ".txt"); if Extension is "Folder" then for all folders; if "Drive" then for all drives.
        /// </summary>
        static bool DeleteContextMenuItem(string Extension, string MenuName)
        {
            //Open extension key
            RegistryKey ext = Registry.ClassesRoot.OpenSubKey(Extension, true);
            // A missing class key makes the method return false, and Main then prints no success
            // line.
            if (ext != null)
            {
                string KeyPath = "shell\\" + MenuName;

                // DeleteSubKeyTree throws when the entry is absent; Main catches that and reports
                // that no integration was found. The key is closed either way.
                try
                {
                    // DeleteSubKeyTree removes the verb key together with its command child in one
                    // call.
                    ext.DeleteSubKeyTree(KeyPath);
                }
                finally
                {
                    ext.Close();
                }
            }
            else
                return false;

            // Reaching this line means the tree was deleted without an exception.
            return true;
        }
        /// <summary>
        /// Add context menu with specified name for files with specified extension (f.e. ".txt"); if Extension is "Folder" then for all folders; if "Drive" then for all drives.
        /// </summary>
        static bool AddContextMenuItem(string Extension, string MenuName, string MenuDescription, string MenuCommand)
        {
            //Open extension key
            bool Added = false;
            RegistryKey sSubKey;
            // OpenSubKey returns null when the class key is absent, and the method then returns
            // false without writing anything.
            RegistryKey ext = Registry.ClassesRoot.OpenSubKey(Extension, true);
            if (ext != null)
            {
                //Create new key and set name
                string KeyPath = "shell\\" + MenuName + "\\command";
                // CreateSubKey creates the shell and verb keys along the way, or opens them if
                // they already exist, so running add again overwrites the stored command.
                sSubKey = ext.CreateSubKey(KeyPath);
                if (sSubKey != null)
                {
                    //Set command
                    sSubKey.SetValue("", MenuCommand);
                    sSubKey.Close();

                    // The verb key is reopened to set its default value, which Explorer shows as
                    // the menu label. The command itself lives in the default value of the command
                    // child.
                    sSubKey = ext.OpenSubKey("shell\\" + MenuName, true);
                    if (sSubKey != null)
                    {
                        sSubKey.SetValue("", MenuDescription);
                        sSubKey.Close();
                    }
                    // Added is set as soon as the command is written, even if reopening the verb
                    // key for the label returned null.
                    Added = true;
                }

                ext.Close();
            }

            return Added;
        }
    }
}
