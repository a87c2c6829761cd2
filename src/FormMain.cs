/*
 * Builds the main window of a GTK front end for an external extraction tool: a collapsible row
 * holding the tool's command or path, a notebook of mode pages, Run and Stop buttons, a progress
 * bar and a status bar. The constructor restores layout, row visibility, current page, position
 * and size from AppSettings, and the delete handler writes them back. The current page, a FuncTab,
 * is told whenever the path or the page changes, and it does the actual run. FormMain only
 * switches button sensitivity and offers public OperationProgress and OperationComplete handlers
 * that advance and reset the progress display. Closing or stopping asks for confirmation while
 * Core.sacd_extract is non-null.
 */
using System;
using System.IO;
using System.Text;
using Gdk;
using Gtk;
using GLib;
namespace sacd_extract_GUI {
  public class FormMain : Gtk.Window {
    /// <summary>
    /// The notebook page that Run, drag-drop and the file chooser notify. The SwitchPage handler
    /// keeps it in step, and the cast there is unchecked, so every page must derive from FuncTab.
    /// </summary>
    private FuncTab m_CurrentTab;
    private Table m_Table;
    private MenuBar m_MenuBar;
    private MenuItem m_MenuItem;
    private Label m_Label_PathTo_sacd_extract_app;
    private Entry m_Entry_PathTo_sacd_extract_app;
    private Button m_Button_Find_sacd_extract_app;
    private Notebook m_Notebook_Mode;
    private TabSingleFile m_TabSingleFile;
    private TabMultipleFiles m_TabMultipleFiles;
    private Button m_Button_Run, m_Button_Stop;
    private ProgressBar m_ProgressBar;
    private Statusbar m_Statusbar;

    /// <summary>
    /// Drop formats accepted on the path entry. Whatever is dropped is parsed as a single URI in
    /// the drag handler.
    /// </summary>
    public Gtk.TargetEntry[] Entry_PathTo_DragDrop_Targets = new Gtk.TargetEntry[] { 
                      new Gtk.TargetEntry("text/uri-list", 0, 0),
                      new Gtk.TargetEntry("text/plain", 0, 0),
                    };

