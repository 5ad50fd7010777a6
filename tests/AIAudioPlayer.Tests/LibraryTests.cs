/*
 * Tests for the pieces under the main window: the CSV loader and the input builder that feed
 * MLModel1, the wave editor moving selected windows between two editors, the dictionary
 * serializer's XML round trip and failure cases, and the time formatter. Test files are written
 * into TestEnv.Dir. The editor test puts real controls on a shown Form and drives them through
 * their protected On... methods with TestEnv.Raise, reading private fields by name.
 */
using System.Globalization;
using AIAudioPlayer.ML;
using AIAudioPlayer.Util;
using GalsaRix;

namespace AIAudioPlayer.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void DataLoader_LoadDataStopsAtMaxLineNAndParsesTheColumns()
        {
            string csv = Path.Combine(TestEnv.Dir, "windows.csv");
            // Each of the 5 rows is "vocals" and then 250 values r + c/1000, so row 2 holds 2.001
            // up to 2.250. The values are written in the current culture, so the asserts hold only
            // if the loader reads them back the same way.
            File.WriteAllLines(csv, Enumerable.Range(0, 5).Select(r =>
                "vocals," + string.Join(",", Enumerable.Range(1, 250).Select(c => (r + c / 1000f).ToString(CultureInfo.CurrentCulture)))));
            // A limit of 3 keeps rows 0 to 2 of the 5 written, so rows[2] is the row with r = 2.
            MLModel1.ModelInput[] rows = DataLoader.LoadData(csv, 3);
            Assert.Equal(3, rows.Length);
            Assert.Equal("vocals", rows[2].Col0);
            // The last argument is a precision of 4 decimal places, which absorbs float rounding
            // from the text round trip.
            Assert.Equal(2.001f, rows[2].Col1, 4);
            Assert.Equal(2.25f, rows[2].Col250, 4);
        }

        [Fact]
        public void MLModel1_PredictAnswersOneOfTheThreeLabels()
        {
            // There are 249 values: every 40th is 0.02 and the rest are 0.0003, giving a sparse
            // spiky window with no silence.
            float[] window = Enumerable.Range(0, 249).Select(i => i % 40 == 0 ? 0.02f : 0.0003f).ToArray();
            MLModel1.ModelInput input = DataLoader.CreateModelInput(window);
            // The two asserts check both ends of the mapping: the first value lands in Col2 and
            // the last one in Col250.
            Assert.Equal(window[0], input.Col2);
            Assert.Equal(window[248], input.Col250);
            // Only the label set is checked, not which label wins, so the test does not depend on
            // the model's weights.
            Assert.Contains(MLModel1.Predict(input).PredictedLabel, new[] { "guitar", "vocals", "sum" });
        }

        [Fact]
        public void WaveEditor_MoveToBCarriesTheSelectedWindowsAndClearsThemInA()
        {
            // Noise, so that every bin shown is well above zero.
            var random = new Random(1);
            string noise = Path.Combine(TestEnv.Dir, "editor.wav");
            // Three seconds of stereo at 44100 Hz gives 2*3*44100 = 264600 floats in [-0.5, 0.5).
            // The fixed seed makes the data the same on every run.
            WavWriter.WriteWav(noise, 44100, 16, 2, Enumerable.Range(0, 2 * 3 * 44100).Select(i => (float)random.NextDouble() - 0.5f).ToArray());
            // The data is read back through AudioFile, so the comparisons below use the values as
            // stored at 16 bits, not the generated ones.
            float[] stereo = new AudioFile(noise).GetStereoData();
            var editors = new Dictionary<string, ctrlWaveEditor>();
            using (var form = new Form())
            {
                foreach (string name in new[] { "A", "B" })
                {
                    var editor = new ctrlWaveEditor { EditorName = name, Dock = DockStyle.Top };
                    editors[name] = editor;
                    form.Controls.Add(editor);
                }
                ctrlWaveEditor a = editors["A"], b = editors["B"];
                a.SetWaveData(stereo);
                // B starts as silence of the same length, so any nonzero value in B must have come
                // from the move.
                b.SetWaveData(new float[stereo.Length]);
                foreach (ctrlWaveEditor editor in editors.Values)
                {
                    editor.SetMoveButtons(new List<string> { "A", "B" });
                    // This handler is the only link between the two editors: a move button's
                    // target name picks the editor that receives the data.
                    editor.MoveButtonClicked += (sender, target, data) => editors[target].WriteTransferData(data);
                }
                form.Show();
                // Once the form is shown, every FFT window of A must carry a category from 0 to 2.
                Assert.All((List<ctrlWaveEditor.FFTResultData>)TestEnv.Field(a, "fftData"), w => Assert.InRange(w.category, 0, 2));

                // The last columns have no window.
                var panel = (Control)TestEnv.Field(a, "panel1");
                // The paint goes to an offscreen bitmap of the panel's own size, so the drawing
                // code runs over every column, including the ones past the last window.
                using (var bitmap = new Bitmap(panel.Width, panel.Height))
                using (Graphics g = Graphics.FromImage(bitmap))
                    TestEnv.Raise(panel, "OnPaint", new PaintEventArgs(g, panel.ClientRectangle));

                // A right-click 10 px in selects the first second (4410 frames a pixel).
                TestEnv.Raise(panel, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 10, 5, 0));
                Assert.Equal(44100, a.selection.GetLength());
                // Single fails if SetMoveButtons made no "Move to B" button or more than one.
                var moveToB = ((Control)TestEnv.Field(a, "flowLayoutPanel1")).Controls.OfType<Button>().Single(c => c.Text == "Move to B");
                moveToB.PerformClick();

                // Windows of 4096 frames (8192 floats) up to the first one starting past the selection.
                int moved = 12 * 8192;
                // Worked number: windows start every 4096 frames, and the first one starting past
                // 44100 is window 11 at 45056. That makes windows 0 to 11 the 12 moved, 49152
                // frames or 98304 floats.
                float[] inA = a.GetSampleData(), inB = b.GetSampleData();
                Assert.Equal(stereo.Take(moved), inB.Take(moved));
                Assert.All(inA.Take(moved), v => Assert.Equal(0f, v));
                Assert.Equal(stereo.Skip(moved), inA.Skip(moved));
                Assert.All(inB.Skip(moved), v => Assert.Equal(0f, v));

                // The end just placed is the one the next right-click moves.
                TestEnv.Raise(panel, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 20, 5, 0));
                // 20 px × 4410 = 88200 frames. Only the end moves, so the start stays at 0.
                Assert.Equal(new[] { 0, 88200 }, new[] { a.selection.StartSample, a.selection.EndSample });

                // The play cursor is redrawn where it moves to.
                var redrawn = Rectangle.Empty;
                // This keeps the last invalidated rectangle, so the assert sees the area redrawn
                // by the cursor move.
                panel.Invalidated += (s, e) => redrawn = e.InvalidRect;
                // 22050 frames ÷ 4410 frames per pixel puts the cursor at x = 5, which the redrawn
                // area must contain.
                a.PlayCursor_SamplePos = 5 * 4410;
                Assert.True(redrawn.Contains(5, 0), redrawn.ToString());
            }
        }

        [Fact]
        public void DictionarySerializer_RoundTripsAndAnswersEmptyOnABadFile()
        {
            string path = Path.Combine(TestEnv.Dir, "eq.xml");
            var settings = new Dictionary<string, int> { { "trkEQ0", 3 }, { "trkEQ4", 30 } };
            // Serialize reports success as a bool instead of throwing.
            Assert.True(DictionarySerializer.Serialize(path, settings));
            Assert.Equal(settings, DictionarySerializer.Deserialize(path));

            // Truncated XML must come back as an empty dictionary, not an exception.
            File.WriteAllText(path, "<MyDictionary><Items>");
            Assert.Empty(DictionarySerializer.Deserialize(path));
            Assert.Empty(DictionarySerializer.Deserialize(Path.Combine(TestEnv.Dir, "none.xml")));
            // A folder that does not exist makes Serialize return false; it does not create the
            // folder.
            Assert.False(DictionarySerializer.Serialize(Path.Combine(TestEnv.Dir, "no", "such", "eq.xml"), settings));
        }

        [Fact]
        public void FormatTime_GivesMinutesSecondsAndTruncatedTenths()
        {
            // 125.37 s is 2 min 5.37 s, and the tenths are cut to .3 rather than rounded.
            Assert.Equal("2:05.3", frmCNNPlayer.FormatTime(125.37f));
            Assert.Equal("0:00.0", frmCNNPlayer.FormatTime(0));
            // 3725.99 s gives 62 minutes, because minutes are not folded into hours, and .99 is
            // cut to .9.
            Assert.Equal("62:05.9", frmCNNPlayer.FormatTime(3725.99f));
        }
    }
}
