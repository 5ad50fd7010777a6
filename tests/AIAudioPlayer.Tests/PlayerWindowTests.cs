/*
 * End-to-end tests of the main window. Each test opens a fresh PlayerWindow, clicks its buttons,
 * moves its sliders, ticks its boxes and edits its playlist, then checks ModelPlayer state through
 * properties and private fields. Three generated WAVs in TestEnv.Dir are the material: two 1.5 s
 * stereo tones and a 12 s tone. Waits for playback go through TestEnv.WaitFor, which pumps
 * messages so that the window's timers and handlers keep running. The tests share environment
 * variables and one Bass setup, and TestEnv turns off test parallelization so they run one at a
 * time.
 */
using AIAudioPlayer.ML;
using AIAudioPlayer.modelCNNPlayer.Playlist;

namespace AIAudioPlayer.Tests
{
    public class PlayerWindowTests
    {
        /// <summary>
        /// Stereo at half level: 440 Hz on the left and 660 Hz on the right, 1.5 s long, so it ends
        /// quickly by itself.
        /// </summary>
        static readonly string SongA = TestEnv.Tone("a.wav", 1.5, 44100, 0.5f, 440, 660);
        static readonly string SongB = TestEnv.Tone("b.wav", 1.5, 44100, 0.5f, 330, 550);
        /// <summary>
        /// Twelve seconds of 440 Hz on both channels, long enough that seeks and 5 s skips have
        /// room.
        /// </summary>
        static readonly string LongSong = TestEnv.Tone("long.wav", 12, 44100, 0.5f, 440, 440);

        /// <summary>
        /// The Mix panel's rows, each a label, a slider, Solo and Mute.
        /// </summary>
        static Control[] MixRows(PlayerWindow w)
        {
            // The rows sit in the first child of panelMix. Their order gives the row index used
            // below: 0 Vox, 1 Drums, 2 Bass, 3 Other.
            return w.Get<Panel>("panelMix").Controls[0].Controls.Cast<Control>().ToArray();
        }

        static TrackBar[] MixSliders(PlayerWindow w)
        {
            return MixRows(w).Select(row => row.Controls.OfType<TrackBar>().Single()).ToArray();
        }

        static CheckBox MixBox(PlayerWindow w, int row, string text)
        {
            return MixRows(w)[row].Controls.OfType<CheckBox>().Single(c => c.Text == text);
        }

        [Fact]
        public void Start_OpensTheWindowWithWarmedModelMixRowsAt85AndTheDemoSong()
        {
            using (var w = new PlayerWindow())
            {
                Assert.Equal("AI Audio Player 0.1", w.Form.Text);
                // The model must already be fitted when the window opens, before anything is
                // played.
                Assert.True(((CNNTensorFlowModel)TestEnv.Field(w.Form, "_model")).FitCalled);
                Assert.Equal(new[] { "Vox", "Drums", "Bass", "Other" }, MixRows(w).Select(r => r.Controls.OfType<Label>().Single().Text));
                Assert.All(MixSliders(w), t => Assert.Equal(85, t.Value));
                // Single requires exactly one item at start, the demo song, and the next lines
                // check that its file exists on disk.
                var demo = (PlaylistItem)w.Playlist.Items.Cast<object>().Single();
                Assert.True(File.Exists(demo.filePath), demo.filePath);
                Assert.EndsWith("It's Just Another Day.mp3", demo.filePath);
            }
        }

        [Fact]
        public void Settings_EqAndPlaylistAreWrittenOnCloseAndReadBackAtTheNextStart()
        {
            // The same folder is used for both windows, so the second start reads what the first
            // close wrote.
            string folder = TestEnv.UseSettingsFolder();
            using (var w = new PlayerWindow(folder))
            {
                // The values are set without raising Scroll, so the saved values come from the
                // slider positions at close, not from scroll events.
                w.Get<TrackBar>("trkEQ2").Value = 25;
                w.Get<TrackBar>("trkEQ4").Value = 3;
                // The playlist is saved in list order, not sorted: B before A.
                w.SetPlaylist(SongB, SongA);
            }
            // Settings are saved under an application subfolder of the chosen settings folder, not
            // at its top level.
            string saved = Path.Combine(folder, "Northwind Labs", "AI Audio Player");
            Assert.Equal(new[] { SongB, SongA }, File.ReadAllLines(Path.Combine(saved, "playlist.txt")));
            Assert.True(File.Exists(Path.Combine(saved, "EQ.xml")));
            using (var w = new PlayerWindow(folder))
            {
                Assert.Equal(25, w.Get<TrackBar>("trkEQ2").Value);
                Assert.Equal(3, w.Get<TrackBar>("trkEQ4").Value);
                // trkEQ0 was never touched and reads 15, the same value Reset EQ puts back.
                Assert.Equal(15, w.Get<TrackBar>("trkEQ0").Value);
                Assert.Equal(new[] { SongB, SongA }, w.Playlist.Items.Cast<PlaylistItem>().Select(i => i.filePath));
            }
        }

