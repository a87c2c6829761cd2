/*
 * Builds a batch tab for extracting several DSD disc images at once. It shows a list of images
 * with option checkboxes for each one, a track list for the single selected image, and an output
 * folder. The real option state lives in the backend's image collection, which is keyed by Guid.
 * Each files-list row carries its Guid in a hidden column, and a Guid-to-row dictionary lets
 * backend change events find the row to redraw. Images are handed to the backend on thread-pool
 * threads and their rows are added back on the GTK thread; extraction also runs on the pool while
 * the tab is disabled. Panel visibility and the save folder persist in the application settings.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace sacd_extract_GUI
{
    /// <summary>
    /// Lays its widgets out by grid position through the Attach calls on itself. Every widget field
    /// is created once in the constructor and kept for the tab's lifetime.
    /// </summary>
    public class TabMultipleFiles: FuncTab
    {
        /// <summary>
        /// The main window. It supplies the sacd_extract app check, the command or path passed to
        /// the backend, the drag-and-drop target list, the progress and completion callbacks, and
        /// the parent for every dialog.
        /// </summary>
        public FormMain                             Owner;

        private Gtk.HBox                            m_HBox_Treeviews;

        /// <summary>
        /// Two-cell header. The files label stretches to fill the width, and the params button
        /// keeps its natural size at the right.
        /// </summary>
        private Gtk.Table                           m_Table_FilesHeader;
        private Gtk.Label                           m_Label_Files;
        private Gtk.Button                          m_Button_ParamsShow;

        /// <summary>
        /// Holds the option cheat sheet. The params button shows or hides it, and the state is kept
        /// in settings.
        /// </summary>
        private Gtk.Frame                           m_Frame_Params;

        private Gtk.Label                           m_Label_Params;

        private Gtk.TreeView                        m_TreeView_Files;
        private Gtk.ScrolledWindow                  m_TreeView_Files_Scroll;
        /// <summary>
        /// Eleven model columns: an active flag, the image path, seven option flags, the track
        /// selection text and a hidden Guid. No view column shows the Guid, but every handler uses
        /// it to reach the backend record.
        /// </summary>
        private Gtk.ListStore                       m_ListStore_Files;

        private Gtk.TreeView                        m_TreeView_Tracks;
        /// <summary>
        /// The tracks pane is hidden or shown by removing this scroll window from the treeview box
        /// or adding it back, not by changing visibility. Its Parent therefore tells whether the
        /// pane is shown.
        /// </summary>
        private Gtk.ScrolledWindow                  m_TreeView_Tracks_Scroll;
        /// <summary>
        /// Filled only while exactly one image is selected. Its rows come straight from that
        /// image's track list, whose entries must match Boolean, Int32 and String in that order.
        /// </summary>
        private Gtk.ListStore                       m_ListStore_Tracks;

        private Gtk.HBox                            m_HBox_Buttons_Files;
        private Gtk.Button                          m_Button_AddISOFile;
        private Gtk.Button                          m_Button_DeleteISOFile;
        private Gtk.Button                          m_Button_SelectTracks;

        private Gtk.Label                           m_Label_PathTo_Save;
        private Gtk.Entry                           m_Entry_PathTo_Save;
        private Gtk.Button                          m_Button_Find_Save;

        /// <summary>
        /// Maps each image's Guid to its files-list row, so a backend change event that carries
        /// only the Guid can update the matching cells. Entries are added in AddISODone and removed
        /// together with their row on delete.
        /// </summary>
        private Dictionary<Guid, Gtk.TreeIter>      m_TreeView_Files_Bind;

        /// <summary>
        /// Builds the tab top to bottom: header, params frame, the two tree views, the button row
        /// and the save-path row. It then wires the handlers and drag-and-drop; restored settings
        /// decide the starting panel visibility and save folder.
        /// </summary>
        public TabMultipleFiles(FormMain in_Owner)
            : base(17, 3, false)
        {
            this.m_TreeView_Files_Bind              = new Dictionary<Guid,Gtk.TreeIter>();

            this.Owner                              = in_Owner;
            // Cheat-sheet text. Its lines name the same seven options as the files list's flag
            // columns 2 to 8, in the same order.
            String tTemp_Label_Params               = "-2\t: Export two channel tracks (default)"           + Environment.NewLine +
                                                      "-m\t: Export multi-channel tracks"                   + Environment.NewLine +
                                                      "-e\t: output as Philips DSDIFF (Edit Master) file"   + Environment.NewLine +
                                                      "-p\t: output as Philips DSDIFF file"                 + Environment.NewLine +
                                                      "-s\t: output as Sony DSF file"                       + Environment.NewLine +
                                                      "-c\t: convert DST to DSD"                            + Environment.NewLine +
                                                      "-C\t: Export a CUE Sheet";

            //---------------------------
            //at -1, 0
            this.m_Table_FilesHeader                = new Gtk.Table(1, 2, false);
            {
                // Spans grid columns 1 and 2 of row 1, the same span as the params frame below.
                this.Attach(child: this.m_Table_FilesHeader,
                            left_attach: 1, right_attach: 3,
                            top_attach: 1, bottom_attach: 2,
                            xoptions: Gtk.AttachOptions.Fill,
                            yoptions: Gtk.AttachOptions.Shrink,
                            xpadding: GUI.Padding,
                            ypadding: GUI.Padding);
            //at  0, 0
                this.m_Label_Files                  = new Gtk.Label("DSD *.iso Files: (drag&drop avail)");
                {
                    // Left-aligns the text and pushes it to the bottom of its cell, so it lines up
                    // with the lower edge of the header row.
                    this.m_Label_Files.SetAlignment(0.0F, 1.0F);
                    this.m_Table_FilesHeader.Attach(child: this.m_Label_Files,
                                                    left_attach: 0, right_attach: 1,
                                                    top_attach: 0, bottom_attach: 1,
                                                    xoptions: Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill,
                                                    yoptions: Gtk.AttachOptions.Shrink,
                                                    xpadding: GUI.Padding,
                                                    ypadding: GUI.Padding);
                }
            //at  1, 0
                this.m_Button_ParamsShow            = new Gtk.Button("params list ");
                {
                    // Name keeps the bare caption. The Released handler rebuilds Label as Name
                    // plus one arrow, so repeated toggles swap the arrow instead of piling arrows
                    // onto the text.
                    this.m_Button_ParamsShow.Name   = "params list ";                      //hack for change label
                    this.m_Table_FilesHeader.Attach(child: this.m_Button_ParamsShow,
                                                    left_attach: 1, right_attach: 2,
                                                    top_attach: 0, bottom_attach: 1,
                                                    xoptions: Gtk.AttachOptions.Shrink,
                                                    yoptions: Gtk.AttachOptions.Shrink,
                                                    xpadding: GUI.Padding,
                                                    ypadding: GUI.Padding);
                }
            }
            //hack for proper show alignment
            m_Table_FilesHeader.ShowAll();
            //at -1, 1
            this.m_Frame_Params                     = new Gtk.Frame();
            {
                // Sits in row 2, between the header and the tree views. Shrink keeps the row no
                // taller than the label inside the frame.
                this.Attach(child: this.m_Frame_Params,
                            left_attach: 1, right_attach: 3,
                            top_attach: 2, bottom_attach: 3,
                            xoptions: Gtk.AttachOptions.Fill,
                            yoptions: Gtk.AttachOptions.Shrink,
                            xpadding: GUI.Padding,
                            ypadding: GUI.Padding);
                // Set to the inverse of the saved flag because the next call toggles it once. With
                // the flag saved as true, Visible is first set to false; the toggle makes it true,
                // writes true back to settings and sets the ▲ caption. The handler is called by
                // hand here and is wired to Released only near the end of the constructor.
                this.m_Frame_Params.Visible         = ! AppSettings.Default._TabMultipleFile_Params_Visible;
                this.m_Button_ParamsShow_Released(this, new EventArgs());
            }

            this.m_Label_Params = new Gtk.Label(tTemp_Label_Params);
            this.m_Frame_Params.Add(this.m_Label_Params);

            //that's needed because frame was hidden at m_Frame_Params.ShowAll()
            //not needed for buttons too..bcs Buttons.Visible == true at default
            this.m_Label_Params.Show();
            //---------------------------
            //at -1, 2
            this.m_HBox_Treeviews                   = new Gtk.HBox(false, (Int32)GUI.Padding);
            {
                // Spans all four grid columns of row 3. It is the only child with vertical Expand,
                // so any extra window height goes to the two lists.
                this.Attach(child: this.m_HBox_Treeviews,
                            left_attach: 0, right_attach: 4,
                            top_attach: 3, bottom_attach: 4,
                            xoptions: Gtk.AttachOptions.Shrink | Gtk.AttachOptions.Fill,
                            yoptions: Gtk.AttachOptions.Fill | Gtk.AttachOptions.Expand,
                            xpadding: GUI.Padding,
                            ypadding: GUI.Padding);
            }
            //at  0, 2
            this.m_ListStore_Files          = new Gtk.ListStore(typeof(Boolean),    //at_0
                                                                typeof(String),     //at_1 path
                                                                typeof(Boolean),    //at_2 "-2"
                                                                typeof(Boolean),    //at_3 "-m"
                                                                typeof(Boolean),    //at_4 "-e"
                                                                typeof(Boolean),    //at_5 "-p"
                                                                typeof(Boolean),    //at_6 "-s"
                                                                typeof(Boolean),    //at_7 "-c"
                                                                typeof(Boolean),    //at_8 "-C"
                                                                typeof(String),     //at_9 selected tracks
                                                                typeof(Guid));      //at_10 hidden uniqueidentifier
            this.m_TreeView_Files           = new Gtk.TreeView(this.m_ListStore_Files);
            {
                // Multiple selection lets Remove delete several images at once. The track list,
                // however, fills only when exactly one image is selected.
                this.m_TreeView_Files.Selection.Mode    = Gtk.SelectionMode.Multiple;

                // Each toggle column gets its own renderer and handler, because the handler
                // receives only a row path and must know which model column and backend flag it
                // edits.
                Gtk.CellRendererToggle zCell0 = new Gtk.CellRendererToggle();
                Gtk.CellRendererToggle zCell2 = new Gtk.CellRendererToggle();
                Gtk.CellRendererToggle zCell3 = new Gtk.CellRendererToggle();
                Gtk.CellRendererToggle zCell4 = new Gtk.CellRendererToggle();
                Gtk.CellRendererToggle zCell5 = new Gtk.CellRendererToggle();
                Gtk.CellRendererToggle zCell6 = new Gtk.CellRendererToggle();
                Gtk.CellRendererToggle zCell7 = new Gtk.CellRendererToggle();
                Gtk.CellRendererToggle zCell8 = new Gtk.CellRendererToggle();

                // These handlers never write the store. They change the backend flag, and the cell
                // is redrawn through the matching Handle…Changed callback.
                zCell0.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Files_column0_renderer_CellToggled);
                zCell2.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Files_column2_renderer_CellToggled);
                zCell3.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Files_column3_renderer_CellToggled);
                zCell4.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Files_column4_renderer_CellToggled);
                zCell5.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Files_column5_renderer_CellToggled);
                zCell6.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Files_column6_renderer_CellToggled);
                zCell7.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Files_column7_renderer_CellToggled);
                zCell8.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Files_column8_renderer_CellToggled);

                //at   0
                this.m_TreeView_Files.AppendColumn(String.Empty, zCell0,     new Object[] {"active", 0});
                //at   1
                this.m_TreeView_Files.AppendColumn("Path to DSD *.iso",
                                                   new Gtk.CellRendererText(),
                                                   new Object[] {"text",   1});
                //at   2
                this.m_TreeView_Files.AppendColumn("-2", zCell2,    new Object[] {"active", 2});
                //at   3
                this.m_TreeView_Files.AppendColumn("-m", zCell3,    new Object[] {"active", 3});
                //at   4
                this.m_TreeView_Files.AppendColumn("-e", zCell4,    new Object[] {"active", 4});
                //at   5
                this.m_TreeView_Files.AppendColumn("-p", zCell5,    new Object[] {"active", 5});
                //at   6
                this.m_TreeView_Files.AppendColumn("-s", zCell6,    new Object[] {"active", 6});
                //at   7
                this.m_TreeView_Files.AppendColumn("-c", zCell7,    new Object[] {"active", 7});
                //at   8
                this.m_TreeView_Files.AppendColumn("-C", zCell8,    new Object[] {"active", 8});
                //at   9
                this.m_TreeView_Files.AppendColumn("Tracks",
                                                   new Gtk.CellRendererText(),
                                                   new Object[] {"text",   9});

                // Column 1 sorts with a managed comparer. Header clicks set the sort order
                // explicitly instead of relying on the view's built-in sort column.
                this.m_ListStore_Files.SetSortFunc(1, this.m_TreeView_Files_comparer_column1);

                // By the append order above, Columns[1] is the path view and Columns[9] is the
                // track text view. Inserting a column before them shifts these indexes.
                Gtk.TreeViewColumn tCol1 = this.m_TreeView_Files.Columns[1];
                Gtk.TreeViewColumn tCol9 = this.m_TreeView_Files.Columns[9];
                tCol1.Resizable          = true;
                tCol1.Clickable          = true;
                // Each click takes its order from SetSortOrder and re-sorts the store on model
                // column 1 in that direction.
                tCol1.Clicked           += delegate
                    {
                        tCol1.SortOrder         = this.SetSortOrder(tCol1);
                        tCol1.SortIndicator     = true;
                        this.m_ListStore_Files.SetSortColumnId(1, tCol1.SortOrder);
                    };
                tCol9.Resizable          = true;
            }
            this.m_TreeView_Files_Scroll    = new Gtk.ScrolledWindow();
            {
                this.m_TreeView_Files_Scroll.Add(this.m_TreeView_Files);
                this.m_HBox_Treeviews.Add(this.m_TreeView_Files_Scroll);
            }
            //at  1, 2
            this.m_ListStore_Tracks         = new Gtk.ListStore(typeof(Boolean),    //at_0
                                                                typeof(Int32),      //at_1 n.
                                                                typeof(String));    //at_2 Title
            this.m_TreeView_Tracks          = new Gtk.TreeView(this.m_ListStore_Tracks);
            {
                // The track view has a single toggle column. Its handler writes the cell and tells
                // the backend which track changed.
                Gtk.CellRendererToggle zCell0 = new Gtk.CellRendererToggle();

                zCell0.Toggled += new Gtk.ToggledHandler(this.m_TreeView_Tracks_column0_renderer_CellToggled);

                //at   0
                this.m_TreeView_Tracks.AppendColumn(String.Empty,   zCell0,     new Object[] {"active", 0});
                //at   1
                this.m_TreeView_Tracks.AppendColumn("n.",
                                                    new Gtk.CellRendererText(),
                                                    new Object[] {"text",   1});
                //at   2
                this.m_TreeView_Tracks.AppendColumn("Title",
                                                    new Gtk.CellRendererText(),
                                                    new Object[] {"text",   2});

                // Number and title sort through managed comparers, in the same explicit way as the
                // files path column.
                this.m_ListStore_Tracks.SetSortFunc(1, this.m_TreeView_Tracks_comparer_column1);
                this.m_ListStore_Tracks.SetSortFunc(2, this.m_TreeView_Tracks_comparer_column2);

                Gtk.TreeViewColumn tCol1 = this.m_TreeView_Tracks.Columns[1];
                Gtk.TreeViewColumn tCol2 = this.m_TreeView_Tracks.Columns[2];
                tCol1.Clickable          = true;
                // Clicking one header clears the other header's indicator. The other column's next
                // click therefore starts from ascending again.
                tCol1.Clicked           += delegate {
                                                        tCol1.SortOrder         = this.SetSortOrder(tCol1);
                                                        tCol1.SortIndicator     = true;
                                                        tCol2.SortIndicator     = false;

                                                        this.m_ListStore_Tracks.SetSortColumnId(1, tCol1.SortOrder);
                                                    };
                tCol2.Clickable          = true;
                tCol2.Clicked           += delegate {
                                                        tCol2.SortOrder         = this.SetSortOrder(tCol2);
                                                        tCol1.SortIndicator     = false;
                                                        tCol2.SortIndicator     = true;

                                                        this.m_ListStore_Tracks.SetSortColumnId(2, tCol2.SortOrder);
                                                    };
            }
            this.m_TreeView_Tracks_Scroll   = new Gtk.ScrolledWindow();
            {
                this.m_TreeView_Tracks_Scroll.Add(this.m_TreeView_Tracks);
                // The pane is added here only when the saved flag is false. The SelectTracks call
                // below then toggles it, so the pane ends up shown exactly when the flag was saved
                // as true, with the matching arrow.
                if (!AppSettings.Default._TabMultipleFile_Tracks_Visible)
                {
                    this.m_HBox_Treeviews.Add(this.m_TreeView_Tracks_Scroll);
                }
            }
            //hack for proper show alignment
            this.m_HBox_Treeviews.ShowAll();
            //---------------------------
            //at -1, 3
            this.m_HBox_Buttons_Files           = new Gtk.HBox(true, 0);
            {
                this.Attach(child: this.m_HBox_Buttons_Files,
                            left_attach: 0, right_attach: 4,
                            top_attach: 4, bottom_attach: 5,
                            xoptions: Gtk.AttachOptions.Shrink | Gtk.AttachOptions.Fill,
                            yoptions: Gtk.AttachOptions.Shrink,
                            xpadding: GUI.Padding,
                            ypadding: GUI.Padding);
            }
            // Homogeneous box of five equal cells. Empty labels at both ends act as spacers, so
            // the three buttons sit in the middle with equal widths.
            this.m_HBox_Buttons_Files.Add(new Gtk.Label());
            this.m_Button_AddISOFile    = new Gtk.Button();
            {
                this.m_HBox_Buttons_Files.Add(this.m_Button_AddISOFile);
                this.m_Button_AddISOFile.Label              = "Add *.iso file";
            }
            this.m_Button_DeleteISOFile = new Gtk.Button();
            {
                this.m_HBox_Buttons_Files.Add(this.m_Button_DeleteISOFile);
                this.m_Button_DeleteISOFile.Label           = "Remove";
                // Stays insensitive until the selection handler sees at least one selected row.
                this.m_Button_DeleteISOFile.Sensitive       = false;
            }
            this.m_Button_SelectTracks  = new Gtk.Button();
            {
                this.m_HBox_Buttons_Files.Add(this.m_Button_SelectTracks);
                this.m_Button_SelectTracks.Label            = "Select Tracks";
                // Name holds the bare caption so the arrow suffix can be replaced on each toggle,
                // as with the params button.
                this.m_Button_SelectTracks.Name             = "Select Tracks";
                //hack for correct show arrow at start UP/DOWN position
                this.m_Button_SelectTracks_Released(this, new EventArgs());
            }
            this.m_HBox_Buttons_Files.Add(new Gtk.Label());
            //hack for proper show alignment
                this.m_HBox_Buttons_Files.ShowAll();
            //---------------------------
            //at -1, 4
            this.m_Label_PathTo_Save                = new Gtk.Label("Path to save: (drag&drop avail)");
            {
                this.m_Label_PathTo_Save.SetAlignment(0.0F, 1.0F);
                this.Attach(child: this.m_Label_PathTo_Save,
                            left_attach: 1, right_attach: 2,
                            top_attach: 5, bottom_attach: 6,
                            xoptions: Gtk.AttachOptions.Fill,
                            yoptions: Gtk.AttachOptions.Shrink,
                            xpadding: GUI.Padding,
                            ypadding: GUI.Padding);
                // Shown one by one, because none of the container ShowAll calls above reach
                // widgets attached straight to the tab.
                this.m_Label_PathTo_Save.Show();
            }
            this.m_Entry_PathTo_Save                = new Gtk.Entry();
            {
                this.Attach(child: this.m_Entry_PathTo_Save,
                            left_attach: 1, right_attach: 2,
                            top_attach: 6, bottom_attach: 7,
                            xoptions: Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill,
                            yoptions: Gtk.AttachOptions.Shrink,
                            xpadding: GUI.Padding,
                            ypadding: GUI.Padding);
                // Starts from the saved folder, which may no longer exist. Run, SaveAppSettings
                // and the folder picker each check it again before using it.
                this.m_Entry_PathTo_Save.Text       = AppSettings.Default._TabMultipleFile_PathTo_Save;
                this.m_Entry_PathTo_Save.Show();
            }
            this.m_Button_Find_Save                 = new Gtk.Button();
            {
                this.Attach(child: this.m_Button_Find_Save,
                            left_attach: 2, right_attach: 3,
                            top_attach: 6, bottom_attach: 7,
                            xoptions: Gtk.AttachOptions.Shrink | Gtk.AttachOptions.Fill,
                            yoptions: Gtk.AttachOptions.Shrink,
                            xpadding: GUI.Padding,
                            ypadding: GUI.Padding);
                // Opens the folder picker, which seeds itself from this entry or the saved folder.
                this.m_Button_Find_Save.Label       = "...";
                this.m_Button_Find_Save.Show();
            }
            //---------------------------
            this.SetColSpacing(0, 3);
            // Widens the gaps beside the content columns and below rows 4 and 6.
            this.SetColSpacing(1, 1);
            this.SetColSpacing(2, 3);
            this.SetRowSpacing(4, 2);
            this.SetRowSpacing(6, 2);
            //---------------------------
            this.m_Button_ParamsShow.Released                       += this.m_Button_ParamsShow_Released;
            // Events are wired only after every widget exists. The params and select-tracks
            // handlers were already called by hand above to set their starting state.
            this.m_Button_AddISOFile.Released                       += this.m_Button_AddISOFile_Released;
            this.m_Button_DeleteISOFile.Released                    += this.m_Button_DeleteISOFile_Released;
            this.m_TreeView_Files.Selection.Changed                 += this.m_TreeView_Files_Selection_Changed;
            this.m_Button_SelectTracks.Released                     += this.m_Button_SelectTracks_Released;
            this.m_Button_Find_Save.Released                        += this.m_Button_Find_Save_Released;
            //---------------------------
            Gtk.Drag.DestSet(this.m_Entry_PathTo_Save,
                             0,
                             this.Owner.Entry_PathTo_DragDrop_Targets,
                             Gdk.DragAction.Link);
            // The file list is both a drag source and a drop target for the owner's target list
            // with the Link action. Drops on it arrive in m_TreeView_Files_DragDataReceived.
            this.m_TreeView_Files.EnableModelDragSource(Gdk.ModifierType.ControlMask,
                                                         this.Owner.Entry_PathTo_DragDrop_Targets,
                                                         Gdk.DragAction.Link);
            this.m_TreeView_Files.EnableModelDragDest(this.Owner.Entry_PathTo_DragDrop_Targets,
                                                      Gdk.DragAction.Link);
            // Both drop handlers decode the payload as text addresses. The entry accepts one
            // folder, and the list accepts one or more images.
            this.m_TreeView_Files.DragDataReceived                  += this.m_TreeView_Files_DragDataReceived;
            this.m_Entry_PathTo_Save.DragDataReceived               += this.m_Entry_PathTo_Save_DragDataReceived;
        }

        /// <summary>
        /// Settings are read directly in the constructor, so nothing is reloaded here.
        /// </summary>
        public override void LoadAppSettings()
        {            
        }

        /// <summary>
        /// Nothing is cached: the app command or path is fetched from the owner each time an image
        /// is added or a run starts.
        /// </summary>
        public override void AppCommandOrPathChanged()
        {
        }

        public override void SaveAppSettings()
        {
            // Saves only when the text names an existing folder. The other branches save the
            // folder straight away when it is chosen.
            if (Directory.Exists(this.m_Entry_PathTo_Save.Text))
            {
                AppSettings.Default._TabMultipleFile_PathTo_Save    = this.m_Entry_PathTo_Save.Text;
            }
        }
        #region Core - Extract
        /// <summary>
        /// Starts extraction of the whole batch on a thread pool thread. The tab is disabled once
        /// the checks pass, so the list and options can't change during the run. ExtractTracksDone
        /// enables it again on the GTK thread.
        /// </summary>
        public override void Run()
        {
            // The app is checked before the folder. Each failure shows its own warning and returns
            // with the tab still enabled.
            if (!this.Owner.IsAppExists())
            {
                this.Owner.PathTo_sacd_extract_app_Warning();
                return;
            }
            if (!Directory.Exists(this.m_Entry_PathTo_Save.Text))
            {
                this.PathTo_Save_Warning();
                return;
            }
            // Positional contract with the backend worker: app command or path, output folder,
            // then the progress and done callbacks. Both callbacks post their work to the GTK
            // thread, so they may be called from the worker thread.
            Object[] tArgs = new Object[] {
                                            this.Owner.GetAppCommandOrPath(),
                                            this.m_Entry_PathTo_Save.Text,
                                            new EventHandler(this.ExtractTracksProgressChanged),
                                            new EventHandler(this.ExtractTracksDone)
                                          };
            // Disabled before queuing, so no click can reach the tab between queuing the work and
            // the worker starting.
            this.Sensitive                      = false;
            ThreadPool.QueueUserWorkItem(new WaitCallback(Backend.MultipleFiles.ExtractTracks), tArgs);
        }

        private void ExtractTracksProgressChanged(Object        o,
                                                  EventArgs     args)
        {
            // Only forwards to the owner's progress display on the GTK thread; the sender and
            // arguments are dropped.
            Gtk.Application.Invoke(new EventHandler(this.Owner.OperationProgress));
        }

        private void ExtractTracksDone(Object      o,
                                           EventArgs   args)
        {
            // The sender must be a boxed Boolean. True posts the owner's completion notice; false
            // skips it.
            if ((Boolean)o)
            {
                Gtk.Application.Invoke(new EventHandler(this.Owner.OperationComplete));
            }
            // Posted after the completion notice, so the tab is re-enabled on the GTK thread
            // whether or not the run succeeded.
            Gtk.Application.Invoke(new EventHandler((e, _args) =>
                                    {
                                        this.Sensitive      = true;
                                    }));
        }
        #endregion
        //---------------------------
        #region UI_Responses
        private void m_Button_ParamsShow_Released(Object        sender,
                                                  EventArgs     e)
        {
            // Plain toggle that also writes the new state to settings. The caption shows ▲ while
            // the cheat sheet is visible and ▼ while it is hidden.
            this.m_Frame_Params.Visible             = !this.m_Frame_Params.Visible;
            AppSettings.Default._TabMultipleFile_Params_Visible = this.m_Frame_Params.Visible;
            if (this.m_Frame_Params.Visible)
            {
                this.m_Button_ParamsShow.Label      = this.m_Button_ParamsShow.Name + " ▲";
            }
            else
            {
                this.m_Button_ParamsShow.Label      = this.m_Button_ParamsShow.Name + " ▼";
            }
        }
        #region IDE_WORKAROUND_Xamarin.Studio.AE.3.2.2_Gtk#.2.12.21_SortFunc_ExeptionWhenClickOnHeader
        //folowing methods contains workaround with comparer delegates
        private Gtk.SortType SetSortOrder(Gtk.TreeViewColumn    in_Column)
        {
            // Only a column that already shows its indicator flips its order. Any other column,
            // including one clicked for the first time, starts at Ascending. Example: three clicks
            // on the path header give ascending, then descending, then ascending.
            if (in_Column.SortIndicator)
            {
                switch (in_Column.SortOrder)
                {
                    case Gtk.SortType.Ascending:
                        {
                            return Gtk.SortType.Descending;
                        }
                    case Gtk.SortType.Descending:
                        {
                            return Gtk.SortType.Ascending;
                        }
                }               
            }
            // Also reached for any SortOrder outside the two cases above.
            return Gtk.SortType.Ascending;
        }
        
        /// <summary>
        /// Orders rows by path text with the default string comparer. That comparison is
        /// culture-sensitive and places a null path before any string.
        /// </summary>
        private Int32 m_TreeView_Files_comparer_column1(Gtk.TreeModel           model,
                                                        Gtk.TreeIter            tia,
                                                        Gtk.TreeIter            tib)
        {
            return Comparer<String>.Default.Compare((String)model.GetValue(tia, 1),
                                                    (String)model.GetValue(tib, 1));
        }
        #endregion
        /// <summary>
        /// Flips the image's Active flag in the backend record, found through the row's hidden
        /// Guid. The checkbox itself changes only when the record's ActiveChanged event reaches
        /// HandleActiveChanged.
        /// </summary>
        private void m_TreeView_Files_column0_renderer_CellToggled(Object       o,
                                                                   Gtk.ToggledArgs
                                                                                args)
        {
            Gtk.TreeIter    tIter;
            // GetIter fails for a path with no row, and then nothing changes.
            if (this.m_ListStore_Files.GetIter(out tIter,
                                               new Gtk.TreePath(args.Path)))
            {
                Boolean     tIsActive               = (Boolean)this.m_ListStore_Files.GetValue(tIter, 0);
                Guid        tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);

                Backend.MultipleFiles.ISOFiles[tUniqueIdentifier].Active
                                                    = !tIsActive;
            }
        }

        /// <summary>
        /// Same pattern as column 0, for the -2 flag in model column 2; columns 3 to 8 repeat it
        /// with their own flags.
        /// </summary>
        private void m_TreeView_Files_column2_renderer_CellToggled(Object       o,
                                                                   Gtk.ToggledArgs
                                                                                args)
        {
            Gtk.TreeIter    tIter;
            if (this.m_ListStore_Files.GetIter(out tIter,
                                               new Gtk.TreePath(args.Path)))
            {
                Boolean     t_2                     = (Boolean)this.m_ListStore_Files.GetValue(tIter, 2);
                Guid        tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);
                Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._2
                                                    = !t_2;
            }
        }
        
        /// <summary>
        /// Flips the -m flag (model column 3) in the backend record. The cell follows through
        /// Handle_m_Changed.
        /// </summary>
        private void m_TreeView_Files_column3_renderer_CellToggled(Object       o,
                                                                   Gtk.ToggledArgs
                                                                                args)
        {
            Gtk.TreeIter    tIter;
            if (this.m_ListStore_Files.GetIter(out tIter,
                                               new Gtk.TreePath(args.Path)))
            {
                Boolean     tm                      = (Boolean)this.m_ListStore_Files.GetValue(tIter, 3);
                Guid        tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);
                Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._m
                                                    = !tm;
            }
        }
        
        /// <summary>
        /// Flips the -e flag (model column 4) in the backend record. The cell follows through
        /// Handle_e_Changed.
        /// </summary>
        private void m_TreeView_Files_column4_renderer_CellToggled(Object       o,
                                                                   Gtk.ToggledArgs
                                                                                args)
        {
            Gtk.TreeIter    tIter;
            if (this.m_ListStore_Files.GetIter(out tIter,
                                               new Gtk.TreePath(args.Path)))
            {
                Boolean     te                      = (Boolean)this.m_ListStore_Files.GetValue(tIter, 4);
                Guid        tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);
                Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._e
                                                    = !te;
            }
        }
        
        /// <summary>
        /// Flips the -p flag (model column 5) in the backend record. The cell follows through
        /// Handle_p_Changed.
        /// </summary>
        private void m_TreeView_Files_column5_renderer_CellToggled(Object       o,
                                                                   Gtk.ToggledArgs
                                                                                args)
        {
            Gtk.TreeIter    tIter;
            if (this.m_ListStore_Files.GetIter(out tIter,
                                               new Gtk.TreePath(args.Path)))
            {
                Boolean     tp                      = (Boolean)this.m_ListStore_Files.GetValue(tIter, 5);
                Guid        tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);
                Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._p
                                                    = !tp;
            }
        }
        
        /// <summary>
        /// Flips the -s flag (model column 6) in the backend record. The cell follows through
        /// Handle_s_Changed.
        /// </summary>
        private void m_TreeView_Files_column6_renderer_CellToggled(Object       o,
                                                                   Gtk.ToggledArgs
                                                                                args)
        {
            Gtk.TreeIter    tIter;
            if (this.m_ListStore_Files.GetIter(out tIter,
                                               new Gtk.TreePath(args.Path)))
            {
                Boolean     ts                      = (Boolean)this.m_ListStore_Files.GetValue(tIter, 6);
                Guid        tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);
                Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._s
                                                    = !ts;
            }
        }
        
        /// <summary>
        /// Flips the -c flag (model column 7) in the backend record. The cell follows through
        /// Handle_c_Changed.
        /// </summary>
        private void m_TreeView_Files_column7_renderer_CellToggled(Object       o,
                                                                   Gtk.ToggledArgs
                                                                                args)
        {
            Gtk.TreeIter    tIter;
            if (this.m_ListStore_Files.GetIter(out tIter,
                                               new Gtk.TreePath(args.Path)))
            {
                Boolean     tc                      = (Boolean)this.m_ListStore_Files.GetValue(tIter, 7);
                Guid        tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);
                Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._c
                                                    = !tc;
            }
        }
        
        /// <summary>
        /// Flips the -C flag (model column 8) in the backend record. The cell follows through
        /// Handle_C_Changed.
        /// </summary>
        private void m_TreeView_Files_column8_renderer_CellToggled(Object        o,
                                                                   Gtk.ToggledArgs
                                                                                 args)
        {
            Gtk.TreeIter    tIter;
            if (this.m_ListStore_Files.GetIter(out tIter,
                                               new Gtk.TreePath(args.Path)))
            {
                Boolean     tC                      = (Boolean)this.m_ListStore_Files.GetValue(tIter, 8);
                Guid        tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);
                Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._C
                                                    = !tC;
            }
        }

        /// <summary>
        /// Rebuilds the track pane from scratch on every selection change and keeps Remove in step
        /// with the selection.
        /// </summary>
        private void    m_TreeView_Files_Selection_Changed(Object sender,
                                                           EventArgs
                                                                        e)
        {
            // Cleared first, so any selection other than exactly one image leaves the pane empty.
            // The track toggle handler relies on this when it reads the first selected row.
            this.m_ListStore_Tracks.Clear();

            if (this.m_TreeView_Files.Selection.CountSelectedRows() > 0)
            {
                this.m_Button_DeleteISOFile.Sensitive   = true;
            }
            else
            {
                this.m_Button_DeleteISOFile.Sensitive   = false;
            }
            // With zero rows, or with several, Remove keeps its state from above but no track list
            // is shown.
            if (this.m_TreeView_Files.Selection.CountSelectedRows() != 1)
            {
                return;
            }

            Gtk.TreeIter                    tIter;
            Gtk.TreePath[]                  tSelected_Paths     = this.m_TreeView_Files.Selection.GetSelectedRows();
            // With exactly one selected row, index 0 is that row.
            this.m_ListStore_Files.GetIter(out tIter, tSelected_Paths[0]);
            Guid                            tUniqueIdentifier   = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);
            // Each entry is an Object array holding check state, track number and title. They are
            // appended in that order to match the track store's Boolean, Int32 and String columns.
            List<Object[]>                  tTrackList          = Backend.MultipleFiles.ISOFiles[tUniqueIdentifier].GetTracklist();

            for (Int32 t_id = 0; t_id < tTrackList.Count; t_id++)
            {
                Object[]                    tTrackInfo          = tTrackList[t_id];
                this.m_ListStore_Tracks.AppendValues(tTrackInfo[0],
                                                     tTrackInfo[1],
                                                     tTrackInfo[2]);
            }
        }
        #region DragDrop
        private void m_TreeView_Files_DragDataReceived(Object       o,
                                                       Gtk.DragDataReceivedArgs
                                                                    args)
        {
            // Empty drops and drops not in 8-bit units are ignored without any warning.
            if ((args.SelectionData.Length > 0) &&
                (args.SelectionData.Format == 8))
            //8 bit format; 14 is wrong
            {
                Byte[]      file2open   = args.SelectionData.Data;
                // The bytes are decoded with the platform's default encoding before parsing.
                String      file        = Encoding.Default.GetString(file2open);
                // A drop of several files holds one address per line, and each is added on its own.
                foreach (String tFileUri in file.Split(new Char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Uri         u;
                    if (!Uri.TryCreate(tFileUri, UriKind.Absolute, out u) || !this.TryAddISO(u.LocalPath))
                    {
                        this.PathTo_ISO_Warning();
                    }
                }
            }
        }
        #endregion
        //---------------------------
        #region Tracks
        private void m_TreeView_Tracks_column0_renderer_CellToggled(Object      o,
                                                                    Gtk.ToggledArgs
                                                                                 args)
        {
            // Unlike the file toggles, this handler writes the store cell itself and then tells
            // the backend record which track number was toggled.
            Gtk.TreeIter    tIter;
            if (this.m_ListStore_Tracks.GetIter(out tIter,
                                           new Gtk.TreePath(args.Path)))
            {
                Boolean     tIsActive           = (Boolean)this.m_ListStore_Tracks.GetValue(tIter, 0);
                this.m_ListStore_Tracks.SetValue(tIter, 0, !tIsActive);

                // The track number is read before tIter is reused for the files row below.
                Int32       tTrack_No           = (Int32)this.m_ListStore_Tracks.GetValue(tIter, 1);

                // Uses the first selected image. Track rows exist only while exactly one image is
                // selected, so this is the image the pane is showing.
                Gtk.TreePath[]
                            tSelected_Paths     = this.m_TreeView_Files.Selection.GetSelectedRows();
                this.m_ListStore_Files.GetIter(out tIter, tSelected_Paths[0]);
                Guid        tUniqueIdentifier   = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);

                Core.ISOInfo
                            tInfo               = Backend.MultipleFiles.ISOFiles[tUniqueIdentifier];
                // Only the track number is passed; the new check state stays in the track store
                // cell written above.
                tInfo.SelectTrack(tTrack_No);
            }
        }

        /// <summary>
        /// Numeric order by track number, so track 10 follows 9 rather than 1.
        /// </summary>
        private Int32 m_TreeView_Tracks_comparer_column1(Gtk.TreeModel          model,
                                                        Gtk.TreeIter            tia,
                                                        Gtk.TreeIter            tib)
        {
            return Comparer<Int32>.Default.Compare((Int32)model.GetValue(tia, 1),
                                                    (Int32)model.GetValue(tib, 1));
        }
        
        /// <summary>
        /// Title order, using the default culture-sensitive string comparer.
        /// </summary>
        private Int32 m_TreeView_Tracks_comparer_column2(Gtk.TreeModel          model,
                                                        Gtk.TreeIter            tia,
                                                        Gtk.TreeIter            tib)
        {
            return Comparer<String>.Default.Compare((String)model.GetValue(tia, 2),
                                                    (String)model.GetValue(tib, 2));
        }
        #endregion
        //---------------------------
        #region Add/Delete files
        private void m_Button_AddISOFile_Released(Object            sender,
                                                  EventArgs         e)
        {
            // Open dialog parented to the main window. Its Cancel and Open buttons map to the
            // Cancel and Accept responses.
            Gtk.FileChooserDialog
                        tOpenFileDialog     = new Gtk.FileChooserDialog(String.Empty, this.Owner,
                                                                        Gtk.FileChooserAction.Open,
                                                                        "Cancel", Gtk.ResponseType.Cancel,
                                                                        "Open", Gtk.ResponseType.Accept);
            tOpenFileDialog.SelectMultiple  = true;
            // Preselects the last image used when that file still exists, so the dialog opens in
            // its folder.
            if (File.Exists(AppSettings.Default._TabMultipleFile_LastPathTo_ISO))
            {
                tOpenFileDialog.SetFilename(AppSettings.Default._TabMultipleFile_LastPathTo_ISO);
            }
            // Any result but Accept, including closing the dialog, adds nothing.
            if (tOpenFileDialog.Run() == (Int32)Gtk.ResponseType.Accept)
            {
                // Read through gtk_file_chooser_get_filenames: gtk-sharp 2.12.40's Filenames frees
                // each name twice, which aborts the process at the next garbage collection.
                String[]    tFiles  = GLib.Marshaller.ListPtrToArray<String>(
                                        gtk_file_chooser_get_filenames(tOpenFileDialog.Handle),
                                        typeof(GLib.SList), true, false);
                // Each chosen path is checked and queued separately. A rejected path warns without
                // stopping the rest.
                foreach (String tFilePath in tFiles)
                {
                    if (!this.TryAddISO(tFilePath))
                    {
                        this.PathTo_ISO_Warning();
                    }
                }
            }
            // Destroyed in every outcome once Run returns.
            tOpenFileDialog.Destroy();
        }

        /// <summary>
        /// Binds to the GTK 2 X11 library by file name, so the call resolves only where that
        /// library can be loaded.
        /// </summary>
        [DllImport("libgtk-x11-2.0.so.0")]
        private static extern IntPtr gtk_file_chooser_get_filenames(IntPtr chooser);

        /// <summary>
        /// Modal warning for image paths. It is shown when a path is rejected before queuing, and
        /// again later if the backend reports an image as not correct.
        /// </summary>
        private void PathTo_ISO_Warning()
        {
            Gtk.MessageDialog tMessageBox   = new Gtk.MessageDialog(this.Owner, 
                                                                Gtk.DialogFlags.Modal, 
                                                                Gtk.MessageType.Warning, 
                                                                Gtk.ButtonsType.Ok,
                        "<b>Incorrect specified path or *.iso file</b>" + Environment.NewLine +
                        "Possible reasons:"                             + Environment.NewLine +
                        " - file not exists"                            + Environment.NewLine +
                        " - access denied"                              + Environment.NewLine +
                        " - incorrect sacd_extract app/path");
            // Run blocks until the user dismisses the dialog; Destroy then frees it.
            tMessageBox.Run();
            tMessageBox.Destroy();
        }

        /// <summary>
        /// Removes every selected image in three steps: first from the backend, then its row, then
        /// its Guid-to-row entry. The Guid is read before the row is removed, because the row holds
        /// the only copy here. The paths are walked from the last to the first, so that a removal
        /// never shifts the rows under the paths still to come.
        /// </summary>
        private void m_Button_DeleteISOFile_Released(Object sender, EventArgs e)
        {
            // Nothing to remove when no row is selected. The button is also kept insensitive in
            // that state.
            if (this.m_TreeView_Files.Selection.CountSelectedRows() < 1)
            {
                return;
            }

            Gtk.TreeIter    tIter;
            Gtk.TreePath[]  tSelected_Paths     = this.m_TreeView_Files.Selection.GetSelectedRows();

            for (Int32 t_id = tSelected_Paths.Length - 1; t_id >= 0; t_id--)
            {
                this.m_ListStore_Files.GetIter(out tIter, tSelected_Paths[t_id]);

                Guid    tUniqueIdentifier       = (Guid)this.m_ListStore_Files.GetValue(tIter, 10);

                Backend.MultipleFiles.RemoveISO(tUniqueIdentifier);
                this.m_ListStore_Files.Remove(ref tIter);
                this.m_TreeView_Files_Bind.Remove(tUniqueIdentifier);
            }
        }
        #endregion
        //---------------------------
        //ребро не получиться спрятать зделал ТАК!)
        private void m_Button_SelectTracks_Released(Object sender, EventArgs e)
        {
            // A non-null Parent means the pane is currently in the box. Removing or adding it is
            // what hides or shows it, and the saved flag and the arrow follow: ◄ while hidden, ►
            // while shown.
            if (this.m_TreeView_Tracks_Scroll.Parent != null)
            {
                this.m_HBox_Treeviews.Remove(this.m_TreeView_Tracks_Scroll);
                AppSettings.Default._TabMultipleFile_Tracks_Visible         = false;

                this.m_Button_SelectTracks.Label    = this.m_Button_SelectTracks.Name + " ◄";
            }
            else
            {
                this.m_HBox_Treeviews.Add(this.m_TreeView_Tracks_Scroll);
                AppSettings.Default._TabMultipleFile_Tracks_Visible         = true;

                this.m_Button_SelectTracks.Label    = this.m_Button_SelectTracks.Name + " ►";
            }
            // ShowAll makes a re-added pane and its tree view visible again.
            this.m_HBox_Treeviews.ShowAll();
        }
        #region DragDrop
        private void m_Entry_PathTo_Save_DragDataReceived(Object    o,
                                                 Gtk.DragDataReceivedArgs
                                                                    args)
        {
            // Empty drops and drops not in 8-bit units are ignored without a warning, as in the
            // file-list drop.
            if ((args.SelectionData.Length > 0) && 
                (args.SelectionData.Format == 8))
            //8 bit format; 14 is wrong
            {
                Byte[]      file2open   = args.SelectionData.Data;
                String      file        = Encoding.Default.GetString(file2open);           
                Uri         u;

                // The whole payload is parsed as one address, unlike the file-list drop, which
                // splits it into lines. Only an existing folder is accepted.
                if (Uri.TryCreate(file, UriKind.Absolute, out u) && Directory.Exists(u.LocalPath))
                {
                    this.m_Entry_PathTo_Save.Text = u.LocalPath;
                    AppSettings.Default._TabMultipleFile_PathTo_Save = u.LocalPath;
                    // Saved at once. Text typed into the entry is stored only by SaveAppSettings.
                    AppSettings.Default.Save();
                }
                else
                {
                    this.PathTo_Save_Warning();
                }
            }
        }
        #endregion
        #region SaveFolder
        /// <summary>
        /// Folder picker that opens at the entry's folder if it exists, otherwise at the saved
        /// folder, otherwise at the dialog's own default.
        /// </summary>
        private void m_Button_Find_Save_Released(Object sender, EventArgs e)
        {
            Gtk.FileChooserDialog   tSelectFolder
                                                = new Gtk.FileChooserDialog(String.Empty, this.Owner, 
                                                                            Gtk.FileChooserAction.SelectFolder,
                                                                            "Cancel", Gtk.ResponseType.Cancel,
                                                                            "Select", Gtk.ResponseType.Accept);
            if (Directory.Exists(this.m_Entry_PathTo_Save.Text))
            {
                tSelectFolder.SetFilename(this.m_Entry_PathTo_Save.Text);
            }
            else if (Directory.Exists(AppSettings.Default._TabMultipleFile_PathTo_Save))
            {
                tSelectFolder.SetFilename(AppSettings.Default._TabMultipleFile_PathTo_Save);
            }
            if (tSelectFolder.Run() == (Int32)Gtk.ResponseType.Accept)
            {
                // Checked again after Accept. A name that is not an existing folder shows the
                // save-path warning and changes nothing.
                if (Directory.Exists(tSelectFolder.Filename))
                {
                    this.m_Entry_PathTo_Save.Text   = tSelectFolder.Filename;
                    AppSettings.Default._TabMultipleFile_PathTo_Save = tSelectFolder.Filename;
                    AppSettings.Default.Save();
                }
                else
                {
                    this.PathTo_Save_Warning();
                }
            }
            // Destroyed in every outcome once Run returns.
            tSelectFolder.Destroy();
        }

        /// <summary>
        /// Modal warning used when Run, a drop on the entry or the folder picker rejects the save
        /// folder.
        /// </summary>
        private void    PathTo_Save_Warning()
        {
            Gtk.MessageDialog   tMessageBox = new Gtk.MessageDialog(this.Owner, 
                                                                Gtk.DialogFlags.Modal, 
                                                                Gtk.MessageType.Warning, 
                                                                Gtk.ButtonsType.Ok,
                        "<b>Incorrect specified save path</b>"  + Environment.NewLine +
                        "Possible reasons:"                     + Environment.NewLine +
                        " - directory not exists"               + Environment.NewLine +
                        " - access denied");
            tMessageBox.Run();
            tMessageBox.Destroy();
        }
        #endregion
        #endregion
        //---------------------------
        #region Backend_Calls
        private Boolean     TryAddISO(String     in_FilePath)
        {
            // The app and the file are checked synchronously, so false lets the caller warn at
            // once. True means only that the work was queued, not that the image is valid.
            if (!this.Owner.IsAppExists())
            {
                return false;
            }
            if (!File.Exists(in_FilePath))
            {
                return false;
            }
            // Slots 2 and 3 start empty. AddISO reads the correctness flag and the image record
            // from them after the backend call.
            Object[]    tArgs   = new Object[] {
                                                this.Owner.GetAppCommandOrPath(),       //"0  AppCommandOrPath"
                                                in_FilePath,                            //"1  PathTo_ISO"
                                                false,                                  //"2  IsCorrect"
                                                null                                    //"3  Core.ISOInfo"
                                               };
            // Backend work runs on a pool thread, so the file dialog or drop handler returns
            // without waiting.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.AddISO), tArgs);
            return true;
        }
        
        /// <summary>
        /// Runs on the pool thread and touches no widget. It only packages the backend result for
        /// AddISODone on the GTK thread.
        /// </summary>
        private void    AddISO(Object in_Args)
        {
            Object[]    tArgs   = (Object[])in_Args;

            // The backend must leave a Boolean in slot 2 and, when that flag is true, an image
            // record in slot 3.
            Backend.MultipleFiles.AddISO(tArgs);
            Boolean     tIsCorrect  = (Boolean)tArgs[2];
            Core.ISOInfo
                        tInfo       = (Core.ISOInfo)tArgs[3];            
            
            // Posts AddISODone to the GTK main loop, with the correctness flag and record as its
            // sender.
            Gtk.Application.Invoke(new Object[] {tIsCorrect, tInfo},
                                   new EventArgs(),
                                   new EventHandler(this.AddISODone));
        }

        /// <summary>
        /// Runs on the GTK thread, after the backend has handled one image.
        /// </summary>
        private void    AddISODone(Object in_Args, EventArgs in_null)
        {
            Object[]    tArgs           = (Object[])in_Args;
            Boolean     tIsCorrect      = (Boolean)tArgs[0];
            // A rejected image shows the warning and adds no row and no binding.
            if (!tIsCorrect)
            {
                this.PathTo_ISO_Warning();
                return;
            }
            Core.ISOInfo
                        tInfo           = (Core.ISOInfo)tArgs[1];

            // Values follow the store's column order. "All" is the starting track text until
            // SelectedTracksChanged writes the backend's own string.
            Gtk.TreeIter    tIter
                            = this.m_ListStore_Files.AppendValues(tInfo.Active,
                                                                  tInfo.FilePathFull,
                                                                  tInfo._2,
                                                                  tInfo._m,
                                                                  tInfo._e,
                                                                  tInfo._p,
                                                                  tInfo._s,
                                                                  tInfo._c,
                                                                  tInfo._C,
                                                                  "All",
                                                                  tInfo.Uniqueidentifier);
            // Dictionary.Add throws if the same Guid is already bound, so each record can be added
            // only once.
            this.m_TreeView_Files_Bind.Add(tInfo.Uniqueidentifier, tIter);

            // From here on, each backend change event for this image updates its row. The handlers
            // cast the event sender to the image's Guid.
            tInfo.ActiveChanged         += this.HandleActiveChanged;
            tInfo.FilePathFullChanged   += this.HandleFilePathFullChanged;
            tInfo._2_Changed            += this.Handle_2_Changed;
            tInfo._m_Changed            += this.Handle_m_Changed;
            tInfo._e_Changed            += this.Handle_e_Changed;
            tInfo._p_Changed            += this.Handle_p_Changed;
            tInfo._s_Changed            += this.Handle_s_Changed;
            tInfo._c_Changed            += this.Handle_c_Changed;
            tInfo._C_Changed            += this.Handle_C_Changed;
            tInfo.SelectedTracksChanged += this.HandleSelectedTracksChanged;
        }

        /// <summary>
        /// Shared shape for all ten change handlers. The Guid sender selects the row from the
        /// binding map and the record from the backend, and the cell takes the record's current
        /// value rather than anything in the event.
        /// </summary>
        private void HandleActiveChanged(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            // The dictionary indexer throws KeyNotFoundException for a Guid that has no bound row.
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 0, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier].Active);
        }
        
        /// <summary>
        /// Copies the record's full path into model column 1, the path text the comparer sorts on.
        /// </summary>
        private void HandleFilePathFullChanged(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 1, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier].FilePathFull);
        }
        
        /// <summary>
        /// Copies the record's -2 flag into model column 2.
        /// </summary>
        private void Handle_2_Changed(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 2, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._2);
        }
        
        /// <summary>
        /// Copies the record's -m flag into model column 3.
        /// </summary>
        private void Handle_m_Changed(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 3, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._m);
        }
        
        /// <summary>
        /// Copies the record's -e flag into model column 4.
        /// </summary>
        private void Handle_e_Changed(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 4, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._e);
        }
        
        /// <summary>
        /// Copies the record's -p flag into model column 5.
        /// </summary>
        private void Handle_p_Changed(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 5, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._p);
        }
        
        /// <summary>
        /// Copies the record's -s flag into model column 6.
        /// </summary>
        private void Handle_s_Changed(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 6, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._s);
        }
        
        /// <summary>
        /// Copies the record's -c flag into model column 7.
        /// </summary>
        private void Handle_c_Changed(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 7, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._c);
        }
        
        /// <summary>
        /// Copies the record's -C flag into model column 8.
        /// </summary>
        private void Handle_C_Changed(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 8, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier]._C);
        }
        
        /// <summary>
        /// Column 9 shows the backend's text for the selected tracks, replacing the starting "All"
        /// once the record reports a change.
        /// </summary>
        private void HandleSelectedTracksChanged(Object sender, EventArgs e)
        {
            Guid                tUniqueIdentifier   = (Guid)sender;
            Gtk.TreeIter        tIter               = this.m_TreeView_Files_Bind[tUniqueIdentifier];
            this.m_ListStore_Files.SetValue(tIter, 9, Backend.MultipleFiles.ISOFiles[tUniqueIdentifier].SelectedTracksString);
        }
        #endregion
    }
}
