/*
 * Exercises Backend.MultipleFiles, the static store of images behind the Multiple Files tab, using
 * the tool path from Fixture and generated image files in a fresh temporary folder per test.
 * AddISO takes an argument array that it fills in with its result. ExtractTracks then runs the
 * active images as one batch and reports through two handlers: one called on each progress report,
 * and one called once with the success flag. Because the store is static and shared by every test,
 * TearDown empties it after each one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NUnit.Framework;

namespace sacd_extract_GUI.Tests {
    [TestFixture]
    public class BackendTests {
        string m_Folder;

        [SetUp]
        public void NewFolder () {
            m_Folder = Fixture.NewFolder();
        }

        [TearDown]
        public void RemoveAll () {
            // Active again first, so that the count of active images is left at 0.
            foreach (Guid _Id in new List <Guid>(Backend.MultipleFiles.ISOFiles.Keys)) {
                Backend.MultipleFiles.ISOFiles[_Id].Active = true;
                Backend.MultipleFiles.RemoveISO(_Id);
            }
            Directory.Delete(m_Folder, true);
        }

        object[] Add (string in_Image) {
            // AddISO reads the tool and image path from indexes 0 and 1 and writes back into the
            // array. Index 2 becomes true when the file is a disc image, and index 3 receives the
            // new Core.ISOInfo.
            object[] _Args = { Fixture.Tool, in_Image, false, null };
            Backend.MultipleFiles.AddISO(_Args);
            return (_Args);
        }

        Core.ISOInfo AddImage (string in_Name, string in_Prefix) {
            return ((Core.ISOInfo)Add(Fixture.WriteImage(m_Folder, in_Name, in_Prefix))[3]);
        }

        /// <summary>
        /// Runs the batch into a new folder; returns the number of progress reports.
        /// </summary>
        int ExtractAll (string in_Output) {
            int _Progress = 0;
            bool _Done = false;
            Directory.CreateDirectory(in_Output);
            // The array holds the tool, the output folder, a handler called on each progress
            // report, and one called at the end with the success flag as its sender.
            Backend.MultipleFiles.ExtractTracks(new object[] {
                Fixture.Tool, in_Output,
                new EventHandler(delegate { _Progress++; }),
                new EventHandler(delegate (object o, EventArgs e) { _Done = (bool)o; })
            });
            // The batch must run to its end before ExtractTracks returns. If done arrived later on
            // another thread, this check would fail.
            Assert.IsTrue(_Done, "done was not called");
            return (_Progress);
        }

        [Test]
        public void AddISOReadsImageAndRefusesNonDisc () {
            string _Image = Fixture.WriteImage(m_Folder, "disc.iso", "A");
            object[] _Args = Add(_Image);

            Assert.AreEqual(true, _Args[2]);
            Core.ISOInfo _Info = (Core.ISOInfo)_Args[3];
            Assert.AreEqual(_Image, _Info.FilePathFull);
            Assert.AreEqual("All", _Info.SelectedTracksString);
            // Every track of the image's first area, three in the written file, starts selected,
            // which is also why the text reads All.
            Assert.AreEqual(new int[] { 1, 2, 3 }, new List <int>(_Info.SelectedTracks.Keys).ToArray());
            Assert.IsTrue(Backend.MultipleFiles.ISOFiles.ContainsKey(_Info.Uniqueidentifier));

            string _NoDisc = Path.Combine(m_Folder, "notes.iso");
            File.WriteAllText(_NoDisc, "just some notes\n");
            // A plain text file is refused through index 2, not by an exception.
            Assert.AreEqual(false, Add(_NoDisc)[2]);
        }

        /// <summary>
        /// The tab adds each picked image on a pool thread of its own, and each add saves the
        /// settings.
        /// </summary>
        [Test]
        public void AddISOOfSeveralImagesAtOnce () {
            List <Thread> _Threads = new List <Thread>();
            List <Exception> _Errors = new List <Exception>();
            // _Image is declared inside the loop, so each thread's delegate captures its own path
            // rather than the last one.
            for (int _i = 0; _i < 4; _i++) {
                string _Image = Fixture.WriteImage(m_Folder, "disc" + _i + ".iso", "D" + _i);
                Thread _Thread = new Thread(delegate () {
                    try {
                        Add(_Image);
                    } catch (Exception _Error) {
                        lock (_Errors) {
                            _Errors.Add(_Error);
                        }
                    }
                });
                _Threads.Add(_Thread);
                _Thread.Start();
            }
            foreach (Thread _Thread in _Threads) {
                _Thread.Join();
            }

            // Any exception from a concurrent add, such as a failed settings save, is collected
            // and fails the test here. All four images must also end up in the store.
            Assert.IsEmpty(_Errors);
            Assert.AreEqual(4, Backend.MultipleFiles.ISOFiles.Count);
        }

        [Test]
        public void ExtractTracksRunsActiveImagesWithTheirTracks () {
            // Image a is left out of the run and track 2 of image b is unticked, so only b's
            // tracks 1 and 3 should be written.
            AddImage("a.iso", "A").Active = false;
            AddImage("b.iso", "B").SelectTrack(2);

            string _Output = Path.Combine(m_Folder, "out");
            // 101 is the same report count CoreTests expects from extracting one image, which
            // matches only b running.
            Assert.AreEqual(101, ExtractAll(_Output));

            Assert.AreEqual(new string[] { "01 - B one.dff", "03 - B three.dff" }, CoreTests.Names(_Output));
        }

        [Test]
        public void ExtractTracksRunsAfterStopWithNoRun () {
            AddImage("a.iso", "A");
            // Stop with nothing running must not block the next batch. All three 2-channel tracks
            // of a must still be written.
            Core.Stop();

            string _Output = Path.Combine(m_Folder, "out");
            ExtractAll(_Output);

            Assert.AreEqual(3, CoreTests.Names(_Output).Length);
        }

        [Test]
        public void StoppedBatchReportsNotDoneAndStartsNoMoreImages () {
            AddImage("a.iso", "A");
            AddImage("b.iso", "B");
            string _Output = Path.Combine(m_Folder, "out");
            Directory.CreateDirectory(_Output);
            bool _Done = true;
            // The progress handler stops the run at its first report. Image a is cut short, and
            // image b must never start.
            Backend.MultipleFiles.ExtractTracks(new object[] {
                Fixture.Tool, _Output,
                new EventHandler(delegate { Core.Stop(); }),
                new EventHandler(delegate (object o, EventArgs e) { _Done = (bool)o; })
            });

            // _Done starts true, so this passes only if done was called with false.
            Assert.IsFalse(_Done);
            Assert.IsEmpty(Array.FindAll(CoreTests.Names(_Output), _Name => _Name.Contains(" B ")));
        }

        [Test]
        public void RemovingInactiveImageKeepsBatchProgress () {
            AddImage("a.iso", "A");
            AddImage("b.iso", "B");
            int _Fresh = ExtractAll(Path.Combine(m_Folder, "out1"));

            // Image c is made inactive before removal, so the active set is again the same two
            // images. The second batch must then report exactly as many times as the first.
            Core.ISOInfo _Inactive = AddImage("c.iso", "C");
            _Inactive.Active = false;
            Backend.MultipleFiles.RemoveISO(_Inactive.Uniqueidentifier);

            Assert.AreEqual(_Fresh, ExtractAll(Path.Combine(m_Folder, "out2")));
        }
    }
}
