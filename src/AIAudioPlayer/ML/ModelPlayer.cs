/*
 * Plays an audio file through a machine-learning model that splits it into several output signals,
 * mixing those outputs with per-channel gains into a BASS push stream. Init loads the audio,
 * builds a ModelPlayer_ModelWrapper that computes the spectra, and creates the stream and EQ; it
 * must succeed before Play, Seek or Volume are used. Play starts two threads: a play loop that
 * mixes and pushes 0.2 s chunks at the current position, and a look-ahead loop that asks the
 * wrapper for the block after it. Both threads share _curSamplePos and the wrapper, whose lock
 * keeps block processing one at a time, and a one-second timer posts Finished to the thread that
 * called Play.
 */
using GalsaRix;
using Microsoft.ML;
using System;
using System.Threading;
using static AIAudioPlayer.ML.CNNTensorFlowModel;
using System.Windows.Forms;
using System.Media;
using System.Linq;
using AIAudioPlayer.Classes;

namespace AIAudioPlayer.ML
{
    class ModelPlayer : IDisposable
    {
        private AudioFFTAnalysis inputAudio;
        /// <summary>
        /// Every output channel starts at gain 1, and the analysis is set to 4096-sample Hann
        /// windows at 44100 Hz with 25% overlap and at most 900 seconds of audio.
        /// </summary>
        public ModelPlayer(string srcAudioPath, CNNTensorFlowModel model)
        {
            for (int chI = 0; chI < MaxOutputs; chI++)
                _channelLevel[chI] = 1;
            _srcAudioPath = srcAudioPath;
            inputAudio = new AudioFFTAnalysis();
            inputAudio.limitSeconds = 900;
            inputAudio.windowType = AudioFFTAnalysis.windowTypeEnum.Hann;
            inputAudio.windowGrabSize = 4096;
            inputAudio.sampleRate = 44100;
            inputAudio.windowProcessSize = 4096;
            inputAudio.windowOverlap = 0.25f;
            _model = model;
        }

        public enum InitResult
        {
            Success = 0x00,
            ErrorWithAudioFile = 0x10,
            ErrorWithFFT = 0x12,
            ErrorAlreadyInitialized = 0x14,
            ErrorWithModel = 0x20
        }

        public InitResult Init()
        {
            // Returns ErrorAlreadyInitialized when the analysis already holds a source path, so a
            // second Init loads nothing again.
            if (inputAudio.srcAudioPath != "")
                return InitResult.ErrorAlreadyInitialized;
            if (inputAudio.LoadAudioFile(_srcAudioPath))
            {
                // Passing null makes the wrapper compute the spectra itself from the loaded audio
                // rather than reuse an existing list.
                _modelWrapper = new ModelPlayer_ModelWrapper(inputAudio, _model);
                if(_modelWrapper.LoadFFTData(null))
                {
                    streamHandle = Bass.StreamCreate(inputAudio.sampleRate, 2, 0x100, -1, 0);
                    EQ = new BassEQ(streamHandle);
                    EQ.CreateDefaultEQ();

                    return InitResult.Success;
                }
                else
                {
                    return InitResult.ErrorWithFFT;
                }
            }
            else 
            {
                return InitResult.ErrorWithAudioFile;
            }
        }

        public int CurSamplePos { get { return _curSamplePos; } }
        /// <summary>
        /// Positions count interleaved stereo samples, so one second is sampleRate * 2 of them: at
        /// 44100 Hz, position 441000 is 5.0 s.
        /// </summary>
        public float CurTimePos { get { return _curSamplePos / (float)(inputAudio.sampleRate * 2); } }

        public float FileLengthSecs { get { return inputAudio.GetAudioDataLength() / (float)(inputAudio.sampleRate * 2);  } }
        public float FileLenghSamples { get { return inputAudio.GetAudioDataLength();  } }

        public bool IsPlaying { get { return _isPlaying; } }
        public string SrcAudioPath { get => _srcAudioPath; }

        public float Volume
        {
            get => _volume;
            set
            {
                _volume = value;
                // Only the BASS stream's volume changes; the mixed sample values are not scaled.
                Bass.ChannelSetAttribute(streamHandle, ChannelAttribute.Volume, value);
            }
        }
      
        /// <summary>
        /// Gain for each model output, indexed like _modelWrapper.OutputAudio; the play loop
        /// multiplies output i by entry i when it mixes.
        /// </summary>
        public float[] _channelLevel = new float[8];

