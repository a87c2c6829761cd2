/*
 * Keeps a static registry of loaded disc images keyed by a fresh Guid and runs batch extraction
 * over them. AddISO probes an image through Core.ISOInfo.GetAreas, seeds its option flags from
 * saved settings and subscribes to its ActiveChanged event, so m_TotalFiles follows how many
 * images are active. ExtractTracks walks the registry and builds a command line for each active
 * image with ticked tracks. It runs Core.ExtractTracks on each image in turn and merges their
 * progress into one session counter. Both entry points take a single object array and report back
 * through its slots or through callbacks.
 */
using System;
using System.Collections.Generic;

namespace sacd_extract_GUI {
    public static class Backend {
        public static class MultipleFiles {
            /// <summary>
            /// Number of active images. It rises on add, because new images start active, and on a
            /// tick. It falls on an untick and on removal. ExtractTracksProgressChanged divides by
            /// it.
            /// </summary>
            static int m_TotalFiles = 0;
            static Dictionary <Guid, Core.ISOInfo> m_ISOFiles =
                new Dictionary <Guid, Core.ISOInfo>();

            public static Dictionary <Guid, Core.ISOInfo> ISOFiles {
                get { return m_ISOFiles; }
            }

            /// <summary>
            /// Slots of the array: p[0] is the tool path and p[1] the image path. On return, p[2]
            /// holds a success bool, and on success p[3] holds the new ISOInfo. Results are written
            /// back into the caller's own array.
            /// </summary>
            public static void AddISO (object in_Args) {
                object[] p = (object[])in_Args;
                string p_sacd_extract_app_FilePath = (string)p[0];
                string p_ISO_FilePath = (string)p[1];

                List <AreaInfo> Areas = Core.ISOInfo.GetAreas(
                          p_sacd_extract_app_FilePath,
                          p_ISO_FilePath);

                // No parsed area means failure: nothing is registered and settings are not saved.
                if (Areas.Count < 1) {
                    p[2] = false;
                    return;
                }

                Core.ISOInfo _ISOInfo = new Core.ISOInfo(p_ISO_FilePath, Areas);

                // The Guid is assigned after construction. ISOInfo sends it as the sender of every
                // event, and HandleActiveChanged looks the image up by it.
                _ISOInfo.Uniqueidentifier = Guid.NewGuid();

                // Order matters because the setters are exclusive. If settings enable both _2 and
                // _m on an image with both kinds of area, the later _m wins and clears _2.
                // Likewise the last enabled of _e, _p and _s wins: with _e and _p both on, _e
                // first clears the constructor's default _p, then _p clears _e.
                _ISOInfo._2 = AppSettings.Default._TabMultipleFile_2ch_tracks;
                _ISOInfo._m = AppSettings.Default._TabMultipleFile_mch_tracks;

                _ISOInfo._e = AppSettings.Default._TabMultipleFile_output_dsdiff_em;
                _ISOInfo._p = AppSettings.Default._TabMultipleFile_output_dsdiff;
                _ISOInfo._s = AppSettings.Default._TabMultipleFile_output_dsf;

                _ISOInfo._c = AppSettings.Default._TabMultipleFile_convert_dst;

                _ISOInfo._C = AppSettings.Default._TabMultipleFile_export_cue;

                // Each successful add remembers the image path and saves the settings.
                AppSettings.Default._TabMultipleFile_LastPathTo_ISO = p_ISO_FilePath;
            	
            	AppSettings.Default.Save();
            	
                // The handler is attached only after the flags are seeded. The constructor makes
                // the image active without raising an event, so the count is raised by hand below.
                _ISOInfo.ActiveChanged += HandleActiveChanged;

                m_ISOFiles.Add(_ISOInfo.Uniqueidentifier, _ISOInfo);

                m_TotalFiles++;

                p[2] = true;
                p[3] = _ISOInfo;
            }

            /// <summary>
            /// Lowers the count only for an active image; an inactive one was taken off it when it
            /// was unticked.
            /// </summary>
            public static void RemoveISO (Guid in_Uniqueidentifier) {
                // An unknown Guid makes the indexer throw KeyNotFoundException before anything is
                // removed.
                if (m_ISOFiles[in_Uniqueidentifier].Active) {
                    m_TotalFiles--;
                }
                m_ISOFiles.Remove(in_Uniqueidentifier);
            }

            /// <summary>
            /// The sender is the Guid passed by the Active setter. That setter fires only on a real
            /// change, so each call is one flip and the count stays in step.
            /// </summary>
            private static void HandleActiveChanged (object sender, EventArgs e) {
                bool active = m_ISOFiles[(Guid)sender].Active;
                if (active) {
                    m_TotalFiles++;
                } else {
                    m_TotalFiles--;
                }
            }