    public FormMain(string in_Title)
      : base(in_Title) {
      Title = in_Title;

      // Table
      m_Table = new Table(7, 5, false);
      Add(m_Table);
      m_Table.Show();

      // The item is built with an empty label. Its text is set through m_MenuItem.Child in the
      // toggle handler, from Name plus an arrow, and that handler casts the child to Label.
      m_MenuItem = new MenuItem(string.Empty);
      m_MenuItem.Name = "sacd_extract app";
      m_MenuItem.Show();

      m_MenuBar = new MenuBar();
      m_Table.Attach(m_MenuBar, 0, 5, 1, 2, AttachOptions.Fill | AttachOptions.Shrink, AttachOptions.Shrink, GUI.Padding, GUI.Padding);

      m_MenuBar.Append(m_MenuItem);
      m_MenuBar.Show();

      m_Label_PathTo_sacd_extract_app = new Gtk.Label("Command / Path to sacd__extract app: (drag&drop avail)");
      m_Table.Attach(m_Label_PathTo_sacd_extract_app, 1, 3, 2, 3, AttachOptions.Fill, AttachOptions.Shrink, GUI.Padding, GUI.Padding);

      m_Label_PathTo_sacd_extract_app.SetAlignment(0, 1);
      m_Label_PathTo_sacd_extract_app.Visible = !AppSettings.Default._FormMain_sacd_extract_app_visible;

      m_Entry_PathTo_sacd_extract_app = new Entry();
      m_Table.Attach(m_Entry_PathTo_sacd_extract_app, 1, 3, 3, 4, AttachOptions.Fill | AttachOptions.Expand, AttachOptions.Shrink, GUI.Padding, GUI.Padding);
      m_Entry_PathTo_sacd_extract_app.Text = AppSettings.Default._FormMain_PathTo_sacd_extract_app;
      m_Entry_PathTo_sacd_extract_app.Visible = !AppSettings.Default._FormMain_sacd_extract_app_visible;

      m_Button_Find_sacd_extract_app = new Button();
      m_Table.Attach(m_Button_Find_sacd_extract_app, 3, 4, 3, 4, AttachOptions.Fill | AttachOptions.Shrink, AttachOptions.Shrink, GUI.Padding, GUI.Padding);
      m_Button_Find_sacd_extract_app.Label = "...";
      m_Button_Find_sacd_extract_app.Visible = !AppSettings.Default._FormMain_sacd_extract_app_visible;

      m_MenuItem_ButtonReleaseEvent(this, new ButtonReleaseEventArgs()); // Display / Hide widgets

      // Notebook - Mode
      m_TabSingleFile = new TabSingleFile(this);
      m_TabMultipleFiles = new TabMultipleFiles(this);
      m_TabSingleFile.ShowAll();
      m_TabMultipleFiles.Show();

      m_Notebook_Mode = new Notebook();
      m_Notebook_Mode.AppendPage(m_TabSingleFile, new Gtk.Label("Single File"));
      m_Notebook_Mode.AppendPage(m_TabMultipleFiles, new Gtk.Label("Multiple Files"));
      m_Table.Attach(m_Notebook_Mode, 1, 4, 4, 5, AttachOptions.Fill | AttachOptions.Shrink, AttachOptions.Fill | AttachOptions.Expand, GUI.Padding, GUI.Padding);
      m_Notebook_Mode.Show();

      m_Notebook_Mode.CurrentPage = AppSettings.Default._FormMain_CurrentPageIndex;
      // Setting CurrentPage happens before the SwitchPage handler is attached, so no event fires
      // and the current tab has to be read here by hand.
      m_CurrentTab = (FuncTab)m_Notebook_Mode.CurrentPageWidget;

      // Progress & Stop & Run
      m_ProgressBar = new ProgressBar();
      m_Table.Attach(m_ProgressBar, 1, 2, 5, 6, AttachOptions.Fill | AttachOptions.Expand, AttachOptions.Fill, GUI.Padding, GUI.Padding);
      m_ProgressBar.Show();

      m_Button_Run = new Button();
      m_Table.Attach(m_Button_Run, 2, 3, 5, 6, AttachOptions.Fill | AttachOptions.Shrink, AttachOptions.Shrink, GUI.Padding, GUI.Padding);
      m_Button_Run.Label = "Run";
      m_Button_Run.Show();

      m_Button_Stop = new Button();
      m_Table.Attach(m_Button_Stop, 3, 4, 5, 6, AttachOptions.Fill | AttachOptions.Shrink, AttachOptions.Shrink, GUI.Padding, GUI.Padding);
      m_Button_Stop.Label = "Stop";
      m_Button_Stop.Sensitive = false;
      m_Button_Stop.Show();

      // StatusBar
      m_Statusbar = new Statusbar();
      m_Table.Attach(m_Statusbar, 0, 5, 6, 7, AttachOptions.Fill | AttachOptions.Shrink, AttachOptions.Fill, 0, 0);
      m_Statusbar.Show();

      // Spacings
      m_Table.SetColSpacing(0, 3);
      m_Table.SetColSpacing(1, 1);
      m_Table.SetColSpacing(2, 1);
      m_Table.SetColSpacing(3, 3);

      m_Table.SetRowSpacing(4, 2);
      m_Table.SetRowSpacing(5, 2);

      // Events handlers
      DeleteEvent += new DeleteEventHandler(_DeleteEvent);
      this.Destroyed += new EventHandler(_Destroyed);

      m_MenuItem.ButtonReleaseEvent += new ButtonReleaseEventHandler(m_MenuItem_ButtonReleaseEvent);
      m_Notebook_Mode.SwitchPage += new SwitchPageHandler(m_Notebook_Mode_SwitchPage);
      m_Button_Find_sacd_extract_app.Released += new EventHandler(m_Button_Find_sacd_extract_app_Released);
      m_Button_Run.Released += new EventHandler(m_Button_Run_Released);
      m_Button_Stop.Released += new EventHandler(m_Button_Stop_Released);

      // Flags 0 turn off GTK's default drop highlighting and handling. Only the link action is
      // accepted, and the data goes to the handler below.
      Gtk.Drag.DestSet(m_Entry_PathTo_sacd_extract_app, 0, Entry_PathTo_DragDrop_Targets, DragAction.Link);
      m_Entry_PathTo_sacd_extract_app.DragDataReceived += new DragDataReceivedHandler(m_Entry_PathTo_sacd_extract_app_DragDataReceived);

      // Appearance
      WindowPosition = WindowPosition.Center;
      // Position is restored only when both saved coordinates are positive, so a saved 0 falls
      // back to centring.
      if (AppSettings.Default._FormMain_X > 0 && AppSettings.Default._FormMain_Y > 0)
        Move(AppSettings.Default._FormMain_X, AppSettings.Default._FormMain_Y);

      // With no saved size the window takes two thirds of the screen in each dimension, dividing
      // first. For example, 1920x1080 gives 1280x720.
      if (AppSettings.Default._FormMain_Width > 0 && AppSettings.Default._FormMain_Height > 0)
        Resize(AppSettings.Default._FormMain_Width, AppSettings.Default._FormMain_Height);
      else
        Resize((Screen.Width / 3) * 2, (Screen.Height / 3) * 2);

      // Lets the starting page react to the path loaded from settings.
      m_CurrentTab.AppCommandOrPathChanged();
    }