        private void playThread_Proc()
        {
            // This is always true, so a song that plays to its end always stops the loop.
            bool _playerProc_StopAtFinish = true;
            while(_isPlaying)
            {
                // A seek asked for during playback is applied here, on the play thread, so the
                // position changes only between chunks.
                if (taskSeekTo >= 0)
                {
                    _curSamplePos = taskSeekTo;
                    _isFinishedFlag = false;
                    taskSeekTo = -1;
                    Bass.ChannelPlay(streamHandle, 1);
                }
                float[] currentData = new float[10];
                // With a length of 0, BASS reports how many bytes are buffered and copies no data;
                // dividing by 4 turns bytes of float data into a sample count.
                var read = Bass.ChannelGetData(streamHandle, currentData, 0);
                var lenBytes = read / 4;
                // New audio is pushed only when less than one chunk (0.2 s) is still queued, which
                // keeps about that much ahead of what is heard.
                if (lenBytes < bufferSizeSamples)
                {
                    // Makes sure the blocks covering the start and end of this chunk are computed
                    // before their samples are read.
                    var result = runModel(_curSamplePos, bufferSizeSamples);
                    if (result != runModel_Result.Invalid)
                    {
                        float[] procData = new float[bufferSizeSamples];                      
                        for (int i = 0, outputN = _modelWrapper.OutputChannelsN; i < outputN; i++)
                        {
                            var data = _modelWrapper.OutputAudio[i].GetSampleData(_curSamplePos, bufferSizeSamples, true);
                            var channelLevel = _channelLevel[i];
                            // The mixed chunk is the sum of every output channel times its gain,
                            // so gains that add to more than 1 can raise the level.
                            for (int s = 0; s < bufferSizeSamples; s++)
                                procData[s] += data[s] * channelLevel;
                        }
                        Bass.StreamPutData(streamHandle, procData, bufferSizeSamples * 4);
                        _curSamplePos += bufferSizeSamples;
         
                        // Past the end of the file the position is clamped to the length, the
                        // finished flag is set for the timer, and the loop ends.
                        if (_curSamplePos > inputAudio.GetAudioDataLength())
                        {
                            _isFinishedFlag = true;
                            if (_playerProc_StopAtFinish)
                            {
                                _curSamplePos = inputAudio.GetAudioDataLength();
                                break;
                            }
                        }
                    }
                }             
                Thread.Sleep(20);
            }
            // When the play loop ends, the look-ahead thread ends too, and a song played to its end
            // leaves the player stopped.
            _thread_runModel_Stop = true;
            thread_runModel.Join();
            _isPlaying = false;
        }

        public void SetChannelLevel(int channelI, float level)
        {
            // No range check: channelI must be within 0..7.
            _channelLevel[channelI] = level;         
        }

        public event EventHandler Finished;
        /// <summary>
        /// Unlike the timer, this calls the handlers at once on the calling thread.
        /// </summary>
        public void RaiseFinished()
        {       
            _isFinishedFlag = true;
            Finished?.Invoke(this, EventArgs.Empty);
        }
        public bool IsFinished { get => _isFinishedFlag; }

        /// <summary>
        /// Works one block ahead of the play position so the next block is usually cached before
        /// the play loop needs it; it ends when _thread_runModel_Stop is set.
        /// </summary>
        private void runModelThread_Proc()
        {
            while (!_thread_runModel_Stop)
            {
                runModel(_curSamplePos + _modelWrapper.BlockSizeSamples, bufferSizeSamples);
                Thread.Sleep(20);
            }
        }

        public void Play()
        {
            if (!_isPlaying)
            {
                // Captured so the timer can post Finished back to this thread.
                _mainThreadContext = SynchronizationContext.Current;
                _isPlaying = true;
                _isFinishedFlag = false;
                Bass.ChannelPlay(streamHandle, 1);
                taskSeekTo = -1;
                _thread_runModel_Stop = false;
                thread_runModel = new Thread(new ThreadStart(runModelThread_Proc));
                thread_runModel.Start();
                thread_play = new Thread(new ThreadStart(playThread_Proc));
                thread_play.Start();

                // A timer from an earlier Play is disposed before a new one polls the finished
                // flag every second.
                _timerIsFinished?.Dispose();
                _timerIsFinished = new System.Timers.Timer(1000);               
                _timerIsFinished.Elapsed += timerIsFinishedTick;
                _timerIsFinished.AutoReset = true;
                _timerIsFinished.Enabled = true;
            }
        }

        private System.Timers.Timer _timerIsFinished;

        public void Stop()
        {
            if (_isPlaying)
            {
                _timerIsFinished.Stop();
                _thread_runModel_Stop = true;
                // Cleared before the joins: the play loop runs while it is set.
                _isPlaying = false;
                if (thread_runModel.IsAlive)
                    thread_runModel.Join();
                if (thread_play.IsAlive)
                    thread_play.Join();
            }
        }

