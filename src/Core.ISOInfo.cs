/*
 * Describes one loaded disc image: its path, its stereo and multichannel areas, the largest track
 * count, the ticked tracks, and option flags that Backend turns into command-line switches. The
 * static GetAreas runs the external tool with -P and parses its text listing into AreaInfo
 * objects. The constructor sorts those areas by speaker configuration, ticks every track and picks
 * default flags. Each settable property raises its own event, with the image's Guid as sender,
 * only when its value really changes. Some setters clear conflicting flags and raise those flags'
 * events before their own, and backing fields are written directly where no event may fire.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace sacd_extract_GUI {
    public static partial class Core {
        public class ISOInfo {
            /// <summary>
            /// Set by the caller after construction. Every event passes it as the sender, so
            /// listeners can find the image by it.
            /// </summary>
            public Guid Uniqueidentifier;

            bool _Active;
            public bool Active {
                get { return _Active; }
                // Nothing fires when the value is unchanged, so listeners that count flips stay
                // balanced.
                set {
                    if (_Active == value) {
                        return;
                    }
                    _Active = value;
                    ActiveChanged.Invoke(Uniqueidentifier, null);
                }
            }
            /// <summary>
            /// Each event starts with an empty delegate, so Invoke works even with no subscribers.
            /// </summary>
            public event EventHandler ActiveChanged = delegate { };

            string _FilePathFull;
            public string FilePathFull {
                get { return _FilePathFull; }
                set {
                    if (_FilePathFull == value) {
                        return;
                    }
                    _FilePathFull = value;
                    FilePathFullChanged.Invoke(Uniqueidentifier, null);
                }
            }
            public event EventHandler FilePathFullChanged = delegate { };

            /// <summary>
            /// The largest track count among the areas, not their sum.
            /// </summary>
            public int TotalTracks;
            public List <AreaInfo> Areas_2ch;
            public List <AreaInfo> Areas_mch;

            /// <summary>
            /// Used as a set: keys are 1-based track numbers and values stay null.
            /// </summary>
            private Dictionary <int, object> m_SelectedTracks;
            public Dictionary <int, object> SelectedTracks {
                get { return m_SelectedTracks; }
            }

            /// <summary>
            /// Reads "All" when every track is ticked, otherwise a comma-separated list of track
            /// numbers.
            /// </summary>
            private string m_SelectedTracksString;
            public string SelectedTracksString {
                get { return m_SelectedTracksString; }
            }
            public event EventHandler SelectedTracksChanged = delegate { };

            /// <summary>
            /// Leaves the Init defaults: inactive, empty path, no areas and no tracks.
            /// </summary>
            public ISOInfo () {
                Init();
            }

            public ISOInfo (
                    string in_FilePathFull,
                    List <AreaInfo> in_Areas) {

                Init();

                // With no areas, the object stays in the Init state, inactive and with nothing
                // ticked.
                if (in_Areas.Count < 1) {
                    return;
                }

                _FilePathFull = in_FilePathFull;

                // Speaker config 1 or 2 counts as stereo and anything above 2 as multichannel. An
                // area with 0 or less goes into neither list, yet its track count still feeds
                // TotalTracks.
                foreach (AreaInfo _AreaInfo in in_Areas) {
                    if (_AreaInfo.TrackCount > TotalTracks) {
                        TotalTracks = _AreaInfo.TrackCount;
                    }

                    if (
                            _AreaInfo.SpeakerConfig <= 2
                            && _AreaInfo.SpeakerConfig > 0
                        ) {
                        Areas_2ch.Add(_AreaInfo);
                        _2ch = true;
                    }
                    if (_AreaInfo.SpeakerConfig > 2) {
                        Areas_mch.Add(_AreaInfo);
                        _mch = true;
                    }
                }
                // Backing fields are set directly so no events fire while building; stereo is
                // chosen when the image has it, else multichannel.
                _Active = true;
                __2 = _2ch;
                __m = !_2ch && _mch;
                __p = true;

                // Ticks tracks 1 to TotalTracks. Example: areas of 6 and 5 tracks give 6 ticks and
                // the string "All".
                for(int i = 1; i <= TotalTracks; i++)
                    m_SelectedTracks.Add(i, null);

                m_SelectedTracksString = "All";
            }

            /// <summary>
            /// Resets every field, and both constructors call it first.
            /// </summary>
            private void Init () {
                _Active = false;
                _FilePathFull = string.Empty;
                TotalTracks = 0;
                Areas_2ch = new List <AreaInfo>();
                Areas_mch = new List <AreaInfo>();
                m_SelectedTracks = new Dictionary <int, object>();

                _2ch = false;
                _mch = false;

                __2 = false;
                __m = false;

                __e = false;
                __p = false;
                __s = false;

                __c = false;

                __C = false;
            }

            /// <returns>bool, int, string</returns>
            public List <object[]> GetTracklist() {
                List <object[]> _List = new List<object[]>(TotalTracks);

                // Picks the first stereo area when _2 is on and one exists, otherwise the first
                // multichannel area. Failing both, it keeps this empty placeholder, which gives an
                // empty list. With _2 off on a stereo-only image, the list is also empty.
                AreaInfo _AreaInfo = new AreaInfo(0, 0);
                if (__2 && Areas_2ch.Count > 0) {
                    _AreaInfo = Areas_2ch[0];
                } else if (Areas_mch.Count > 0) {
                    _AreaInfo = Areas_mch[0];
                }
                // The row count follows the chosen area's Tracks, not TotalTracks. Each row's tick
                // state is looked up by its 1-based number.
                for (int i = 0; i < _AreaInfo.Tracks.Count; i++) {
                    int _TrackNum = i + 1;
                    object[] _Track = {
                        SelectedTracks.ContainsKey(
                            _TrackNum),
                        _TrackNum,
                        _AreaInfo.Tracks[i]
                    };
                    _List.Add(_Track);
                }
                return (_List);
            }

            /// <summary>
            /// Character offsets into the tool output. Start sits at an area's header, and End at
            /// the next header or the end of the output. The title pass searches only inside this
            /// span.
            /// </summary>
            private class Range {
                public int Start = 0;
                public int End = 0;
            }

            /// <summary>
            /// Runs the tool and reads its whole listing, then parses it in two passes. The first
            /// pass reads each area's track count and speaker config and records its span. The
            /// second fills titles within each span. Convert.ToInt32 throws FormatException on
            /// non-numeric text, and Process.Start throws if the tool cannot be launched.
            /// </summary>
            public static List <AreaInfo> GetAreas (
                    string in_sacd_extract_app_FilePath,
                    string in_ISO_FilePath
                ) {
                // Double quotes inside the path are escaped with a backslash.
                string _Arguments = "-P -i\"" + in_ISO_FilePath.Replace("\"", "\\\"") + "\"";

                ProcessStartInfo _ProcessStartInfo =
                    new ProcessStartInfo(
                        in_sacd_extract_app_FilePath,
                        _Arguments);

                Process _Process = new Process();
                _Process.StartInfo = _ProcessStartInfo;
                // Redirecting stdout requires UseShellExecute to be false.
                _Process.StartInfo.RedirectStandardOutput = true;
                _Process.StartInfo.UseShellExecute = false;
                _Process.StartInfo.CreateNoWindow = true;
                _Process.Start();

                // Reads all of stdout before parsing, then waits for the exit and frees the process.
                string _Output = _Process.StandardOutput.ReadToEnd();
                _Process.WaitForExit();
                _Process.Dispose();

                string _Pattern_Header = "\tTrack Count: ";
                string _Pattern_SpeakerConfig = "\tSpeaker config: ";

                int _Position = 0;

                List <AreaInfo> _Areas = new List<AreaInfo>();

                List <Range> _Ranges = new List <Range>();

                // If no header is found, _Ranges stays empty and an empty list is returned.
                _Position = _Output.IndexOf(_Pattern_Header, _Position);
                if (_Position >= 0) {
                    _Ranges.Add(new Range());
                    Range _Range = _Ranges[0];
                    _Range.Start = _Position;

                    _Position += _Pattern_Header.Length;

                    // Example: text reading "\tTrack Count: 4" followed by a newline yields 4.
                    while (true) {
                        // Track Count
                        // ------------------------------------------------
                        int _pos = _Output.IndexOf(Environment.NewLine, _Position);
                        // Any missing piece ends parsing; areas completed so far are kept.
                        if (_pos < 0) break;
                        string _TrackCountString =
                                    _Output.Substring(
                                        _Position, _pos - _Position);
                        _Position = _pos;

                        int _TrackCount = Convert.ToInt32(_TrackCountString);
                        // ------------------------------------------------

                        // Speaker config
                        // ------------------------------------------------
                        _Position = _Output.IndexOf(_Pattern_SpeakerConfig, _Position);
                        if (_Position < 0) break;
                        _Position += _Pattern_SpeakerConfig.Length;

                        _pos = _Output.IndexOf(" ", _Position);
                        if (_pos < 0) break;
                        string _SpeakerConfigString =
                                    _Output.Substring(
                                        _Position, _pos - _Position);
                        _Position = _pos;

                        int _SpeakerConfig = Convert.ToInt32(_SpeakerConfigString);

                        AreaInfo _AreaInfo = new AreaInfo(
                                                    _TrackCount,
                                                    _SpeakerConfig);

                        // Create empty List (List <string> Tracks) <- AreaInfo
                        // ------------------------------------------------
                        List <string> Tracks =
                            new List <string>(_TrackCount);
                        for (int i = 0; i < _TrackCount; i++) {
                            Tracks.Add(string.Empty);
                        }
                        _AreaInfo.Tracks = Tracks;
                        // ------------------------------------------------

                        _Areas.Add(_AreaInfo);
                        // Next

                        _Position = _Output.IndexOf(
                                        _Pattern_Header, _Position);
                        if (_Position < 0) break;

                        _Range = _Ranges[_Ranges.Count - 1];
                        _Range.End = _Position;

                        _Ranges.Add(new Range());
                        _Range = _Ranges[_Ranges.Count - 1];
                        _Range.Start = _Position;

                        _Position += _Pattern_Header.Length;
                    }   // while (true)

                    // The last span runs to the end of the output.
                    if (_Ranges.Count > 0) {
                        _Range = _Ranges[_Ranges.Count - 1];
                        _Range.End = _Output.Length;
                    }
                }
                // Track title
                // ------------------------------------------------
                string _Pattern_Title = "\tTitle[";
                string _Pattern_Title_End = "]: ";
                string _Pattern_End = Environment.NewLine;
                // The i-th span is paired with the i-th area.
                for (int _i = 0; _i < _Ranges.Count; _i++) {
                    _Position = _Ranges[_i].Start;
                    _Position = _Output.IndexOf(_Pattern_Header, _Position);
                    while (true) {
                        // Titles take the form "\tTitle[n]: text" up to the line end. The first
                        // title found at or past this span's End stops the search, so a later
                        // area's titles are not taken.
                        _Position = _Output.IndexOf(_Pattern_Title, _Position);
                        if (_Position < 0) {
                            break;
                        } else if (_Position >= _Ranges[_i].End) {
                            break;
                        } else {
                            _Position += _Pattern_Title.Length;
                            int _pos = _Output.IndexOf(_Pattern_Title_End, _Position);

                            string _TrackNoInStr =
                                _Output.Substring(_Position, _pos - _Position);
                            int _TrackNo = Convert.ToInt32(_TrackNoInStr);
                            _Position = _pos;

                            _Position += _Pattern_Title_End.Length;
                            _pos = _Output.IndexOf(_Pattern_End, _Position);

                            string _Title =
                                _Output.Substring(_Position, _pos - _Position);

                            // The number in brackets is used directly as the list index.
                            _Areas[_i].Tracks[_TrackNo] = _Title;

                            _Position = _pos;
                        }
                    }   // while (true)
                }
                // ------------------------------------------------
                return (_Areas);
            }   // public static List <AreaInfo> GetAreas
                // (string in_sacd_extract_app_FilePath,
                //  string in_ISO_FilePath)

            public void SelectTrack (int in_TrackNum) {
                if (!m_SelectedTracks.ContainsKey(in_TrackNum)) {
                    m_SelectedTracks.Add(in_TrackNum, null);
                } else {
                    m_SelectedTracks.Remove(in_TrackNum);
                }
                SetSelectedTracksString();
            }

            /// <summary>
            /// Example: with tracks 2 and 5 of 6 ticked it yields "2,5". With all 6 ticked the
            /// count matches TotalTracks and it becomes "All".
            /// </summary>
            private void SetSelectedTracksString () {
                string _SelectedTracksString = string.Empty;

                int _Counter = 0;
                foreach (KeyValuePair <int, object> _SelectedTrack
                    in m_SelectedTracks) {
                    _SelectedTracksString
                        += _SelectedTrack.Key.ToString() + ",";
                    _Counter++;
                }
                if (_SelectedTracksString.Length > 0) {
                    _SelectedTracksString
                        = _SelectedTracksString.Substring(
                            0, _SelectedTracksString.Length - 1);
                }

                if (_Counter == TotalTracks) {
                    _SelectedTracksString = "All";
                }

                m_SelectedTracksString = _SelectedTracksString;

                SelectedTracksChanged.Invoke(Uniqueidentifier, new EventArgs());
            }

            /// <summary>
            /// Whether the image has a stereo or multichannel area. Set by the constructor, they
            /// gate _2 and _m.
            /// </summary>
            bool _2ch;
            bool _mch;

            bool __2;
            /// <summary>
            /// Turning on sticks only when a stereo area exists; it then clears _m and fires
            /// _m_Changed before _2_Changed. Without a stereo area the value is stored as false,
            /// but _2_Changed still fires. Turning off does not turn _m on, so both can end up off.
            /// </summary>
            public bool _2 {
                get { return __2; }
                set {
                    if (__2 == value) {
                        return;
                    }
                    __2 = value;
                    if (value && _2ch) {
                        if (__m) {
                            __m = false;
                            _m_Changed.Invoke(Uniqueidentifier, null);
                        }
                    } else {
                        __2 = false;
                    }
                    _2_Changed.Invoke(Uniqueidentifier, null);
                }
            }
            public event EventHandler _2_Changed = delegate { };

            bool __m;
            /// <summary>
            /// Mirrors _2: it sticks only with a multichannel area, and turning on clears _2 first
            /// and fires _2_Changed.
            /// </summary>
            public bool _m {
                get { return __m; }
                set {
                    if (__m == value) {
                        return;
                    }
                    __m = value;
                    if (value && _mch) {
                        if (__2) {
                            __2 = false;
                            _2_Changed.Invoke(Uniqueidentifier, null);
                        }
                    } else {
                        __m = false;
                    }
                    _m_Changed.Invoke(Uniqueidentifier, null);
                }
            }
            public event EventHandler _m_Changed = delegate { };

            bool __e;
            /// <summary>
            /// Turning any of _e, _p or _s on clears the other two, so at most one is on
            /// afterwards. Example: with _p on, setting _s clears _p and fires _p_Changed, then
            /// _s_Changed. Turning one off leaves the others untouched.
            /// </summary>
            public bool _e {
                get { return __e; }
                set {
                    if (__e == value) {
                        return;
                    }
                    __e = value;
                    if (value) {
                        if (__p) {
                            __p = false;
                            _p_Changed.Invoke(Uniqueidentifier, null);
                        }
                        if (__s) {
                            __s = false;
                            _s_Changed.Invoke(Uniqueidentifier, null);
                        }
                    }
                    _e_Changed.Invoke(Uniqueidentifier, null);
                }
            }
            public event EventHandler _e_Changed = delegate { };

            bool __p;
            public bool _p {
                get { return __p; }
                set {
                    if (__p == value) {
                        return;
                    }
                    __p = value;
                    if (value) {
                        if (__e) {
                            __e = false;
                            _e_Changed.Invoke(Uniqueidentifier, null);
                        }
                        if (__s) {
                            __s = false;
                            _s_Changed.Invoke(Uniqueidentifier, null);
                        }
                    }
                    _p_Changed.Invoke(Uniqueidentifier, null);
                }
            }
            public event EventHandler _p_Changed = delegate { };

            bool __s;
            public bool _s {
                get { return __s; }
                set {
                    if (__s == value) {
                        return;
                    }
                    __s = value;
                    if (value) {
                        if (__e) {
                            __e = false;
                            _e_Changed.Invoke(Uniqueidentifier, null);
                        }
                        if (__p) {
                            __p = false;
                            _p_Changed.Invoke(Uniqueidentifier, null);
                        }
                    }
                    _s_Changed.Invoke(Uniqueidentifier, null);
                }
            }
            public event EventHandler _s_Changed = delegate { };

            bool __c;
            /// <summary>
            /// _c and _C are independent flags with no conflicts.
            /// </summary>
            public bool _c {
                get { return __c; }
                set {
                    if (__c == value) {
                        return;
                    }
                    __c = value;
                    _c_Changed.Invoke(Uniqueidentifier, null);
                }
            }
            public event EventHandler _c_Changed = delegate { };

            bool __C;
            public bool _C {
                get { return __C; }
                set {
                    if (__C == value) {
                        return;
                    }
                    __C = value;
                    _C_Changed.Invoke(Uniqueidentifier, null);
                }
            }
            public event EventHandler _C_Changed = delegate { };
        }
    }
}
