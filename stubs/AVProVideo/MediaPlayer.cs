// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo): nothing is decoded or drawn; a player opens a video file that exists, reports it ready, plays it for its length (read from the MP4 header, else 5 s) of simulated time and reports it finished.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None, LoadFailed }

    public class MediaPlayerEvent
    {
        public enum EventType { ReadyToPlay, Started, FinishedPlaying, Error }

        readonly List<Action<MediaPlayer, EventType, ErrorCode>> listeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call) { if (call != null) listeners.Add(call); }
        public void RemoveListener(Action<MediaPlayer, EventType, ErrorCode> call) { listeners.Remove(call); }
        internal void Invoke(MediaPlayer mp, EventType et, ErrorCode code) { foreach (var l in listeners.ToArray()) l(mp, et, code); }
    }

    public interface IMediaControl
    {
        void Play();
        bool IsPlaying();
        bool IsFinished();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl
    {
        public enum FileLocation { RelativeToPeristentDataFolder }

        public string m_VideoPath;

        [NonSerialized] MediaPlayerEvent events;
        [NonSerialized] string openedFile;
        [NonSerialized] bool loaded, readySent, playRequested, playing, finished, errorPending;
        [NonSerialized] float duration, position;

        public IMediaControl Control { get { return this; } }
        public MediaPlayerEvent Events { get { return events ?? (events = new MediaPlayerEvent()); } }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            m_VideoPath = path;
            string file = Path.Combine(Application.persistentDataPath, path ?? string.Empty);
            playing = finished = readySent = errorPending = false;
            position = 0f;
            playRequested = autoPlay;
            loaded = File.Exists(file);
            openedFile = loaded ? file : null;
            if (!loaded)
            {
                Debug.Log("[AVPro stand-in] cannot open " + file + ": no such file");
                errorPending = true;
                return false;
            }
            duration = Mp4Duration(file);
            Debug.Log("[AVPro stand-in] opened " + file + " (" + duration + " s)");
            return true;
        }

        public void Play() { if (!playing) { playRequested = true; finished = false; } }

        public bool IsPlaying() { return playing; }

        public bool IsFinished() { return finished; }

        void Update()
        {
            if (errorPending) { errorPending = false; Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed); return; }
            if (!loaded) return;
            if (!readySent) { readySent = true; Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None); }
            if (playRequested && !playing)
            {
                playRequested = false;
                playing = true;
                if (position >= duration) position = 0f;
                Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
                return;
            }
            if (!playing) return;
            // Playback time is Time.deltaTime added up frame by frame, so it stalls, stretches and
            // speeds up with the frame loop and Time.timeScale, while AVPro plays the decoded
            // video on the platform decoder's own clock.
            position += Time.deltaTime;
            if (position < duration) return;
            playing = false;
            finished = true;
            Debug.Log("[AVPro stand-in] finished " + openedFile);
            Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }

        /// <summary>Length from the MP4 movie header (moov/mvhd); 5 s when the file has none.</summary>
        static float Mp4Duration(string file)
        {
            try
            {
                using (var r = new BinaryReader(File.OpenRead(file)))
                {
                    long end = r.BaseStream.Length;
                    long pos = 0;
                    while (pos + 8 <= end)
                    {
                        r.BaseStream.Position = pos;
                        long size = BE(r.ReadBytes(4));
                        string type = new string(Array.ConvertAll(r.ReadBytes(4), b => (char)b));
                        long header = 8;
                        if (size == 1) { size = BE(r.ReadBytes(8)); header = 16; }
                        else if (size == 0) size = end - pos;
                        if (size < header) break;
                        if (type == "moov") { pos += header; end = Math.Min(end, pos - header + size); continue; }
                        if (type == "mvhd")
                        {
                            int version = r.ReadByte();
                            r.ReadBytes(3 + (version == 1 ? 16 : 8));
                            long scale = BE(r.ReadBytes(4));
                            long length = BE(r.ReadBytes(version == 1 ? 8 : 4));
                            if (scale > 0 && length > 0) return (float)length / scale;
                            break;
                        }
                        pos += size;
                    }
                }
            }
            catch (IOException) { }
            return 5f;
        }

        static long BE(byte[] b) { long v = 0; foreach (var x in b) v = (v << 8) | x; return v; }
    }

    public class DisplayUGUI : MonoBehaviour
    {
        public MediaPlayer _mediaPlayer;

        public MediaPlayer CurrentMediaPlayer { get { return _mediaPlayer; } set { _mediaPlayer = value; } }
    }
}