    // Events handling methods
    private void _DeleteEvent(object o, DeleteEventArgs args) {
      // sacd_extract application path
      if (IsAppExists(m_Entry_PathTo_sacd_extract_app.Text))
        AppSettings.Default._FormMain_PathTo_sacd_extract_app = m_Entry_PathTo_sacd_extract_app.Text;

      // Stores the row's visibility. The constructor inverts this value and then toggles it back.
      AppSettings.Default._FormMain_sacd_extract_app_visible = m_Label_PathTo_sacd_extract_app.Visible;

      // Current Tab
      AppSettings.Default._FormMain_CurrentPageIndex = m_Notebook_Mode.CurrentPage;

      // FormMain widget (window) size
      int x, y, w, h;
      // Position and size are read while the window still exists, before the possible stop
      // question below.
      GetPosition(out x, out y);
      AppSettings.Default._FormMain_X = x;
      AppSettings.Default._FormMain_Y = y;

      GetSize(out w, out h);
      AppSettings.Default._FormMain_Width = w;
      AppSettings.Default._FormMain_Height = h;

      // Save Tabs (pages) settings
      for (int i = 0; i < m_Notebook_Mode.NPages; ++i) {
        FuncTab l_FuncTab = (FuncTab)m_Notebook_Mode.GetNthPage(i);
        l_FuncTab.SaveAppSettings();
      }

      // Save all current settings
      AppSettings.Default.Save();

      // Ask question about stopping extraction process, if it run
      if (Core.sacd_extract != null) {
        // Settings are already saved at this point, so they persist even if the user cancels
        // closing. If closing goes ahead, destruction triggers _Destroyed, which stops Core and
        // quits.
        MessageDialog l_AskStopMsg = new MessageDialog(this, DialogFlags.Modal,
                                                       MessageType.Question, ButtonsType.YesNo,
                                                       "Stop extraction?");
        // True means the user did not answer Yes. Setting RetVal to true then keeps the window
        // open.
        bool l_Answer = (ResponseType)l_AskStopMsg.Run() != ResponseType.Yes;
        l_AskStopMsg.Destroy();

        if (l_Answer) {
          // Cancel closing
          args.RetVal = true;
          return;
        }
      }
    }

    // Called when main window is destroyed
    private void _Destroyed(object sender, EventArgs e) {
      Core.Stop();
      Application.Quit();
    }

    private void m_MenuItem_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args) {
      // The label, entry and find button always toggle together, and the label's visibility
      // decides the arrow and the spacing below.
      m_Label_PathTo_sacd_extract_app.Visible = !m_Label_PathTo_sacd_extract_app.Visible;
      m_Entry_PathTo_sacd_extract_app.Visible = !m_Entry_PathTo_sacd_extract_app.Visible;
      m_Button_Find_sacd_extract_app.Visible = !m_Button_Find_sacd_extract_app.Visible;

      if (m_Label_PathTo_sacd_extract_app.Visible) {
        ((Label)m_MenuItem.Child).Text = m_MenuItem.Name + " ▲";
        // Rows 1 and 3 get spacing 5 when expanded and 0 when collapsed, so the hidden row leaves
        // no gap.
        m_Table.SetRowSpacing(1, 5);
        m_Table.SetRowSpacing(3, 5);
      }
      else {
        ((Label)m_MenuItem.Child).Text = m_MenuItem.Name + " ▼";
        m_Table.SetRowSpacing(1, 0);
        m_Table.SetRowSpacing(3, 0);
      }
    }

