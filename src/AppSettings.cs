/*
 * Keeps the values that the window and its two tabs read at start and write back, all through one
 * shared instance reached by Default. Each property reads and writes the base class's property
 * store under a key equal to its own name. The key strings must match the property names exactly,
 * or the lookup throws. A value that was never saved comes from its DefaultSettingValue text,
 * converted to the property's type. The instance is synchronized, and Save is serialized as well
 * for callers on other threads.
 */
using System.Configuration;

namespace sacd_extract_GUI {
    /// <summary>
    /// The user's settings, kept between runs. Each property is one value the window or a tab
    /// restores at start.
    /// </summary>
    public sealed class AppSettings : ApplicationSettingsBase {
        /// <summary>
        /// Created once, when the class is first used, and never replaced. Every caller of Default
        /// therefore shares the same values and the same lock. Synchronized marks the instance for
        /// thread-safe access.
        /// </summary>
        static AppSettings m_Default = (AppSettings)Synchronized(new AppSettings());

        /// <summary>
        /// The getter only returns the field, so reading Default never loads or saves anything by
        /// itself.
        /// </summary>
        public static AppSettings Default {
            get { return m_Default; }
        }

        /// <summary>
        /// Images are added on pool threads that each save, so one save runs at a time: two at
        /// once fail on the shared file and can leave it empty.
        /// </summary>
        public override void Save () {
            // The lock is on the shared instance, so it also waits for any other code that locks
            // that same object. base.Save hands the user-scoped values to the settings provider,
            // which writes them to the per-user file.
            lock (this) {
                base.Save();
            }
        }

        /// <summary>
        /// Tool location as entered in the main window. The empty default is what a user with no
        /// saved file sees, so readers must cope with an empty string.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string _FormMain_PathTo_sacd_extract_app {
            get { return (string)this["_FormMain_PathTo_sacd_extract_app"]; }
            set { this["_FormMain_PathTo_sacd_extract_app"] = value; }
        }