        public void Seek(int samplePos)
        {
            // The mask is 2^30 - 2, so it clears bit 0 and every bit from 30 up: the position
            // becomes even (a left-channel sample) and stays below 2^30; 44101 becomes 44100.
            samplePos &= (int)Math.Pow(2, 30) - 2; 
            if(_isPlaying)
            {
                // While playing, only the play thread moves the position; it takes this value on
                // its next pass.
                taskSeekTo = samplePos;
            }
            else
            {                
                _curSamplePos = samplePos;
            }
        }

        public void SeekRelative(float addSeconds)
        {
            // Seconds become interleaved samples: -2.5 s at 44100 Hz is -220500; a result below 0
            // is clamped to 0.
            int addSamples = (int)(addSeconds * inputAudio.sampleRate * 2);
            Seek((int)Math.Max(_curSamplePos + addSamples, 0));
        }

        public BassEQ EQ;

        enum runModel_Result
        {
            Invalid = -1,
            ResultOnCache = 0x00,
            Win1Run = 0x02,
            Win2Run = 0x04
        }
        /// <summary>
        /// Finds the window indexes for the chunk's start and end and has the wrapper process each
        /// block not already cached as valid; the return value adds 0x02 when the first block ran
        /// and 0x04 when the second did, so 0x06 means both.
        /// </summary>
        private runModel_Result runModel(int samplePos, int lengthSamples)
        {
            int result = 0;
            // A chunk longer than a block could span more than the two blocks checked here.
            if (lengthSamples > _modelWrapper.BlockSizeSamples)
                throw new Exception("lengthSamples can't not exceed model wrapper block size");
            var win1I = _modelWrapper.GetNearestLowerWindowIndex_FromSample(samplePos);
            var win2I = _modelWrapper.GetNearestLowerWindowIndex_FromSample(samplePos + lengthSamples);
            ModelPlayer_ModelWrapper.ProcessBlock_Result res = new ModelPlayer_ModelWrapper.ProcessBlock_Result();
            var resultInCache = _modelWrapper.GetCachedResult_ForWindow(win1I, ref res);
            if (!resultInCache || !res.valid)
            {
                // Both threads come here: the index is set and its block processed under the
                // wrapper's lock, so the other thread cannot move the index in between.
                lock (_modelWrapper)
                {
                    _modelWrapper.NextBlockWindowI = win1I;
                    _modelWrapper.ProcessNextBlock();
                }
                result += 0x02;
            }
            res = new ModelPlayer_ModelWrapper.ProcessBlock_Result();
            resultInCache = _modelWrapper.GetCachedResult_ForWindow(win2I, ref res);
            if (!resultInCache || !res.valid)
            {
                lock (_modelWrapper)
                {
                    _modelWrapper.NextBlockWindowI = win2I;
                    _modelWrapper.ProcessNextBlock();
                }
                result += 0x04;
            }
            return (runModel_Result)result;
        }






        private ModelPlayer_ModelWrapper _modelWrapper;
        private CNNTensorFlowModel _model;
        private bool _thread_runModel_Stop = false;
        private int _curSamplePos = 0;
        /// <summary>
        /// Look-ahead thread; started in Play, stopped by _thread_runModel_Stop.
        /// </summary>
        Thread thread_runModel;
        Thread thread_play;
        /// <summary>
        /// -1 means no seek is pending; the play thread reads and resets it.
        /// </summary>
        int taskSeekTo = -1;
        /// <summary>
        /// 0.2 s of interleaved stereo at 44100 Hz: 88200 * 0.2 = 17640 samples.
        /// </summary>
        int bufferSizeSamples = (int)((44100 * 2) * 0.2f);        
        private string _srcAudioPath;
        private bool _isPlaying;
        private int streamHandle;
        private float _volume = 1;
        private bool _isFinishedFlag = false;
        private const int MaxOutputs = 8;
        private SynchronizationContext _mainThreadContext;




        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Stop joins both threads before the wrapper is disposed, so neither thread is
                    // still using it.
                    Stop();
                    _timerIsFinished?.Dispose();
                    _modelWrapper.Dispose();
                }
                // The stream is freed even when called without disposing managed objects.
                Bass.StreamFree(streamHandle);
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);            
            GC.SuppressFinalize(this);
        }
        private bool _disposedValue = false;
        #endregion

        /// <summary>
        /// Runs on a timer thread; once the play loop has marked the song finished, the timer stops
        /// and Finished is posted to the context captured in Play.
        /// </summary>
        private void timerIsFinishedTick(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            if(_isFinishedFlag)
            {
                _timerIsFinished.Stop();
                _mainThreadContext.Post(_ =>
                {
                    Finished?.Invoke(this, EventArgs.Empty);
                }, null);
            }
        }
    }
}
