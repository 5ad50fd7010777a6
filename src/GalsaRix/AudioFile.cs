/*
 * Loads audio into separate left and right float arrays at 44100 Hz, either from one stereo file
 * or from two mono files, and serves it back as interleaved stereo, as a mono average or as
 * windows addressed in milliseconds. Mix averages several files' interleaved data, and GetPeaks
 * finds the loudest RMS window in each of several equal segments. Positions here count per-channel
 * samples, and LData's length defines the duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaRix
{
    public class AudioFile
    {
        int sampleRate = 44100;
        List<string> srcFile = new List<string>();
        float[] LData;
        float[] RData;

        public float GetDurationSecs()
        {
            return ((float)LData.Length/sampleRate);
        }
        public int GetLengthSamples()
        {
            return LData.Length;
        }


        public AudioFile(string SingleFile)
        {
            srcFile.Add(SingleFile);
            // Requests 2 channels and de-interleaves them. An odd trailing value would be dropped.
            float[] stereoData = WaveUtil.GetAudioFileSamples(SingleFile, sampleRate, 2, 0, 1e6f);
            LData = new float[stereoData.Length / 2];
            RData = new float[stereoData.Length / 2];
            int N = stereoData.Length / 2;
            for (int i = 0; i < N; i++)
            {
                LData[i] = stereoData[i * 2];
                RData[i] = stereoData[i * 2 + 1];
            }
        }

        public AudioFile(string LFile, string RFile)
        {
            srcFile.Add(LFile);
            srcFile.Add(RFile);
            // The two files can differ in length. GetStereoData and GetPeaks index RData up to
            // LData's length, so the right channel is cut or padded with silence to it.
            LData = WaveUtil.GetAudioFileSamples(LFile, sampleRate, 1, 0, 1e6f);
            RData = WaveUtil.GetAudioFileSamples(RFile, sampleRate, 1, 0, 1e6f);
            Array.Resize(ref RData, LData.Length);
        }
        public List<string> GetSourceFiles()
        {
            // Returns a copy, so callers cannot change this object's list.
            return srcFile.ToList();
        }
        public float[] GetStereoData()
        {
            float[] ret = new float[LData.Length * 2];
            for (int i = 0; i < LData.Length; i++)
            {
                ret[i*2] = LData[i];
                ret[i*2+1] = RData[i];
            }
            return ret;
        }

        public float[] GetStereoData(int SamplePos,int LengthSamples)
        {
            // The result keeps its requested size, so a range capped at the end of the audio is
            // zero-padded.
            float[] ret = new float[LengthSamples * 2];
            if (SamplePos + LengthSamples > LData.Length ) // cap
                LengthSamples = (LData.Length - SamplePos);
            for (int i = 0; i < LengthSamples; i++)
            {
                ret[i * 2] = LData[SamplePos+i];
                ret[i * 2 + 1] = RData[SamplePos + i];
            }
            return ret;
        }
        /// <summary>
        /// Averages the interleaved stereo data of all files. An empty list returns an empty array.
        /// </summary>
        public static float[] Mix(List<AudioFile> audioFiles)
        {
            List<float[]> allAudio = new List<float[]>();
            int MaxL = 0;
           
            foreach (var af in audioFiles)
            {
                float[] data = af.GetStereoData();
                allAudio.Add(data);
                MaxL = Math.Max(MaxL, data.Length);
            }
            for (int i=0;i<allAudio.Count;i++)
            {
                if (allAudio[i].Length != MaxL)
                {
                    float[] resized = allAudio[i];
                    // Array.Resize pads with zeros, so shorter files count as silence for the rest
                    // of the mix.
                    Array.Resize(ref resized, MaxL);
                    allAudio[i] = resized;
                }
            }

            float[] ret = new float[MaxL];
            for (int x = 0; x < MaxL; x++)
            {
                float sum = 0;
                for (int fIndex = 0; fIndex < allAudio.Count; fIndex++)
                {
                    sum += allAudio[fIndex][x];
                }

                // Divides by the file count, not by how many files are still sounding. For
                // example, 0.5 mixed with a padded 0 gives 0.25.
                ret[x] = sum / allAudio.Count;
            }
            return ret;
        }

       
        /// <summary>Find RMS peaks.</summary>
        /// <param name="totalSegments">Number of segments to split the audio into</param>
        /// <param name="rmsWindowSizeMS">RMS window size, in milliseconds.</param>
        /// <param name="rmsWindowStepSize">Step between RMS windows, in samples.</param>
        /// <returns>Absolute position(from audioFile start) of the RMS Peak of each segment</returns>
        public List<int> GetPeaks(int totalSegments, int rmsWindowSizeMS, int rmsWindowStepSize)
        {
            List<int> ret = new List<int>();

            int N = LData.Length;
            // Integer division splits the audio into equal segments. The last N % totalSegments
            // samples are never examined.
            int segmentSize = N / totalSegments;
            // For example, 50 ms at 44100 Hz gives 2205 samples.
            int rmsSamplesSize = (int)((rmsWindowSizeMS / 1000.0f) * sampleRate);

            for (int segI = 0; segI < totalSegments; segI++)
            {
                float maxRMS = 0;
                int maxRMSPos = 0;
                int segStart = segI * segmentSize;
                // Only windows lying fully inside the segment are measured. If the segment is no
                // longer than the window, or if it is silent, the peak is reported at segStart.
                for (int i = 0; i < segmentSize - rmsSamplesSize; i += rmsWindowStepSize)
                {
                    float currRMSSquared = 0;
                    for (int j = 0; j < rmsSamplesSize; j++)
                        currRMSSquared += ((LData[segStart + i + j]) * (LData[segStart + i + j]) / 2 +
                                            (RData[segStart + i + j]) * (RData[segStart + i + j]) / 2);

                    currRMSSquared = (float)Math.Sqrt(currRMSSquared / rmsSamplesSize);
                    if (currRMSSquared > maxRMS)
                    {
                        maxRMS = currRMSSquared;
                        maxRMSPos = i;
                    }
                }
                ret.Add(segStart + maxRMSPos);
            }
            return ret;
        }
        public float[] GetMonoData(int startSample, int offsetMS, int lengthMS)
        {
            // Converts offsetMS and lengthMS to samples. Positions outside either channel return
            // 0, so the result always has its full length.
            int offsetSamples = (int)((offsetMS / 1000.0f) * sampleRate);
            int lengthSamples = (int)((lengthMS / 1000.0f) * sampleRate);
            float[] ret = new float[lengthSamples];
            for(int i=0;i<lengthSamples;i++)
            {
                int pos = startSample + offsetSamples + i;
                if (pos >= 0 && pos < LData.Length && pos < RData.Length)
                    ret[i] = (LData[pos] + RData[pos]) / 2;
                else
                    ret[i] = 0;

            }
            return ret;
        }
        public float[] GetStereoData(int startSample, int offsetMS, int lengthMS)
        {
            // Returns an interleaved result of 2 * lengthSamples values, with zeros for
            // out-of-range positions.
            int offsetSamples = (int)((offsetMS / 1000.0f) * sampleRate);
            int lengthSamples = (int)((lengthMS / 1000.0f) * sampleRate);
            float[] ret = new float[lengthSamples * 2];
            for (int i = 0; i < lengthSamples; i++)
            {
                int pos = startSample + offsetSamples + i;
                if (pos >= 0 && pos < LData.Length && pos < RData.Length)
                {
                    ret[i*2] = LData[pos];
                    ret[i*2+1] = RData[pos];
                }
                else
                {
                    ret[i*2] = 0;
                    ret[i*2+1] = 0;
                }
            }
            return ret;
        }

        public void Free()
        {
            // Any later call that reads the data throws NullReferenceException.
            LData = null;
            RData = null;
        }


    }
}
