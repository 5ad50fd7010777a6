/*
 * Checks the audio layer against short generated tone files. It covers WaveUtil decoding and
 * resampling, a ModelPlayer's first processing block, AudioFFTAnalysis spectrum analysis and
 * resynthesis, two-file AudioFile handling, and WaveUtil's filters and channel helpers. The
 * expected values come from the sine formula or from RMS levels, with tolerances given as decimal
 * places. Stereo data is interleaved, so frame n is at index 2n for the left channel and 2n + 1
 * for the right.
 */
using AIAudioPlayer.ML;
using GalsaRix;

namespace AIAudioPlayer.Tests
{
    public class AudioTests
    {
        [Fact]
        public void GetAudioFileSamples_DecodesStereoResamplesMonoAndGivesNullForAMissingFile()
        {
            string stereo = TestEnv.Tone("dec-stereo.wav", 1, 44100, 0.5f, 440, 880);
            float[] data = WaveUtil.GetAudioFileSamples(stereo, 44100, 2, 0, 0);
            // One second of stereo at 44100 Hz is 88200 floats. The upper bound leaves room for
            // one extra frame from decoding.
            Assert.InRange(data.Length, 2 * 44100, 2 * 44100 + 2);
            // Index 200 is the left sample of frame 100, so it should equal the 440 Hz tone at t =
            // 100/44100 s. Index 201 is the right sample of the same frame and should equal the
            // 880 Hz tone.
            Assert.Equal(0.5f * (float)Math.Sin(2 * Math.PI * 440 * 100 / 44100), data[200], 3);
            Assert.Equal(0.5f * (float)Math.Sin(2 * Math.PI * 880 * 100 / 44100), data[201], 3);

            string mono = TestEnv.Tone("dec-mono48k.wav", 1, 48000, 0.5f, 440);
            float[] resampled = WaveUtil.GetAudioFileSamples(mono, 44100, 2, 0, 0);
            // A 48 kHz mono second resampled to 44100 Hz stereo is again about 88200 floats. Four
            // either way leaves room at the resampler's edges.
            Assert.InRange(resampled.Length, 2 * 44100 - 4, 2 * 44100 + 4);
            // A sine with peak 0.5 has an RMS of 0.5/√2, about 0.354. The measure starts at index
            // 1000, away from the file's start.
            Assert.Equal(0.5f / (float)Math.Sqrt(2), TestEnv.Rms(resampled, 1000, 80000, 2), 2);
            // Mono input is copied to both channels, so the left and right samples of frame 500
            // must be identical.
            Assert.Equal(resampled[1000], resampled[1001]);

            // Of three channels the first two are kept, at the file's rate or resampled.
            string three = TestEnv.Tone("dec-3ch.wav", 1, 44100, 0.5f, 440, 880, 220);
            float[] front = WaveUtil.GetAudioFileSamples(three, 44100, 2, 0, 0);
            // The front samples equal the two-channel file's samples, which shows that channels 0
            // and 1 keep their places and the third channel is dropped.
            Assert.Equal(data[200], front[200], 3);
            Assert.Equal(data[201], front[201], 3);
            // Asking for 48000 Hz mono from the 44100 Hz three-channel file gives about one second
            // of one channel, which is 48000 floats.
            Assert.InRange(WaveUtil.GetAudioFileSamples(three, 48000, 1, 0, 0).Length, 48000 - 4, 48000 + 4);

            // A path that does not exist gives null, not an exception.
            Assert.Null(WaveUtil.GetAudioFileSamples(Path.Combine(TestEnv.Dir, "missing.wav"), 44100, 2, 0, 0));
        }

        [Fact]
        public void ModelWrapper_FirstBlockGivesFourPartsOfAQuarterEach()
        {
            string tone = TestEnv.Tone("model.wav", 5, 44100, 0.5f, 440, 440);
            using (var player = new ModelPlayer(tone, new CNNTensorFlowModel()))
            {
                // Init has to succeed before the wrapper exists to be read.
                Assert.Equal(ModelPlayer.InitResult.Success, player.Init());
                // _modelWrapper is private, so it is reached by field name; renaming that field
                // breaks this line.
                var wrapper = (ModelPlayer_ModelWrapper)TestEnv.Field(player, "_modelWrapper");
                var block = wrapper.ProcessNextBlock();
                Assert.True(block.valid);
                Assert.Equal(4, wrapper.OutputAudio.Length);

                var input = WaveUtil.GetAudioFileSamples(tone, 44100, 2, 0, 0);
                // The RMS window runs from a quarter of the block's end sample to three quarters
                // of it, clear of both edges of the block.
                int start = block.endSample / 4, length = block.endSample / 2;
                float inputRms = TestEnv.Rms(input, start, length);
                foreach (AudioFFTAnalysis part in wrapper.OutputAudio)
                    Assert.Equal(0.25f * OverlapGain, TestEnv.Rms(part.GetSampleData(start, length, true), 0, length) / inputRms, 2);

                // A block past the end of the spectrum gives no result.
                wrapper.NextBlockWindowI = wrapper.FFTResults.Count;
                // With the next window index equal to the number of spectrum results, the block
                // starts past the last window, so it must be reported as invalid.
                Assert.False(wrapper.ProcessNextBlock().valid);
            }
        }