        /// <summary>
        /// The text "True" is converted to a bool on first read, so without a saved file this
        /// starts set.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool _FormMain_sacd_extract_app_visible {
            get { return (bool)this["_FormMain_sacd_extract_app_visible"]; }
            set { this["_FormMain_sacd_extract_app_visible"] = value; }
        }

        /// <summary>
        /// 0 selects the first notebook page. TabTests stores 0 for the Single File tab and 1 for
        /// the Multiple Files tab before opening a window.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int _FormMain_CurrentPageIndex {
            get { return (int)this["_FormMain_CurrentPageIndex"]; }
            set { this["_FormMain_CurrentPageIndex"] = value; }
        }

        /// <summary>
        /// Window position and size all default to 0. FormMainTests saves a width of 820 and a
        /// height of 700 and expects a new window to come up at that size.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int _FormMain_X {
            get { return (int)this["_FormMain_X"]; }
            set { this["_FormMain_X"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int _FormMain_Y {
            get { return (int)this["_FormMain_Y"]; }
            set { this["_FormMain_Y"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int _FormMain_Width {
            get { return (int)this["_FormMain_Width"]; }
            set { this["_FormMain_Width"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int _FormMain_Height {
            get { return (int)this["_FormMain_Height"]; }
            set { this["_FormMain_Height"] = value; }
        }

        /// <summary>
        /// The Single File tab's image path and output folder are kept as plain strings, with no
        /// check here that either still exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string _TabSingleFile_PathTo_ISO {
            get { return (string)this["_TabSingleFile_PathTo_ISO"]; }
            set { this["_TabSingleFile_PathTo_ISO"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string _TabSingleFile_PathTo_Save {
            get { return (string)this["_TabSingleFile_PathTo_Save"]; }
            set { this["_TabSingleFile_PathTo_Save"] = value; }
        }

        /// <summary>
        /// Channel choice for the Single File tab. The 2-channel flag defaults on and the
        /// multichannel flag off, so exactly one of the two is set before the user changes
        /// anything.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool _TabSingleFile_2ch_tracks {
            get { return (bool)this["_TabSingleFile_2ch_tracks"]; }
            set { this["_TabSingleFile_2ch_tracks"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabSingleFile_mch_tracks {
            get { return (bool)this["_TabSingleFile_mch_tracks"]; }
            set { this["_TabSingleFile_mch_tracks"] = value; }
        }

        /// <summary>
        /// Output format flags for the Single File tab. Of the three format flags, only the plain
        /// dsdiff one defaults to True. convert_dst and export_cue are separate flags, and both
        /// default to off.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabSingleFile_output_dsdiff_em {
            get { return (bool)this["_TabSingleFile_output_dsdiff_em"]; }
            set { this["_TabSingleFile_output_dsdiff_em"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool _TabSingleFile_output_dsdiff {
            get { return (bool)this["_TabSingleFile_output_dsdiff"]; }
            set { this["_TabSingleFile_output_dsdiff"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabSingleFile_output_dsf {
            get { return (bool)this["_TabSingleFile_output_dsf"]; }
            set { this["_TabSingleFile_output_dsf"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabSingleFile_convert_dst {
            get { return (bool)this["_TabSingleFile_convert_dst"]; }
            set { this["_TabSingleFile_convert_dst"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabSingleFile_export_cue {
            get { return (bool)this["_TabSingleFile_export_cue"]; }
            set { this["_TabSingleFile_export_cue"] = value; }
        }

        /// <summary>
        /// Last image location and output folder used by the Multiple Files tab. Both are plain
        /// strings that stay empty until first set.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string _TabMultipleFile_LastPathTo_ISO {
            get { return (string)this["_TabMultipleFile_LastPathTo_ISO"]; }
            set { this["_TabMultipleFile_LastPathTo_ISO"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string _TabMultipleFile_PathTo_Save {
            get { return (string)this["_TabMultipleFile_PathTo_Save"]; }
            set { this["_TabMultipleFile_PathTo_Save"] = value; }
        }

        /// <summary>
        /// Whether the parameter and track panels of the Multiple Files tab are shown. Both default
        /// to shown.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool _TabMultipleFile_Params_Visible {
            get { return (bool)this["_TabMultipleFile_Params_Visible"]; }
            set { this["_TabMultipleFile_Params_Visible"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool _TabMultipleFile_Tracks_Visible {
            get { return (bool)this["_TabMultipleFile_Tracks_Visible"]; }
            set { this["_TabMultipleFile_Tracks_Visible"] = value; }
        }

        /// <summary>
        /// Same defaults as the Single File tab's flags, but stored under separate keys, so the two
        /// tabs keep their choices apart.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool _TabMultipleFile_2ch_tracks {
            get { return (bool)this["_TabMultipleFile_2ch_tracks"]; }
            set { this["_TabMultipleFile_2ch_tracks"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabMultipleFile_mch_tracks {
            get { return (bool)this["_TabMultipleFile_mch_tracks"]; }
            set { this["_TabMultipleFile_mch_tracks"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabMultipleFile_output_dsdiff_em {
            get { return (bool)this["_TabMultipleFile_output_dsdiff_em"]; }
            set { this["_TabMultipleFile_output_dsdiff_em"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool _TabMultipleFile_output_dsdiff {
            get { return (bool)this["_TabMultipleFile_output_dsdiff"]; }
            set { this["_TabMultipleFile_output_dsdiff"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabMultipleFile_output_dsf {
            get { return (bool)this["_TabMultipleFile_output_dsf"]; }
            set { this["_TabMultipleFile_output_dsf"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabMultipleFile_convert_dst {
            get { return (bool)this["_TabMultipleFile_convert_dst"]; }
            set { this["_TabMultipleFile_convert_dst"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool _TabMultipleFile_export_cue {
            get { return (bool)this["_TabMultipleFile_export_cue"]; }
            set { this["_TabMultipleFile_export_cue"] = value; }
        }
    }
}