        [Fact]
        public void Play_AdvancesTheTimeAndStopThenPlayResumes()
        {
            using (var w = new PlayerWindow())
            {
                // The player is made lazily, so w.Player stays null until Play loads the file.
                w.SetPlaylist(LongSong);
                w.Click("btnPlay");
                // The time must have passed 0.5 s, which proves playback is really advancing and
                // not just started.
                Assert.True(TestEnv.WaitFor(() => w.Player != null && w.Player.CurTimePos > 0.5f));
                // The label must show a nonzero time under ten seconds in m:ss.t form, so the
                // display follows the player.
                Assert.True(TestEnv.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(w.Get<Label>("lblTimePos").Text, @"^0:0\d\.\d$") && w.Get<Label>("lblTimePos").Text != "0:00.0"));
                Assert.Equal("File: long.wav", w.Get<Label>("lblFilename").Text);
                Assert.True(w.Get<HScrollBar>("scrollTimePos").Value > 0);

                w.Click("btnStop");
                Assert.False(w.Player.IsPlaying);
                // The play thread must have ended by the time the Stop click returns.
                Assert.False(((System.Threading.Thread)TestEnv.Field(w.Player, "thread_play")).IsAlive);
                int stoppedAt = w.Player.CurSamplePos;
                w.Click("btnPlay");
                Assert.True(TestEnv.WaitFor(() => w.Player.CurSamplePos > stoppedAt));
                // The player counts interleaved samples, so 44100*2*3 is three seconds of stereo.
                // Resuming must continue from the stop point and not restart from zero.
                Assert.InRange(w.Player.CurSamplePos, stoppedAt, stoppedAt + 44100 * 2 * 3);
            }
        }

        [Fact]
        public void Transport_RewindSkipsAndPositionBarSeek()
        {
            using (var w = new PlayerWindow())
            {
                // LoadAudioFile starts playback, and the next Stop holds the position still while
                // the buttons are checked.
                Assert.True(w.Form.LoadAudioFile(LongSong));
                w.Click("btnStop");
                w.Click("btnRewind");
                Assert.Equal(0, w.Player.CurSamplePos);
                w.Click("btnForward5");
                // 5 s of stereo is 5 × 44100 × 2 = 441000 samples.
                Assert.Equal(5 * 44100 * 2, w.Player.CurSamplePos);
                w.Click("btnForward5");
                w.Click("btnBack5");
                Assert.Equal(5 * 44100 * 2, w.Player.CurSamplePos);
                w.Click("btnBack5");
                // Going back from 5 s by 10 s stops at 0; it does not go negative.
                w.Click("btnBack5");
                Assert.Equal(0, w.Player.CurSamplePos);
                w.Click("btnForward5");
                w.Click("btnRewind");
                Assert.Equal(0, w.Player.CurSamplePos);

                // Released after a drag to a quarter of the bar: the seek lands on an even sample there.
                var bar = w.Get<HScrollBar>("scrollTimePos");
                // This sets the field as if a drag had ended at a quarter of the bar. The capture
                // change then acts as the mouse release that seeks.
                TestEnv.SetField(w.Form, "_scrollTimePos_lastEventValue", bar.Maximum / 4);
                TestEnv.Raise(bar, "OnMouseCaptureChanged", EventArgs.Empty);
                Assert.Equal(0, w.Player.CurSamplePos % 2);
                // A quarter of 12 s is 3 s. The seek may land up to 2 samples short so that it
                // stays on a whole stereo frame.
                Assert.InRange(w.Player.CurSamplePos, w.Player.FileLenghSamples / 4 - 2, w.Player.FileLenghSamples / 4);

                // Playing on from 8 s, the thumb clicked without a drag does not go back to the quarter.
                w.Click("btnForward5");
                w.Click("btnPlay");
                Assert.True(TestEnv.WaitFor(() => bar.Value > bar.Maximum / 2));
                // Releasing without a new drag leaves the last event value at the quarter, and
                // that value must not be used again to seek back.
                TestEnv.Raise(bar, "OnMouseCaptureChanged", EventArgs.Empty);
                Assert.False(TestEnv.WaitFor(() => w.Player.CurSamplePos < w.Player.FileLenghSamples / 2, 500));
                w.Click("btnStop");

                w.Player.Seek(12345);
                // An odd sample position is rounded down to the even one, so the position stays on
                // a frame boundary.
                Assert.Equal(12344, w.Player.CurSamplePos);
            }
        }