        /// <summary>
        /// Hann windows a quarter window apart add up to 2, and resynthesis does not divide it out.
        /// </summary>
        const float OverlapGain = 2f;

        [Fact]
        public void AudioFFTAnalysis_SpectrumThenResynthesisGivesTheTrackBack()
        {
            string tone = TestEnv.Tone("fft.wav", 2, 44100, 0.5f, 440, 1000);
            var analysis = new AudioFFTAnalysis { windowType = AudioFFTAnalysis.windowTypeEnum.Hann, windowGrabSize = 4096, windowProcessSize = 4096, windowOverlap = 0.25f };
            Assert.True(analysis.LoadAudioFile(tone));
            int length = analysis.GetAudioDataLength();
            // Offsets 0 and 1 with a step of 2 select the left and right channels of the
            // interleaved track. Both spectra are gathered into one list and sorted before
            // resynthesis.
            var spectrum = analysis.GetSpectrumFromAudio(0, length, 0, 2);
            spectrum.AddRange(analysis.GetSpectrumFromAudio(0, length, 1, 2));
            spectrum.Sort();

            var output = analysis.CloneWithClearedAudioData();
            output.ClearAudioData();
            output.SetAudioFromSpectrum(spectrum, 0, length, 0, 2);
            output.SetAudioFromSpectrum(spectrum, 0, length, 1, 2);
            for (int i = 20000; i < 60000; i += 997)
                Assert.Equal(OverlapGain * analysis.GetSampleData(i), output.GetSampleData(i), 2);

            // Resynthesis of a range that ends mid-track, plain or preserving, fills it to its end.
            var part = analysis.CloneWithClearedAudioData();
            var preserved = analysis.CloneWithClearedAudioData();
            preserved.ClearAudioData();
            for (int offset = 0; offset < 2; offset++)
            {
                // Each range ends at 100000, mid-track. The plain clone and the cleared,
                // preserving clone are both filled for each channel.
                part.SetAudioFromSpectrum(spectrum, 0, 100000, offset, 2);
                preserved.SetAudioFromSpectrumPreserve(spectrum, 0, 100000, offset, 2);
            }
            for (int i = 99000; i < 100000; i += 97)
            {
                // Samples just before the range end, from 99000 upward, must already carry the
                // full overlap gain.
                Assert.Equal(OverlapGain * analysis.GetSampleData(i), part.GetSampleData(i), 2);
                Assert.Equal(OverlapGain * analysis.GetSampleData(i), preserved.GetSampleData(i), 2);
            }

            // A right-channel window that reaches the last frame is read in full.
            int last = length - 1 - 2 * 4096;
            var tail = analysis.CloneWithClearedAudioData();
            tail.SetAudioFromSpectrum(analysis.GetSpectrumFromAudio(last, length, 1, 2), last, length, 1, 2);
            double[] hann = AudioFFTAnalysis.CreateWindow(4096, AudioFFTAnalysis.windowTypeEnum.Hann);
            // Index last + 1 + 2k is the k-th right-channel sample of the window. With a single
            // window there is no overlap, so the output there is the input times hann[k]. This
            // holds up to k = 3939, near the end of the track.
            for (int k = 2000; k < 4000; k += 101)
                Assert.Equal(analysis.GetSampleData(last + 1 + 2 * k) * hann[k], tail.GetSampleData(last + 1 + 2 * k), 3);

            // An end past the track is cut to it.
            analysis.TestProcess(1.9f, 5, false);
        }

