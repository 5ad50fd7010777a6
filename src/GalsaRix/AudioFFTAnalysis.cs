/*
 * Holds one interleaved stereo float buffer and turns ranges of it into overlapping, windowed FFT
 * frames for one channel at a time, then back into samples. GetSpectrumFromAudio reads a channel
 * by taking every stepI-th value from a starting Offset. SetAudioFromSpectrum and
 * SetAudioFromSpectrumPreserve inverse-transform frames and add them into that same buffer, so the
 * buffer has to be cleared between analysis and resynthesis. TestProcess runs the whole path: it
 * analyses both channels, merges and sorts the frames, scales bins, clears the buffer, rebuilds
 * each channel and plays the range. Sample positions count interleaved values, two per stereo
 * frame.
 */
using GalsaRix;
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
namespace GalsaRix
{
    internal class AudioFFTAnalysis : ICloneable, IDisposable
    {
        public string srcAudioPath = "";
        public int sampleRate = 44100;

        // For spectrogram processing
        public int windowGrabSize = 1024 * 8;
        public const float Upsample = 1;
        public const int wWindowSize = 1024 * 8;
        /// <summary>
        /// This sets the hop between frames, not their overlap: the step is windowGrabSize *
        /// windowOverlap * stepI, so 8192 * 0.125 * 2 = 2048 interleaved values, which is 1024
        /// frames per channel.
        /// </summary>
        public float windowOverlap = .125f;
        public int windowProcessSize = 1024 * 8;
        /// <summary>
        /// Passed to CreateWindow. For Kaiser it is multiplied by π, so 5 gives a shape value of
        /// about 15.7.
        /// </summary>
        public double windowArgument = 5;
        public int windowOffset = 0; // fft wraparound
        public windowTypeEnum windowType = windowTypeEnum.Kaiser;
        public float limitSeconds = 10000000;

        /// <summary>
        /// One frame of one channel. dataArray holds interleaved real/imaginary pairs from the
        /// forward transform, samplePos is the interleaved start position in audioData, and offsetI
        /// is the channel offset (0 or 1 in TestProcess).
        /// </summary>
        public class FFTResultData : IComparable<FFTResultData>, ICloneable
        {
            public double[] dataArray;
            public int windowSize;
            public windowTypeEnum windowType;
            public int sampleRate;
            public int samplePos;
            public int offsetI;

            public T[] GetMagnitude<T>()
                where T : struct
            {
                int N = windowSize;
                // Returns windowSize/2 magnitudes, each divided by windowSize, and index 0 (DC)
                // stays zero. With 8192 that is 4096 entries, where bin 4095 reads dataArray[8190]
                // and dataArray[8191].
                T[] retMags = new T[N / 2];
                for (int i = 1; i <= (N >> 1) - 1; i++)
                {
                    double re = dataArray[i << 1] / N;
                    double im = dataArray[(i << 1) + 1] / N; // Complex part
                    // Convert.ChangeType throws for a T it cannot convert a double to, so use
                    // numeric types such as float or double.
                    retMags[i] = (T)Convert.ChangeType(Math.Sqrt(re * re + im * im), typeof(T));
                }
                return retMags;
            }
            /// <summary>
            /// Scales the real and imaginary parts equally, so the phase is kept and only the
            /// magnitude is multiplied by factor.
            /// </summary>
            public void attenuateBin(int binN, double factor)
            {
                dataArray[binN << 1] *= factor;
                dataArray[(binN << 1) + 1] *= factor;
            }

            /// <summary>
            /// Orders by samplePos, then by offsetI. After Sort, a merged left/right list therefore
            /// alternates left, right at each position, and both Test_FilterFFTResult and the
            /// resynthesis stepping depend on that order.
            /// </summary>
            int IComparable<FFTResultData>.CompareTo(FFTResultData other)
            {
                if (other.samplePos == samplePos)
                    return offsetI - other.offsetI;
                else
                    return samplePos - other.samplePos;
            }

            public object Clone()
            {
                // Copies the spectrum array, so attenuating the clone leaves the original frame
                // unchanged.
                FFTResultData ret = (FFTResultData)this.MemberwiseClone();
                if (ret.dataArray != null)
                    ret.dataArray = (double[])dataArray.Clone();
                return ret;
            }
        }

        float[] audioData;

        // For individual windows that could be modified multiple times (SetAudioFromSpectrumPreserve(..))
        int[] processedWindows;

        /// <summary>
        /// Incremented once per SetAudioFromSpectrumPreserve call and stored in processedWindows,
        /// so any nonzero entry marks a window that has already been added.
        /// </summary>
        int _iteration = 0;

