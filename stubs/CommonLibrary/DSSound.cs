// Stand-in for the maker's utility library (CommonLibrary): the sound device. There is no sound device here:
// it logs what it plays, pauses, resumes and stops, and ends a play after the length of the WAV file.
using System;
using System.IO;
using System.Threading;
using CommonLibrary.Logger;

namespace CommonLibrary.Media
{
    public static class DSSound
    {
        private static readonly object sync = new object();
        private static Timer timer;
        private static Action stopped;
        private static DateTime endsAt;
        private static TimeSpan remaining;

        public static void Play(string soundPath)
        {
            Play(soundPath, null);
        }

        public static void Play(string soundPath, Action onStopped)
        {
            lock (sync)
            {
                Cancel();
                DSLog.Write("[sound] play " + soundPath);
                stopped = onStopped;
                Start(Length(soundPath));
            }
        }

        public static void Pause()
        {
            lock (sync)
            {
                if (timer == null) { return; }
                remaining = endsAt - DateTime.UtcNow;
                timer.Dispose();
                timer = null;
                DSLog.Write("[sound] pause");
            }
        }

        public static void Resume()
        {
            lock (sync)
            {
                if (timer != null || stopped == null) { return; }
                DSLog.Write("[sound] resume");
                Start(remaining);
            }
        }

        public static void Stop()
        {
            lock (sync)
            {
                Cancel();
                DSLog.Write("[sound] stop");
            }
        }

        private static void Start(TimeSpan length)
        {
            endsAt = DateTime.UtcNow + length;
            timer = new Timer(_ => Ended(), null, length < TimeSpan.Zero ? TimeSpan.Zero : length, Timeout.InfiniteTimeSpan);
        }

        private static void Ended()
        {
            Action callback;
            lock (sync)
            {
                callback = stopped;
                Cancel();
                DSLog.Write("[sound] ended");
            }
            callback?.Invoke();
        }

        private static void Cancel()
        {
            timer?.Dispose();
            timer = null;
            stopped = null;
        }

        /// <summary>
        /// The play length of a PCM WAV file: the size of its data chunk over its byte rate.
        /// </summary>
        private static TimeSpan Length(string path)
        {
            if (!File.Exists(path)) { return TimeSpan.Zero; }

            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.BaseStream.Length < 44) { return TimeSpan.Zero; }
                reader.BaseStream.Position = 28;
                var byteRate = reader.ReadInt32();
                reader.BaseStream.Position = 40;
                var dataSize = reader.ReadInt32();
                return byteRate > 0 ? TimeSpan.FromSeconds((double)dataSize / byteRate) : TimeSpan.Zero;
            }
        }
    }
}
