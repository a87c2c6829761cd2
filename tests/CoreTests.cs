/*
 * Tests Core on its own, in a fresh temporary folder that also serves as the output folder. The
 * tests cover the tool check, reading an image's areas, running and stopping a single extraction,
 * and the selection rules of Core.ISOInfo. Extract waits for the done callback, so each extraction
 * is checked only after it has finished. Names gives a sorted list of file names, which
 * BackendTests also uses to compare output folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NUnit.Framework;

namespace sacd_extract_GUI.Tests {
    [TestFixture]
    public class CoreTests {
        string m_Folder;

        [SetUp]
        public void NewFolder () {
            m_Folder = Fixture.NewFolder();
        }

        [TearDown]
        public void DeleteFolder () {
            Directory.Delete(m_Folder, true);
        }

        [Test]
        public void ToolCheckAcceptsExecutableAndRefusesScript () {
            string _Script = Path.Combine(m_Folder, "tool.sh");
            // A shell script is not of the executable MIME type, so the check must refuse it even
            // though a shell could run it.
            File.WriteAllText(_Script, "#!/bin/sh\necho Track Count\n");

            Assert.IsTrue(Core.CheckFileMIMEType(Fixture.Tool, Core.MIMEType.APPLICATION_X_EXECUTABLE));
            Assert.IsFalse(Core.CheckFileMIMEType(_Script, Core.MIMEType.APPLICATION_X_EXECUTABLE));
        }

        [Test]
        public void GetAreasReadsEveryAreaAndRefusesNonDisc () {
            // The quotes in the image name check that the path reaches the tool intact.
            List <AreaInfo> _Areas = Core.ISOInfo.GetAreas(Fixture.Tool,
                                        Fixture.WriteImage(m_Folder, "disc \"1\".iso", "A"));

            // Both areas come back in file order, each with its track count, channel count and
            // titles.
            Assert.AreEqual(2, _Areas.Count);
            Assert.AreEqual(3, _Areas[0].TrackCount);
            Assert.AreEqual(2, _Areas[0].SpeakerConfig);
            Assert.AreEqual(new string[] { "A one", "A two", "A three" }, _Areas[0].Tracks.ToArray());
            Assert.AreEqual(2, _Areas[1].TrackCount);
            Assert.AreEqual(6, _Areas[1].SpeakerConfig);
            Assert.AreEqual(new string[] { "A surround one", "A surround two" }, _Areas[1].Tracks.ToArray());

            string _NoDisc = Path.Combine(m_Folder, "notes.iso");
            File.WriteAllText(_NoDisc, "just some notes\n");
            // A file with no area lines gives an empty list, not an exception.
            Assert.AreEqual(0, Core.ISOInfo.GetAreas(Fixture.Tool, _NoDisc).Count);
        }

        /// <summary>
        /// Runs Core.ExtractTracks as the Single File tab starts it; in_Progress is called on each
        /// progress report. Returns the success flag handed to the done callback.
        /// </summary>
        bool Extract (string in_Arguments, EventHandler in_Progress) {
            // Nullable, so a done callback that never ran can be told apart from one that reported
            // failure.
            bool? _Done = null;
            // The array holds the tool, the argument string, the working folder, the progress
            // handler and the done handler.
            Core.ExtractTracks(new object[] {
                Fixture.Tool, in_Arguments, m_Folder, in_Progress,
                new EventHandler(delegate (object o, EventArgs e) { _Done = (bool)o; })
            });
            Assert.IsTrue(_Done.HasValue, "done was not called");
            return (_Done.Value);
        }

        [Test]
        public void ExtractTracksWritesTickedTracks () {
            string _Image = Fixture.WriteImage(m_Folder, "disc.iso", "A");
            int _Progress = 0;

            // The test expects this argument string to produce tracks 1 and 3 as .dsf files. The
            // doubled space and the comma after the last track must be accepted.
            bool _Done = Extract("-2 -s  -t 1,3, -i\"" + _Image + "\"",
                                 delegate { _Progress++; });

            Assert.IsTrue(_Done);
            Assert.AreEqual(101, _Progress);
            // The image sits in the same folder as the output, so it appears in the list. Ordinal
            // order puts the digit-led track names first.
            Assert.AreEqual(new string[] { "01 - A one.dsf", "03 - A three.dsf", "disc.iso" },
                            Names(m_Folder));
        }

        [Test]
        public void StopEndsRunningExtraction () {
            string _Image = Fixture.WriteImage(m_Folder, "disc.iso", "A");
            ManualResetEvent _Started = new ManualResetEvent(false);
            bool _Done = true;
            // Extract blocks until done, so it runs on its own thread while this thread calls
            // Stop.
            Thread _Thread = new Thread(delegate () {
                _Done = Extract("-2 -p  -i\"" + _Image + "\"", delegate { _Started.Set(); });
            });
            _Thread.Start();

            // The first progress report shows the tool is running. Stop then acts on a live
            // process, and the thread must finish within five seconds.
            Assert.IsTrue(_Started.WaitOne(5000));
            Core.Stop();
            Assert.IsTrue(_Thread.Join(5000));

            Assert.IsFalse(_Done);
            // After a stop, done gets false and Core.sacd_extract is cleared to null.
            Assert.IsNull(Core.sacd_extract);
        }

        [Test]
        public void ChannelAndFormatChoicesExcludeEachOther () {
            Core.ISOInfo _Both = new Core.ISOInfo("a.iso", new List <AreaInfo> {
                                                      new AreaInfo(3, 2), new AreaInfo(3, 6) });
            // With both areas, the two channel flags exclude each other: setting one clears the
            // other.
            _Both._m = true;
            Assert.IsTrue(_Both._m);
            Assert.IsFalse(_Both._2);
            _Both._2 = true;
            Assert.IsFalse(_Both._m);

            Core.ISOInfo _StereoOnly = new Core.ISOInfo("b.iso", new List <AreaInfo> {
                                                            new AreaInfo(3, 2) });
            // An image with only the (3, 2) area ignores _m and keeps _2 set. One with only the
            // (3, 6) area cannot have _2 turned on.
            _StereoOnly._m = true;
            Assert.IsFalse(_StereoOnly._m);
            Assert.IsTrue(_StereoOnly._2);

            Core.ISOInfo _MultiOnly = new Core.ISOInfo("c.iso", new List <AreaInfo> {
                                                           new AreaInfo(3, 6) });
            _MultiOnly._2 = false;
            _MultiOnly._2 = true;
            Assert.IsFalse(_MultiOnly._2);

            // _p starts set, and _p, _e and _s act as one choice: setting any of them clears the
            // one set before.
            Assert.IsTrue(_Both._p);
            _Both._e = true;
            Assert.IsFalse(_Both._p);
            _Both._s = true;
            Assert.IsFalse(_Both._e);
            Assert.IsTrue(_Both._s);
            _Both._p = true;
            Assert.IsFalse(_Both._s);
        }

        [Test]
        public void SelectTrackListsTicksAndFallsBackToAll () {
            Core.ISOInfo _Info = new Core.ISOInfo("a.iso", new List <AreaInfo> { new AreaInfo(3, 2) });
            string _Text = null;
            _Info.SelectedTracksChanged += delegate { _Text = _Info.SelectedTracksString; };

            // SelectTrack toggles one track and raises SelectedTracksChanged each time. Unticking
            // 2 of 3 gives "1,3", and ticking it again selects all, so the text becomes "All".
            _Info.SelectTrack(2);
            Assert.AreEqual("1,3", _Text);
            _Info.SelectTrack(2);
            Assert.AreEqual("All", _Text);
        }

        public static string[] Names (string in_Folder) {
            List <string> _Names = new List <string>();
            foreach (string _File in Directory.GetFiles(in_Folder)) {
                _Names.Add(Path.GetFileName(_File));
            }
            // Ordinal order keeps the result independent of culture and of the order
            // Directory.GetFiles returns.
            _Names.Sort(StringComparer.Ordinal);
            return (_Names.ToArray());
        }
    }
}