        public bool LoadAudioFile(string filename)
        {
            srcAudioPath = filename;
            // Requests 2 channels, so audioData is interleaved left/right. Returns false when the
            // loader gives null.
            audioData = WaveUtil.GetAudioFileSamples(srcAudioPath, sampleRate, 2, 0f, limitSeconds);
            return audioData != null;
        }
        public void ClearAudioData()
        {
            Array.Clear(audioData, 0, audioData.Length);

            const int fAdd = 1024;
            // One slot per 1024-value hop (wWindowSize * windowOverlap), doubled, plus 1024. For
            // example, 441000 values gives 861 + 1024 = 1885. This must run before
            // SetAudioFromSpectrumPreserve, which indexes this array.
            processedWindows = new int[(int)(audioData.Length / (wWindowSize * windowOverlap) * 2) + fAdd];
        }

        public float GetSampleData(int index)
        {
            return audioData[index];
        }

        public int GetAudioDataLength()
        {
            return audioData.Length;
        }

        /// <summary>
        /// With returnSilence, an index outside audioData returns all zeros and a range running
        /// past the end is zero-padded. Without it, Array.Copy throws for any out-of-range request.
        /// </summary>
        public float[] GetSampleData(int index, int length, bool returnSilence)
        {
            float[] data = new float[length];
            if (returnSilence)
            {
                if ((index < audioData.Length) && (index >= 0))
                {
                    if ((index + length) > audioData.Length)
                        length = audioData.Length - index;
                    Array.Copy(audioData, index, data, 0, length);
                }
            }
            else
            {
                Array.Copy(audioData, index, data, 0, length);
            }
            return data;
        }

        public void TestProcess(float startSec, float endSec, bool skipBlocks)
        {
            // Converts seconds to interleaved positions: 1.5 s at 44100 Hz gives 132300.
            int startSample = (int)(startSec * (float)sampleRate * 2);
            int endSample = (int)(endSec * (float)sampleRate * 2);

            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            List<FFTResultData> fftDataL = GetSpectrumFromAudio(startSample, endSample, 0, 2);
            List<FFTResultData> fftDataR = GetSpectrumFromAudio(startSample, endSample, 1, 2);
            if (fftDataL != null && fftDataR != null)
            {
                // Merging and then sorting puts each position's left frame directly before its
                // right frame, which the filter's ri/ri+1 pairing needs.
                fftDataL.AddRange(fftDataR);
                fftDataL.Sort();

                Test_FilterFFTResult(fftDataL);

                // Resynthesis adds into audioData, so the old samples must be zeroed first or they
                // would remain in the output.
                ClearAudioData();
                SetAudioFromSpectrum(fftDataL, startSample, endSample, 0, 2);
                SetAudioFromSpectrum(fftDataL, startSample, endSample, 1, 2);

                timer.Stop();
                int pos = 0;
                endSample = Math.Min(endSample, audioData.Length);
                float[] monoMix = new float[endSample - startSample];
                Array.Copy(audioData, startSample, monoMix, 0, endSample - startSample);

                timer = new System.Diagnostics.Stopwatch();
                timer.Start();
                WaveUtil.PlayPCMFloatDataGlobal(ref pos, sampleRate, 2, monoMix, 1);
                timer.Stop();
            }
        }

        public void util_playAudioData(float startSec, float endSec)
        {
            int startSample = (int)(startSec * (float)sampleRate * 2);
            int endSample = Math.Min((int)(endSec * (float)sampleRate * 2), audioData.Length);
            int pos = 0;
            float[] monoMix = new float[endSample - startSample];
            Array.Copy(audioData, startSample, monoMix, 0, endSample - startSample);
            WaveUtil.PlayPCMFloatDataGlobal(ref pos, sampleRate, 2, monoMix, 1);
        }
        public void util_writeAudioDataToFile(string filePath, float startSec, float endSec)
        {
            int startSample = (int)(startSec * (float)sampleRate * 2);
            int endSample = Math.Min((int)(endSec * (float)sampleRate * 2),audioData.Length);
            float[] monoMix= new float[endSample- startSample];
            Array.Copy(audioData, startSample, monoMix, 0, endSample - startSample);

            // Peak-normalises with 20% headroom. Example: a peak of 0.6 gives a divisor of 0.72,
            // so the new peak is about 0.83. A silent range is written as it is. An empty range
            // makes Max throw.
            float maxValue = Math.Max(monoMix.Max(), Math.Abs(monoMix.Min()));
            maxValue *= 1.2f;
            if (maxValue == 0) maxValue = 1;
            for (int i = 0; i < monoMix.Length; i++)
                monoMix[i] /= maxValue;
            WavWriter.WriteWav(filePath, sampleRate, 16, 2, monoMix);
        }

