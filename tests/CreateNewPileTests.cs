/*
 * Runs CreateNewPile.exe as a user would, each test with a fresh AppData, and checks what it
 * leaves in Program Instances and Shortcuts. "base" installs the companion programs only. A name
 * and a folder, optionally with -r and an icon, make a pile: a copy of Piles.exe named
 * Piles-<name>.exe, a text file holding the folder, and <name>.lnk. Shortcuts are checked by
 * reading the .lnk as UTF-16 text and searching for Counted strings, a length character followed
 * by the characters, as StringData stores them.
 */
using System.IO;
using Xunit;

namespace Piles.Tests
{
    public class CreateNewPileTests : Install
    {
        /// <summary>The launcher path as the program builds it, which the shortcut holds.</summary>
        string Launcher(string name)
        {
            // Joined with literal backslashes rather than Path.Combine, so the string matches the
            // program's text, not necessarily a real path on this system. It is only searched for
            // inside link text.
            return AppData + @"\Zallenor Studios\Piles\Program Instances\Piles-" + name + ".exe";
        }

        [Fact]
        public void BaseInstallsTheCompanionsAndNoPile()
        {
            Run("CreateNewPile.exe", "base");

            foreach (string file in MainFiles)
                Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, file)), File.ReadAllBytes(Path.Combine(Instances, file)));
            // "Piles-*" matches both launchers and their .txt files, so "base" must make neither.
            Assert.Empty(Directory.GetFiles(Instances, "Piles-*"));
            Assert.Empty(Directory.GetFiles(Shortcuts));
        }

        [Fact]
        public void BaseAgainKeepsInstalledFilesButReplacesTheInterop()
        {
            Run("CreateNewPile.exe", "base");
            File.WriteAllText(Path.Combine(Instances, "Piles.exe"), "installed");
            File.WriteAllText(Path.Combine(Instances, "Interop.IWshRuntimeLibrary.dll"), "old");

            // The second "base" keeps the installed Piles.exe marker but restores the interop DLL
            // from bin.
            Run("CreateNewPile.exe", "base");

            Assert.Equal("installed", File.ReadAllText(Path.Combine(Instances, "Piles.exe")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, "Interop.IWshRuntimeLibrary.dll")), File.ReadAllBytes(Path.Combine(Instances, "Interop.IWshRuntimeLibrary.dll")));
        }

        [Fact]
        public void NameAndFolderCreateAPile()
        {
            string folder = Folder("Work");

            Run("CreateNewPile.exe", "Docs", folder);

            Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, "Piles.exe")), File.ReadAllBytes(Path.Combine(Instances, "Piles-Docs.exe")));
            Assert.Equal(folder, File.ReadAllText(Path.Combine(Instances, "Piles-Docs.txt")).Trim());
            string link = LinkText(Path.Combine(Shortcuts, "Docs.lnk"));
            // The header size 0x4C written as a 4-byte integer reads as 'L' then a zero character.
            Assert.StartsWith("L\0", link);
            // The launcher followed by a zero character is the zero-padded UTF-16 target, not a
            // counted string.
            Assert.Contains(Launcher("Docs") + "\0", link);
            // Counted means the launcher also appears in StringData. GivenIconIsTheShortcutsIcon
            // expects it gone once an icon is passed, so here it is the shortcut's icon.
            Assert.Contains(Counted(Launcher("Docs")), link);
            Assert.DoesNotContain(Counted("-r"), link);
        }

        [Fact]
        public void CompanionsAreTakenFromBesideTheProgramWhateverTheWorkingFolder()
        {
            string program = Path.Combine(Bin, "CreateNewPile.exe");

            // The working folder is Root, not Bin, so the program must find its companions next to
            // its own executable.
            RunIn(Root, program, "base");
            RunIn(Root, program, "Docs", Folder("Work"));

            foreach (string file in MainFiles)
                Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, file)), File.ReadAllBytes(Path.Combine(Instances, file)));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, "Piles.exe")), File.ReadAllBytes(Path.Combine(Instances, "Piles-Docs.exe")));
        }

        [Fact]
        public void RecreatingAPileRewritesItsFolderAndKeepsItsLauncher()
        {
            Run("CreateNewPile.exe", "Docs", Folder("Work"));
            File.WriteAllText(Path.Combine(Instances, "Piles-Docs.exe"), "launcher");
            string other = Folder("Other");

            // The second run rewrites the folder file but must not copy Piles.exe again over the
            // existing launcher.
            Run("CreateNewPile.exe", "Docs", other);

            Assert.Equal(other, File.ReadAllText(Path.Combine(Instances, "Piles-Docs.txt")).Trim());
            Assert.Equal("launcher", File.ReadAllText(Path.Combine(Instances, "Piles-Docs.exe")));
        }

        [Fact]
        public void RecursiveShortcutPassesR()
        {
            Run("CreateNewPile.exe", "-r", "Docs", Folder("Work"));

            Assert.Contains(Counted("-r"), LinkText(Path.Combine(Shortcuts, "Docs.lnk")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GivenIconIsTheShortcutsIcon(bool recursive)
        {
            string icon = Path.Combine(Root, "docs.ico");
            string folder = Folder("Work");

            // docs.ico is never created, so the icon path is expected in the link even though no
            // such file exists.
            Run("CreateNewPile.exe", recursive ? new[] { "-r", "Docs", folder, icon } : new[] { "Docs", folder, icon });

            string link = LinkText(Path.Combine(Shortcuts, "Docs.lnk"));
            Assert.Contains(Counted(icon), link);
            Assert.DoesNotContain(Counted(Launcher("Docs")), link);
        }

        [Fact]
        public void FolderAloneNamesThePileAfterItsLastSegment()
        {
            string folder = Folder("Reports");

            // With only a folder, the name comes from its last segment: .../Reports gives
            // Piles-Reports.txt and Reports.lnk.
            Run("CreateNewPile.exe", folder);

            Assert.Equal(folder, File.ReadAllText(Path.Combine(Instances, "Piles-Reports.txt")).Trim());
            Assert.True(File.Exists(Path.Combine(Shortcuts, "Reports.lnk")));
        }

        [Fact]
        public void FolderThatDoesNotExistMakesNothing()
        {
            string output = Run("CreateNewPile.exe", Path.Combine(Root, "missing"));

            Assert.DoesNotContain("Pile created.", output);
            // Directory.GetFiles throws when the folder is missing, so the program must still
            // create Program Instances and Shortcuts, just leave them empty.
            Assert.Empty(Directory.GetFiles(Instances));
            Assert.Empty(Directory.GetFiles(Shortcuts));
        }

        [Fact]
        public void NoArgumentsPrintUsage()
        {
            string output = Run("CreateNewPile.exe");

            Assert.Contains("Usage:", output);
            Assert.Contains("CreateNewPile.exe (-r) [Pile name] [Directory path] [Icon path]", output);
            // AppData is not even created, so usage is printed before any folder is made.
            Assert.False(Directory.Exists(AppData));
        }
    }
}
