/*
 * Shows one interleaved stereo recording as an RMS waveform band with a spectrogram above it, lets
 * the user pan it, select a range and pick a playback position, and moves whole analysis windows
 * of audio between editors. SetWaveData copies the samples and cuts them into fixed windows via
 * GetSpectrumFromAudio. It turns each window into magnitudes and can label each window with a
 * model prediction, smoothed by MedianFilter. sampleData, fftData and bmpCache are shared state,
 * and wlock guards them between loading and painting. panel1_Paint renders the whole recording
 * once at the current zoom into bmpCache, then draws it at the scroll offset with selection and
 * cursor overlays. Handler_MoveButton hands non-empty selected windows to MoveButtonClicked and
 * zeroes them here, and WriteTransferData writes such items into matching window slots; both
 * depend on windows sitting at samplePos = n * windowGrabSize * 2.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MathNet.Numerics;
using static AIAudioPlayer.ctrlWaveEditor;
using AIAudioPlayer.ML;
using GalsaRix;

namespace AIAudioPlayer
{
    public partial class ctrlWaveEditor : UserControl
    {
        /// <summary>
        /// Set only through SetSampleRate; it is separate from the public sampleRate field, which
        /// is the value copied into each FFTResultData.
        /// </summary>
        int wSampleRate;

        /// <summary>
        /// One entry per analysis window, sorted by samplePos; samplePos counts positions in the
        /// interleaved sampleData array, not frames. After SetWaveData, each dataArray holds
        /// magnitudes rather than raw FFT output.
        /// </summary>
        List<FFTResultData> fftData;
        /// <summary>
        /// In frames (one value per channel), the same unit as View_SamplePos and the selection.
        /// </summary>
        int _playCursor_SamplePos = 0;


        /// <summary>
        /// Holds the whole recording rendered at the current zoom and height, not just the visible
        /// part; setting it to null forces panel1_Paint to rebuild it.
        /// </summary>
        Bitmap bmpCache;
        public const float Upsample = 1.0f;


        /// <summary>
        /// Frames per horizontal pixel; with the default sampleRate of 44100, 4410 makes each pixel
        /// a tenth of a second.
        /// </summary>
        float view_SamplesPerPixel_Float = 4410f;

        public int View_SamplesPerPixel_Int
        {
            get
            {

                
                // Rounds to the nearest whole frame count (4410.6 gives 4411). Every pixel and
                // sample conversion in the control divides by this value, so it must round to at
                // least 1.
                return (int)Math.Round(view_SamplesPerPixel_Float);
            }
            set 
            {
            }

        }

        public float View_SamplesPerPixel_Float { 
            get=> view_SamplesPerPixel_Float; 
            set { 
                view_SamplesPerPixel_Float = value;
            } 
        }

        /// <summary>
        /// Left edge of the view in frames; dividing by View_SamplesPerPixel_Int gives the pixel
        /// offset that the cached bitmap is drawn at.
        /// </summary>
        public int View_SamplePos = 0;

        /// <summary>
        /// The prev* values let panel1_Paint detect a zoom or height change; the mouseDown* values
        /// are captured at press time as the reference for a drag.
        /// </summary>
        int prevView_SamplesPerPixel = 0,
            prevPanelHeight = 0,
            mouseDownX, mouseDownY,
            mouseDownView_SamplePos;
        /// <summary>
        /// Set once a left-button drag passes mouseMoveThreshold, so that the release is not also
        /// treated as a click.
        /// </summary>
        bool mouseMove_DrawViewFlag;

        /// <summary>
        /// Interleaved stereo values, two per frame, so frame f occupies indices 2f and 2f+1.
        /// </summary>
        float[] sampleData = new float[10];

        /// <summary>
        /// Multiplies frames per pixel to get interleaved values per pixel in the drawing code.
        /// </summary>
        int channelsN = 2;

        string wname = "";

        /// <summary>
        /// Fraction of the panel height given to the waveform band at the bottom when the spectrum
        /// is shown; the spectrogram takes the rest (0.8 by default).
        /// </summary>
        public float waveformHeight = 0.2f;
        /// <summary>
        /// StartSample and EndSample are in frames, taken from mouse positions in panel1_MouseUp.
        /// </summary>
        public SelectionClass selection = new SelectionClass();
        /// <summary>
        /// prevSelectionClickN says which endpoint (0 start, 1 end) the next right click moves;
        /// selectionThreshold is in pixels.
        /// </summary>
        int prevSelectionClickX = 0, prevSelectionClickN = 0, selectionThreshold = 2;


        public const int wWindowSize = 4096;

        public List<SelectionClass> Highlights = new List<SelectionClass>();

        public event MoveButtonClickedEvent MoveButtonClicked;
        public event ViewDraggedEvent ViewDragged;
        public event SelectionChangedEvent SelectionChanged;
        public event PlaybackCursorChangedEvent PlaybackCursorChanged;

        public enum windowTypeEnum
        {
            None,
            Hann,
            Hamming,
            BlackmanHarris,
            Triangular100,
            Triangular50,
            Kaiser
        }

        /// <summary>
        /// Shared by SetWaveData and panel1_Paint, so a paint never sees sampleData and fftData
        /// halfway through being replaced.
        /// </summary>
        object wlock = new object();

        private System.ComponentModel.IContainer components = null;

        public ctrlWaveEditor()
        {
            InitializeComponent();
            // Control.DoubleBuffered is protected, so it is set through reflection. The panel then
            // paints off-screen first, which avoids flicker on the frequent Invalidate calls.
            typeof(Panel).InvokeMember("DoubleBuffered",
               System.Reflection.BindingFlags.NonPublic |
               System.Reflection.BindingFlags.Instance |
               System.Reflection.BindingFlags.SetProperty,
               null, panel1, new object[] { true });
        }

        #region Variables
        [Category("Behavior Properties")]
        public string EditorName
        {
            get
            {
                return wname;
            }
            set
            {
                wname = value;
            }
        }
        #endregion


        public void SetSampleRate(int sampleRate)
        {
            this.wSampleRate = sampleRate;
        }
        /// <summary>
        /// Needs fftData to exist already, because it is cleared rather than replaced. bmpCache is
        /// kept, so the old picture stays until something else resets it.
        /// </summary>
        public void FreeArrays()
        {
            fftData.Clear();
            sampleData = new float[10];
        }

        [Category("Behavior Properties")]
        public int PlayCursor_SamplePos
        {
            get
            {
                return _playCursor_SamplePos;
            }
            set
            {
                // Only the strip between the old and new cursor columns is invalidated. Example:
                // View_SamplesPerPixel_Int 100 and View_SamplePos 1000 give a 10 px offset; moving
                // from 2000 to 2550 gives x1 = 10, x2 = 15, a 6 px wide strip.
                int oldPos = _playCursor_SamplePos;
                int newPos = value;
                _playCursor_SamplePos = value;
                int View_SamplePos_int = View_SamplePos / View_SamplesPerPixel_Int;
                int x1 = -View_SamplePos_int + oldPos / View_SamplesPerPixel_Int;
                int x2 = -View_SamplePos_int + newPos / View_SamplesPerPixel_Int;
                // Swapped so the rectangle width stays positive when the cursor moves left.
                if (x1 > x2)
                {
                    int tmp = x1;
                    x1 = x2;
                    x2 = tmp;
                }
                // The +1 keeps one column in the rectangle even when both positions fall in the
                // same pixel.
                panel1.Invalidate(new Rectangle(x1, 0, x2 - x1 + 1, this.Height));
            }
        }
        /// <summary>
        /// Returns the live array, so changes a caller makes to it are visible here too.
        /// </summary>
        public float[] GetSampleData()
        {
            return sampleData;
        }
      

        /// <summary>
        /// Copied into every FFTResultData that GetSpectrumFromAudio creates.
        /// </summary>
        public int sampleRate = 44100;
        /// <summary>
        /// Frames per analysis window. It also fixes the grid used by moves: a window spans
        /// windowGrabSize * 2 interleaved values.
        /// </summary>
        public int windowGrabSize = 4096;
        /// <summary>
        /// Hop multiplier: the step is windowGrabSize * windowOverlap * stepI. At 1.0 windows sit
        /// end to end, which is what the index formula in the move code relies on.
        /// </summary>
        public float windowOverlap = 1.0f;
        /// <summary>
        /// FFT length passed to FFTwClass.Init and recorded as FFTResultData.windowSize, which
        /// GetMagnitude divides by.
        /// </summary>
        public  int windowProcessSize = 4096;
        /// <summary>
        /// Used as alpha when windowType is Kaiser.
        /// </summary>
        public  double windowArgument = 5.0;
        public  int windowOffset = 0;
        public  windowTypeEnum windowType = windowTypeEnum.Hann;


        public void SetWaveData(float[] sampleData)
        {
            lock (wlock)
            {

                // The data is copied, so the caller's array can be reused without affecting this
                // control.
                this.sampleData = new float[sampleData.Length];
                Array.Copy(sampleData, this.sampleData, this.sampleData.Length);

                if (ShowSpectrum)
                {

                    // Covers the whole array and averages left and right (stepI 2), so each window
                    // reads windowGrabSize frames as mono.
                    fftData = GetSpectrumFromAudio(0, this.sampleData.Length - 1, true, 0, 2);
                    // Uses FFTResultData.CompareTo, which orders by samplePos and then offsetI.
                    fftData.Sort();
                    foreach (FFTResultData fft in fftData)
                    {
                        // Replaces the interleaved complex output with windowProcessSize / 2
                        // magnitudes; index i is bin i, and bin 0 stays zero.
                        fft.dataArray = fft.GetMagnitude<double>();
                    }

                    if (MLCategories)
                    {
                        // Bins 7 to 255 give 249 model features; with the default 44100 Hz rate
                        // and 4096-point FFT that is about 75 Hz to 2.75 kHz.
                        int startK = 7;
                        int endK = 256;
                        // Reused for every window; each pass overwrites all 249 entries.
                        float[] s = new float[endK - startK];
                        int[] catArray = new int[fftData.Count];
                        
                        
                        for (int j = 0; j < fftData.Count; j++)
                        {
                            double fSum = 0.0;

                            for (int i = startK; i < endK; i++)
                            {
                                fSum += fftData[j].dataArray[i] * fftData[j].dataArray[i];
                                s[i - startK] = (float)fftData[j].dataArray[i];
                            }

                            // Silent windows skip the model and keep category 0, which is the
                            // default for a new FFTResultData, so catArray stays 0 for them.
                            if (fSum > 0.0)
                            {
                                 
                                var d = ML.DataLoader.CreateModelInput(s);
                                MLModel1.ModelOutput ml1 = ML.MLModel1.Predict(d);

                                // Labels are compared in lower case; a label not listed leaves the
                                // window's category unchanged.
                                switch (ml1.PredictedLabel.ToLower())
                                {
                                    case "guitar":
                                        fftData[j].category = 0;
                                        break;
                                    case "vocals":
                                        fftData[j].category = 1;
                                        break;
                                    case "sum":
                                        fftData[j].category = 2;
                                        break;
                                }

                                catArray[j] = fftData[j].category;

                            }
                        }



                        // A length-5 median removes isolated category flips: 0,0,1,0,0 becomes all
                        // zeros, while a run of three or more survives.
                        if (ApplyMedianOnCategories)
                        {
                            int[] categories = MedianFilter(catArray, 5);

                            for (int j = 0; j < fftData.Count; j++)
                            {
                                fftData[j].category = categories[j];

                            }
                        }

                    }


                }
                else
                {
                    // Without the spectrum, zero-filled windows are still created on the same
                    // grid, so moves and WriteTransferData can index them. Their all-zero
                    // magnitudes make Handler_MoveButton skip them until data is written in.
                    fftData = new List<FFTResultData>();
                    // len is the frame count; only whole windows are made, so 10000 frames with
                    // windowGrabSize 4096 give 2 windows and the last 1808 frames get none.
                    int len = this.sampleData.Length/2;
                    int N =  len /windowGrabSize;

                    for (int n = 0; n < N; n++)
                    {
                        FFTResultData fft = new FFTResultData();
      
                        fft.category = 0;
                        fft.sampleRate = sampleRate;
                        // Converted to interleaved index units to match the spectrum path.
                        fft.samplePos = n * windowGrabSize * 2;
                        fft.dataArray = new double[windowGrabSize/2];
                        fftData.Add(fft);




                    }
                    


                }
                // Dropping the cache makes the next paint re-render with the new data.
                bmpCache?.Dispose();
                bmpCache = null;

            }


        }

        /// <summary>
        /// Sorting picks the middle value of each neighbourhood. Near the ends the window is cut
        /// short, and with an even count the upper middle is taken. Example with window 5 on
        /// [0,1,1,2,0]: at i=0 the values [0,1,1] give 1; at i=1 the values [0,1,1,2] give index 2,
        /// i.e. 1.
        /// </summary>
        static int[] MedianFilter(int[] input, int windowSize)
        {
            // An even size would have no single centre value.
            if (windowSize % 2 == 0)
            {
                throw new ArgumentException("Window size must be an odd number.");
            }

            int[] output = new int[input.Length];
            int halfWindow = windowSize / 2;

            for (int i = 0; i < input.Length; i++)
            {
                List<int> windowValues = new List<int>();

                for (int j = i - halfWindow; j <= i + halfWindow; j++)
                {
                    if (j >= 0 && j < input.Length)
                    {
                        windowValues.Add(input[j]);
                    }
                }

                windowValues.Sort();
                output[i] = windowValues[windowValues.Count / 2];
            }

            return output;
        }




        /// <summary>
        /// Rebuilds the button column. Each button's Tag holds the name later passed to
        /// MoveButtonClicked, and no buttons are added while AllowEdit is false.
        /// </summary>
        public void SetMoveButtons(List<string> names)
        {
            flowLayoutPanel1.Controls.Clear();
            if (AllowEdit)
            {
                foreach (string s in names)
                {
                    Button mb = new Button();
                    mb.Text = "Move to " + s;
                    mb.Tag = s;
                    mb.Width = flowLayoutPanel1.ClientRectangle.Width - 16;
                    mb.Click += Handler_MoveButton;
                    flowLayoutPanel1.Controls.Add(mb);
                    // The button that names this editor is disabled, so data cannot be moved onto
                    // itself.
                    if (mb.Tag.ToString() == this.EditorName) mb.Enabled = false;
                }
            }
        }



        public void Handler_MoveButton(object sender, EventArgs e)
        {
            Button clickedButton = (Button)sender;

            // Selection length is in frames and must exceed one window before any windows are
            // gathered.
            if (selection.GetLength() > windowGrabSize)
            {
                // Multiplying by 2 turns frames into interleaved indices. A window that starts
                // before the selection start is not included.
                int fftDataIndexStart = util_SeekFFTResultIndex(selection.StartSample * 2);

                if (fftDataIndexStart >= 0)
                {
                    // The end search starts from the start index, so the end index is never
                    // smaller. A selection end past the last window maps to that last window.
                    int fftDataIndexEnd = util_SeekFFTResultIndex(selection.EndSample * 2, fftDataIndexStart);

                    if (fftDataIndexEnd >= 0)
                    {
                        List<DataTransferClass> transferData = new List<DataTransferClass>();
                        bool transferBlocks = false;
                        for (int n = fftDataIndexStart; n <= fftDataIndexEnd; n++)
                        {
                            // Magnitudes are never negative, so a maximum of zero means the window
                            // is empty (for example already moved away) and is skipped.
                            if (fftData[n].dataArray.Max() != 0)
                            {
                                transferBlocks = true;
                                DataTransferClass dtc = new DataTransferClass(this.windowGrabSize);
                                dtc.samplePos = fftData[n].samplePos;
                                Array.Copy(fftData[n].dataArray, dtc.dataArray, windowGrabSize / 2);
                                // Copies the whole interleaved stereo window that the FFT window
                                // covers.
                                Array.Copy(this.sampleData, fftData[n].samplePos, dtc.sampleData, 0, windowGrabSize * 2);
                                dtc.category = fftData[n].category;
                                transferData.Add(dtc);
                            }
                        }

                        if (transferBlocks)
                        {

                            // The copies in transferData are not cleared afterwards, so
                            // subscribers can keep them.
                            MoveButtonClicked?.Invoke(this,
                               (string)(clickedButton.Tag),
                                transferData);

                            foreach (DataTransferClass dtc in transferData)
                            {
                                // Recovers the window index from the position. A mismatch throws,
                                // and any items handled before it stay cleared.
                                int index = dtc.samplePos / 2 / this.windowGrabSize;
                                if (fftData[index].samplePos != dtc.samplePos)
                                {
                                    throw new Exception("data samplePos != dest window samplepos");
                                }

                                // Zeroing both magnitudes and samples removes the audio here,
                                // making the action a move rather than a copy.
                                Array.Clear(fftData[index].dataArray, 0, windowGrabSize / 2);
                                Array.Clear((Array)this.sampleData, dtc.samplePos, windowGrabSize * 2);
                            }

                            bmpCache?.Dispose();
                            bmpCache = null;
                            panel1.Invalidate();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Each item overwrites the window at the same index in this editor, together with its
        /// samples and category. A position mismatch throws after earlier items have already been
        /// written. The cache is rebuilt only if at least one item was applied.
        /// </summary>
        public void WriteTransferData(List<DataTransferClass> data)
        {
            bool transferBlocks = false;
            foreach (DataTransferClass dtc in data)
            {
                int index = dtc.samplePos / 2 / this.windowGrabSize;

                if (fftData[index].samplePos != dtc.samplePos)
                {
                    throw new Exception("data samplePos != dest window samplepos");
                }

                Array.Copy(dtc.dataArray, fftData[index].dataArray, windowGrabSize / 2);
                Array.Copy(dtc.sampleData, 0, (Array)this.sampleData, dtc.samplePos, windowGrabSize * 2);
                fftData[index].category = dtc.category;
                transferBlocks = true;
            }

            if (transferBlocks)
            {
                bmpCache?.Dispose();
                bmpCache = null;
                panel1.Invalidate();
            }

        }

        /// <summary>
        /// Returns the first window whose samplePos is at or after the target, searching from
        /// startIndex.
        /// </summary>
        int util_SeekFFTResultIndex(int SamplePos, int startIndex = 0)
        {
            // Positions past the last window's start are clamped to it. fftData must not be empty,
            // because Last() throws on an empty list.
            if (SamplePos > fftData.Last().samplePos) SamplePos = fftData.Last().samplePos;
            for (int n = startIndex; n < fftData.Count; n++)
            {
                if (fftData[n].samplePos >= SamplePos)
                {
                    return n;
                }
            }

            // Reached only when startIndex is at or beyond the end of the list.
            return -1;


        }
        /// <summary>
        /// While true, panel1_Paint keeps drawing the existing cache instead of rebuilding it.
        /// </summary>
        public bool isResizing = false;
        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            lock (wlock)
            {
                if (this.sampleData.Length > 0)
                {

                    int panelHeight = panel1.Height;
                    int panelWidth = panel1.Width;

                    if (!isResizing && (bmpCache == null
                        || View_SamplesPerPixel_Int != prevView_SamplesPerPixel || panelHeight != prevPanelHeight)
                        )
                    {
                        // Width covers the whole recording at the current zoom, not the panel.
                        // Example: 441000 interleaved values at 4410 frames per pixel gives 220500
                        // / 4410 + 1 = 51 pixels.
                        panelWidth = this.sampleData.Length / 2 / View_SamplesPerPixel_Int + 1;
                 
                        bmpCache?.Dispose();
                        bmpCache = new Bitmap(panelWidth, panelHeight);
                        

                        using (Graphics g = Graphics.FromImage(bmpCache))
                        {
                            if (this.ShowSpectrum)
                            {
                                DrawWaveForm(g, panelWidth, waveformHeight);
                                // At coarse zoom the spectrogram is computed at twice the width,
                                // so each temporary column covers half as many frames, and is then
                                // scaled back.
                                float spectrumUpsample = 2.0f; int panelHeightMultiplier = 1;
                                // Once a pixel is narrower than one window, extra columns would
                                // only repeat the same window.
                                if (View_SamplesPerPixel_Int < windowGrabSize)
                                    spectrumUpsample = 1.0f;

                                using (Bitmap wfBmp = new System.Drawing.Bitmap((int)(panelWidth * spectrumUpsample), panelHeight * panelHeightMultiplier))
                                {
                                    using (Graphics g2 = Graphics.FromImage(wfBmp))
                                    {
                                        // DrawSpectrum fills only the top (1 - waveformHeight) of
                                        // the rows, so the waveform drawn earlier in the bottom
                                        // band is left showing.
                                        this.DrawSpectrum(g2, (int)(panelWidth * spectrumUpsample), panelHeight * panelHeightMultiplier,
                                            (int)(View_SamplesPerPixel_Int / spectrumUpsample));
                                    }
                                    // Nearest-neighbour scaling keeps bin colours hard-edged
                                    // instead of blending neighbouring columns.
                                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                                    g.DrawImage(wfBmp, 0, 0, panelWidth, panelHeight);
                                }

                                
                            }
                            else
                                DrawWaveForm(g, panelWidth, 1.0f);
                        }

                        prevView_SamplesPerPixel = View_SamplesPerPixel_Int;
                        prevPanelHeight = panelHeight;
                    }
                    // Converts the scroll position to a pixel offset with the same rounded zoom
                    // the cache was built with.
                    int View_SamplePos_int = View_SamplePos / View_SamplesPerPixel_Int;
                    e.Graphics.Clear(Color.Black);
                    if (bmpCache != null)
                        e.Graphics.DrawImage(bmpCache, -View_SamplePos_int, 0, bmpCache.Width, panelHeight);

                    DrawSelectionBox(e.Graphics);

                    // The cursor column is computed the same way as the strip invalidated in the
                    // PlayCursor_SamplePos setter.
                    int x = -View_SamplePos_int + _playCursor_SamplePos / View_SamplesPerPixel_Int;
                    e.Graphics.DrawLine(Pens.Blue, x, 0, x, this.Height);


                }
            }

        }



        private void DrawSelectionBox(Graphics g)
        {
            int px1 = (selection.StartSample - View_SamplePos) / View_SamplesPerPixel_Int;
            int px2 = (selection.EndSample - View_SamplePos) / View_SamplesPerPixel_Int;
            // An empty selection is widened to one pixel so it still shows.
            if (px1 == px2) px2++;



            // An alpha of 30 keeps the fill translucent over the spectrogram.
            SolidBrush brush = new SolidBrush(Color.FromArgb(30, Color.Gray));
            g.FillRectangle(brush, px1, 1, px2 - px1, panel1.Height-2);
            g.DrawRectangle(Pens.Gray, px1, 1, px2 - px1, panel1.Height-2);
            brush.Dispose();
        }


        void DrawSpectrum(Graphics g,  int panelWidth, int panelHeight, int View_SamplesPerPixel)
        {
            if (fftData != null)
                if (fftData.Count > 0)
                {
                    // Only the upper part is spectrogram; a 143 px panel with waveformHeight 0.2
                    // gives (int)(143 * 0.8) = 114 rows.
                    int panelHeightToDraw = (int)(panelHeight * (1.0f-this.waveformHeight));


                    // Frames per pixel times channels gives the interleaved index step, which
                    // matches the units of FFTResultData.samplePos.
                    int samplesPerPixel_All_Channels = View_SamplesPerPixel * channelsN;
                    int samplePos = 0;


                    double[,] valueGrid = new double[panelWidth, panelHeightToDraw];


                    int[] categoryArray = new int[panelWidth];

                    int windowSearchPos = 0;

                    // Min and max are taken over every drawn cell, so colours are relative to the
                    // strongest bin in the whole render.
                    double valueMax = 0;
                    double valueMin = double.MaxValue;

                    for (int panelX = 0; panelX < panelWidth; panelX++)
                    {
                        int searchSample = samplePos + (samplesPerPixel_All_Channels * panelX);
                        int i = -1;

                        // A column takes the first window starting at or after its position;
                        // columns past the last window stay zero with category 0.
                        for (int n = windowSearchPos; n < fftData.Count; n++)
                        {
                            if (fftData[n].samplePos >= searchSample)
                            {
                                i = n;
                                break;
                            }

                        }

                        if (i >= 0)
                        {

                            // Bin 1 goes to the bottom row and each row up is the next bin, so the
                            // magnitude array must have more entries than the row count.
                            int freqI = 1;

                            for (int panelY = panelHeightToDraw - 1; panelY >= 0; panelY--)
                            {
                                if (fftData[i].dataArray[freqI] > valueMax)
                                {
                                    valueMax = fftData[i].dataArray[freqI];
                                }

                                if (fftData[i].dataArray[freqI] < valueMin)
                                {
                                    valueMin = fftData[i].dataArray[freqI];
                                }


                                valueGrid[panelX, panelY] = fftData[i].dataArray[freqI++];

                            }

                            categoryArray[panelX] = fftData[i].category;
                        }

                    }

                    // An all-zero spectrum draws nothing.
                    if (valueMax > 0)
                    {
                        SolidBrush sb = new SolidBrush(System.Drawing.Color.Black);
                        Rectangle rect = new Rectangle(0, 0, 1, 1);
                        
                        for (int x = 0;x<panelWidth;x++)
                            for (int y = 0; y<panelHeightToDraw ; y++)
                        {

                            // Category 0 uses the green ramp, 1 the blue ramp, and anything else,
                            // including 2, the orange ramp.
                            switch (categoryArray[x])
                            {
                                case 0:
                                    SetSpectrumBrush_Green(valueGrid[x,y], valueMin, valueMax, sb, 1.0f);
                                    break;
                                case 1:
                                    SetSpectrumBrush_Blue(valueGrid[x, y], valueMin, valueMax, sb, 1.0f);

                                    break;
                                default:
                                    SetSpectrumBrush_Orange(valueGrid[x, y], valueMin, valueMax, sb, 1.0f);
                                    break;
                            }

                            rect.X = x;
                            rect.Y = y;
                            // Each cell is one 1x1 rectangle painted with the brush colour just
                            // set.
                            g.FillRectangle(sb, rect);
                        }
                        sb.Dispose();
                    }

                }

        }

        /// <summary>
        /// ShowSpectrum, MLCategories and ApplyMedianOnCategories are read in SetWaveData, and
        /// ShowSpectrum also in paint; AllowEdit is read only by SetMoveButtons. Changing them
        /// takes effect on the next such call.
        /// </summary>
        public bool ShowSpectrum = true;
        public bool AllowEdit = true;
        public bool MLCategories = true;
        public bool ApplyMedianOnCategories = true;

        void DrawWaveForm(Graphics g, int panelWidth, float waveformHeight)
        {
            int dataPos = 0;
            if (sampleData.Length > 0)
            {


                int samplePos = dataPos;
                // Uses panel1.Height, which is also the height the cache bitmap is created with.
                int waveformAreaHeight = (int)(this.panel1.Height * waveformHeight);
                int waveformHeightShift = this.panel1.Height - waveformAreaHeight;
                int samplesPerPixel_All_Channels = View_SamplesPerPixel_Int * channelsN;


                for (int n = 0; n < panelWidth; n++)
                {
                    int searchSample = samplePos + (samplesPerPixel_All_Channels * n);

                    double avg = 0.0;
                    int mul = 2;

                    // Stepping by 2 from an even index reads only the first value of each
                    // interleaved pair.
                    for (int k = 0; k < samplesPerPixel_All_Channels; k += mul)
                    {
                        if (searchSample + k >= sampleData.Length) break;
                        avg += sampleData[searchSample + k] * sampleData[searchSample + k];
                    }
                    // Example: a constant 0.5 over 4410 frames sums 1102.5; dividing by 4410 / 2 =
                    // 2205 gives 0.5, and the square root gives about 0.707 of the band height.
                    avg = Math.Sqrt(avg / (View_SamplesPerPixel_Int/mul));
                    int waveHeight = (int)(waveformAreaHeight * avg);
                    // Loud columns are capped at the band height so they cannot spill into the
                    // spectrogram.
                    waveHeight = Math.Min(waveHeight, waveformAreaHeight);

                    // Each bar is centred on the band's midline, which the line drawn after the
                    // loop marks.
                    int waveTop = waveformHeightShift + waveformAreaHeight / 2 - waveHeight/2;
                    int waveBottom = waveTop + waveHeight;

                    if (waveTop != waveBottom)
                        g.DrawLine(Pens.BlueViolet, n, waveTop, n, waveBottom);
                }

                g.DrawLine(Pens.BlueViolet, 0, waveformHeightShift + waveformAreaHeight / 2, panelWidth, waveformHeightShift + waveformAreaHeight / 2);
            }
        }

    
        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            mouseDownX = e.X;
            mouseDownY = e.Y;
            mouseDownView_SamplePos = View_SamplePos;
            mouseMove_DrawViewFlag = false;
        }

        int mouseMoveThreshold = 8;

        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Dragging starts after 8 px of horizontal movement and then continues even if the
                // mouse returns within the threshold.
                if ((Math.Abs(e.X - mouseDownX) > mouseMoveThreshold) || mouseMove_DrawViewFlag)
                {
                    mouseMove_DrawViewFlag = true;
                    int dx = e.X - mouseDownX;
                    // Dragging right moves the view earlier: dx 20 at 100 frames per pixel
                    // subtracts 2000 frames from the start position.
                    int newPos = (mouseDownView_SamplePos - dx * View_SamplesPerPixel_Int);
                    View_SamplePos = Math.Max(newPos, 0);
                    ViewDragged?.Invoke(this, View_SamplePos);
                    panel1.Invalidate();
                }
            }

        }

        private void panel1_MouseUp(object sender, MouseEventArgs e)
        {
            // A release that ended a drag is neither a selection nor a seek.
            if (!mouseMove_DrawViewFlag)
            {
                if (e.Button == MouseButtons.Right)
                {
                    // Pixel to frame: 50 px at 100 frames per pixel with View_SamplePos 1000 gives
                    // frame 6000.
                    int samplePos = e.X * View_SamplesPerPixel_Int + View_SamplePos;

                    // A right click more than 2 px from the last one moves an endpoint; a click on
                    // about the same spot collapses the selection to a point.
                    if (Math.Abs(e.X - prevSelectionClickX) > selectionThreshold)
                    {
                        selection.setValue(prevSelectionClickN, samplePos);
                        // If the new value crossed the other end, the two are swapped, and
                        // prevSelectionClickN follows the value just placed. Example: from 0,0, a
                        // click at frame 6000 sets Start, the swap gives 0,6000, and the next
                        // click moves End.
                        if (selection.sort()) prevSelectionClickN = (prevSelectionClickN + 1) & 1;
                    }
                    else
                    {
                        selection.StartSample = samplePos;
                        selection.EndSample = selection.StartSample;
                    }
                    prevSelectionClickX = e.X;

                    panel1.Invalidate();
                    SelectionChanged?.Invoke(this, selection);

                }
                else if (e.Button == MouseButtons.Left)
                {
                    int View_SamplePos_int = View_SamplePos / View_SamplesPerPixel_Int;
                    // The position is snapped to the pixel grid used by paint. Only the event is
                    // raised; the cursor moves when PlayCursor_SamplePos is set.
                    int newPlaybackPos = (e.X + View_SamplePos_int) * View_SamplesPerPixel_Int;
                    PlaybackCursorChanged?.Invoke(this, newPlaybackPos);

                }

            }


        }

        /// <summary>
        /// Clearing the event fields drops every handler, so this control no longer holds
        /// references to its subscribers.
        /// </summary>
        public void UnsuscribeAll()
        {
            MoveButtonClicked = null;
            ViewDragged = null;
            SelectionChanged = null;
            PlaybackCursorChanged = null;
            
        }
        /// <summary>
        /// A frame range; Style is carried along but not read by this control.
        /// </summary>
        public class SelectionClass : ICloneable
        {
            public int StartSample = 0;
            public int EndSample = 0;
            public int Style = 0;

            public int GetLength()
            {
                // Negative if the ends are out of order; panel1_MouseUp keeps them ordered by
                // calling sort.
                return EndSample - StartSample;
            }
            public Object Clone()
            {
                // All fields are ints, so the shallow copy is fully independent.
                return this.MemberwiseClone();
            }

            /// <summary>
            /// Index 1 sets the end; any other index sets the start.
            /// </summary>
            public void setValue(int index, int newValue)
            {
                if (index == 1)
                    EndSample = newValue;
                else
                    StartSample = newValue;
            }

            /// <summary>
            /// Returns true only when a swap happened, which panel1_MouseUp uses to flip the
            /// endpoint index.
            /// </summary>
            public bool sort()
            {
                if (StartSample > EndSample)
                {
                    int tmp = StartSample;
                    StartSample = EndSample;
                    EndSample = tmp;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A self-contained copy of one window's magnitudes, samples and category, keyed by
        /// samplePos in interleaved units.
        /// </summary>
        public class DataTransferClass
        {
            public int samplePos;
            public double[] dataArray;
            public float[] sampleData;
            public int category;


            /// <summary>
            /// Given windowGrabSize, dataArray has windowSize entries, of which the move handler
            /// fills the first half. sampleData holds one interleaved stereo window.
            /// </summary>
            public DataTransferClass(int windowSize)
            {
                this.dataArray = new double[windowSize];
                this.sampleData = new float[windowSize * 2];
            }



        }


        #region Events
        /// <summary>
        /// Positions in these events are in frames.
        /// </summary>
        public delegate void ViewDraggedEvent(ctrlWaveEditor sender, int newSamplePos);
        public delegate void SelectionChangedEvent(ctrlWaveEditor sender, SelectionClass newSelection);
        public delegate void PlaybackCursorChangedEvent(ctrlWaveEditor sender, int newSamplePos);
        public delegate void MoveButtonClickedEvent(ctrlWaveEditor sender, string clickedString, List<DataTransferClass> data);
        #endregion



        /// <summary>
        /// One analysis window. dataArray starts as interleaved real/imaginary FFT output and is
        /// replaced by magnitudes in SetWaveData.
        /// </summary>
        public class FFTResultData : IComparable<FFTResultData>
        {
            public double[] dataArray;
            public int windowSize;
            public windowTypeEnum windowType;

            public int sampleRate;
            public int samplePos;
            public int category;

            /// <summary>
            /// The Offset passed to GetSpectrumFromAudio; it breaks ties in sorting.
            /// </summary>
            public int offsetI;



            /// <summary>
            /// Reads dataArray as re/im pairs and scales them by 1/N. Index 0 stays zero and the
            /// loop stops at N/2 - 1. Example: re = 4096, im = 0 with N 4096 gives 1.0.
            /// </summary>
            public T[] GetMagnitude<T>() where T : struct
            {
                int N = windowSize;
                T[] magnitude = new T[N / 2];

                for (int i = 1; i <= (N >> 1) - 1; i++)
                {
                    double re = dataArray[i * 2] / N;
                    double im = dataArray[i * 2 + 1] / N;
                    magnitude[i] = (T)Convert.ChangeType(Math.Sqrt(re * re + im * im), typeof(T));
                }
                return magnitude;
            }

            public void attenuateBin(int binN, double factor)
            {
                // Scaling both parts multiplies the bin's magnitude by |factor| and keeps its
                // phase.
                dataArray[binN << 1] *= factor;
                dataArray[(binN << 1) + 1] *= factor;
            }

            /// <summary>
            /// Orders by samplePos, then by offsetI for windows starting at the same place.
            /// </summary>
            int IComparable<FFTResultData>.CompareTo(FFTResultData other)
            {
                if (other.samplePos == this.samplePos)
                    return this.offsetI - other.offsetI;
                return this.samplePos - other.samplePos;



            }

        }


        /// <summary>
        /// panel1 is the drawing surface wired to the paint and mouse handlers; flowLayoutPanel1 is
        /// the right-hand column that holds the move buttons.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new Panel();
            flowLayoutPanel1 = new FlowLayoutPanel();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel1.Location = new Point(3, 3);
            panel1.Name = "panel1";
            panel1.Size = new Size(355, 143);
            panel1.TabIndex = 0;
            panel1.Paint += panel1_Paint;
            panel1.MouseDown += panel1_MouseDown;
            panel1.MouseMove += panel1_MouseMove;
            panel1.MouseUp += panel1_MouseUp;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel1.Location = new Point(364, 3);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new Size(130, 143);
            flowLayoutPanel1.TabIndex = 1;
            flowLayoutPanel1.WrapContents = false;
            // 
            // ctrlWaveEditor
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(flowLayoutPanel1);
            Controls.Add(panel1);
            DoubleBuffered = true;
            Name = "ctrlWaveEditor";
            Size = new Size(498, 149);
            ResumeLayout(false);
        }

        private Panel panel1;
        private FlowLayoutPanel flowLayoutPanel1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Audio Handling




        /// <summary>
        /// Windows sampleData from startSample in steps of windowGrabSize * windowOverlap * stepI
        /// interleaved values. For each step it takes every stepI-th value (or the average of each
        /// stereo pair), applies the window, runs FFTwClass and keeps the output in a new
        /// FFTResultData. It returns null if there is no sample array.
        /// </summary>
        public List<FFTResultData> GetSpectrumFromAudio(int startSample,int endSample, bool avgStereo, int Offset = 0, int stepI = 1)
        {
            if (this.sampleData == null) return null;
            List<FFTResultData> spectrumData = new List<FFTResultData>();


            GalsaRix.FFTwClass fw = new GalsaRix.FFTwClass();
            // The FFT length is windowProcessSize, which can differ from the windowGrabSize inputs
            // filled below.
            fw.Init(FFTwClass.ModeEnum.RealToComplex, windowProcessSize, 0);
            fw.ClearInArray();

            // Built once per call and reused for every window.
            double[] window = CreateWindow(windowGrabSize, windowType, windowArgument);
            // Keeps each start early enough for a full read: 100000 values with windowGrabSize
            // 4096 and stepI 2 limit starts to below 91808.
            endSample = Math.Min(endSample, sampleData.Length - windowGrabSize * stepI);


            int sampleDataLengthM1 = sampleData.Length - 1;
            for (int dataStartSampleIndex = startSample; dataStartSampleIndex < endSample; dataStartSampleIndex += (int)(windowGrabSize * windowOverlap * stepI))
            {


                int windowGrabSizeToRead = windowGrabSize * stepI;
                // Near the end the read is shortened to what remains, and ClearInArray is called
                // first.
                if (windowGrabSizeToRead + Offset + dataStartSampleIndex > sampleDataLengthM1)
                {
                    windowGrabSizeToRead = (sampleDataLengthM1 - Offset - dataStartSampleIndex) / stepI;
                    fw.ClearInArray();
                    
                }


                int arrayIndex = 0;
                if (avgStereo && stepI == 2)
                    for (int i = 0; i < windowGrabSizeToRead; i += stepI)
                    {
                        // Averages a frame's two channel values into one mono input.
                        fw.inArray[arrayIndex++] = (sampleData[i + Offset + dataStartSampleIndex]
                            + sampleData[i + Offset + dataStartSampleIndex + 1]) / 2.0f;


                    }
                else
                    for (int i = 0; i < windowGrabSizeToRead; i += stepI)
                    {
                        fw.inArray[arrayIndex++] = (sampleData[i + Offset + dataStartSampleIndex]);


                    }

                // Only the first windowGrabSize inputs are weighted.
                for (int i = 0; i < windowGrabSize; i++)
                    fw.inArray[i] *= window[i];


                fw.DoFFT();

                FFTResultData fftResult = new FFTResultData();
                fftResult.windowType = this.windowType;
                fftResult.windowSize = this.windowProcessSize;
                fftResult.sampleRate = this.sampleRate;
                fftResult.offsetI = Offset;
                // The window start is stored in interleaved index units.
                fftResult.samplePos = dataStartSampleIndex;
                fftResult.dataArray = new double[windowProcessSize];
                // windowGrabSize doubles of output are copied; the rest of the windowProcessSize
                // array stays zero.
                Array.Copy(fw.outArray, fftResult.dataArray, windowGrabSize);
                spectrumData.Add(fftResult);

            }




            return spectrumData;
        }

        /// <summary>
        /// Returns windowSize weights for the chosen shape; None gives all ones, and
        /// windowParameter is used only by Kaiser.
        /// </summary>
        static double[] CreateWindow(int windowSize, windowTypeEnum windowType, double windowParameter = 3.0)
        {
            double[] data = new double[windowSize];

            switch (windowType)
            {
                case windowTypeEnum.None:

                    for (int n = 0; n < windowSize; n++)
                    {
                        data[n] = 1.0;
                    }
                    break;
                case windowTypeEnum.Hann:
                    for (int n = 0; n < windowSize; n++)
                    {
                        // Hann is 0 at both ends and 1 in the middle; the denominator windowSize -
                        // 1 puts the last sample exactly at the end.
                        data[n] = 0.5 * (1.0 - Math.Cos(2.0 * Math.PI * n / (windowSize - 1.0)));
                    }

                    break;
                case windowTypeEnum.Hamming:
                    for (int n = 0; n < windowSize; n++)
                    {
                        data[n] = 0.54 - 0.46 * Math.Cos(2.0 * Math.PI * n / (windowSize - 1.0));
                    }
                    break;

                case windowTypeEnum.BlackmanHarris:
                    for (int n = 0; n < windowSize; n++)
                    {
                        data[n] = 0.35875 - 0.48829 * Math.Cos(2.0 * Math.PI * n / (windowSize - 1.0))
                                  + 0.14128 * Math.Cos(4.0 * Math.PI * n / (windowSize - 1.0))
                                   - 0.01168 * Math.Cos(6.0 * Math.PI * n / (windowSize - 1.0));
                    }
                    break;

                case windowTypeEnum.Triangular100:
                    for (int n = 0; n < windowSize; n++)
                    {
                        // For size 8: n = 0..4 give 0, 0.25, 0.5, 0.75, 1 and n = 5..7 give 0.5,
                        // 0.25, 0.
                        if (n <= windowSize / 2)
                            data[n] = (double)n / (windowSize / 2);
                        else
                            data[n] = (double)(windowSize - n - 1) / (windowSize / 2);
                    }

                    break;

                case windowTypeEnum.Triangular50:
                    for (int n = 0; n < windowSize; n++)
                    {
                        // For size 8: 0, 0.5, 1, 0.5, 0, then zeros. The triangle covers only the
                        // first half and the second half is silenced.
                        if (n <= windowSize / 4)
                            data[n] = (double)n / (windowSize / 4);
                        else if (n <= windowSize / 2)
                            data[n] = (double)(windowSize / 2 - n) / (windowSize / 4);
                        else
                            data[n] = 0;
                    }

                    break;

                case windowTypeEnum.Kaiser:
                    double alpha = windowParameter;
                    // Kaiser with beta = pi * alpha; dividing by I0(beta) makes the peak 1 and the
                    // two end points 1 / I0(beta).
                    double denominator = SpecialFunctions.BesselI0(Math.PI * alpha);

                    int N = windowSize - 1;
                    for (int n = 0; n < windowSize; n++)
                    {
                        // t runs from -1 at the first sample to +1 at the last.
                        double m = n - N / 2.0;
                        double t = m / (N / 2.0);
                        double numerator = SpecialFunctions.BesselI0(Math.PI * alpha * Math.Sqrt(1 - t * t));
                        data[n] = numerator / denominator;
                    }

                    break;
            }

            return data;
        }









        #endregion


        /// <summary>
        /// Maps a value onto a black, blue, cyan, green, yellow, red, white ramp in six bands of
        /// about 0.166.
        /// </summary>
        private void SetSpectrumBrush_Blue(double melScaleValue, double minValue, double maxValue, SolidBrush brush, float gainBoost)
        {
            // Normalised to 0..1 against the drawn minimum and maximum; for min 0 and max 10, a
            // value of 2.5 gives c = 0.25 and the colour (0, 129, 255).
            double c = Math.Max(Math.Min(((melScaleValue-minValue) / (maxValue-minValue)) * gainBoost, 1), 0);

            if (c < 0.166)
            {
                int b = (int)((c / 0.166) * 255);
                if (b > 255) b = 255;

                brush.Color = Color.FromArgb(0, 0, b);
            }
            else if (c >= 0.166 && c < 0.333)
            {
                int b = (int)(((c - 0.166) / 0.166) * 255);
                if (b > 255) b = 255;
                brush.Color = Color.FromArgb(0, b, 255);
            }
            else if (c >= 0.333 && c < 0.5)
            {
                // The bands are 0.167 wide but divided by 0.166, so the ramp can overshoot by a
                // step; the clamps keep channel values in 0..255.
                int g = 255 - (int)(((c - 0.333) / 0.166) * 255);
                if (g < 0) g = 0;

                brush.Color = Color.FromArgb(0, 255, g);
            }
            else if (c >= 0.5 && c < 0.666)
            {
                int r = (int)(((c - 0.5) / 0.166) * 255);
                if (r > 255) r = 255;
                brush.Color = Color.FromArgb(r, 255, 0);
            }
            else if (c >= 0.666 && c < 0.833)
            {
                int g = 255 - (int)(((c - 0.666) / 0.166) * 255);
                if (g < 0) g = 0;
                brush.Color = Color.FromArgb(255, g, 0);
            }
            else
            {
                int r = (int)(((c - 0.833) / 0.166) * 255);
                if (r > 255) r = 255;
                brush.Color = Color.FromArgb(255, r, r);
            }


        }

        /// <summary>
        /// Orange ramp: black, orange, yellow, green, cyan, blue, white.
        /// </summary>
        private void SetSpectrumBrush_Orange(double melScaleValue, double minValue, double maxValue, SolidBrush brush, float gainBoost)
        {

           
            double c = Math.Max(Math.Min(((melScaleValue - minValue) / (maxValue - minValue)) * gainBoost, 1), 0);


            if (c < 0.166)
            {
                int r = (int)((c / 0.166) * 255);
                if (r > 255) r = 255;

                int g = (int)((c / 0.166) * 165);
                if (g > 165) g = 165;

                brush.Color = Color.FromArgb(r, g, 0);
            }
            else if (c >= 0.166 && c < 0.333)
            {
                int g = (int)(((c - 0.166) / 0.166) * 90 + 165);
                if (g > 255) g = 255;
                brush.Color = Color.FromArgb(255, g, 0);
            }
            else if (c >= 0.333 && c < 0.5)
            {
                int r = 255 - (int)(((c - 0.333) / 0.166) * 255);
                if (r < 0) r = 0;

                brush.Color = Color.FromArgb(r, 255, 0);
            }
            else if (c >= 0.5 && c < 0.666)
            {
                int b = (int)(((c - 0.5) / 0.166) * 255);
                if (b > 255) b = 255;
                brush.Color = Color.FromArgb(0, 255, b);
            }
            else if (c >= 0.666 && c < 0.833)
            {
                int g = 255 - (int)(((c - 0.666) / 0.166) * 255);
                if (g < 0) g = 0;
                brush.Color = Color.FromArgb(0, g, 255);
            }
            else
            {
                int b = (int)(((c - 0.833) / 0.166) * 255);
                if (b > 255) b = 255;
                // b + (255 - b) is always 255, so the last band fades from blue to white.
                brush.Color = Color.FromArgb(b, b, b + (255 - b));
            }


        }
        /// <summary>
        /// Pink ramp: black, pink, red, yellow, green, cyan, white.
        /// </summary>
        private void SetSpectrumBrush_Pink(double melScaleValue, double minValue, double maxValue, SolidBrush brush, float gainBoost)
        {

         
            double c = Math.Min(((melScaleValue - minValue) / (maxValue - minValue)) * gainBoost, 1);

            if (c < 0.166)
            {
                int r = (int)((c / 0.166) * 255); // Interpolate red
                if (r > 255) r = 255;

                int g = (int)((c / 0.166) * 192); // Interpolate green
                if (g > 192) g = 192;

                int b = (int)((c / 0.166) * 203);
                if (b > 203) b = 203;

                brush.Color = Color.FromArgb(r, g, b);
            }

            else if (c >= 0.166 && c < 0.333)
            {
                int g = Math.Max(192 - (int)(((c-0.166) / 0.166) * 192), 0);
                int b = Math.Max(203 - (int)(((c-0.166) / 0.166) * 203), 0);
                brush.Color = Color.FromArgb(255, g,b);
            }

            else if (c >= 0.333 && c < 0.5)
            {


                int r = (int)(((c - 0.333) / 0.166) * 255);
                if (r > 255) r = 255;
                brush.Color = Color.FromArgb(255, r, 0);
            }
            else if (c >= 0.5 && c < 0.666)
            {
                int b = Math.Max(255 - (int)(((c - 0.5) / 0.166) * 255), 0);
                brush.Color = Color.FromArgb(b, 255, 0);
            }
            else if (c >= 0.666 && c < 0.833)
            {
                int r = (int)(((c - 0.666) / 0.166) * 255);
                if (r > 255) r = 255;
                brush.Color = Color.FromArgb(0, 255, r);
            }
            else
            {
                int b = (int)(((c - 0.833) / 0.166) * 255);
                if (b > 255) b = 255;
                brush.Color = Color.FromArgb(b, 255,255);
            }


        }
        /// <summary>
        /// Green ramp: black, green, cyan, blue, magenta, red, white.
        /// </summary>
        private void SetSpectrumBrush_Green(double melScaleValue, double minValue, double maxValue, SolidBrush brush, float gainBoost)
        {
            
            double c = Math.Max(Math.Min(((melScaleValue - minValue) / (maxValue - minValue)) * gainBoost, 1), 0);
            // Calculate the color based on the input value

            if (c < 0.166)
            {
                int g = (int)((c / 0.166) * 255);
                if (g > 255) g = 255;

                brush.Color = Color.FromArgb(0, g, 0);
            }

            else if (c >= 0.166 && c < 0.333)
            {
                int b = (int)(((c - 0.166) / 0.166) * 255);
                if (b > 255) b = 255;
                brush.Color = Color.FromArgb(0, 255, b);
            }
            else if (c >= 0.333 && c < 0.5)
            {
                int g = 255 - (int)(((c - 0.333) / 0.166) * 255);
                if (g < 0) g = 0;

                brush.Color = Color.FromArgb(0, g, 255);
            }
            else if (c >= 0.5 && c < 0.666)
            {
                int r = (int)(((c - 0.5) / 0.166) * 255);
                if (r > 255) r = 255;
                brush.Color = Color.FromArgb(r, 0, 255);
            }
            else if (c >= 0.666 && c < 0.833)
            {
                int g = 255 - (int)(((c - 0.666) / 0.166) * 255);
                if (g < 0) g = 0;
                brush.Color = Color.FromArgb(255, 0, g);
            }
            else
            {
                int r = (int)(((c - 0.833) / 0.166) * 255);
                if (r > 255) r = 255;
                brush.Color = Color.FromArgb(255, r, r);
            }

        }


    }
}
