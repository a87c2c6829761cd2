/*
 * Holds one disc area's track count, speaker configuration number and per-track title list, which
 * ISOInfo.GetAreas fills in.
 */
using System;
using System.Collections.Generic;

namespace sacd_extract_GUI {
    public class AreaInfo {
        public int TrackCount;

        public int SpeakerConfig;
        public List <string> Tracks;

        public AreaInfo (int in_TrackCount, int in_SpeakerConfig) {
            TrackCount = in_TrackCount;
            SpeakerConfig = in_SpeakerConfig;

            Tracks = new List <string>(Math.Min(0, in_TrackCount));
        }
    }
}
