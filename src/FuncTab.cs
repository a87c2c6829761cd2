/*
 * Abstract table-based notebook page. The main window calls AppCommandOrPathChanged,
 * SaveAppSettings and Run on these pages.
 */
using Gtk;
namespace sacd_extract_GUI {
  public abstract class FuncTab : Gtk.Table {
    public FuncTab(uint rows, uint columns, bool homogeneous) : base(rows, columns, homogeneous) { }

    public abstract void LoadAppSettings();
    public abstract void AppCommandOrPathChanged();
    public abstract void SaveAppSettings();
    public abstract void Run();
  }
}
