// Stand-in for Unity's VideoPlayer, the decoder: reads a file's or URL's real length and frames,
// and moves time with the loop's clock while playing. No picture is decoded.
using MetadataExtractor;
using MetadataExtractor.Formats.QuickTime;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        private static readonly HttpClient client = new();
        private string source;
        private int generation;
        private bool loading, playing;
        private double duration;

        public bool isPrepared { get; private set; }
        public double time { get; set; }
        public float frameRate { get; private set; }
        public ulong frameCount { get; private set; }
        public double length => isPrepared ? duration : 0;

        /// <summary>Setting it unprepares the player.</summary>
        public string url
        {
            get => source;
            set
            {
                source = value;
                Unprepare();
            }
        }

        public void Prepare()
        {
            if (isPrepared || loading || string.IsNullOrEmpty(source)) return;
            loading = true;
            int load = generation;
            string target = source;
            var context = Engine.context;
            Task.Run(() => Read(target)).ContinueWith(read => context.Post(_ =>
            {
                if (load != generation) return;
                loading = false;
                if (read.IsFaulted)
                {
                    Debug.LogError("VideoPlayer cannot prepare " + target + ": " + read.Exception.InnerException.Message);
                    return;
                }
                (duration, frameCount) = read.Result;
                frameRate = (float)(frameCount / duration);
                isPrepared = true;
            }, null));
        }

        /// <summary>Prepares first where needed; time advances once prepared.</summary>
        public void Play()
        {
            Prepare();
            playing = true;
        }

        public void Pause() => playing = false;

        public void Stop()
        {
            playing = false;
            time = 0;
            Unprepare();
        }

        private void Unprepare()
        {
            generation++;
            loading = isPrepared = false;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            // Time stops at the length and playback never loops or ends, since this stub has no
            // isLooping or loopPointReached, which Unity's player has.
            if (playing && isPrepared) time = Math.Min(time + deltaTime, duration);
        }

        private static async Task<(double, ulong)> Read(string target)
        {
            byte[] bytes = target.StartsWith("http") ? await client.GetByteArrayAsync(target) : await File.ReadAllBytesAsync(target);
            // Only a QuickTime or MP4 movie header is looked for, so a file in another container
            // faults the read and is logged, whereas Unity's player also takes formats such as
            // WebM.
            var header = ImageMetadataReader.ReadMetadata(new MemoryStream(bytes)).OfType<QuickTimeMovieHeaderDirectory>().First();
            ulong frames = 0;
            bool video = false;
            void CountFrames(Stream stream, long stop) => QuickTimeReader.ProcessAtoms(stream, atom =>
            {
                if (atom.TypeString == "trak") video = false;
                if (atom.TypeString is "moov" or "trak" or "mdia" or "minf" or "stbl") CountFrames(stream, atom.BytesLeft);
                else if (atom.TypeString == "vmhd") video = true;
                else if (atom.TypeString == "stts" && video)
                {
                    // Entries of sample count and sample duration; the counts add up to the frames.
                    atom.Reader.Skip(4);
                    for (uint entries = atom.Reader.GetUInt32(); entries > 0; entries--)
                    {
                        frames += atom.Reader.GetUInt32();
                        atom.Reader.Skip(4);
                    }
                }
            }, stop);
            CountFrames(new MemoryStream(bytes), -1);
            return (((TimeSpan)header.GetObject(QuickTimeMovieHeaderDirectory.TagDuration)).TotalSeconds, frames);
        }
    }
}
