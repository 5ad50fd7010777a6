using System.Reflection;
using System.Threading;
using GalsaRix;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AIAudioPlayer.Tests
{
    /// <summary>
    /// What the tests share: audio opened as Program.Main opens it, generated sound files, and a
    /// settings folder of their own instead of the user's.
    /// </summary>
    static class TestEnv
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "aiap-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            Directory.CreateDirectory(Dir);
            Bass.Init(-1, 44100, 0, 0, 0);
        }

        /// <summary>
        /// Writes a WAV of a sine per channel (freqs[c] Hz) at the given level.
        /// </summary>
        public static string Tone(string name, double seconds, int rate = 44100, float level = 0.5f, params double[] freqs)
        {
            int channels = freqs.Length, frames = (int)(seconds * rate);
            float[] samples = new float[frames * channels];
            for (int i = 0; i < frames; i++)
                for (int c = 0; c < channels; c++)
                    samples[i * channels + c] = level * (float)Math.Sin(2 * Math.PI * freqs[c] * i / rate);
            string path = Path.Combine(Dir, name);
            WavWriter.WriteWav(path, rate, 16, channels, samples);
            return path;
        }

        public static float Rms(float[] data, int start, int length, int step = 1)
        {
            double sum = 0;
            int n = 0;
            for (int i = start; i < start + length; i += step, n++)
                sum += data[i] * data[i];
            return (float)Math.Sqrt(sum / n);
        }

        /// <summary>
        /// Points the application-data folder at a new (or the given) folder under Dir.
        /// </summary>
        public static string UseSettingsFolder(string folder = null)
        {
            folder ??= Path.Combine(Dir, "config-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            return folder;
        }

        static FieldInfo FieldOf(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public static object Field(object target, string name)
        {
            return FieldOf(target, name).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            FieldOf(target, name).SetValue(target, value);
        }

        /// <summary>
        /// Raises a control's event the way the control itself does, through its protected On... method.
        /// </summary>
        public static void Raise(object control, string onMethod, EventArgs e)
        {
            control.GetType().GetMethod(onMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Pumps window messages until the condition holds or the time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
