/*
 * Turns an audio file into the model's input tensors block by block and builds one output audio
 * track per model output from the results. LoadFFTData computes or takes a list of spectra for
 * both stereo channels, padded at each end with empty windows and sorted, and sizes the
 * processed-window and result caches from it. ProcessNextBlock converts one block of spectra into
 * a height-width-channel tensor, runs the model, and scales each input spectrum bin by the ratio
 * of the model's output to its input. The scaled spectra are turned back into audio in the output
 * tracks, and each block's sample range is cached by block index. Callers set NextBlockWindowI and
 * then call ProcessNextBlock, both under this object's lock.
 */
using System;
using System.Collections.Generic;
using GalsaRix;
using System.Linq;

namespace AIAudioPlayer.ML
{
    class ModelPlayer_ModelWrapper : IDisposable
    {
        private List<AudioFFTAnalysis.FFTResultData> _fftResults;
        private CNNTensorFlowModel _model;
        private AudioFFTAnalysis audioFFTAnalysis;
        private AudioFFTAnalysis[] _outputAudio;

        private int tensor_InputChannels;
        private int tensor_OutputChannels;
        private int tensorBHWC_height;
        private int tensorBHWC_width;
        private int tensorBHWC_channelsInput;

        private float normalizationValue;
        /// <summary>
        /// Number of output signals: the model gives this many output channels for each input
        /// channel.
        /// </summary>
        public int OutputChannelsN
        {
            get
            {
                return tensor_OutputChannels / tensor_InputChannels;
            }
        }

        public AudioFFTAnalysis[] OutputAudio
        {
            get
            {
                return _outputAudio;
            }
        }

        /// <summary>
        /// Per window of _fftResults, the processing iteration numbers that covered it, combined
        /// with bitwise OR; 0 means never processed.
        /// </summary>
        private int[] _processedWindowsIT;

        public int BlockSizeSamples { 
            // Samples covered by one block: blockLength windows times the window step of
            // windowGrabSize * windowOverlap (1024 with the player's 4096 and 0.25); a blockLength
            // of 64 gives 65536.
            get => (int)(blockLength * (audioFFTAnalysis.windowGrabSize * audioFFTAnalysis.windowOverlap)); 
        }
        public int NextBlockWindowI
        {
            get
            {
                // Locked so a value set by one thread is the one ProcessNextBlock reads under the
                // same lock.
                lock (this)
                {
                    return _nextBlockWindowI;
                }
            }
            set
            {
                lock (this)
                {
                    _nextBlockWindowI = value;
                }
            }
        }
        public bool Finished
        {
            get
            {
                return _finished;
            }
        }
   
        public int OutputDataLengthSamples
        {
            get => _outputDataLengthSamples;
        }

        public int SizeCropWindows
        {
            get => sizeCropWindows;  
            set => sizeCropWindows = value;  
        }
        internal List<AudioFFTAnalysis.FFTResultData> FFTResults
        {
            get => _fftResults;
            set => _fftResults = value;
        }

        int _nextBlockWindowI = 0;
        int _blockSizeSamples = 0;
        bool _processingBlock = false;
        /// <summary>
        /// Windows cut from each edge of the model's width; their outputs are not used, and padding
        /// of this size is added to both ends of the song.
        /// </summary>
        int sizeCropWindows = 16;
        float windowSize = 4096;
        int _outputDataLengthSamples = 0;
        bool _finished = false;

        public ModelPlayer_ModelWrapper(AudioFFTAnalysis inputAudio, CNNTensorFlowModel model)
        {
            audioFFTAnalysis = inputAudio;
            _model = model;
            // Magnitudes are multiplied by the window size (4096) before they enter the tensor.
            normalizationValue = (float)this.windowSize;
            _outputAudio = new AudioFFTAnalysis[model.tensor_OutputChannels / 2];   
            for(int i = 0; i < _outputAudio.Length; i++)
            {
                // Each output track starts as a copy of the input's settings with no audio, so
                // blocks can be written into it as they are processed.
                _outputAudio[i] = inputAudio.CloneWithClearedAudioData();
                _outputAudio[i].ClearAudioData();
            }

            tensor_InputChannels = model.tensor_InputChannels;
            tensor_OutputChannels = model.tensor_OutputChannels;
            tensorBHWC_height = model.tensorBHWC_height;
            tensorBHWC_width = model.tensorBHWC_width;
            tensorBHWC_channelsInput = model.tensorBHWC_channelsInput;
            outputTensor = new float[tensor_OutputChannels * this.tensorBHWC_height * this.tensorBHWC_width];
            // Same product as BlockSizeSamples but using the fixed 4096 window size in place of
            // windowGrabSize.
            _blockSizeSamples = (int)((float)windowSize * inputAudio.windowOverlap * blockLength);
        }