        [Fact]
        public void Next_ButtonAndSongEndGoToTheNextItem()
        {
            using (var w = new PlayerWindow())
            {
                w.SetPlaylist(LongSong, SongA, SongB);
                w.Click("btnPlay");
                // Play with nothing selected starts the first item and selects it.
                Assert.Equal(LongSong, w.CurrentFile);
                w.Click("btnNext");
                // The wait is needed because switching to the next file is not finished when the
                // click returns.
                Assert.True(TestEnv.WaitFor(() => w.CurrentFile == SongA));
                Assert.Equal(SongA, w.Player.SrcAudioPath);
                // SongA ends by itself after 1.5 s.
                Assert.True(TestEnv.WaitFor(() => w.CurrentFile == SongB));
                Assert.Equal(SongB, w.Player.SrcAudioPath);
                // Playback goes on into the next item without another Play.
                Assert.True(w.Player.IsPlaying);
            }

            // With no one handling Finished, a song played to its end leaves the player stopped,
            // and it plays again; disposed while playing, its thread ends.
            using (var player = new ModelPlayer(SongA, new CNNTensorFlowModel()))
            {
                // Init has to succeed before Play; the player is used here with no window at all.
                Assert.Equal(ModelPlayer.InitResult.Success, player.Init());
                player.Play();
                // The 1.5 s tone runs out, and the player stops itself because no Finished handler
                // moves it on.
                Assert.True(TestEnv.WaitFor(() => !player.IsPlaying));
                Assert.True(player.IsFinished);
                // After the end, the position is put back to zero before Play, so the song plays
                // from the start again.
                player.Seek(0);
                player.Play();
                Assert.True(player.IsPlaying);
                player.Dispose();
                Assert.False(player.IsPlaying);
                // Dispose stops playback and ends the play thread before it returns.
                Assert.False(((System.Threading.Thread)TestEnv.Field(player, "thread_play")).IsAlive);
            }
        }

        [Fact]
        public void RepeatList_LastItemWrapsToTheFirstOnlyWhileChecked()
        {
            using (var w = new PlayerWindow())
            {
                var repeat = w.Get<CheckBox>("chkRepeat");
                // Repeat is on by default.
                Assert.True(repeat.Checked);
                w.SetPlaylist(LongSong, SongA);
                w.Playlist.SelectedIndex = 1;
                // A double-click plays the selected item, here the last one, SongA.
                TestEnv.Raise(w.Playlist, "OnDoubleClick", EventArgs.Empty);
                // Next from the last item wraps to item 0 because repeat is on.
                w.Click("btnNext");
                Assert.True(TestEnv.WaitFor(() => w.CurrentFile == LongSong));

                w.Playlist.SelectedIndex = 1;
                TestEnv.Raise(w.Playlist, "OnDoubleClick", EventArgs.Empty);
                repeat.Checked = false;
                // Unticking the box changes the form's option at once.
                Assert.False(w.Form.Options_RepeatList);
                w.Click("btnNext");
                // With repeat off, Next on the last item does not move on: the player stays on
                // SongA and so does the selection.
                Assert.True(TestEnv.WaitFor(() => !w.Player.IsFinished, 5000));
                Assert.Equal(SongA, w.Player.SrcAudioPath);
                Assert.Equal(SongA, w.CurrentFile);
            }
        }

