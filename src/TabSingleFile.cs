/*
 * Provides the single-image extraction tab: it collects an SACD *.iso path, an output folder and
 * extraction options, and runs the external sacd_extract tool. Picking an image (typed, browsed or
 * dropped) triggers TryGetTracks, which reads the disc areas on a pool thread through
 * Core.ISOInfo.GetAreas. GetTracksDone then fills the track list and enables the matching channel
 * choices back on the GTK thread. Every option or track toggle rebuilds the command-line preview
 * through GetCmdLine. Run builds the same string and hands extraction to Core.ExtractTracks on the
 * thread pool, keeping the tab insensitive until the done callback re-enables it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace sacd_extract_GUI
{
	// sacd_extract.exe GUI implemented in Mono/C#/Gtk#
	public class TabSingleFile : FuncTab
	{
		/// <summary>
		/// Main window that hosts this tab; used as dialog parent, for the status bar, for the tool
		/// path and for the shared drag-and-drop target list.
		/// </summary>
		public FormMain Owner;

		// Widgets:
		private Gtk.Label m_Label_PathTo_ISO;
		/// <summary>
		/// Holds the image path that GetCmdLine quotes after -i and that TryGetTracks reads areas
		/// from.
		/// </summary>
		private Gtk.Entry m_Entry_PathTo_ISO;
		private Gtk.Button m_Button_Find_ISO;
		
		private Gtk.Label m_Label_PathTo_Save;
		/// <summary>
		/// Output folder; it is not part of the generated flags but is passed separately to
		/// Core.ExtractTracks.
		/// </summary>
		private Gtk.Entry m_Entry_PathTo_Save;
		private Gtk.Button m_Button_Find_Save;
		
		private Gtk.Label m_Label_Params;
		
		private Gtk.Frame m_Frame_Channels;
		private Gtk.Table m_Frame_Channels_PaddingTable;
		private Gtk.VBox m_Frame_Channels_VBox;
		/// <summary>
		/// Both channel radios start insensitive and are enabled only by GetTracksDone for areas
		/// actually present on the disc.
		/// </summary>
		private Gtk.RadioButton m_cmdparam_2ch_tracks;
		private Gtk.RadioButton m_cmdparam_mch_tracks;
		
		private Gtk.Frame m_Frame_Format;
		private Gtk.Table m_Frame_Format_PaddingTable;
		private Gtk.VBox m_Frame_Format_VBox;
		private Gtk.RadioButton m_cmdparam_output_dsdiff_em;
		private Gtk.RadioButton m_cmdparam_output_dsdiff;
		private Gtk.RadioButton m_cmdparam_output_dsf;
		private Gtk.CheckButton m_cmdparam_convert_dst;
		
		private Gtk.CheckButton m_cmdparam_export_cue;
		
		private Gtk.Label m_Label_Tracks;
		private Gtk.TreeView m_TreeView_Tracks;
		private Gtk.ScrolledWindow m_TreeView_Tracks_Scroll;
		/// <summary>
		/// Row model: column 0 is the "extract" checkbox (bool), column 1 the 1-based track number
		/// (int), column 2 the title (string).
		/// </summary>
		private Gtk.ListStore m_ListStore_Tracks;
		
		private Gtk.Label m_Label_cmdline_caption;
		private Gtk.Frame m_Frame_cmdline_contents;
		/// <summary>
		/// Shows the preview built by BuildCmdLinePreview; it is selectable so the command can be
		/// copied.
		/// </summary>
		private Gtk.Label m_Label_cmdline_contents;
		
		/// <summary>
		/// Builds every widget from saved settings, lays them out on the tab's rows and columns,
		/// then wires handlers last so the initial Active assignments above do not trigger preview
		/// rebuilds or settings writes.
		/// </summary>
		public TabSingleFile(FormMain in_Owner)
			: base(17, 3, false)
		{
			Owner = in_Owner;
			
			// Path to ISO Label
			m_Label_PathTo_ISO = new Gtk.Label("Path to DSD *.iso file: (drag&drop avail)");
			this.Attach(m_Label_PathTo_ISO, 1, 2, 1, 2,
			            Gtk.AttachOptions.Fill,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Label_PathTo_ISO.SetAlignment(0, 1);
			
			// Path to ISO entry
			m_Entry_PathTo_ISO = new Gtk.Entry();
			this.Attach(m_Entry_PathTo_ISO, 1, 2, 2, 3,
			            Gtk.AttachOptions.Fill | Gtk.AttachOptions.Expand,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Entry_PathTo_ISO.Text = AppSettings.Default._TabSingleFile_PathTo_ISO;
			
			// Find ISO button
			m_Button_Find_ISO = new Gtk.Button();
			this.Attach(m_Button_Find_ISO, 2, 3, 2, 3,
			            Gtk.AttachOptions.Fill | Gtk.AttachOptions.Shrink,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Button_Find_ISO.Label = "...";
			
			// Path to Save Label
			m_Label_PathTo_Save = new Gtk.Label("Path to save: (drag&drop avail)");
			this.Attach(m_Label_PathTo_Save, 1, 2, 3, 4,
			            Gtk.AttachOptions.Fill,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Label_PathTo_Save.SetAlignment(0, 1);

			// Path to Save entry
			m_Entry_PathTo_Save = new Gtk.Entry();
			this.Attach(m_Entry_PathTo_Save, 1, 2, 4, 5,
			            Gtk.AttachOptions.Fill | Gtk.AttachOptions.Expand,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Entry_PathTo_Save.Text = AppSettings.Default._TabSingleFile_PathTo_Save;
			
			// Find Save folder button
			m_Button_Find_Save = new Gtk.Button();
			this.Attach(m_Button_Find_Save, 2, 3, 4, 5,
			            Gtk.AttachOptions.Fill | Gtk.AttachOptions.Shrink,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Button_Find_Save.Label = "...";
			
			// Parameters Label
			m_Label_Params = new Gtk.Label("Params:");
			this.Attach(m_Label_Params, 1, 3, 7, 8,
			            Gtk.AttachOptions.Fill,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			
			m_Frame_Channels = new Gtk.Frame("Channels");
			this.Attach(m_Frame_Channels, 1, 3, 8, 9,
			            Gtk.AttachOptions.Fill,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Frame_Channels_PaddingTable = new Gtk.Table(1, 1, false);
			m_Frame_Channels_VBox = new Gtk.VBox(false, 0);
			m_Frame_Channels_PaddingTable.Attach(m_Frame_Channels_VBox, 0, 1, 0, 1,
				Gtk.AttachOptions.Fill,
			    Gtk.AttachOptions.Fill,
			    4+GUI.Padding, 4+GUI.Padding);
			m_Frame_Channels.Add(m_Frame_Channels_PaddingTable);
			
			m_cmdparam_2ch_tracks = new Gtk.RadioButton("Export two channel tracks (default)");
			m_Frame_Channels_VBox.Add(m_cmdparam_2ch_tracks);
			m_cmdparam_2ch_tracks.Active = AppSettings.Default._TabSingleFile_2ch_tracks;
			m_cmdparam_2ch_tracks.Sensitive = false;
			
			// Constructed with the 2ch button as group leader, so activating one channel radio
			// deactivates the other.
			m_cmdparam_mch_tracks = new Gtk.RadioButton(m_cmdparam_2ch_tracks, "Export multi-channel tracks");
			m_Frame_Channels_VBox.Add(m_cmdparam_mch_tracks);
			m_cmdparam_mch_tracks.Active = AppSettings.Default._TabSingleFile_mch_tracks;
			m_cmdparam_mch_tracks.Sensitive = false;
			
			// Output Format frame
			m_Frame_Format = new Gtk.Frame("Format");
			this.Attach(m_Frame_Format, 1, 3, 9, 10,
			            Gtk.AttachOptions.Fill,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Frame_Format_PaddingTable = new Gtk.Table(1, 1, false);
			m_Frame_Format_VBox = new Gtk.VBox(false, 0);
			m_Frame_Format_PaddingTable.Attach(m_Frame_Format_VBox, 0, 1, 0, 1,
			    Gtk.AttachOptions.Fill,
			    Gtk.AttachOptions.Fill,
			    4+GUI.Padding, 4+GUI.Padding);
			m_Frame_Format.Add(m_Frame_Format_PaddingTable);
			m_cmdparam_output_dsdiff_em = new Gtk.RadioButton("output as Philips DSDIFF (Edit Master) file");
			m_Frame_Format_VBox.Add(m_cmdparam_output_dsdiff_em);
			m_cmdparam_output_dsdiff_em.Active = AppSettings.Default._TabSingleFile_output_dsdiff_em;
			// Same group as the Edit Master button: only one of the three output formats can be
			// active.
			m_cmdparam_output_dsdiff = new Gtk.RadioButton(m_cmdparam_output_dsdiff_em, "output as Philips DSDIFF file");
			m_Frame_Format_VBox.Add(m_cmdparam_output_dsdiff);
			m_cmdparam_output_dsdiff.Active = AppSettings.Default._TabSingleFile_output_dsdiff;
			m_cmdparam_output_dsf = new Gtk.RadioButton(m_cmdparam_output_dsdiff_em, "output as Sony DSF file");
			m_Frame_Format_VBox.Add(m_cmdparam_output_dsf);
			m_cmdparam_output_dsf.Active = AppSettings.Default._TabSingleFile_output_dsf;
			
			// Convert DST -> DSD
			m_cmdparam_convert_dst = new Gtk.CheckButton("convert DST to DSD");
			this.Attach(m_cmdparam_convert_dst, 1, 3, 10, 11,
			           Gtk.AttachOptions.Fill, Gtk.AttachOptions.Shrink, GUI.Padding, 0);
			m_cmdparam_convert_dst.Active = AppSettings.Default._TabSingleFile_convert_dst;
			
			// Export a CUE Sheet
			m_cmdparam_export_cue = new Gtk.CheckButton("Export a CUE Sheet");
			this.Attach(m_cmdparam_export_cue, 1, 3, 11, 12,
			           Gtk.AttachOptions.Fill, Gtk.AttachOptions.Shrink, GUI.Padding, 0);
			m_cmdparam_export_cue.Active = AppSettings.Default._TabSingleFile_export_cue;
			// Mode true draws the check indicator instead of a plain toggle button.
			m_cmdparam_export_cue.Mode = true;
			
			// Tracks Label
			m_Label_Tracks = new Gtk.Label("Tracks:");
			this.Attach(m_Label_Tracks, 1, 3, 12, 13,
			            Gtk.AttachOptions.Fill,
			            Gtk.AttachOptions.Shrink,
			            GUI.Padding, GUI.Padding);
			m_Label_Tracks.SetAlignment(0, 1);

			// Tracks List
			m_ListStore_Tracks = new Gtk.ListStore(typeof(bool), typeof(int), typeof(string));
			m_TreeView_Tracks = new Gtk.TreeView(m_ListStore_Tracks);
			
			Gtk.CellRendererToggle column0_renderer = new Gtk.CellRendererToggle();
			column0_renderer.Toggled += m_TreeView_Tracks_column0_renderer_CellToggled;
			// The "active" attribute binds the checkbox to model column 0; clicks do not change it
			// by themselves, the Toggled handler writes the new value.
			m_TreeView_Tracks.AppendColumn(string.Empty, column0_renderer, "active", 0);
			
			m_TreeView_Tracks.AppendColumn("n.", new Gtk.CellRendererText(), "text", 1);
			m_TreeView_Tracks.AppendColumn("Title", new Gtk.CellRendererText(), "text", 2);
			
			// Custom sort functions are registered under the model column ids 1 and 2 that the
			// header click handlers pass to SetSortColumnId.
			m_ListStore_Tracks.SetSortFunc(1, m_TreeView_Tracks_comparer_column1);
			m_ListStore_Tracks.SetSortFunc(2, m_TreeView_Tracks_comparer_column2);
			
			Gtk.TreeViewColumn column1 = m_TreeView_Tracks.Columns[1];
			Gtk.TreeViewColumn column2 = m_TreeView_Tracks.Columns[2];
			
			column1.Clickable = true;
			// Clicking a header sorts by it, showing the indicator only on that column; a repeated
			// click on the same column reverses the order (see SetSortOrder).
			column1.Clicked += (o, a) =>
			{
				column1.SortOrder = SetSortOrder(column1);
				column1.SortIndicator = true;
				column2.SortIndicator = false;
				m_ListStore_Tracks.SetSortColumnId(1, column1.SortOrder);
			};
			
			column2.Clickable = true;
			column2.Clicked += (o, a) =>
			{
				column2.SortOrder = SetSortOrder(column2);
				column1.SortIndicator = false;
				column2.SortIndicator = true;
				m_ListStore_Tracks.SetSortColumnId(2, column2.SortOrder);
			};
			
			m_TreeView_Tracks_Scroll = new Gtk.ScrolledWindow();
			m_TreeView_Tracks_Scroll.Add(m_TreeView_Tracks);
			this.Attach(m_TreeView_Tracks_Scroll, 0, 4, 13, 14,
			            Gtk.AttachOptions.Fill | Gtk.AttachOptions.Shrink,
			            Gtk.AttachOptions.Fill | Gtk.AttachOptions.Expand,
			            GUI.Padding, GUI.Padding);
			
			// cmd line params:
			m_Label_cmdline_caption = new Gtk.Label("cmd line:");
			this.Attach(m_Label_cmdline_caption, 1, 2, 14, 15,
			            Gtk.AttachOptions.Fill,
			            Gtk.AttachOptions.Fill,
			            GUI.Padding, GUI.Padding);
			m_Label_cmdline_caption.SetAlignment(0, 1);

			m_Frame_cmdline_contents = new Gtk.Frame();
			this.Attach(m_Frame_cmdline_contents, 1, 3, 15, 16,
			            Gtk.AttachOptions.Fill,
			            Gtk.AttachOptions.Fill,
			            GUI.Padding, GUI.Padding);
			
			m_Label_cmdline_contents = new Gtk.Label(string.Empty);
			m_Frame_cmdline_contents.Add(m_Label_cmdline_contents);
			m_Label_cmdline_contents.SetAlignment(0, 0.5f);
			// A one-character maximum width lets the frame, not the potentially long command text,
			// decide the label's width.
			m_Label_cmdline_contents.MaxWidthChars = 1;
			m_Label_cmdline_contents.Selectable = true;
			
			this.SetColSpacing(0, 3);
			this.SetColSpacing(1, 1);
			this.SetColSpacing(2, 3);

			this.SetRowSpacing(0, 10);
			this.SetRowSpacing(2, 2);
			this.SetRowSpacing(4, 2);
			this.SetRowSpacing(6, 2);
			this.SetRowSpacing(8, 2);
			this.SetRowSpacing(9, 2);
			this.SetRowSpacing(11, 5);
			this.SetRowSpacing(13, 2);
			this.SetRowSpacing(15, 2);
			
			m_Button_Find_ISO.Released += m_Button_Find_ISO_Released;
			m_Button_Find_Save.Released += m_Button_Find_Save_Released;
			
			// Every option control shares one handler; radio groups fire it for both the button
			// turning off and the one turning on, which is harmless because it re-reads all of
			// them.
			m_cmdparam_2ch_tracks.Toggled += m_cmdparam_Toggled;
			m_cmdparam_mch_tracks.Toggled += m_cmdparam_Toggled;
			m_cmdparam_output_dsdiff_em.Toggled += m_cmdparam_Toggled;
			m_cmdparam_output_dsdiff.Toggled += m_cmdparam_Toggled;
			m_cmdparam_output_dsf.Toggled += m_cmdparam_Toggled;
			m_cmdparam_convert_dst.Toggled += m_cmdparam_Toggled;
			m_cmdparam_export_cue.Toggled += m_cmdparam_Toggled;
			
			// Configuring the entry/label areas to be drag&drop targets:
			Gtk.Drag.DestSet(m_Entry_PathTo_ISO,
				0,
			    Owner.Entry_PathTo_DragDrop_Targets,
			    Gdk.DragAction.Link);
			
			// Flags 0 disables GTK's default drop handling, so the DragDataReceived handlers below
			// do all validation themselves; both entries accept the targets the main window
			// defines, as links.
			Gtk.Drag.DestSet(m_Entry_PathTo_Save,
				0,
			    Owner.Entry_PathTo_DragDrop_Targets,
			    Gdk.DragAction.Link);
			
			m_Entry_PathTo_ISO.DragDataReceived += m_Entry_PathTo_ISO_DragDataReceived;
			m_Entry_PathTo_Save.DragDataReceived += m_Entry_PathTo_Save_DragDataReceived;
		}
		
		/// <summary>
		/// Nothing to load here; the constructor already reads every saved value into the widgets.
		/// </summary>
		public override void LoadAppSettings()
		{
		}
		
		/// <summary>
		/// Called when the tool path changes: track info depends on the tool, so it is re-read. The
		/// immediate preview uses the current list; GetTracksDone rebuilds it again once the new
		/// areas arrive.
		/// </summary>
		public override void AppCommandOrPathChanged()
		{
			// Get tracks:
			TryGetTracks();
			// Ready:
			BuildCmdLinePreview();
		}
		
		/// <summary>
		/// Only paths that currently exist overwrite the stored ones, so a half-typed or deleted
		/// path keeps the last good value.
		/// </summary>
		public override void SaveAppSettings()
		{
			if (File.Exists(m_Entry_PathTo_ISO.Text))
				AppSettings.Default._TabSingleFile_PathTo_ISO = m_Entry_PathTo_ISO.Text;

			if (Directory.Exists(m_Entry_PathTo_Save.Text))
				AppSettings.Default._TabSingleFile_PathTo_Save = m_Entry_PathTo_Save.Text;
		}
		
		/// <summary>
		/// Validation order is tool, image, then folder; the first failure shows its warning and
		/// stops.
		/// </summary>
		public override void Run()
		{
			// Check app
			if (!Owner.IsAppExists())
			{
				Owner.PathTo_sacd_extract_app_Warning();
				return;
			}
			
			// Check file:
			if (!File.Exists(m_Entry_PathTo_ISO.Text))
			{
				PathTo_ISO_Warning();
				return;
			}
			
			// Check directory:
			if (!Directory.Exists(m_Entry_PathTo_Save.Text))
			{
				PathTo_Save_Warning();
				return;
			}
			
			// Starts at -1 because GetCmdLine writes the count only when the list has rows. With
			// an empty list the value stays -1 and extraction runs with no -t (all tracks); 0
			// comes back only when rows exist but none is checked, e.g. 8 rows all unchecked.
			int tracks_selected = -1;
			string cmd_line = GetCmdLine(ref tracks_selected);
			if (tracks_selected == 0)
			{
				Owner.SetStatusBarMessage("Nothing to extract");
				return;
			}
			
			// Extract selected tracks:
			object[] isDone_ProgressChange_Params =
			{
				Owner.GetAppCommandOrPath(),
				cmd_line,
				m_Entry_PathTo_Save.Text,
				new EventHandler(ExtractTracksProgressChanged),
				new EventHandler(ExtractTracksDone)
			};
			
			Sensitive = false;

			// Core.ExtractTracks receives one object array in this order: tool path, generated
			// arguments, output folder, progress handler, done handler. Sensitive was cleared
			// first so the tab cannot start a second run until ExtractTracksDone restores it.
			ThreadPool.QueueUserWorkItem(Core.ExtractTracks, isDone_ProgressChange_Params);
		}
		
		// ========================
		// Async functions (begin):
		//
		private void ExtractTracksProgressChanged(object o, EventArgs args)
		{
			// Raised from the worker thread, so the owner's progress update is marshalled onto the
			// GTK thread.
			Gtk.Application.Invoke(Owner.OperationProgress);
		}
		
		private void ExtractTracksDone(object o, EventArgs args)
		{
			// The sender carries a bool success flag; completion is reported only when it is true,
			// while the tab is re-enabled in either case.
			if ((bool)o)
				Gtk.Application.Invoke(Owner.OperationComplete);

			Gtk.Application.Invoke( delegate
			{
				Sensitive = true;
			});
		}
		//
		// Async functions (done).
		// ========================
		
		//
		// Treeview stuff (begin):
		//
		private int m_TreeView_Tracks_comparer_column1(Gtk.TreeModel model, Gtk.TreeIter tia, Gtk.TreeIter tib)
		{
			// Compares the track numbers numerically, so 10 sorts after 9 rather than after 1.
			return Comparer<int>.Default.Compare((int)model.GetValue(tia, 1), (int)model.GetValue(tib, 1));
		}
		
		private int m_TreeView_Tracks_comparer_column2(Gtk.TreeModel model, Gtk.TreeIter tia, Gtk.TreeIter tib)
		{
			// Title comparison uses the default string comparer, which is culture-sensitive and
			// places a null title before any text.
			return Comparer<string>.Default.Compare((string)model.GetValue(tia, 2), (string)model.GetValue(tib, 2));
		}
		
		/// <summary>
		/// A column that is not currently showing the indicator always starts Ascending; otherwise
		/// the current order flips. Example: first click on "n." gives Ascending, second
		/// Descending, third Ascending.
		/// </summary>
		private Gtk.SortType SetSortOrder(Gtk.TreeViewColumn in_Column)
		{
			if (!in_Column.SortIndicator)
				return Gtk.SortType.Ascending;
			
			if (in_Column.SortOrder == Gtk.SortType.Ascending)
				return Gtk.SortType.Descending;
			else
				return Gtk.SortType.Ascending;
		}
		//
		// Treeview stuff (done).
		//
		
		// Toggle support for Column 0 (selected/deselect):
		private void m_TreeView_Tracks_column0_renderer_CellToggled(object o, Gtk.ToggledArgs args)
		{
			Gtk.TreeIter iter;
			// The path string from the renderer locates the row; if it no longer resolves, nothing
			// toggles but the preview is still rebuilt.
			if (m_ListStore_Tracks.GetIter(out iter, new Gtk.TreePath(args.Path)))
			{
				// Toggle selection:
				bool selected = (bool)m_ListStore_Tracks.GetValue(iter, 0);
				m_ListStore_Tracks.SetValue(iter, 0, !selected);
			}
			
			BuildCmdLinePreview();
		}
		
		/// <summary>
		/// Writes the seven option flags to the settings object without calling Save, then
		/// refreshes the preview.
		/// </summary>
		private void m_cmdparam_Toggled(object sender, EventArgs e)
		{
			AppSettings.Default._TabSingleFile_2ch_tracks = m_cmdparam_2ch_tracks.Active;
			AppSettings.Default._TabSingleFile_mch_tracks = m_cmdparam_mch_tracks.Active;
			AppSettings.Default._TabSingleFile_output_dsdiff_em = m_cmdparam_output_dsdiff_em.Active;
			AppSettings.Default._TabSingleFile_output_dsdiff = m_cmdparam_output_dsdiff.Active;
			AppSettings.Default._TabSingleFile_output_dsf = m_cmdparam_output_dsf.Active;
			AppSettings.Default._TabSingleFile_convert_dst = m_cmdparam_convert_dst.Active;
			AppSettings.Default._TabSingleFile_export_cue = m_cmdparam_export_cue.Active;
			
			BuildCmdLinePreview();
		}
		
		//==================================
		// Associated with ISO path entry (start).
		//==================================
		private void m_Entry_PathTo_ISO_DragDataReceived(object o, Gtk.DragDataReceivedArgs args)
		{
			// Only non-empty data with 8-bit units is treated as text; anything else is ignored
			// without a warning.
			if ((args.SelectionData.Length > 0) && (args.SelectionData.Format == 8))
			{
				byte[] FullPathBytes = args.SelectionData.Data;
				string PathAsString = System.Text.Encoding.Default.GetString(FullPathBytes);
				// A drop that is not a valid URI gets the warning.
				Uri fullpath;
				
				// Check file:
				if (Uri.TryCreate(PathAsString, UriKind.Absolute, out fullpath) && File.Exists(fullpath.LocalPath))
				{
					// A valid drop refreshes the tracks and preview and immediately persists the
					// path, unlike typed text which is stored only through SaveAppSettings.
					m_Entry_PathTo_ISO.Text = fullpath.LocalPath;
					
					// Get tracks:
					TryGetTracks();
					
					// Ready:
					BuildCmdLinePreview();
					
					// Save application settings:
					AppSettings.Default._TabSingleFile_PathTo_ISO = fullpath.LocalPath;
					AppSettings.Default.Save();
				}
				else
				{
					PathTo_ISO_Warning();
				}
			}
		}
		
		private void m_Button_Find_ISO_Released(object sender, EventArgs e)
		{
			Gtk.FileChooserDialog fcd = new Gtk.FileChooserDialog(
				string.Empty,
				Owner,
				Gtk.FileChooserAction.Open,
				"Cancel", Gtk.ResponseType.Cancel,
				"Open", Gtk.ResponseType.Accept);

            // Preselects the entry's file if it exists, otherwise the last saved image, so the
            // dialog opens near the previous choice.
            if (File.Exists(m_Entry_PathTo_ISO.Text))
            {
                fcd.SetFilename(m_Entry_PathTo_ISO.Text);
            }
            else if (File.Exists(AppSettings.Default._TabSingleFile_PathTo_ISO))
            {
                fcd.SetFilename(AppSettings.Default._TabSingleFile_PathTo_ISO);
            }

			// Only Accept with an existing file updates the entry; Cancel or closing the dialog
			// changes nothing.
			if (fcd.Run() == (int) Gtk.ResponseType.Accept)
			{
				// Check file:
				if (File.Exists(fcd.Filename))
				{
					m_Entry_PathTo_ISO.Text = fcd.Filename;
					
					// Get tracks:
					TryGetTracks();
					
					// Ready:
					BuildCmdLinePreview();
					
					// Save application settings:
					AppSettings.Default._TabSingleFile_PathTo_ISO = fcd.Filename;
					AppSettings.Default.Save();
				}
				else
				{
					PathTo_ISO_Warning();
				}
			}
			
			// Runs on every path through the method, so the dialog is released whether or not a
			// file was chosen.
			fcd.Destroy();
		}

		/// <summary>
		/// Modal warning shared by Run, the browse button and the drop handler; it blocks until
		/// dismissed.
		/// </summary>
		private void PathTo_ISO_Warning()
		{
			Gtk.MessageDialog md = new Gtk.MessageDialog(
				Owner,
				Gtk.DialogFlags.Modal,
				Gtk.MessageType.Warning,
				Gtk.ButtonsType.Ok,
				"<b>Incorrect specified path or *.iso file</b>" + System.Environment.NewLine +
				"Possible reasons:" + System.Environment.NewLine +
				" - file not exists" + System.Environment.NewLine +
				" - access denied");
			md.Run();
			md.Destroy();
		}
		////==================================
		// Associated with ISO path entry (done).
		////==================================
		
		//==================================
		// Associated with Save path entry (start).
		//==================================
		private void m_Entry_PathTo_Save_DragDataReceived(object o, Gtk.DragDataReceivedArgs args)
		{
			// Same checks as the image drop, except the local path must be an existing directory;
			// only the path is saved, no track refresh is needed.
			if ((args.SelectionData.Length > 0) && (args.SelectionData.Format == 8))
			{
				byte[] FullPathBytes = args.SelectionData.Data;
				string PathAsString = System.Text.Encoding.Default.GetString(FullPathBytes);
				// A drop that is not a valid URI gets the warning.
				Uri fullpath;
				
				// Check directory:
				if (Uri.TryCreate(PathAsString, UriKind.Absolute, out fullpath) && Directory.Exists(fullpath.LocalPath))
				{
					m_Entry_PathTo_Save.Text = fullpath.LocalPath;
					
					// Save application settings:
					AppSettings.Default._TabSingleFile_PathTo_Save = fullpath.LocalPath;
					AppSettings.Default.Save();
				}
				else
					PathTo_Save_Warning();
			}
		}
		
		private void m_Button_Find_Save_Released(object sender, EventArgs e)
		{
			Gtk.FileChooserDialog fcd = new Gtk.FileChooserDialog(
				string.Empty,
				Owner,
				Gtk.FileChooserAction.SelectFolder,
				"Cancel", Gtk.ResponseType.Cancel,
				"Select", Gtk.ResponseType.Accept);

            // Preselects the current folder if it exists, else the saved one.
            if (Directory.Exists(m_Entry_PathTo_Save.Text))
            {
                fcd.SetFilename(m_Entry_PathTo_Save.Text);
            }
            else if (Directory.Exists(AppSettings.Default._TabSingleFile_PathTo_Save))
            {
                fcd.SetFilename(AppSettings.Default._TabSingleFile_PathTo_Save);
            }

			if (fcd.Run() == (int) Gtk.ResponseType.Accept)
			{
				// Check directory:
				if (Directory.Exists(fcd.Filename))
				{
					m_Entry_PathTo_Save.Text = fcd.Filename;
					
					// Save application settings:
					AppSettings.Default._TabSingleFile_PathTo_Save = fcd.Filename;
					AppSettings.Default.Save();
				}
				else
					PathTo_Save_Warning();
			}
			
			fcd.Destroy();
		}
		
		/// <summary>
		/// Modal warning for a missing or inaccessible output folder, used by Run, the browse
		/// button and the drop handler.
		/// </summary>
		private void PathTo_Save_Warning()
		{
			Gtk.MessageDialog md = new Gtk.MessageDialog(
				Owner,
				Gtk.DialogFlags.Modal,
				Gtk.MessageType.Warning,
				Gtk.ButtonsType.Ok,
				"<b>Incorrect specified save path</b>" + System.Environment.NewLine +
				"Possible reasons:" + System.Environment.NewLine +
				" - directory not exists" + System.Environment.NewLine +
				" - access denied");
			md.Run();
			md.Destroy();
		}
		////==================================
		// Associated with Save path entry (done).
		////==================================
		
		private void TryGetTracks()
		{
			// Channel radios are disabled up front so a previous disc's availability never
			// lingers; if the tool or image is missing, they stay disabled and the old track rows
			// remain.
			m_cmdparam_2ch_tracks.Sensitive = false;
			m_cmdparam_mch_tracks.Sensitive = false;

			if (!Owner.IsAppExists())
				return;

			if (!File.Exists(m_Entry_PathTo_ISO.Text))
				return;

			// The area read runs the external program, so it is kept off the GTK thread. The tool
			// and image paths are read here, as widgets are touched only on the GTK thread.
			ThreadPool.QueueUserWorkItem(GetTracks, new string[] { Owner.GetAppCommandOrPath(), m_Entry_PathTo_ISO.Text });
		}
		
		/// <summary>
		/// Runs on a pool thread; any exception from reading areas is swallowed, leaving an empty
		/// list that GetTracksDone reports as unparsable.
		/// </summary>
		private void GetTracks(object in_Paths)
		{
			List<AreaInfo> areas_info = new List<AreaInfo>();
			try
			{
				string[] paths = (string[])in_Paths;
				areas_info = Core.ISOInfo.GetAreas(paths[0], paths[1]);
			}
			catch
			{
			}
			
			// Passes the result as the sender argument, so GetTracksDone runs on the GTK thread
			// and casts it back.
			Gtk.Application.Invoke(areas_info, null, GetTracksDone);
		}
		
		private void GetTracksDone(object in_Result, EventArgs in_null)
		{
			List<AreaInfo> areas_info = (List<AreaInfo>)in_Result;
			// An empty result returns before Clear, so the previous track list stays visible.
			if (areas_info.Count < 1)
			{
				Owner.SetStatusBarMessage("Can't parse track info");
				return;
			}
			
			m_ListStore_Tracks.Clear();
			
			if (areas_info.Count > 0)
			{
				string areas_available = "Areas available:";
				
				int i;
				// Each area adds "[n Channels]" to the label and enables the radio for its kind:
				// two or fewer channels enables 2ch, more enables multi-channel. Afterwards, if
				// only one kind is present, its radio is activated. Example: configs 2 and 6
				// enable both and leave the current choice.
				for (i = 0; i < areas_info.Count; i++)
				{
					areas_available += " [" + areas_info[i].SpeakerConfig.ToString() + " Channels]";
					if (areas_info[i].SpeakerConfig <= 2) // Mono or Stereo
						m_cmdparam_2ch_tracks.Sensitive = true;
					if (areas_info[i].SpeakerConfig > 2) // 5.1 Channels
						m_cmdparam_mch_tracks.Sensitive = true;
				}
				
				// then select explicitly:
				if (!m_cmdparam_mch_tracks.Sensitive && m_cmdparam_2ch_tracks.Sensitive)
					m_cmdparam_2ch_tracks.Active = true;
				if (!m_cmdparam_2ch_tracks.Sensitive && m_cmdparam_mch_tracks.Sensitive)
					m_cmdparam_mch_tracks.Active = true;
				if (!m_cmdparam_2ch_tracks.Sensitive && !m_cmdparam_mch_tracks.Sensitive)
				{
					m_cmdparam_2ch_tracks.Active = false;
					m_cmdparam_mch_tracks.Active = false;
				}
				
				m_Label_Tracks.Text = areas_available + " - Tracks:";

				// Track rows come only from the first area returned; all are checked and numbered
				// from 1 in list order.
				List<string> tracks = areas_info[0].Tracks;
				for (i = 0; i < tracks.Count; i++)
					m_ListStore_Tracks.AppendValues(true, i+1, tracks[i]);
			}
			
			Owner.SetStatusBarMessage("Track info parsed");
			
			BuildCmdLinePreview();
		}
		
		private void BuildCmdLinePreview()
		{
			// The count is not needed for the preview; the tool path is prefixed to show the full
			// command.
			int tracks_selected = 0;
			m_Label_cmdline_contents.Text = Owner.GetAppCommandOrPath() + " " + GetCmdLine(ref tracks_selected);
		}
		
		/// <summary>
		/// Builds the argument string from the current widget state and reports through the ref
		/// parameter how many tracks are checked, but only when the list has rows.
		/// </summary>
		private string GetCmdLine(ref int _tracks_selected)
		{
			// Each flag adds itself with a trailing space, in a fixed order: channels, format, DST
			// conversion, CUE.
			string cmd = string.Empty;
			
			// Channels
			if (m_cmdparam_2ch_tracks.Active)
				cmd += "-2 ";
			if (m_cmdparam_mch_tracks.Active)
				cmd += "-m ";

			// Format
			if (m_cmdparam_output_dsdiff_em.Active)
				cmd += "-e ";
			if (m_cmdparam_output_dsdiff.Active)
				cmd += "-p ";
			if (m_cmdparam_output_dsf.Active)
				cmd += "-s ";
			
			// Convert DST -> DSD
			if (m_cmdparam_convert_dst.Active)
				cmd += "-c ";

			// Export CUE
			if (m_cmdparam_export_cue.Active)
				cmd += "-C ";

			// Tracks to extract:
			/// enumerating track selection:
			int tracks_selected = 0;
			int tracks_all      = 0;
			
			// Collects the checked track numbers in the list's current display order, each
			// followed by a comma.
			string track_sequence = " -t ";
			foreach (object[] row in m_ListStore_Tracks)
			{
				if ((bool)row[0])
				{
					int val = (int)row[1];
					track_sequence += val.ToString() + ",";
					tracks_selected++;
				}
				tracks_all++;
			}
			// When every row is checked, or the list is empty (0 equals 0), -t is dropped
			// entirely.
			if (tracks_selected == tracks_all)
				track_sequence = string.Empty; // All selected, no need to add this parameter
			
			// Example: 2ch and DSF active, five rows with 2 and 4 checked, image /x.iso gives -2
			// -s  -t 2,4, -i"/x.iso" (note the double space and trailing comma as built).
			cmd += track_sequence + " -i" + "\"" + m_Entry_PathTo_ISO.Text + "\"";
			if (tracks_all > 0)
				_tracks_selected = tracks_selected;
			
			return cmd;
		}
	}
}