        void Test_FilterFFTResult(List<FFTResultData> fftResults)
        {
            bool everyotherwinDoesBlock = true;

            // F2 is the reciprocal of F1 (1.25), so a ratio between 0.8 and 1.25 counts as similar
            // left and right magnitudes.
            double F1 = 0.8;
            double F2 = 1.0 / F1;
            int offsetN = 1;

            // Treats ri and ri+1 as the left and right frames of one position. This assumes a
            // sorted list with equal frame counts per channel.
            for (int ri = 0; ri < fftResults.Count; ri += 2)
            {
                float[] magL = fftResults[ri].GetMagnitude<float>();
                float[] magR = fftResults[ri + 1].GetMagnitude<float>();

                // Walks bins from 1 to windowSize/2 - offsetN - 1 in groups of offsetN. With 8192
                // and offsetN 1 that is bins 1 to 4094.
                for (int bi = fftResults[ri].windowSize / 2, bin = 1; bin < bi - offsetN; bin += offsetN)
                {
                    double binBlocks = 0;
                    for (int tempBin = 0; tempBin < offsetN; tempBin++)
                    {
                        // A zero right magnitude gives infinity or NaN. Both fall outside [F1,
                        // F2], so such a bin is treated as dissimilar.
                        double fftLRRatio = magL[bin + tempBin] / magR[bin + tempBin];
                        binBlocks += fftLRRatio;
                    }
                    binBlocks /= offsetN;

                    // Because everyotherwinDoesBlock is true, this condition holds for every bin,
                    // and each bin in range is scaled in both channels whatever the ratio is.
                    if (!(binBlocks >= F1 && binBlocks <= F2) || everyotherwinDoesBlock)
                    {
                        for (int tempBin = 0; tempBin < offsetN; tempBin++)
                        {
                            fftResults[ri].attenuateBin(bin + tempBin, 0.0500005);
                            fftResults[ri + 1].attenuateBin(bin + tempBin, 0.0500005);
                        }
                    }
                }
            }
        }

        public List<FFTResultData> GetSpectrumFromAudio(int startSample, int endSample, int Offset = 0, int stepI = 1)
        {
            if (audioData == null)
                return null;
            List<FFTResultData> fftData = new List<FFTResultData>();

            FFTwClass fft = new FFTwClass();
            fft.Init(FFTwClass.ModeEnum.RealToComplex, windowProcessSize);
            fft.ClearInArray();
            double[] window = CreateWindow(windowGrabSize, windowType, windowArgument);

            // Keeps every start position at least 2 * windowGrabSize values before the end of the
            // buffer.
            endSample = Math.Min(endSample, audioData.Length - (windowGrabSize * 2));
            int EndAudioDataSample = audioData.Length - 1;

            for (int pos = startSample; pos < endSample; pos += (int)(windowGrabSize * windowOverlap * stepI))
            {
                int newWindowSize = windowGrabSize * stepI;
                // A window that would pass the end of the buffer is shortened. The input is
                // cleared first so that its unfilled tail is zeros.
                if ((newWindowSize + Offset + pos) > (EndAudioDataSample - Offset))
                {
                    newWindowSize = EndAudioDataSample - Offset - pos;
                    fft.ClearInArray();
                }
                int j = 0;
                // De-interleaves: i advances by stepI through the stereo data while j fills
                // consecutive FFT input slots.
                for (int i = 0; i < newWindowSize; i += stepI)
                {
                    fft.inArray[j++] = audioData[i + Offset + pos];
                }

                for (int i = 0; i < windowGrabSize; i++) fft.inArray[i] *= window[i];

                fft.DoFFT();
                {
                    FFTResultData data = new FFTResultData();
                    data.windowType = windowType;
                    data.windowSize = windowProcessSize;
                    data.sampleRate = sampleRate;
                    data.offsetI = Offset;
                    data.samplePos = pos;
                    // With the default sizes, windowGrabSize equals windowProcessSize (8192), so
                    // the whole transform output is kept.
                    data.dataArray = new double[windowProcessSize];
                    Array.Copy(fft.outArray, data.dataArray, windowGrabSize);
                    fftData.Add(data);
                }
            }
            return fftData;
        }

