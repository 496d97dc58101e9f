// Stand-in for Windows Script Host's shortcut object (COM, absent here), with only what CreateNewPile
// calls. Save() writes a Shell Link (.lnk) file in the MS-SHLLINK layout.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        readonly string fullName;

        public WshShortcut(string PathLink)
        {
            fullName = PathLink;
        }

        public string TargetPath { get; set; }
        public int WindowStyle { get; set; }
        public string Description { get; set; }
        public string Arguments { get; set; }
        public string IconLocation { get; set; }

        /// <summary>
        /// Unlike Windows Script Host, whose Save also stores the target as an item ID list and
        /// link info and fills in file attributes and times, this stub writes none of these. It
        /// leaves those fields zero and puts the target only in a block after StringData, marked by
        /// HasExpString, as both ANSI and UTF-16 text.
        /// </summary>
        public void Save()
        {
            uint flags = 0x80 | 0x200; // IsUnicode, HasExpString
            if (!string.IsNullOrEmpty(Description)) flags |= 0x4;
            if (!string.IsNullOrEmpty(Arguments)) flags |= 0x20;
            string iconPath = IconLocation;
            int iconIndex = 0;
            if (!string.IsNullOrEmpty(iconPath))
            {
                flags |= 0x40;
                int comma = iconPath.LastIndexOf(',');
                if (comma >= 0 && int.TryParse(iconPath.Substring(comma + 1).Trim(), out iconIndex))
                    iconPath = iconPath.Substring(0, comma);
            }
            using (BinaryWriter w = new BinaryWriter(File.Create(fullName)))
            {
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(flags);
                w.Write(new byte[4 + 3 * 8 + 4]); // FileAttributes, three FILETIMEs, FileSize
                w.Write(iconIndex);
                w.Write(WindowStyle);
                w.Write(new byte[2 + 2 + 4 + 4]); // HotKey, reserved
                foreach (string s in new[] { Description, Arguments, iconPath })
                {
                    if (string.IsNullOrEmpty(s)) continue;
                    w.Write((ushort)s.Length);
                    w.Write(Encoding.Unicode.GetBytes(s));
                }
                w.Write(0x314);
                w.Write(0xA0000001);
                w.Write(Padded(Encoding.Default.GetBytes(TargetPath ?? ""), 260));
                w.Write(Padded(Encoding.Unicode.GetBytes(TargetPath ?? ""), 520));
                w.Write(0);
            }
        }

        static byte[] Padded(byte[] bytes, int size)
        {
            byte[] result = new byte[size];
            Array.Copy(bytes, result, Math.Min(bytes.Length, size - 2));
            return result;
        }
    }
}
