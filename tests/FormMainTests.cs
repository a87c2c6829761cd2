/*
 * Saves a tool path and window size, reloads them, and checks that a new window comes up with
 * both.
 */
using NUnit.Framework;

namespace sacd_extract_GUI.Tests {
    [TestFixture]
    public class FormMainTests {
        [Test]
        public void StartRestoresSavedToolPathAndSize () {
            AppSettings.Default._FormMain_PathTo_sacd_extract_app = Fixture.Tool;
            AppSettings.Default._FormMain_Width = 820;
            AppSettings.Default._FormMain_Height = 700;
            AppSettings.Default.Save();
            // Reload drops the values held in memory and reads the stored ones back, so the window
            // sees what Save wrote.
            AppSettings.Default.Reload();

            FormMain _FormMain = new FormMain("sacd_extract GUI");
            _FormMain.Show();
            int _Width, _Height;
            _FormMain.GetSize(out _Width, out _Height);
            _FormMain.Hide();

            Assert.AreEqual(Fixture.Tool, _FormMain.GetAppCommandOrPath());
            Assert.AreEqual(820, _Width);
            Assert.AreEqual(700, _Height);
        }
    }
}