        int _curIteration = 0;
        public bool LoadFFTData(List<AudioFFTAnalysis.FFTResultData> existingfftResults)
        {
            bool result = false;
            if (existingfftResults == null)
            {
                result = _loadFFTData();
            }
            else
            {
                _fftResults = existingfftResults;
                result = true;
            }
            
            // Both caches depend on the final list size, so this must run before any block is
            // processed or looked up; slot count is one per block plus 10 spare.
            _processedWindowsIT = new int[_fftResults.Count];
            _cachedResults = new ProcessBlock_Result[_fftResults.Count / blockLength + 10];
        
            return result;
        }

        private bool _loadFFTData()
        {
            var audioDataLen = audioFFTAnalysis.GetAudioDataLength();
            //get FFT data
            List<AudioFFTAnalysis.FFTResultData> fftResultsInput_C0 = audioFFTAnalysis.GetSpectrumFromAudio(
                0,
                audioDataLen,
                0,
                stepI: 2);

            List<AudioFFTAnalysis.FFTResultData> fftResultsInput_C1 = audioFFTAnalysis.GetSpectrumFromAudio(
                0,
                audioDataLen,
                1,
                stepI: 2);

            if (fftResultsInput_C0 != null && fftResultsInput_C1 != null)
            {
                fftResultsInput_C0.AddRange(fftResultsInput_C1);
                // Right-side padding is placed after the last real window, measured from this
                // position.
                var pos1 = fftResultsInput_C0.Last().samplePos;
                //insert dummy windows to the left and right 
                for (int wI = 1; wI < sizeCropWindows; wI++)
                {
                    for(int cI = 0; cI < 2; cI++)
                    {
                        var samplesDif = (int)(wI * audioFFTAnalysis.windowOverlap * audioFFTAnalysis.windowGrabSize);
                        var fftData_add = new AudioFFTAnalysis.FFTResultData();
                        fftData_add.samplePos = -samplesDif;
                        fftData_add.offsetI = cI;
                        fftData_add.windowSize = audioFFTAnalysis.windowGrabSize;
                        fftData_add.sampleRate = audioFFTAnalysis.sampleRate;                        
                        fftResultsInput_C0.Add(fftData_add);
                        var fftDataRight_add = (AudioFFTAnalysis.FFTResultData)fftData_add.Clone();
                        fftDataRight_add.samplePos = pos1 + samplesDif;                        
                        fftResultsInput_C0.Add(fftDataRight_add);
                    }
                }
                // The merged and padded entries are put in order; the index arithmetic later
                // treats the list as pairs of entries, one per channel, for each time step.
                fftResultsInput_C0.Sort();
                _fftResults = fftResultsInput_C0;
                return true;
            }
            else
            {
                throw new Exception("Error getting frequency data");
            }
        }

        ProcessBlock_Result[] _cachedResults; 
        public bool GetCachedResult(int index, ref ProcessBlock_Result result)
        {
            // An index past the cache returns false and leaves result untouched.
            if (index < _cachedResults.Count())
            {
                result = _cachedResults[index];
                return true;
            }
            else
                return false;
        }

        public bool GetCachedResult_ForWindow(int winI, ref ProcessBlock_Result result)
        {
            // Each cache slot covers blockLength windows, so window 130 with a blockLength of 64
            // maps to slot 2.
            int index = winI / blockLength;
            return GetCachedResult(index, ref result);
        }
      
        public bool IsProcessingBlock()
        {
            return _processingBlock;
        }

