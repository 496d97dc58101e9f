using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Piles.Tests
{
    public class ShellExtensionTests : Install
    {
        // Mono keeps a key as a folder of lower-cased names, its values in values.xml.
        string MenuKey => Path.Combine(Registry, "ClassesRoot", "directory", "shell", "piles.createpile");

        static string DefaultValue(string key)
        {
            // Takes the first value element in the key's values.xml as its default value. Load
            // throws if the key has no values.
            return XDocument.Load(Path.Combine(key, "values.xml")).Root.Element("value").Value;
        }

        [Fact]
        public void AddWritesTheMenuEntryAndItsCommand()
        {
            string piles = Path.Combine(Bin, "Piles.exe");

            string output = Run("ShellExtension.exe", "add", piles);

            Assert.Equal("Create Pile from Folder", DefaultValue(MenuKey));
            // The command quotes the Piles.exe path, followed by "%1" for the folder the menu is
            // used on.
            Assert.Equal("\"" + piles + "\" \"%1\"", DefaultValue(Path.Combine(MenuKey, "command")));
            Assert.Contains("SelectPileDirectory: IntegrationSuccessful", output);
        }

        [Fact]
        public void AddRefusesAPathNotEndingInPilesExe()
        {
            // Only a path ending in Piles.exe is accepted; here no key is written at all.
            string output = Run("ShellExtension.exe", "add", Path.Combine(Bin, "DeletePile.exe"));

            Assert.False(Directory.Exists(MenuKey));
            Assert.Contains("SelectPileDirectory: OnlyMainPileIntegrate", output);
        }

        [Fact]
        public void RemoveDeletesTheEntryThenFindsNone()
        {
            Run("ShellExtension.exe", "add", Path.Combine(Bin, "Piles.exe"));

            Assert.Contains("Deintegration Successfull", Run("ShellExtension.exe", "remove"));
            Assert.False(Directory.Exists(MenuKey));
            // A second remove finds nothing to delete and says so.
            Assert.Contains("No integration Found", Run("ShellExtension.exe", "remove"));
        }

        [Fact]
        public void UnknownArgumentPrintsUsage()
        {
            Assert.Contains("ShellExtension.exe [add|remove] [path to pile]", Run("ShellExtension.exe", "list"));
        }
    }
}