        [Fact]
        public void Volume_MasterSliderScalesWhatThePlayerSendsOut()
        {
            string output = Path.Combine(TestEnv.Dir, "device.raw");
            // The test reads the file named by BASS_STUB_OUT as the raw 32-bit float samples sent
            // out.
            Environment.SetEnvironmentVariable("BASS_STUB_OUT", output);
            try
            {
                using (var w = new PlayerWindow())
                {
                    // One second of stereo 32-bit floats is 44100 × 2 × 4 = 352800 bytes.
                    const int second = 44100 * 2 * 4;
                    Func<long> written = () => File.Exists(output) ? new FileInfo(output).Length : 0;
                    w.Slide(w.Get<TrackBar>("trkVolume"), 100);
                    Assert.True(w.Form.LoadAudioFile(LongSong));
                    // At least two seconds are written at full volume before the slider moves.
                    Assert.True(TestEnv.WaitFor(() => written() > 2 * second));
                    long mark = written();
                    w.Slide(w.Get<TrackBar>("trkVolume"), 25);
                    Assert.True(TestEnv.WaitFor(() => written() > mark + 2 * second));

                    byte[] bytes = File.ReadAllBytes(output);
                    float[] sent = new float[bytes.Length / 4];
                    Buffer.BlockCopy(bytes, 0, sent, 0, sent.Length * 4);
                    // Indices are in floats, so second/8 is 44100 floats, half a second. Full
                    // volume is measured from 0.5 s in to 0.5 s before the mark, which skips the
                    // edges of the change.
                    float full = TestEnv.Rms(sent, second / 8, (int)(mark / 4) - second / 4);
                    // The quarter level is measured over half a second, starting half a second
                    // after the mark.
                    float quarter = TestEnv.Rms(sent, (int)(mark / 4) + second / 8, second / 4);
                    Assert.InRange(full, 0.3f, 1f);
                    // A 25 % slider must give a 0.25 amplitude ratio, checked to 2 decimal places,
                    // so volume scales linearly.
                    Assert.Equal(0.25f, quarter / full, 2);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("BASS_STUB_OUT", null);
            }
        }

        [Fact]
        public void Mix_MuteSoloAndResetSetThePartLevels()
        {
            using (var w = new PlayerWindow())
            {
                Assert.True(w.Form.LoadAudioFile(LongSong));
                w.Click("btnStop");
                // This is the player's own array, so later reads see the changes made by the mix
                // controls.
                float[] levels = w.Player._channelLevel;
                // A slider at 85 gives a level of 0.85, the slider value divided by 100.
                Assert.Equal(new[] { 0.85f, 0.85f, 0.85f, 0.85f }, levels.Take(4));

                // Row 2 is Bass, and 40 gives a level of 0.4.
                w.Slide(MixSliders(w)[2], 40);
                MixBox(w, 0, "Mute").Checked = true;
                Assert.Equal(new[] { 0f, 0.85f, 0.4f, 0.85f }, levels.Take(4));

                MixBox(w, 0, "Mute").Checked = false;
                MixBox(w, 1, "Solo").Checked = true;
                // Solo on Drums zeroes all other rows, including Bass's 0.4; Vox is still 0 from
                // before.
                Assert.Equal(new[] { 0f, 0.85f, 0f, 0f }, levels.Take(4));

                MixBox(w, 1, "Mute").Checked = true;
                // Mute wins over Solo on the same row, so every level is 0.
                Assert.Equal(new[] { 0f, 0f, 0f, 0f }, levels.Take(4));

                MixBox(w, 1, "Mute").Checked = false;
                MixBox(w, 1, "Solo").Checked = false;
                // The boxes are cleared first, and then Reset puts every level and slider back to
                // 0.85 and 85.
                w.Click("btnReset");
                Assert.Equal(new[] { 0.85f, 0.85f, 0.85f, 0.85f }, levels.Take(4));
                Assert.All(MixSliders(w), t => Assert.Equal(85, t.Value));
            }
        }

        [Fact]
        public void Eq_SlidersMapToGainsOnTheEffectAndResetFlattens()
        {
            using (var w = new PlayerWindow())
            {
                Assert.True(w.Form.LoadAudioFile(LongSong));
                w.Click("btnStop");
                w.Slide(w.Get<TrackBar>("trkEQ0"), 0);
                w.Slide(w.Get<TrackBar>("trkEQ2"), 20);
                w.Slide(w.Get<TrackBar>("trkEQ4"), 30);
                var bands = w.Player.EQ.Bands;
                // Worked numbers: gain = (slider − 15) × 0.8 dB, so 0 → −12, 15 → 0, 20 → 4 and 30
                // → 12. Untouched sliders stay at 15 and give 0 dB.
                Assert.Equal(new[] { -12f, 0f, 4f, 0f, 12f }, bands.Select(b => (float)Math.Round(b.fGain, 4)));
                // Each band has a fixed centre; only the gains follow the sliders.
                Assert.Equal(new[] { 80f, 500f, 1000f, 3200f, 7000f }, bands.Select(b => b.fCenter));

                w.Click("btnResetEQ");
                Assert.All(bands, b => Assert.Equal(0f, b.fGain));
                // The sliders go back to their middle, 15, which matches the 0 dB gains.
                Assert.Equal(15, w.Get<TrackBar>("trkEQ4").Value);
            }
        }

        [Fact]
        public void Playlist_SortFlipsDeleteRemovesTheSelectedDropAddsAndClearEmpties()
        {
            using (var w = new PlayerWindow())
            {
                w.SetPlaylist("/m/b.mp3", "/m/a.mp3", "/m/c.mp3");
                // The items show as file names, so this joins the file names in list order.
                Func<string> order = () => string.Join(",", w.Playlist.Items.Cast<object>());
                w.Tool("btnPlaylistSort").PerformClick();
                // Sort changes direction on each click; from this unsorted start the first click
                // sorts in descending order.
                Assert.Equal("c.mp3,b.mp3,a.mp3", order());
                w.Tool("btnPlaylistSort").PerformClick();
                Assert.Equal("a.mp3,b.mp3,c.mp3", order());

                w.Playlist.SelectedIndex = 1;
                // The Delete key removes the selected item, b.mp3 at index 1.
                TestEnv.Raise(w.Playlist, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                Assert.Equal("a.mp3,c.mp3", order());

                // Files dropped from outside onto an item are added at the end, the rest in order.
                var files = new DataObject(DataFormats.FileDrop, new[] { "/m/d.mp3", "/m/e.wav" });
                Rectangle row = w.Playlist.GetItemRectangle(1);
                Point onto = w.Playlist.PointToScreen(new Point(row.X + 5, row.Y + row.Height / 2));
                // The drop point is given in screen coordinates over row 1, yet the files go to
                // the end of the list in the order they were dragged.
                TestEnv.Raise(w.Playlist, "OnDragDrop", new DragEventArgs(files, 0, onto.X, onto.Y, DragDropEffects.Copy, DragDropEffects.Copy));
                Assert.Equal("a.mp3,c.mp3,d.mp3,e.wav", order());

                w.Tool("btnPlaylistClear").PerformClick();
                Assert.Empty(w.Playlist.Items);
            }
        }

        [Fact]
        public void LoadAudioFile_AFileThatFailsIsRefusedAgainAtOnceUntilAnotherLoads()
        {
            using (var w = new PlayerWindow())
            {
                string bad = Path.Combine(TestEnv.Dir, "bad.wav");
                File.WriteAllText(bad, "not audio");
                Assert.True(w.Form.LoadAudioFile(SongA));
                // A failed load returns false and leaves no player.
                Assert.False(w.Form.LoadAudioFile(bad));
                Assert.Null(w.Player);

                // Now readable, but refused without being opened, and no player is made.
                File.Copy(SongB, bad, true);
                // The same path stays refused after a failure even once the file is readable,
                // until some other file loads.
                Assert.False(w.Form.LoadAudioFile(bad));
                Assert.Null(w.Player);

                Assert.True(w.Form.LoadAudioFile(SongA));
                // Loading SongA successfully clears the refusal, so the file that was bad now
                // loads and plays.
                Assert.True(w.Form.LoadAudioFile(bad));
                Assert.True(w.Player.IsPlaying);

                // A next item that fails is passed over by the next Play.
                string broken = Path.Combine(TestEnv.Dir, "broken.wav");
                File.WriteAllText(broken, "not audio");
                w.SetPlaylist(SongA, broken, SongB);
                w.Playlist.SelectedIndex = 0;
                TestEnv.Raise(w.Playlist, "OnDoubleClick", EventArgs.Empty);
                w.Click("btnNext");
                // Next onto the broken item fails and leaves no player.
                Assert.Null(w.Player);
                w.Click("btnPlay");
                // Play passes over the broken item and starts SongB.
                Assert.Equal(SongB, w.CurrentFile);
                Assert.True(w.Player.IsPlaying);
            }
        }

        [Fact]
        public void About_ShowsNameAndVersion()
        {
            using (var w = new PlayerWindow())
            {
                string[] shown = null;
                // The link click only returns once the About form closes. This timer ticks inside
                // that wait, reads the form's texts and closes it.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    frmAbout about = Application.OpenForms.OfType<frmAbout>().FirstOrDefault();
                    if (about != null && about.Visible)
                    {
                        timer.Stop();
                        shown = about.Controls.Cast<Control>().Select(c => c.Text).ToArray();
                        about.Close();
                    }
                };
                timer.Start();
                TestEnv.Raise(w.Get<LinkLabel>("linkLabel1"), "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null));
                Assert.Contains("AI Audio Player", shown);
                Assert.Contains("Version 0.1", shown);
            }
        }
    }
}
