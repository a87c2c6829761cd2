/*
 * Holds the shared process state for the external extraction tool and the call that runs one
 * extraction. ExtractTracks starts the tool in the output folder, publishes the process under
 * sacd_extract_lock and turns stdout progress lines into callbacks. Stop sets stop_flag and kills
 * whichever process is published. ExtractTracks tells a stopped run from a finished one by whether
 * the field was cleared. CheckFileMIMEType compares a file's leading characters with a header
 * table.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace sacd_extract_GUI {
    public static partial class Core {
        public static object sacd_extract_lock = new object();

        /// <summary>
        /// A way of stopping the conversion process
        /// </summary>
        public static bool stop_flag = false;

        public static Process sacd_extract;

        /// <summary>
        /// A file shorter than the header returns false without being opened. Otherwise the first
        /// characters are read through a StreamReader, so bytes are decoded as text before the
        /// comparison. A missing file makes FileInfo.Length throw FileNotFoundException.
        /// </summary>
        public static bool CheckFileMIMEType (string in_Path,
                                             byte[] in_MIMEHeader) {
            FileInfo _FileInfo = new FileInfo(in_Path);
            if (_FileInfo.Length < in_MIMEHeader.Length) {
                return (false);
            }

            char[] _buffer = new char[in_MIMEHeader.Length];

            using (StreamReader reader = new StreamReader(in_Path)) {
                reader.Read(_buffer, 0, _buffer.Length);
            }
            for (int _i = 0; _i < in_MIMEHeader.Length; _i++) {
                if (_buffer[_i] != in_MIMEHeader[_i]) {
                    return (false);
                }
            }

            return (true);
        }

        public static class MIMEType {
            public static byte[] APPLICATION_X_EXECUTABLE = {
                0x7F, 0x45, 0x4C, 0x46, 0x02, 0x01, 0x01, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x02, 0x00, 0x3E, 0x00, 0x01, 0x00, 0x00, 0x00
            };
        }

        /// <summary>
        /// The flag is set before the lock, so batch loops stop even when no process runs. Kill
        /// errors are swallowed, for example when the process has already exited, and the field is
        /// cleared anyway.
        /// </summary>
        public static void Stop() {
            stop_flag = true;
            lock (sacd_extract_lock) {
                if (sacd_extract != null) {
                    try {
                        sacd_extract.Kill();
                    } catch { }
                    sacd_extract = null;
                }
            }
        }

        /// <summary>
        /// Extract tracks from ISO.
        /// </summary>
        /// <param name="in_Args">
        /// ["sacd_extract_app.FilePath", "Arguments", "Output path",
        ///   CallbackProcessChanged, CallbackExtractTracksDone]
        /// </param>
        public static void ExtractTracks (object in_Args) {
            object[] p = (object[])in_Args;

            string p_sacd_extract_app_FilePath = (string)p[0];
            string p_Arguments = (string)p[1];
            string p_OutputPath = (string)p[2];
            EventHandler
                p_CallbackProcessChanged = (EventHandler)p[3];
            EventHandler
                p_CallbackExtractTracksDone = (EventHandler)p[4];

            ProcessStartInfo _ProcessStartInfo =
                new ProcessStartInfo(
                    p_sacd_extract_app_FilePath,
                    p_Arguments);

            // The tool runs with the output folder as its working directory.
            _ProcessStartInfo.WorkingDirectory = p_OutputPath;
            Process _Process = new Process();
            _Process.StartInfo = _ProcessStartInfo;
            _Process.StartInfo.RedirectStandardOutput = true;
            _Process.StartInfo.UseShellExecute = false;
            _Process.StartInfo.CreateNoWindow = true;

            // Started and published under one lock, so a Stop cannot fall between the two.
            lock (sacd_extract_lock) {
                _Process.Start();
                sacd_extract = _Process;
            }

            string _previous_percent = string.Empty;
            // Consume sacd_extract's stdoutput.
            // Track 9, LSN: 84159, Total: 884
            while (true) {
                string _line = _Process.StandardOutput.ReadLine();
                if (_line == null) {    // EOF
                    break;
                }
                int _pos_track = _line.IndexOf(", Total: ", 0);
                if (_pos_track > -1) {
                    // From "Track 9, LSN: 84159, Total: 884" the slice is ", Total: 884", which is
                    // 12 characters. A repeated slice produces no callback.
                    string _percent = _line.Substring(_pos_track, Math.Min(12, _line.Length - _pos_track));
                    if (!_percent.Equals(_previous_percent)) {
                        p_CallbackProcessChanged.Invoke(null, null);
                        _previous_percent = _percent;
                    }
                }
            }
            _Process.WaitForExit();
            lock (sacd_extract_lock) {
                // Freed under the lock, so Stop never kills it while it is released.
                _Process.Dispose();
                // A null field means Stop ran, so the run reports false. Otherwise the field is
                // cleared and true is reported after the lock is released.
                if (sacd_extract == null) {
                    p_CallbackExtractTracksDone.Invoke(false, null);
                    return;
                }
                sacd_extract = null;
            }
            p_CallbackExtractTracksDone.Invoke(true, null);
        }
    }
}