        public ProcessBlock_Result ProcessNextBlock()
        {
            lock (this)
            {
                _processingBlock = true;                
                ProcessBlock_Result res = new ProcessBlock_Result();
                List<AudioFFTAnalysis.FFTResultData> convertedFFTData = new List<AudioFFTAnalysis.FFTResultData>();
                var cur_windowI  = _nextBlockWindowI;
                res.windowIndex = cur_windowI;
                // A block already computed is not run again; the index still moves on by one block
                // so the next call goes forward.
                if (_cachedResults[cur_windowI / blockLength].valid)
                {
                    _nextBlockWindowI += blockLength;
                    _processingBlock = false;
                    return _cachedResults[cur_windowI / blockLength];
                }
                var convertResult = convertFFTData_to_BHWC(cur_windowI, convertedFFTData);
                if (convertResult != null)
                {
                    _finished = false;
                    _curIteration++;
                    // The model is initialised and fitted once, on the first block processed.
                    if (!_model.Initialized)
                        _model.Init();
                    if (!_model.FitCalled)
                        _model.Fit(convertResult);
                    var result = _model.Run(convertResult, ref outputTensor);
                    if (result)
                    {
                        int channelMultiplier = tensor_OutputChannels / tensor_InputChannels;
                        List<AudioFFTAnalysis.FFTResultData>[] convertedFFTDataOut = new List<AudioFFTAnalysis.FFTResultData>[channelMultiplier];
                        for (int c = 0; c < channelMultiplier; c++)
                            convertedFFTDataOut[c] = new List<AudioFFTAnalysis.FFTResultData>();

                        //iterate through results and output to one audio buffer per output
                        //calculate accum windows for overlaps
                        int resultFFTI = -1;
                        int[] win_accum = new int[_processedWindowsIT.Length];
                        // Only columns between the crops are kept, so each block's output overlaps
                        // no neighbour's; running past the converted data means the end of the
                        // song was reached.
                        for (int wI = sizeCropWindows - 1; wI < tensorBHWC_width - sizeCropWindows - 1; wI++)
                        {
                            resultFFTI = wI * 2;
                            if (resultFFTI >= convertedFFTData.Count)
                            {
                                _finished = true;
                                break;
                            }

                            for (int cI = 0; cI < tensor_InputChannels; cI++)
                            {
                                // Entries are read in pairs: column wI uses entries wI * 2 and wI
                                // * 2 + 1, one for each input channel.
                                AudioFFTAnalysis.FFTResultData curWindow = convertedFFTData[resultFFTI + cI];
                                for (int outChI = 0; outChI < tensor_OutputChannels; outChI += tensor_InputChannels) 
                                {                                   
                                    var convertedWindow = (AudioFFTAnalysis.FFTResultData)curWindow.Clone();
                                    convertedFFTDataOut[outChI / tensor_InputChannels].Add(convertedWindow);
                                    win_accum[cur_windowI + resultFFTI + cI] = _curIteration;
                                    if (convertedWindow.dataArray != null)
                                    {
                                        int w = wI;
                                        // Bin 0 is left as it was; every other bin up to the
                                        // tensor height is scaled by output over input, with
                                        // negative outputs clamped to 0: an output of 2.0 over an
                                        // input of 4.0 halves the bin. The small constant avoids
                                        // dividing by zero for empty bins.
                                        for (int h = 1; h < tensorBHWC_height; h++)
                                        {
                                            int index_H0_in = bhwcArrayIndex(h, w, cI, tensor_InputChannels);
                                            int index_H0_out = bhwcArrayIndex(h, w, cI + outChI, tensor_OutputChannels);
                                            float tensorVal = Math.Max(outputTensor[index_H0_out], 0);
                                            var ampScale = (tensorVal) / (convertResult[index_H0_in] + 0.000001f);
                                            convertedWindow.attenuateBin(h, ampScale);
                                        }
                                        //set rest of frequency bins to null
                                        var binCount = (int)this.windowSize / 2;                                        
                                        // Bins above the tensor height were never seen by the
                                        // model, so they are cut to almost nothing.
                                        for (int i = tensorBHWC_height; i < binCount; i++)
                                            convertedWindow.attenuateBin(i, 0.000001);
                                    }
                                }
                            }
                        }

                        // A block with no entries past the crop lies past the song's end: nothing
                        // is written and the result stays invalid.
                        if (convertedFFTDataOut[0].Count == 0)
                        {
                            _processingBlock = false;
                            return res;
                        }

                        //set to audio
                        var windowCount = (int)this.windowSize / 2;
                        // Audio is rebuilt up to two window lengths (8192 samples) past the last
                        // kept window, so its tail is included.
                        var windowOverlapCount = (int)this.windowSize * 2;
                        var startPos = convertedFFTDataOut[0].First().samplePos;
                        var endPos = convertedFFTDataOut[0].Last().samplePos + windowOverlapCount;
                        for (int chI = 0; chI < channelMultiplier; chI++)
                        {
                            // Each output track is rebuilt for both interleaved channels from the
                            // same scaled spectra, between the block's first window position and
                            // endPos.
                            _outputAudio[chI].SetAudioFromSpectrumPreserve(
                                convertedFFTDataOut[chI],
                                startPos,
                                endPos,
                                0,
                                2);
                            _outputAudio[chI].SetAudioFromSpectrumPreserve(
                                convertedFFTDataOut[chI],
                                startPos,
                                endPos,
                                1,
                                2);
                        }
                    
                        int win_count = _processedWindowsIT.Length;
                        for(int wI = 0; wI < win_count; wI++)
                        {
                            _processedWindowsIT[wI] = _processedWindowsIT[wI] | win_accum[wI];
                        }
                        // The next call continues with the following block unless the caller sets
                        // the index first.
                        _nextBlockWindowI = cur_windowI + blockLength;
                        
                        _outputDataLengthSamples = endPos - convertedFFTDataOut[0].Last().samplePos;                        
                        res.valid = true;
                        res.startSample = startPos;
                        // The cached range ends half a window past the last window's start.
                        res.endSample = convertedFFTDataOut[0].Last().samplePos + windowCount;                      
                        _cachedResults[cur_windowI / blockLength] = res;
               
                        _processingBlock = false;
                        return res;
                    }
                }
                _processingBlock = false;
                return res;
            }
        }