    private void m_Notebook_Mode_SwitchPage(object o, SwitchPageArgs args) {
      // The window works on whichever page is now current and lets it recheck the path.
      m_CurrentTab = (FuncTab)m_Notebook_Mode.CurrentPageWidget;
      m_CurrentTab.AppCommandOrPathChanged();
    }

    private void m_Entry_PathTo_sacd_extract_app_DragDataReceived(object o, Gtk.DragDataReceivedArgs args) {
      if (args.SelectionData.Length > 0 && args.SelectionData.Format == 8) /* 8 bit format */ {
        byte[] l_DataInBytes = args.SelectionData.Data;
        // Eight-bit selection data is decoded with Encoding.Default before it is parsed as a URI.
        string l_Data = Encoding.Default.GetString(l_DataInBytes);

        // Expects one absolute URI; any other text gets the warning.
        Uri l_Uri;
        // LocalPath turns a file URI into a filesystem path, which is then checked for an
        // executable.
        if (Uri.TryCreate(l_Data, UriKind.Absolute, out l_Uri) && IsAppExists(l_Uri.LocalPath)) {
          m_Entry_PathTo_sacd_extract_app.Text = l_Uri.LocalPath;
          m_CurrentTab.AppCommandOrPathChanged();

          // An accepted drop is saved straight away rather than waiting for the window to close.
          AppSettings.Default._FormMain_PathTo_sacd_extract_app = l_Uri.LocalPath;
          AppSettings.Default.Save();
        }
        else
          PathTo_sacd_extract_app_Warning();
      }
    }

