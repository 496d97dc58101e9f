/*
 * Runs UpdatePiles.exe, which copies the main files from its own folder into Program Instances. It
 * replaces any pile launcher whose assembly version is older than Piles.exe, logs each launcher it
 * finds to UpdateLog.txt, and reports through SelectPileDirectory. Instance forges launchers of a
 * chosen version with Reflection.Emit, so the version comparison can be tested without building
 * real programs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace Piles.Tests
{
    public class UpdatePilesTests : Install
    {
        /// <summary>Writes an instance launcher of the given assembly version into Program Instances.</summary>
        void Instance(string file, string version)
        {
            AssemblyName name = new AssemblyName(Path.GetFileNameWithoutExtension(file)) { Version = new Version(version) };
            // AssemblyBuilderAccess.Save with Instances as the directory makes Save write the file
            // there. The assembly holds a manifest with only a name and a version.
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Instances);
            assembly.DefineDynamicModule(file, file);
            assembly.Save(file);
        }

        [Fact]
        public void UpdateReplacesMainFilesAndOlderInstances()
        {
            Run("CreateNewPile.exe", "base");
            Run("CreateNewPile.exe", "Docs", Folder("Work"));
            foreach (string file in MainFiles)
                File.WriteAllText(Path.Combine(Instances, file), "old");
            Instance("Piles-Old.exe", "0.5.0.0");
            Instance("Piles-Same.exe", "1.0.0.0");
            // This file also starts with "Piles-Same" but is no assembly; the run must get past it
            // and still report success.
            File.WriteAllText(Path.Combine(Instances, "Piles-Same.exe.config"), "<configuration />");
            // Saved before the update to prove a launcher that is not older stays byte for byte
            // the same.
            byte[] same = File.ReadAllBytes(Path.Combine(Instances, "Piles-Same.exe"));

            string output = Run("UpdatePiles.exe");

            foreach (string file in MainFiles)
                Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, file)), File.ReadAllBytes(Path.Combine(Instances, file)));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, "Piles.exe")), File.ReadAllBytes(Path.Combine(Instances, "Piles-Old.exe")));
            Assert.Equal(same, File.ReadAllBytes(Path.Combine(Instances, "Piles-Same.exe")));
            string log = File.ReadAllText(Path.Combine(Instances, "UpdateLog.txt"));
            foreach (string instance in new[] { "Piles-Docs.exe", "Piles-Old.exe", "Piles-Same.exe" })
                Assert.Contains("Found: " + instance, log);
            Assert.Contains("SelectPileDirectory: UpdateSuccessfull", output);
        }

        [Fact]
        public void UpdateOnANewAppDataThrowsNothing()
        {
            // With a new AppData, Program Instances does not exist yet; the update must create it
            // and write the log there.
            string output = Run("UpdatePiles.exe");

            Assert.DoesNotContain("Exception", output);
            Assert.True(File.Exists(Path.Combine(Instances, "UpdateLog.txt")));
            Assert.Contains("SelectPileDirectory: UpdateSuccessfull", output);
        }

        [Fact]
        public void UpdateFromAnIncompleteInstallIsNotReportedAsSuccessful()
        {
            string install = Folder("install");
            // The copy lacks the DLLs and other main files, so copying must fail partway.
            foreach (string file in new[] { "Piles.exe", "UpdatePiles.exe", "SelectPileDirectory.exe" })
                File.Copy(Path.Combine(Bin, file), Path.Combine(install, file));

            string output = RunIn(install, "UpdatePiles.exe");

            Assert.Contains("Update error.", output);
            Assert.DoesNotContain("update complete", output);
            // Even though SelectPileDirectory.exe is present, a failed update must not start it.
            Assert.DoesNotContain("SelectPileDirectory:", output);
        }

        [Fact]
        public void UpdateOutsideTheInstallFolderIsRefused()
        {
            string elsewhere = Folder("elsewhere");
            // This differs from the incomplete install above only by lacking Piles.exe, yet the
            // update is refused rather than attempted.
            foreach (string file in new[] { "UpdatePiles.exe", "SelectPileDirectory.exe" })
                File.Copy(Path.Combine(Bin, file), Path.Combine(elsewhere, file));

            string output = RunIn(elsewhere, "UpdatePiles.exe");

            Assert.Contains("This program has to be run from main directory!", output);
            // The refusal still starts SelectPileDirectory, with its own status word.
            Assert.Contains("SelectPileDirectory: OnlyMainPileUpdate", output);
        }
    }
}