        public struct ProcessBlock_Result
        {
            public bool valid;
            public int startSample;
            public int endSample;
            public int windowIndex;
        }

        /// <summary>
        /// 0 - not processed, -1 invalid
        /// non-zero - processed
        /// </summary>
        public int IsWindowProcessed(int winI)
        {
            // An index outside the array is caught and reported as -1.
            var result = -1;
            try
            {
                result = _processedWindowsIT[winI];
            }
            catch (Exception e)
            {               
            }
            return result;
        }
        public int GetNearestSamplePos(int samplePos)
        {
            // The position is clamped to the audio length and then rounded down to a whole block:
            // with 65536-sample blocks, 100000 becomes 65536.
            samplePos = Math.Min(samplePos, audioFFTAnalysis.GetAudioDataLength());
            var blockSize = this._blockSizeSamples;                        
            var result = samplePos / blockSize * blockSize;   
            return result;
        }

        private int blockLength
        {
            // Windows per block: tensor width minus both crops, times 2 for the two channels; a
            // width of 64 with crop 16 gives (64 - 32) * 2 = 64.
            get => (tensorBHWC_width - (sizeCropWindows * 2)) * 2;
        }
        public int GetNearestLowerWindowIndex(int windowI)
        {            
            return windowI / blockLength * blockLength;
        }
        public int GetNearestLowerWindowIndex_FromSample(int sampleN)
        {
            // Rounds down to a block, converts samples to a window index using a 1024-sample step,
            // then rounds down to the first window of a block.
            var sampleNWin = GetNearestSamplePos(sampleN);
            int windowSamples = (int)((float)windowSize * audioFFTAnalysis.windowOverlap);
            var samplesWinI = sampleNWin / windowSamples;
            return GetNearestLowerWindowIndex(samplesWinI);
        }

        int bhwcArrayIndex(int h, int w, int c, int wChannels=2)
        {
            // Row-major layout by height, then width, then channel: with width 64 and 2 channels,
            // h 3, w 5, c 1 is at 3 * 128 + 5 * 2 + 1 = 395.
            return (h * (tensorBHWC_width * wChannels)) + (w * wChannels) + c;
        }
        float[] convertFFTData_to_BHWC(int startBlockI, List<AudioFFTAnalysis.FFTResultData> convertedWindows)
        {
            if (_fftResults == null)
                return null;
            //convert latest window
            int windowStartI = startBlockI;
            if (windowStartI >= 0)
            {
                //input dimensions - limit, windowSize/2, 2 (no overlap)
                //transform BHWC - channel last, batch size is 1
                //also swap y axis
                var result = new float[tensorBHWC_width * tensorBHWC_height * tensor_InputChannels];
                var x_size = tensorBHWC_width;
                // Reads up to width columns of paired entries from startBlockI, stopping at the
                // end of the list; columns left unread stay zero, and every entry read is also
                // added to convertedWindows for the caller.
                for (int x = 0, xI = windowStartI; xI < Math.Min(windowStartI + (x_size * tensor_InputChannels), _fftResults.Count); xI += tensor_InputChannels, x++)
                {                  
                    for (int cI = 0; cI < tensor_InputChannels; cI++)
                    {
                        convertedWindows.Add(_fftResults[xI + cI]);
                        if (_fftResults[xI + cI].dataArray != null) { 
                            // Only the first tensorBHWC_height bins of each magnitude array go
                            // into the tensor.
                            float[] magnitude = _fftResults[xI + cI].GetMagnitude<float>();                       
                            for (int h = 0; h < tensorBHWC_height; h++)
                            {
                                int index = bhwcArrayIndex(h, x, cI, tensor_InputChannels);
                                float val = magnitude[h];                               
                                result[index] = val * normalizationValue;
                            }
                        }
                    }
                }
                return result;
            }
            else return null;       
        }
        float[] outputTensor;

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                // The output tracks are disposed whether or not managed disposal was asked for.
                foreach (var v in OutputAudio)
                    v.Dispose();

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