            /// <summary>
            /// Slots of the array: p[0] is the tool path and p[1] the output folder. p[2] is the
            /// progress callback. p[3] is invoked once at the end, with a bool sender that is true
            /// when no stop was requested.
            /// </summary>
            public static void ExtractTracks (object in_Args) {
                object[] p = (object[])in_Args;

                string p_sacd_extract_app_FilePath = (string)p[0];
                string p_OutputPath = (string)p[1];
                EventHandler
                    p_CallbackProcessChanged = (EventHandler)p[2];
                EventHandler
                    p_CallbackExtractTracksDone = (EventHandler)p[3];

                // Every image's progress delegate captures this one variable, so progress
                // accumulates across the whole batch rather than per image.
                float _session_percent = 0;

                // Cleared at the start, so that a Stop of an earlier run, of either tab, does not
                // stop this one at once.
                Core.stop_flag = false;

                foreach (KeyValuePair <Guid, Core.ISOInfo> _ISOInfo in m_ISOFiles) {
                    if (Core.stop_flag) {
                        break;
                    }

                    Core.ISOInfo p_ISOInfo = _ISOInfo.Value;
                    // An image with no ticked track has nothing to extract.
                    if (!p_ISOInfo.Active || p_ISOInfo.SelectedTracks.Count < 1) {
                        continue;
                    }
                    // Example: with _2 and _p on and tracks 1 and 3 of 5 ticked, the arguments
                    // become -2 -p -t 1,3 -i"path". If neither _2 nor _m is on, neither switch is
                    // passed.
                    string _Arguments = string.Empty;
                    if (p_ISOInfo._2) {
                        _Arguments += "-2 ";
                    }
                    if (p_ISOInfo._m) {
                        _Arguments += "-m ";
                    }

                    if (p_ISOInfo._e) {
                        _Arguments += "-e ";
                    }
                    if (p_ISOInfo._p) {
                        _Arguments += "-p ";
                    }
                    if (p_ISOInfo._s) {
                        _Arguments += "-s ";
                    }
                    if (p_ISOInfo._c) {
                        _Arguments += "-c ";
                    }
                    if (p_ISOInfo._C) {
                        _Arguments += "-C ";
                    }
                    // -t is added only when not every track is ticked. Track numbers follow the
                    // dictionary's enumeration order.
                    if (p_ISOInfo.TotalTracks
                            != p_ISOInfo.SelectedTracks.Count) {
                        string _Tracks = "-t ";
                        foreach (
                            KeyValuePair <int, object> _Track
                                in p_ISOInfo.SelectedTracks) {
                            _Tracks += _Track.Key.ToString() + ",";
                        }
                        // Drops the trailing comma, e.g. "-t 1,3," becomes "-t 1,3".
                        _Tracks = _Tracks.Remove(_Tracks.Length - 1);

                        _Arguments += _Tracks;
                    }
                    // Double quotes inside the path are escaped with a backslash, and -i always
                    // comes last.
                    _Arguments += " -i\"" + p_ISOInfo.FilePathFull.Replace("\"", "\\\"") + "\"";

                    object[] ePARAM = {
                        p_sacd_extract_app_FilePath,
                        _Arguments,
                        p_OutputPath,
                        new EventHandler (delegate (object o, EventArgs e) {
                            ExtractTracksProgressChanged(
                                        ref _session_percent,
                                        p_CallbackProcessChanged);
                        }),
                        new EventHandler (delegate (object o, EventArgs e) {
                            return;
                        })
                    };
                    // Runs synchronously: the next image starts only after this process ends. A
                    // Stop therefore takes effect at the flag check at the top of the next
                    // iteration.
                    Core.ExtractTracks(ePARAM);
                }
                p_CallbackExtractTracksDone.Invoke(!Core.stop_flag, null);
            }

            /// <summary>
            /// Each tool progress event adds 1/m_TotalFiles, and the outer callback fires when the
            /// total crosses the next whole number. Example with 4 active images: each event adds
            /// 0.25. Before the 4th event the total is 0.75 and the threshold is 1; after it the
            /// total is 1.0, so the callback fires. The outer callback therefore fires about once
            /// per m_TotalFiles events.
            /// </summary>
            private static void ExtractTracksProgressChanged (
                    ref float inout_SessionPercent,
                    EventHandler in_CallbackProcessChanged
                ) {
                float _percent = 1f / m_TotalFiles;
                int _outdated_percent = (int)inout_SessionPercent + 1;

                inout_SessionPercent += _percent;
                if (inout_SessionPercent >= _outdated_percent) {
                    in_CallbackProcessChanged.Invoke(null, null);
                }
            }
        }
    }
}
