using System;
using System.IO;

namespace GalsaRix
{
    /// <summary>
    /// Writes interleaved float samples (-1..1) as a plain PCM WAV file of the given bit depth
    /// (8, 16, 24 or 32) and channel count.
    /// </summary>
    public static class WavWriter
    {
        public static void WriteWav(string filePath, int sampleRate, int bitsPerSample, int channels, float[] samples)
        {
            int bytesPerSample = bitsPerSample / 8;
            int dataLength = samples.Length * bytesPerSample;
            using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + dataLength);
                writer.Write("WAVE".ToCharArray());
                writer.Write("fmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1); // PCM
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * channels * bytesPerSample);
                writer.Write((short)(channels * bytesPerSample));
                writer.Write((short)bitsPerSample);
                writer.Write("data".ToCharArray());
                writer.Write(dataLength);
                foreach (float sample in samples)
                {
                    // Clipped to full scale; 8-bit PCM is unsigned, the wider formats signed.
                    double s = Math.Max(-1.0, Math.Min(1.0, sample));
                    long value = (long)Math.Round(s * ((1L << (bitsPerSample - 1)) - 1));
                    if (bitsPerSample == 8)
                        value += 128;
                    for (int b = 0; b < bytesPerSample; b++)
                        writer.Write((byte)(value >> (8 * b)));
                }
            }
        }
    }
}
