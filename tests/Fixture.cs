using System;
using System.IO;
using NUnit.Framework;

namespace sacd_extract_GUI.Tests {
    /// <summary>
    /// Starts GTK once for all tests and gives them the built stand-in tool and a fresh folder.
    /// </summary>
    [SetUpFixture]
    public class Fixture {
        public static string Tool {
            get {
                return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                     "../stubs/sacd_extract"));
            }
        }

        [SetUp]
        public void InitGtk () {
            Gtk.Application.Init();
        }

        public static string NewFolder () {
            string _Folder = Path.Combine(Path.GetTempPath(), "sacd_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Folder);
            return (_Folder);
        }

        /// <summary>
        /// Writes a stand-in disc image: a 2-channel area with three tracks and a 6-channel area
        /// with two, titled with the given prefix.
        /// </summary>
        public static string WriteImage (string in_Folder, string in_Name, string in_Prefix) {
            string _Path = Path.Combine(in_Folder, in_Name);
            File.WriteAllText(_Path, "area 2\ntrack " + in_Prefix + " one\ntrack " + in_Prefix
                              + " two\ntrack " + in_Prefix + " three\narea 6\ntrack " + in_Prefix
                              + " surround one\ntrack " + in_Prefix + " surround two\n");
            return (_Path);
        }
    }
}