        /// <summary>
        /// Inverse-transforms frames for one channel and overlap-adds them into audioData from
        /// startSample up to endSample. It expects the sorted, alternating list that TestProcess
        /// builds.
        /// </summary>
        public void SetAudioFromSpectrum(List<FFTResultData> fftResults, int startSample, int endSample, int Offset = 0, int stepI = 1)
        {

            if (audioData == null)
                return;

            FFTwClass fft = new FFTwClass();
            fft.Init(FFTwClass.ModeEnum.ComplexToReal, windowProcessSize);
            fft.ClearOutArray();
            double[] wHann = CreateWindow(windowGrabSize, windowTypeEnum.Hann, 3);
            double[] win = CreateWindow(windowGrabSize, windowType, windowArgument);
            wHann[0] = 0.0000000001;
            win[0] = wHann[0];
            wHann[windowGrabSize - 1] = wHann[0];
            win[windowGrabSize - 1] = wHann[0];

            int fftDataI = 0;
            // Skips frames that start before startSample. If the first remaining frame belongs to
            // the other channel, it moves one step forward. For example, with [L@0, R@0, L@2048,
            // ...] and Offset 1, it visits indices 1, 3, 5.
            while (fftDataI < fftResults.Count && fftResults[fftDataI].samplePos < startSample)
                fftDataI++;
            if (fftDataI >= fftResults.Count)
                return;
            if (fftResults[fftDataI].offsetI != Offset)
                fftDataI++;
            while (fftDataI < fftResults.Count)
            {
                if (fftResults[fftDataI].samplePos >= endSample)
                    return;
                FFTResultData data = fftResults[fftDataI];
                Array.Copy(data.dataArray, fft.inArray, windowProcessSize);
                fft.DoFFT();
                int samplepos = data.samplePos;

                int _windowSize = windowGrabSize;
                int newWindowSize = _windowSize * stepI;
                // Clips the frame so that writes stay below endSample.
                if ((newWindowSize + Offset + samplepos) > endSample)
                    newWindowSize = endSample - Offset - samplepos;
                for (int i = 0; i < newWindowSize; i += stepI)
                    audioData[i + Offset + samplepos + windowOffset] += (float)((fft.outArray[i / stepI] + windowOffset) / windowProcessSize);

                // Steps by stepI to reach the next frame of the same channel in the alternating
                // list.
                fftDataI += stepI;
            }
        }

        /// <summary>
        /// Works like SetAudioFromSpectrum, but adds each window at most once across calls and
        /// skips frames whose dataArray is null. It needs processedWindows to have been allocated
        /// by ClearAudioData.
        /// </summary>
        public void SetAudioFromSpectrumPreserve(List<FFTResultData> fftResults, int startSample, int endSample, int Offset = 0, int stepI = 1)
        {

            if (audioData == null)
                return;

            _iteration++;

            FFTwClass fft = new FFTwClass();
            fft.Init(FFTwClass.ModeEnum.ComplexToReal, windowProcessSize);
            fft.ClearOutArray();
            double[] wHann = CreateWindow(windowGrabSize, windowTypeEnum.Hann, 3);
            double[] win = CreateWindow(windowGrabSize, windowType, windowArgument);
            wHann[0] = 0.0000000001;
            win[0] = wHann[0];
            wHann[windowGrabSize - 1] = wHann[0];
            win[windowGrabSize - 1] = wHann[0];

            int fftDataI = 0;
            while (fftDataI < fftResults.Count && fftResults[fftDataI].samplePos < startSample)
                fftDataI++;
            if (fftDataI >= fftResults.Count)
                return;
            if (fftResults[fftDataI].offsetI != Offset)
                fftDataI++;

            int wSize = (int)(windowGrabSize * windowOverlap);
            while (fftDataI < fftResults.Count)
            {
                if (fftResults[fftDataI].samplePos >= endSample)
                    return;
                // Window slot: samplePos / 1024 + Offset. For example, samplePos 2048 gives slot 2
                // for left and 3 for right. When positions are multiples of 2048, the two channels
                // never share a slot.
                int windowI = fftResults[fftDataI].samplePos / wSize + Offset;

                if (processedWindows[windowI] == 0 &&
                    fftResults[fftDataI].dataArray != null)
                {
                    FFTResultData data = fftResults[fftDataI];

                    Array.Copy(data.dataArray, fft.inArray, windowProcessSize);
                    fft.DoFFT();
                    int samplepos = data.samplePos;

                    int _windowSize = windowGrabSize;
                    int newWindowSize = _windowSize * stepI;
                    if ((newWindowSize + Offset + samplepos) > endSample)
                        newWindowSize = endSample - Offset - samplepos;
                    for (int i = 0; i < newWindowSize; i += stepI)
                        audioData[i + Offset + samplepos + windowOffset] += (float)((fft.outArray[i / stepI] + windowOffset) / windowProcessSize);
                    // Records this call's number, so later calls skip this window.
                    processedWindows[windowI] = _iteration;
                }
                fftDataI += stepI;
            }
        }