        [Fact]
        public void AudioFile_TwoMonoFilesStereoMixPeaksAndMonoOutOfRange()
        {
            string left = TestEnv.Tone("left.wav", 1, 44100, 0.4f, 440);
            float[] burst = new float[44100];
            // The burst is 441 samples of 0.9, which is 10 ms at 44100 Hz, starting at frame
            // 30000.
            for (int i = 30000; i < 30441; i++)
                burst[i] = 0.9f;
            string right = Path.Combine(TestEnv.Dir, "right.wav");
            WavWriter.WriteWav(right, 44100, 16, 1, burst);

            // The first file becomes the left channel and the second file the right channel.
            var file = new AudioFile(left, right);
            Assert.Equal(new List<string> { left, right }, file.GetSourceFiles());
            float[] stereo = file.GetStereoData();
            Assert.InRange(stereo.Length, 2 * 44100, 2 * 44100 + 2);
            Assert.Equal(0.4f * (float)Math.Sin(2 * Math.PI * 440 * 50 / 44100), stereo[100], 3);
            // Frame 30000 of the right channel lies inside the burst.
            Assert.Equal(0.9f, stereo[2 * 30000 + 1], 3);

            // The loudest 10 ms of the second half is the burst, give or take a step.
            List<int> peaks = file.GetPeaks(2, 10, 100);
            Assert.InRange(peaks[1], 30000 - 100, 30000 + 100);

            float[] mix = AudioFile.Mix(new List<AudioFile> { file, new AudioFile(left) });
            Assert.Equal((stereo[100] + stereo[100]) / 2, mix[100], 3);
            // The second AudioFile is mono, so its right channel equals its left channel L, which
            // makes mix[60000] = (L + L)/2 = L. The right channel of the mix is then (0.9 + L)/2.
            Assert.Equal((0.9f + mix[2 * 30000]) / 2, mix[2 * 30000 + 1], 3);

            // The read starts 10 frames before the end. Entry 5 still lies inside the file, while
            // entry 20 lies past the last frame and reads as 0.
            float[] mono = file.GetMonoData(44100 - 10, 0, 1);
            Assert.Equal(0f, mono[20]);
            Assert.NotEqual(0f, mono[5]);
            // A start before the beginning gives only zeros.
            Assert.All(file.GetMonoData(-100, -1000, 1), v => Assert.Equal(0f, v));

            // A shorter right file is padded with silence.
            var padded = new AudioFile(left, TestEnv.Tone("right-short.wav", 0.5, 44100, 0.4f, 440));
            // The half-second right file ends at frame 22050, so frame 30000 of the right channel
            // is padding.
            Assert.Equal(0f, padded.GetStereoData()[2 * 30000 + 1]);
            // Reading 50 frames from frame 44000 starts with the same value as index 88000 of the
            // full stereo data.
            Assert.Equal(stereo[2 * 44000], padded.GetStereoData(44000, 50)[0]);
            Assert.InRange(padded.GetPeaks(2, 10, 100)[1], 22050, 44100);
        }

        [Fact]
        public void WaveUtil_LowPassKeepsALowToneAndCutsAHighOne()
        {
            var util = new WaveUtil { SampleRate = 44100 };
            float[] Tone(double freq) => Enumerable.Range(0, 44100).Select(i => (float)Math.Sin(2 * Math.PI * freq * i / 44100)).ToArray();
            float[] low = Tone(100), high = Tone(8000), outLow = new float[low.Length], outHigh = new float[high.Length];
            // The low-pass cutoff is 1000 Hz with Q 0.707, applied to one second of a 100 Hz tone
            // and one second of an 8000 Hz tone.
            util.LowPassFilterMONO(low, ref outLow, low.Length, 1000, 0.707, false);
            util.LowPassFilterMONO(high, ref outHigh, high.Length, 1000, 0.707, false);
            // Measuring from index 4410 (0.1 s) skips the filter's settling time; the 100 Hz tone
            // should pass at the same RMS.
            Assert.Equal(TestEnv.Rms(low, 4410, 30000), TestEnv.Rms(outLow, 4410, 30000), 2);
            // The 8000 Hz input has an RMS of about 0.707, and after the filter it must fall below
            // 0.02.
            Assert.True(TestEnv.Rms(outHigh, 4410, 30000) < 0.02f);

            float[] band = new float[high.Length];
            // A band pass centred on 8000 Hz should let the 8000 Hz tone through unchanged in
            // level.
            util.BandPassFilterMONO(high, ref band, high.Length, 8000, 0.707, true);
            Assert.Equal(TestEnv.Rms(high, 4410, 30000), TestEnv.Rms(band, 4410, 30000), 2);

            float[] stereo = WaveUtil.ConvertSamplesToStereo(new[] { 0.2f, 0.6f });
            Assert.Equal(new[] { 0.2f, 0.2f, 0.6f, 0.6f }, stereo);
            // Each pair is averaged, (0.2 + 0.6)/2 = 0.4 and (0.5 + 0.5)/2 = 0.5, and the odd
            // trailing 0.9 produces no output.
            Assert.Equal(new[] { 0.4f, 0.5f }, WaveUtil.ConvertSamplesToMono(new[] { 0.2f, 0.6f, 0.5f, 0.5f, 0.9f }));
            // For left 0.2 and right 0.6 the panning is 0.75, the right share 0.6/(0.2 + 0.6).
            Assert.Equal(0.75, WaveUtil.GetPanningFromSamples(0.2f, 0.6f), 5);
            // Two silent samples give the centre value 0.5.
            Assert.Equal(0.5, WaveUtil.GetPanningFromSamples(0, 0));
        }
    }
}