    // Called when Push Button "Find sacd_extract app" is released
    private void m_Button_Find_sacd_extract_app_Released(object sender, EventArgs e) {
      FileChooserDialog l_Find_sacd_extract_app = new FileChooserDialog(string.Empty, this, FileChooserAction.Open, new object[] { "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept });
      // The chooser opens on the entry's path if it resolves to an executable, otherwise on the
      // saved path, otherwise on GTK's default location.
      if (IsAppExists(m_Entry_PathTo_sacd_extract_app.Text))
        l_Find_sacd_extract_app.SetFilename(m_Entry_PathTo_sacd_extract_app.Text);
      else if (IsAppExists(AppSettings.Default._FormMain_PathTo_sacd_extract_app))
        l_Find_sacd_extract_app.SetFilename(AppSettings.Default._FormMain_PathTo_sacd_extract_app);

      if (l_Find_sacd_extract_app.Run() == (int)ResponseType.Accept) {
        if (IsAppExists(l_Find_sacd_extract_app.Filename)) {
          m_Entry_PathTo_sacd_extract_app.Text = l_Find_sacd_extract_app.Filename;
          m_CurrentTab.AppCommandOrPathChanged();

          AppSettings.Default._FormMain_PathTo_sacd_extract_app = l_Find_sacd_extract_app.Filename;
          AppSettings.Default.Save();
        }
        else
          PathTo_sacd_extract_app_Warning();
      }
      // The dialog is destroyed whether it was accepted or cancelled.
      l_Find_sacd_extract_app.Destroy();
    }

    public void PathTo_sacd_extract_app_Warning() {
      // Modal, so the calling handler blocks until OK is pressed.
      MessageDialog l_Msg = new MessageDialog(this, DialogFlags.Modal, MessageType.Warning, ButtonsType.Ok, "<b>Incorrect specified path or app file</b>"
                                                                                                     + System.Environment.NewLine +
                                                                                                     "Reasons:" + System.Environment.NewLine +
                                                                                   " - file not exists" + System.Environment.NewLine +
                                                                                   " - access denied" + System.Environment.NewLine +
                                                                                   " - not an application file");
      l_Msg.Run();
      l_Msg.Destroy();
    }

    private void m_Button_Run_Released(object sender, EventArgs e) {
      // The buttons are switched before the tab runs, so a run that starts keeps Stop enabled. The
      // check after the call undoes this.
      m_Button_Run.Sensitive = false;
      m_Button_Stop.Sensitive = true;
      m_ProgressBar.Adjustment.Lower = 0;
      m_ProgressBar.Adjustment.Value = 0;
      // Upper is 101 because OperationProgress reports Value minus 1. The 101st tick reaches 101,
      // shown as 100%.
      m_ProgressBar.Adjustment.Upper = 100 + 1;

      m_CurrentTab.Run();
      // A tab that refused to start (a warning, or nothing to extract) is still sensitive, so
      // Run is offered again.
      if (m_CurrentTab.Sensitive) {
        m_Button_Run.Sensitive = true;
        m_Button_Stop.Sensitive = false;
      }
    }

    private void m_Button_Stop_Released(object sender, EventArgs e) {
      // The question is asked only while a process exists. Otherwise the interface is reset
      // without asking.
      if (Core.sacd_extract != null) {
        MessageDialog l_AskStopMsg = new MessageDialog(this, DialogFlags.Modal,
                                                       MessageType.Question, ButtonsType.YesNo,
                                                       "Stop extraction?");
        // True means the user did not answer Yes, so stopping is abandoned and the buttons stay as
        // they are.
        bool l_Answer = (ResponseType)l_AskStopMsg.Run() != ResponseType.Yes;
        l_AskStopMsg.Destroy();

        if (l_Answer)
          return;
      }

      Core.Stop();
      m_Button_Stop.Sensitive = false;
      m_Button_Run.Sensitive = true;
      m_ProgressBar.Adjustment.Value = 0;
      m_Statusbar.Push(0, "Extraction has stopped");
    }

    private bool IsAppExists(string in_CommandOrPath) {
      // Fallback folders, each with separators on both sides, so a bare name can be joined
      // directly onto them.
      string[] l_SearchPath = new string[] { System.IO.Path.DirectorySeparatorChar + "bin" + System.IO.Path.DirectorySeparatorChar,
                                             System.IO.Path.DirectorySeparatorChar + "sbin" + System.IO.Path.DirectorySeparatorChar,
                                             System.IO.Path.DirectorySeparatorChar + "usr" + System.IO.Path.DirectorySeparatorChar + "bin" + System.IO.Path.DirectorySeparatorChar,
                                             System.IO.Path.DirectorySeparatorChar + "usr" + System.IO.Path.DirectorySeparatorChar + "sbin" + System.IO.Path.DirectorySeparatorChar };

      // The argument is first tried as given, whether absolute or relative to the working
      // directory, and then appended to each folder in turn. For example, "sacd_extract" is tried
      // as "/usr/bin/sacd_extract" on a system that uses "/" as the separator.
      if (File.Exists(in_CommandOrPath) && IsApp(in_CommandOrPath))
        return true;
      else
        foreach (string l_Folder in l_SearchPath) {
          string l_FileToCheck = (l_Folder + in_CommandOrPath);
          if (File.Exists(l_FileToCheck) && IsApp(l_FileToCheck))
            return true;
        }

      return false;
    }

    private bool IsApp(string in_Path) {
      // A file counts as an application only when Core reports the application/x-executable MIME
      // type.
      return Core.CheckFileMIMEType(in_Path, Core.MIMEType.APPLICATION_X_EXECUTABLE);
    }

    public string GetAppCommandOrPath() {
      // Returns the raw entry text without checking it, so it may be a bare command name resolved
      // only through the search folders.
      return m_Entry_PathTo_sacd_extract_app.Text;
    }

    /// <summary>
    /// The public form checks the entry's current text against the same rules.
    /// </summary>
    public bool IsAppExists() {
      return IsAppExists(m_Entry_PathTo_sacd_extract_app.Text);
    }

    public void SetStatusBarMessage(string in_Message) {
      m_Statusbar.Push(0, in_Message);
    }

    public void OperationProgress(object o, EventArgs args) {
      // Each call advances the bar by one. The message shows Value minus 1, so the first tick
      // reports 0%.
      m_ProgressBar.Adjustment.Value += 1;
      m_Statusbar.Push(0, "Complete " + (m_ProgressBar.Adjustment.Value - 1).ToString() + "%");
    }

    public void OperationComplete(object o, EventArgs args) {
      // Puts the buttons and bar back to idle, the same way Stop does but without calling
      // Core.Stop.
      m_Button_Stop.Sensitive = false;
      m_Button_Run.Sensitive = true;
      m_ProgressBar.Adjustment.Value = 0;
      m_Statusbar.Push(0, "Extraction done");
    }
  }
}
