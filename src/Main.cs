namespace sacd_extract_GUI {
    public static class MainClass {
        public static void Main (string[] args) {
            Gtk.Application.Init();
            // The window shows and hides its own widgets, so only the window itself is shown.
            FormMain _FormMain = new FormMain("sacd_extract GUI");
            _FormMain.Show();
            Gtk.Application.Run();
        }
    }
}