        public enum windowTypeEnum
        {
            None = 0,
            Hann = 1,
            Hamming,
            BlackmanHarris,
            Triangular100,
            Triangular50,
            Kaiser
        }

        /// <summary>
        /// Builds symmetric windows by dividing by windowSize - 1, so the first and last values are
        /// equal (0 for Hann, 0.08 for Hamming).
        /// </summary>
        public static double[] CreateWindow(int windowSize, windowTypeEnum windowType, double windowParameter = 3)
        {
            double[] result = new double[windowSize];
            switch (windowType)
            {

                case windowTypeEnum.None:
                    for (int n = 0; n < windowSize; n++)
                    {
                        result[n] = 1;
                    }
                    return result;

                case windowTypeEnum.Hann:
                    for (int n = 0; n < windowSize; n++)
                    {
                        result[n] = 0.5 * (1 - Math.Cos(2.0 * Math.PI * n / (windowSize - 1)));
                    }
                    return result;

                case windowTypeEnum.Hamming:
                    for (int n = 0; n < windowSize; n++)
                    {
                        result[n] = 0.54 - 0.46 * Math.Cos(2.0 * Math.PI * n / (windowSize - 1));
                    }
                    return result;

                case windowTypeEnum.BlackmanHarris:
                    for (int n = 0; n < windowSize; n++)
                    {
                        result[n] = 0.35875 - 0.48829 * Math.Cos(2.0 * Math.PI * n / (windowSize - 1))
                                              + 0.14128 * Math.Cos(4.0 * Math.PI * n / (windowSize - 1))
                                                - 0.01168 * Math.Cos(6.0 * Math.PI * n / (windowSize - 1));
                    }
                    return result;

                case windowTypeEnum.Triangular100:

                    for (int n = 0; n < windowSize; n++)
                    {
                        // Rises linearly to 1 at windowSize/2, then falls to 0 at the last index.
                        // A size of 8 gives 0, .25, .5, .75, 1, .5, .25, 0.
                        if (n <= windowSize / 2)
                            result[n] = (double)n / (double)(windowSize / 2);
                        else
                            result[n] = (double)(windowSize - n - 1) / (double)(windowSize / 2);
                    }
                    return result;
                case windowTypeEnum.Triangular50:
                    for (int n = 0; n < windowSize; n++)
                    {
                        // Forms a triangle over the first half only, and the second half is zero.
                        // A size of 8 gives 0, .5, 1, .5, 0, 0, 0, 0.
                        if (n <= windowSize / 4)
                            result[n] = (double)n / (double)(windowSize / 4);
                        else if (n <= windowSize / 2)
                            result[n] = (double)(windowSize / 2 - n) / (double)(windowSize / 4);
                        else
                            result[n] = 0;
                    }
                    return result;

                case windowTypeEnum.Kaiser:
                    {
                        var a = windowParameter;
                        // Divides by I0(π·a), so the centre value is 1 and both ends are
                        // 1/I0(π·a).
                        var denominator = MathNet.Numerics.SpecialFunctions.BesselI0(Math.PI * a);

                        int xW = windowSize - 1;

                        for (int n = 0; n < windowSize; n++)
                        {
                            var kai_arg = n - ((double)xW / 2);
                            var kai_arg_nrm = kai_arg / ((double)xW / 2);

                            var numerator = MathNet.Numerics.SpecialFunctions.BesselI0(Math.PI * a * Math.Sqrt(1 - (kai_arg_nrm * kai_arg_nrm)));
                            result[n] = numerator / denominator;
                        }
                    }
                    return result;
            }
            // An enum value not listed above returns all zeros.
            return result;
        }
        public object Clone()
        {
            // MemberwiseClone shares processedWindows with the clone. Only the audio buffer is
            // copied.
            AudioFFTAnalysis ret = (AudioFFTAnalysis)this.MemberwiseClone();
            ret.audioData = (float[])audioData.Clone();
            return ret;
        }
        public AudioFFTAnalysis CloneWithClearedAudioData()
        {
            AudioFFTAnalysis ret = (AudioFFTAnalysis)this.MemberwiseClone();
            // Gives a silent buffer of the same length while keeping every setting, so resynthesis
            // can add into it without disturbing the source.
            ret.audioData = new float[audioData.Length];

            return ret;
        }

        public void Dispose()
        {
            // After this call GetSpectrumFromAudio returns null, and the Set methods return
            // without doing anything.
            audioData = null;
        }
    }

}
