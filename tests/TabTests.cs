/*
 * Builds the real window and drives its tab handlers directly, reaching private fields and
 * handlers by reflection and running the GTK loop by hand. A timer started in SetUp keeps refusals
 * from blocking a test, and its count lets a test assert how many warnings appeared. The tool path
 * is set before each window is built. The shared image store is emptied after each test so that no
 * images carry over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using NUnit.Framework;

namespace sacd_extract_GUI.Tests {
    /// <summary>
    /// Drives the window's own handlers; every warning dialog is answered and counted.
    /// </summary>
    [TestFixture]
    public class TabTests {
        string m_Folder;
        int m_Warnings;
        uint m_Answerer;

        [SetUp]
        public void NewFolder () {
            m_Folder = Fixture.NewFolder();
            AppSettings.Default._FormMain_PathTo_sacd_extract_app = Fixture.Tool;
            m_Warnings = 0;
            // Every 20 ms, any visible message dialog is answered with Ok and counted. Returning
            // true keeps the timer alive until TearDown removes it. It fires only while the GLib
            // main loop is being run.
            m_Answerer = GLib.Timeout.Add(20, delegate {
                foreach (Gtk.Window _Window in Gtk.Window.ListToplevels()) {
                    if (_Window is Gtk.MessageDialog && _Window.Visible) {
                        m_Warnings++;
                        ((Gtk.Dialog)_Window).Respond(Gtk.ResponseType.Ok);
                    }
                }
                return (true);
            });
        }

        [TearDown]
        public void RemoveAll () {
            // Removed first, so the timer cannot act on windows from the next test.
            GLib.Source.Remove(m_Answerer);
            foreach (Guid _Id in new List <Guid>(Backend.MultipleFiles.ISOFiles.Keys)) {
                Backend.MultipleFiles.RemoveISO(_Id);
            }
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// GetField returns null for a wrong name, so a renamed field shows up here as a
        /// NullReferenceException.
        /// </summary>
        static T Field <T> (object in_Object, string in_Name) {
            return ((T)in_Object.GetType().GetField(in_Name, BindingFlags.NonPublic | BindingFlags.Instance)
                                          .GetValue(in_Object));
        }

        /// <summary>
        /// Runs pending GTK events until the condition holds or ten seconds pass. It never fails by
        /// itself, so callers assert afterwards.
        /// </summary>
        static void Pump (Func <bool> in_Until) {
            DateTime _End = DateTime.Now.AddSeconds(10);
            while (!in_Until() && DateTime.Now < _End) {
                while (Gtk.Application.EventsPending()) {
                    Gtk.Application.RunIteration();
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Gives a GtkSelectionData owned by GTK, which the managed SelectionData wrapper is built
        /// around.
        /// </summary>
        [DllImport("libgtk-x11-2.0.so.0")]
        static extern IntPtr gtk_selection_data_copy (IntPtr in_Data);

        /// <summary>
        /// Hands in_Text to a drag-data-received handler as an 8-bit drop.
        /// </summary>
        static void Drop (object in_Target, string in_Handler, string in_Text) {
            // GTK copies the zeroed block into its own allocation, so the managed block can be
            // freed at once. Set then fills the copy with the text as 8-bit uri-list data.
            IntPtr _Blank = Marshal.AllocHGlobal(128);
            Marshal.Copy(new byte[128], 0, _Blank, 128);
            Gtk.SelectionData _Data = new Gtk.SelectionData(gtk_selection_data_copy(_Blank));
            Marshal.FreeHGlobal(_Blank);
            _Data.Set(Gdk.Atom.Intern("text/uri-list", false), 8, Encoding.UTF8.GetBytes(in_Text));

            Gtk.DragDataReceivedArgs _Args = new Gtk.DragDataReceivedArgs();
            // Signal arguments in GTK order are drag context, x, y, selection data, info and time.
            // Only the data is filled in.
            _Args.Args = new object[] { null, 0, 0, _Data, 0u, 0u };
            // The private handler is called with the target as sender, as the signal would call
            // it.
            in_Target.GetType().GetMethod(in_Handler, BindingFlags.NonPublic | BindingFlags.Instance)
                               .Invoke(in_Target, new object[] { in_Target, _Args });
        }

        FormMain Open (int in_Page) {
            // Set before the window is built, so the window opens on that page.
            AppSettings.Default._FormMain_CurrentPageIndex = in_Page;
            FormMain _FormMain = new FormMain("sacd_extract GUI");
            _FormMain.Show();
            return (_FormMain);
        }

        [Test]
        public void RunThatATabRefusesLeavesItReady () {
            // The Single File tab gets a real image and save folder. The Multiple Files tab gets a
            // save folder that does not exist.
            AppSettings.Default._TabSingleFile_PathTo_ISO = Fixture.WriteImage(m_Folder, "disc.iso", "A");
            AppSettings.Default._TabSingleFile_PathTo_Save = m_Folder;
            AppSettings.Default._TabMultipleFile_PathTo_Save = Path.Combine(m_Folder, "missing");
            FormMain _FormMain = Open(0);
            TabSingleFile _Single = Field <TabSingleFile>(_FormMain, "m_TabSingleFile");
            TabMultipleFiles _Multiple = Field <TabMultipleFiles>(_FormMain, "m_TabMultipleFiles");
            Gtk.Button _Run = Field <Gtk.Button>(_FormMain, "m_Button_Run");

            Gtk.ListStore _Tracks = Field <Gtk.ListStore>(_Single, "m_ListStore_Tracks");
            // Waits until the three tracks of the image's first area are listed before unticking
            // them.
            Pump(() => _Tracks.IterNChildren() == 3);
            Gtk.TreeIter _Iter;
            for (bool _More = _Tracks.GetIterFirst(out _Iter); _More; _More = _Tracks.IterNext(ref _Iter)) {
                _Tracks.SetValue(_Iter, 0, false);
            }
            // Release triggers Run with no track ticked. The tab and the button must stay usable
            // afterwards.
            _Run.Release();
            Assert.IsTrue(_Single.Sensitive, "nothing to extract");
            Assert.IsTrue(_Run.Sensitive, "nothing to extract");

            // On the Multiple Files tab, Run is refused for the missing save folder. The test
            // expects one warning in all.
            Field <Gtk.Notebook>(_FormMain, "m_Notebook_Mode").CurrentPage = 1;
            _Run.Release();
            _FormMain.Hide();

            Assert.AreEqual(1, m_Warnings);
            Assert.IsTrue(_Multiple.Sensitive, "no save folder");
            Assert.IsTrue(_Run.Sensitive, "no save folder");
        }

        [Test]
        public void DropOnListAddsEachImageAndRemoveTakesSelectedRows () {
            FormMain _FormMain = Open(1);
            TabMultipleFiles _Multiple = Field <TabMultipleFiles>(_FormMain, "m_TabMultipleFiles");
            Gtk.ListStore _Files = Field <Gtk.ListStore>(_Multiple, "m_ListStore_Files");

            string _Drop = string.Empty;
            foreach (string _Name in new string[] { "a.iso", "b.iso", "c.iso" }) {
                // Each image becomes a file URI ending in CR LF, the line end of a uri-list.
                _Drop += new Uri(Fixture.WriteImage(m_Folder, _Name, _Name)).AbsoluteUri + "\r\n";
            }
            Drop(_Multiple, "m_TreeView_Files_DragDataReceived", _Drop);
            // The tab adds images on pool threads, so events are pumped until all three rows show.
            // No warning may appear.
            Pump(() => _Files.IterNChildren() == 3);
            Assert.AreEqual(3, _Files.IterNChildren());
            Assert.AreEqual(0, m_Warnings);

            Gtk.TreeIter _Iter;
            // The path in column 1 of the third row is kept, to check later that this row is the
            // one that survives.
            _Files.GetIter(out _Iter, new Gtk.TreePath("2"));
            string _Kept = (string)_Files.GetValue(_Iter, 1);
            Gtk.TreeSelection _Selection = Field <Gtk.TreeView>(_Multiple, "m_TreeView_Files").Selection;
            // Two rows are selected, so the delete button must remove every selected row, not just
            // the first.
            _Selection.SelectPath(new Gtk.TreePath("0"));
            _Selection.SelectPath(new Gtk.TreePath("1"));
            Field <Gtk.Button>(_Multiple, "m_Button_DeleteISOFile").Release();
            _FormMain.Hide();

            Assert.AreEqual(1, _Files.IterNChildren());
            _Files.GetIterFirst(out _Iter);
            Assert.AreEqual(_Kept, (string)_Files.GetValue(_Iter, 1));
            // Removing rows from the list also removes their images from Backend.MultipleFiles.
            Assert.AreEqual(1, Backend.MultipleFiles.ISOFiles.Count);
        }

        /// <summary>
        /// Dragged text that is not an address, such as a bare command name.
        /// </summary>
        [Test]
        public void TextDroppedOnAnyPathGivesTheWarning () {
            FormMain _FormMain = Open(0);
            TabSingleFile _Single = Field <TabSingleFile>(_FormMain, "m_TabSingleFile");
            TabMultipleFiles _Multiple = Field <TabMultipleFiles>(_FormMain, "m_TabMultipleFiles");

            // A bare command name is not a URI, so each of the five drop handlers must warn once.
            // The tool entry must keep the path set in SetUp.
            Drop(_FormMain, "m_Entry_PathTo_sacd_extract_app_DragDataReceived", "sacd_extract");
            Drop(_Single, "m_Entry_PathTo_ISO_DragDataReceived", "sacd_extract");
            Drop(_Single, "m_Entry_PathTo_Save_DragDataReceived", "sacd_extract");
            Drop(_Multiple, "m_Entry_PathTo_Save_DragDataReceived", "sacd_extract");
            Drop(_Multiple, "m_TreeView_Files_DragDataReceived", "sacd_extract");
            _FormMain.Hide();

            Assert.AreEqual(5, m_Warnings);
            Assert.AreEqual(Fixture.Tool, _FormMain.GetAppCommandOrPath());
        }
    }
}
