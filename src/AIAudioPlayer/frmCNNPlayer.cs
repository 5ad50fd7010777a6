/*
 * Runs the player window. On load it builds and warms up the model, creates one mix row per stem,
 * and restores the EQ and playlist from the user's application data folder, or falls back to a
 * single demo song. Each playlist entry is a PlaylistItem whose ID is tracked in _curListItemID.
 * Play, double-click, Next and the player's Finished event all end up in LoadAudioFile, which
 * replaces the one ModelPlayer and reapplies the mix from trackStatus and the EQ sliders. A timer
 * polls the player to refresh the time, filename and position bar, and closing the window stops
 * playback and saves settings.
 */
using AIAudioPlayer.ML;
using AIAudioPlayer.modelCNNPlayer.Playlist;
using AIAudioPlayer.Util;
using Microsoft.ML;
using Microsoft.ML.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace AIAudioPlayer
{
    public partial class frmCNNPlayer : Form
    {
        /// <summary>
        /// Created in the Load handler for listPlaylist and kept in a field so the handler object
        /// stays referenced for the form's lifetime.
        /// </summary>
        private DraggableListBoxHandler listbox1DragDropHandler;

        /// <summary>
        /// Joined to the ApplicationData folder by SaveSettings and LoadSettings; EQ.xml and
        /// playlist.txt are kept in that directory.
        /// </summary>
        public readonly string settingsPath = "Northwind Labs/AI Audio Player"; // Relative to %AppData%
        public readonly string AppName = "AI Audio Player";
        public readonly string Version = "0.1";
        /// <summary>
        /// The Load handler replaces {AppExe} with the application base directory, and only uses
        /// this path when no saved settings could be loaded.
        /// </summary>
        public readonly string _demosong = "{AppExe}/Demo Music/Ron Gelinas Chill Beats - It's Just Another Day.mp3";

        /// <summary>
        /// Created and warmed up once in the Load handler; LoadAudioFile and _CreateMixControls
        /// throw while it is still null.
        /// </summary>
        CNNTensorFlowModel _model = null;

        /// <summary>
        /// The single active player. LoadAudioFile disposes the previous one before creating a new
        /// one; it is null when nothing is loaded or the last load failed.
        /// </summary>
        ModelPlayer modelplayer = null;

        /// <summary>
        /// One entry per mix stem, sized in _CreateMixControls. Index i matches the Tag of the
        /// controls in mix row i and channel i passed to SetChannelLevel.
        /// </summary>
        TrackStatus[] trackStatus = new TrackStatus[0];
        struct TrackStatus
        {
            public float volume;
            public bool solo;
            public bool mute;
        }

        /// <summary>
        /// Path of the last file that failed to load. LoadAudioFile returns false at once for that
        /// same path, so a failing file is not reopened back to back; a successful load resets it.
        /// </summary>
        string _lastErrorFile = "";
        /// <summary>
        /// Lets _clearPlayerStatusDisplay reset the labels once per stop instead of on every timer
        /// tick; the tick sets it back to false while something is playing.
        /// </summary>
        bool _statusCleared = false;

        /// <summary>
        /// ID of the playlist entry last chosen to play. _playNextSongOnList searches for this ID
        /// rather than an index, so the position survives reordering and sorting.
        /// </summary>
        long _curListItemID = 0L;

        /// <summary>
        /// Position-bar value to seek to when the mouse is released. The timer writes it while the
        /// bar is not captured, and ValueChanged writes it while the user drags.
        /// </summary>
        int _scrollTimePos_lastEventValue = 0;
        /// <summary>
        /// Read by _playNextSongOnList when the last entry ends; true wraps around to the first
        /// entry.
        /// </summary>
        public bool Options_RepeatList = true;

        public frmCNNPlayer()
        {
            InitializeComponent();
        }

        private void frmCNNPlayer_Load(object sender, EventArgs e)
        {
            // Warm up the model with an empty input
            if (_model == null)
            {
                _model = new CNNTensorFlowModel();
                _model.Init();
                // The input length is width × height × input channels, matching the model's tensor
                // layout; the result of Fit is discarded.
                float[] modelinput = new float[_model.tensorBHWC_width * _model.tensorBHWC_height * _model.tensorBHWC_channelsInput];
                _model.Fit(modelinput);

                // Needs _model to be set, and stays inside the null check so the mix rows are
                // built only once even if Load runs again.
                _CreateMixControls();
            }

            // The timer ticks even before anything plays; with no player, each tick just clears
            // the status display once.
            tmrPlaybackUpdate.Enabled = true;

            listbox1DragDropHandler = new DraggableListBoxHandler(listPlaylist);

            _CreateFilesDragDropHandler();

            this.Text = AppName + " " + Version;

            // The "Repeat list" box shows and sets the option that the next-song logic reads.
            chkRepeat.Checked = Options_RepeatList;
            chkRepeat.CheckedChanged += (s, ev) => Options_RepeatList = chkRepeat.Checked;

            // Load playlist and settings
            if (!LoadSettings())
            {
                // Or set default stuff
                string exePath = AppDomain.CurrentDomain.BaseDirectory;
                // GetFullPath turns the joined path into an absolute path with the platform's
                // separators.
                string demoPath = _toNativeSeparators(_demosong.Replace("{AppExe}", exePath));
                _SetPlaylistItems(new List<string> { demoPath});
            }
        }

        /// <summary>
        /// Lets files be dropped from the shell onto the playlist. Each dropped path is appended as
        /// a new PlaylistItem, with no check on extension or existence.
        /// </summary>
        private void _CreateFilesDragDropHandler()
        {
            ListBox _listBox = listPlaylist;

            _listBox.AllowDrop = true;

            _listBox.DragEnter += (s, e) =>
            {
                // Only file-drop data gets the Copy effect. Anything else is refused, so DragDrop
                // never runs for it.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    e.Effect = DragDropEffects.Copy;
                else
                    e.Effect = DragDropEffects.None;
            };

            _listBox.DragDrop += (s, e) =>
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        _listBox.Items.Add(new PlaylistItem(file));
                    }
                }
            };
        }

        private void _CreateMixControls()
        {

            if (_model == null)
            {
                throw new Exception("Model not loaded");
            }

            // For example, 8 output channels over 2 input channels gives 4 stems.
            // utilCreateControls builds one row per name, and its Tags 0 to 3 index this array.
            trackStatus = new TrackStatus[_model.tensor_OutputChannels / _model.tensor_InputChannels];

            for (int i = 0; i < trackStatus.Length; i++)
            {
                // Sets full volume before the sliders exist; the btnReset_Click call below then
                // overwrites each entry with 0.85.
                trackStatus[i].volume = 1.0f;
            }

            utilCreateControls(panelMix, new string[] { "Vox", "Drums", "Bass", "Other" });

            // Called with null arguments only to set every mix slider to 85% and copy those values
            // into trackStatus through TrackBar_Scroll.
            btnReset_Click(null, null);
        }

        /// <summary>
        /// Returns false without touching the current player when the same file failed last time.
        /// Otherwise it stops, unsubscribes and disposes the old player, then creates, starts and
        /// configures a new one for filename.
        /// </summary>
        public bool LoadAudioFile(string filename)
        {
            if (_lastErrorFile == filename)
            {
                return false;
            }

            if (_model == null)
            {
                throw new Exception("Model not loaded");
            }

            if (modelplayer != null)
            {
                // Unsubscribing first means any Finished raised by the old player from here on no
                // longer reaches Modelplayer_Finished and cannot move the playlist.
                modelplayer.Finished -= Modelplayer_Finished;
                modelplayer.Stop();
                modelplayer.Dispose();
                modelplayer = null;
            }

            modelplayer = new ModelPlayer(filename, _model);
            if (modelplayer.Init() == ModelPlayer.InitResult.Success)
            {
                // Maps the 0–100 volume slider to 0.0–1.0; for example, 90 becomes 0.9.
                modelplayer.Volume = trkVolume.Value / 100.0f;
                modelplayer.Play();
                modelplayer.Finished += Modelplayer_Finished;
                _lastErrorFile = "";

                // A new player starts with its own levels, so the current mix and EQ sliders are
                // reapplied right after it starts.
                _updatePlayerMixLevels();
                UpdatePlayerEQ();

                return true;
            }
            else
            {
                // Leaves no player, so the transport buttons act as if nothing is loaded, and
                // remembers the path so the next call with it returns false immediately.
                modelplayer = null;
                _lastErrorFile = filename;

                return false;
            }
        }

        /// <summary>
        /// Runs the Play button logic, which moves on to the next playlist entry when the player
        /// reports IsFinished.
        /// </summary>
        private void Modelplayer_Finished(object sender, EventArgs e)
        {
            modelplayer.Stop();
            btnPlay_Click(sender, e);
        }

        private void frmCNNPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The null-conditional call is needed because no file may be loaded when the window
            // closes.
            modelplayer?.Stop();
            SaveSettings();
        }

        /// <summary>
        /// Builds one row per name inside parent: a fixed-width label, a 0–100 volume slider, and
        /// Solo and Mute boxes. All three controls carry the row index as Tag, which the handlers
        /// use to index trackStatus. The rows are nested in FlowLayoutPanels, which is why
        /// _setMixTrackBarsTO has to recurse to find the sliders.
        /// </summary>
        public void utilCreateControls(Panel parent, string[] strings)
        {
            // Create a FlowLayoutPanel to contain the controls
            FlowLayoutPanel mainLayout = new FlowLayoutPanel();
            mainLayout.Top = 1;
            mainLayout.Left = 1;
            // Leaves a one-pixel margin on each side so the border drawn by panelEQ_Paint stays
            // visible.
            mainLayout.Width = parent.Width - 2;
            mainLayout.Height = parent.Height - 2;
            mainLayout.FlowDirection = FlowDirection.TopDown;
            // Turning wrapping off keeps the rows stacked in a single column inside the panel.
            mainLayout.WrapContents = false;
            parent.Controls.Add(mainLayout);

            int trackStatusIndex = 0;
            foreach (string s in strings)
            {
                // Create a panel for each set of controls
                FlowLayoutPanel rowLayout = new FlowLayoutPanel();
                rowLayout.FlowDirection = FlowDirection.LeftToRight;
                rowLayout.AutoSize = true;
                rowLayout.WrapContents = false;

                // Create Label
                Label label = new Label();
                label.Text = s;
                label.Width = 100; // Set a fixed width for alignment

                // Create TrackBar
                TrackBar trackBar = new TrackBar();
                trackBar.Minimum = 0;
                trackBar.Maximum = 100;
                trackBar.Value = 100;
                trackBar.TickFrequency = 10;
                trackBar.LargeChange = 15;
                trackBar.SmallChange = 2;
                // The Tag holds a boxed int, which the handlers unbox with (int).
                trackBar.Tag = trackStatusIndex;
                trackBar.Scroll += TrackBar_Scroll; // Example event handler

                // Create Checkbox 1
                CheckBox checkBox1 = new CheckBox();
                checkBox1.Text = "Solo";
                checkBox1.AutoSize = true;
                checkBox1.Tag = trackStatusIndex;
                checkBox1.CheckedChanged += SoloCheckBox_CheckedChanged; // Example event handler

                // Create Checkbox 2
                CheckBox checkBox2 = new CheckBox();
                checkBox2.Text = "Mute";
                checkBox2.AutoSize = true;
                checkBox2.Tag = trackStatusIndex;
                checkBox2.CheckedChanged += MuteCheckBox_CheckedChanged; // Example event handler

                // Add controls to the row layout
                rowLayout.Controls.Add(label);
                rowLayout.Controls.Add(trackBar);
                rowLayout.Controls.Add(checkBox1);
                rowLayout.Controls.Add(checkBox2);

                // Add row layout to main layout
                mainLayout.Controls.Add(rowLayout);
                trackStatusIndex++;
            }
        }

        /// <summary>
        /// Runs both on user scroll and from _setMixTrackBarsTO with null EventArgs. For example, a
        /// value of 85 gives a volume of 0.85.
        /// </summary>
        private void TrackBar_Scroll(object sender, EventArgs e)
        {
            TrackBar trackBar = sender as TrackBar;

            int index = (int)trackBar.Tag;
            trackStatus[index].volume = trackBar.Value / 100.0f;
            _updatePlayerMixLevels();
        }

        private void SoloCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            int index = (int)checkBox.Tag;
            trackStatus[index].solo = checkBox.Checked;
            _updatePlayerMixLevels();
        }

        private void MuteCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            int index = (int)checkBox.Tag;
            trackStatus[index].mute = checkBox.Checked;
            _updatePlayerMixLevels();
        }

        /// <summary>
        /// Works in two passes. The first sends each channel its volume, or 0 when muted, and notes
        /// whether any Solo box is checked; the second, only in that case, sends 0 to every channel
        /// that is not soloed. Mute wins over Solo. Example: Vox soloed at 0.85 and Drums soloed
        /// but muted gives Vox 0.85 and everything else 0. With no player, only trackStatus is
        /// updated, and LoadAudioFile applies it later.
        /// </summary>
        private void _updatePlayerMixLevels()
        {
            int l = trackStatus.Length;
            bool soloWorking = false;
            for (int i = 0; i < l; i++)
            {
                float level = trackStatus[i].volume;
                if (trackStatus[i].mute)
                    level = 0;

                modelplayer?.SetChannelLevel(i, level);

                soloWorking |= trackStatus[i].solo;
            }
            if (soloWorking)
            {
                for (int i = 0; i < l; i++)
                {
                    if (!trackStatus[i].solo)
                    {
                        modelplayer?.SetChannelLevel(i, 0);
                    }
                }
            }
        }

        private void trkVolume_Scroll(object sender, EventArgs e)
        {
            if (modelplayer != null)
            {
                modelplayer.Volume = trkVolume.Value / 100.0f;
            }
        }


        /// <summary>
        /// Tenths are truncated, not rounded. Example: 125.37 gives 2 minutes, a remainder of 5.37
        /// and 3 tenths, so the result is "2:05.3".
        /// </summary>
        public static string FormatTime(float seconds)
        {
            int totalMinutes = (int)(seconds / 60);
            seconds = seconds % 60;

            int maxTenths = (int)((seconds - (int)seconds) * 10);

            // Format as m:ss.t
            return $"{totalMinutes}:{((int)seconds).ToString("D2")}.{maxTenths.ToString("D1")}";
        }

        private void tmrPlaybackUpdate_Tick(object sender, EventArgs e)
        {
            if (modelplayer != null && modelplayer.IsPlaying) // Even if paused, lets show the curtime
            {
                string newFilename = "File: " + Path.GetFileName(modelplayer.SrcAudioPath);
                if (lblFilename.Text != newFilename) lblFilename.Text = newFilename;

                // Curtime and trackbar
                lblTimePos.Text = FormatTime(modelplayer.CurTimePos);
                // Maps the sample position onto the 0–10000 bar; for example, 441000 of 1764000
                // samples gives 2500. Math.Min then clamps the result at Maximum.
                int newScrollValue = (int)(((float)modelplayer.CurSamplePos / (float)modelplayer.FileLenghSamples) * scrollTimePos.Maximum);
                newScrollValue = Math.Min(newScrollValue, scrollTimePos.Maximum);
                // While the user holds the bar, the timer leaves it alone; otherwise the thumb
                // would jump away from the mouse and overwrite the pending seek target.
                if (!scrollTimePos.Capture)
                {
                    scrollTimePos.Value = newScrollValue;
                    _scrollTimePos_lastEventValue = newScrollValue;
                }

                // Re-arms the one-time clear for the next time playback stops.
                _statusCleared = false;
            }
            else
            {
                _clearPlayerStatusDisplay();
            }
        }

        /// <summary>
        /// Resets the labels and bar once, then returns early on later ticks until playback sets
        /// _statusCleared back to false.
        /// </summary>
        private void _clearPlayerStatusDisplay()
        {
            if (_statusCleared) return;

            _statusCleared = true;

            lblTimePos.Text = "00:00";
            lblFilename.Text = "-";
            scrollTimePos.Value = 0;
            _scrollTimePos_lastEventValue = 0;
        }

        private void btnBack5_Click(object sender, EventArgs e)
        {
            modelplayer?.SeekRelative(-5.0f);
        }

        private void btnForward5_Click(object sender, EventArgs e)
        {
            modelplayer?.SeekRelative(5.0f);
        }

        private void btnRewind_Click(object sender, EventArgs e)
        {
            // Goes back to the start of the current file without changing the playlist entry.
            modelplayer?.Seek(0);
        }

        private void btnPlay_Click(object sender, EventArgs e)
        {
            // If the player says that it's finished...
            if (modelplayer == null || modelplayer.IsFinished)
            {
                // Play the next song on the playlist (or select the first one)
                _playNextSongOnList();
                // When _playNextSongOnList finds no entry, modelplayer still refers to the earlier
                // player, and this call and Play below act on it.
                modelplayer?.Seek(0);

            }
            // Now, call play if player is not null, that implies IsPlaying=false, so IsFinished should be true
            // and at that point we want it to be played again.
            modelplayer?.Play();
        }

        /// <summary>
        /// Finds the entry whose ID equals _curListItemID and picks the one after it, wrapping to
        /// the first only when Options_RepeatList is set. When that ID is not in the list, because
        /// it was never set or the entry was deleted, the first entry is chosen instead. Example:
        /// with 3 entries, the current one at index 2 and repeat off, there is no next entry and
        /// the method returns false. It returns true only when the load succeeds.
        /// </summary>
        private bool _playNextSongOnList()
        {
            PlaylistItem currentItem = null;
            PlaylistItem nextItem = null;
            int currentIndex = -1;
            // Try to find the item with the current playing path:
            for (int i = 0; i < listPlaylist.Items.Count; i++)
            {
                object o = listPlaylist.Items[i];
                if (o is PlaylistItem item)
                {
                    if (item.ID == _curListItemID)
                    {
                        currentIndex = i;
                        currentItem = item;
                        break;
                    }
                }
            }

            if (currentItem != null)
            {
                // We have found a song that's currently playing on the playlist:

                // if this is the last one...
                if (currentIndex == listPlaylist.Items.Count - 1)
                {
                    // When reapeating the list, get the first item
                    if (Options_RepeatList)
                    {
                        nextItem = (PlaylistItem)listPlaylist.Items[0];
                    }
                }
                else // Not the last item? Then get the next one
                {
                    nextItem = (PlaylistItem)listPlaylist.Items[currentIndex + 1];
                }
            }
            else if (listPlaylist.Items.Count > 0) // If no item is currently playing, then get the first item
            {
                nextItem = (PlaylistItem)listPlaylist.Items[0];
            }

            // Make sure there's a next item, and try to play it
            if (nextItem != null)
            {
                // The current ID moves on even when the load fails, so the next call tries the
                // item after it.
                _curListItemID = nextItem.ID;
                // Playback successful = select the next item
                if (LoadAudioFile(nextItem.filePath))
                {
                    // Selection only changes when the load succeeds.
                    listPlaylist.SelectedItem = nextItem;
                    return true;
                }
            }

            return false;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            modelplayer?.Stop();
        }

        /// <summary>
        /// Capture changes both when the bar is grabbed and when it is released; only the release
        /// seeks.
        /// </summary>
        private void scrollTimePos_MouseCaptureChanged(object sender, EventArgs e)
        {
            if (modelplayer != null)
            {
                if (!scrollTimePos.Capture)
                {
                    // The seek happens only when the mouse is released, using the last dragged
                    // value, or where the bar was last put when the thumb was clicked without a
                    // drag. For example, 2500/10000 of 1764000 samples seeks to 441000.
                    int samplePos = (int)(((float)_scrollTimePos_lastEventValue / (float)scrollTimePos.Maximum) * modelplayer.FileLenghSamples);
                    modelplayer.Seek(samplePos);
                }
            }
        }

        private void scrollTimePos_ValueChanged(object sender, EventArgs e)
        {

            // Changes made while the mouse is not captured come from the timer, which stores its
            // value itself.
            if (scrollTimePos.Capture)
            {
                // ValueChanged is drastically called thousands of times until mouse returns
                _scrollTimePos_lastEventValue = scrollTimePos.Value;
            }
        }

        /// <summary>
        /// Plays the selected entry. _curListItemID is updated only on success, so after a failed
        /// load the next advance still counts from the earlier entry.
        /// </summary>
        private void listPlaylist_DoubleClick(object sender, EventArgs e)
        {
            if (listPlaylist.SelectedItems.Count > 0)
            {
                PlaylistItem item = (PlaylistItem)listPlaylist.SelectedItem;
                if (LoadAudioFile(item.filePath))
                {
                    _curListItemID = item.ID;
                }
            }
        }

        /// <summary>
        /// Removes one selected entry per pass and rescans from the top, because RemoveAt shifts
        /// the later indices; the loop ends when a full pass finds nothing selected. Deleting the
        /// playing entry does not stop it, and the next advance then starts from the first entry.
        /// </summary>
        private void listPlaylist_KeyDown(object sender, KeyEventArgs e)
        {
            // This needs to be done by hand for old Winforms controls
            if (e.KeyCode == Keys.Delete)
            {
                bool found;
                do
                {
                    found = false;
                    for (int i = 0; i < listPlaylist.Items.Count; i++)
                    {
                        if (listPlaylist.SelectedIndices.Contains(i))
                        {
                            listPlaylist.Items.RemoveAt(i);
                            found = true;
                            break;
                        }
                    }
                } while (found); // Do it several timesin case the "Select" property was not quite updated
            }
        }

        /// <summary>
        /// 0.85 puts each 0–100 mix slider at 85, and the handler updates trackStatus to match.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            _setMixTrackBarsTO(panelMix, 0.85f, true);
        }

        /// <summary>
        /// Recurses into any child container because the mix sliders sit inside nested
        /// FlowLayoutPanels. With callHandler false only the sliders move, and trackStatus and the
        /// player keep their old levels.
        /// </summary>
        private void _setMixTrackBarsTO(Control parentCtrl, float newValue, bool callHandler)
        {
            foreach (Control _ctrl in parentCtrl.Controls)
            {
                if (_ctrl is TrackBar)
                {
                    TrackBar tbarCtrl = (TrackBar)_ctrl;
                    tbarCtrl.Value = (int)(tbarCtrl.Maximum * newValue);
                    if (callHandler) TrackBar_Scroll(tbarCtrl, null);
                }
                else if (_ctrl.HasChildren)
                {
                    _setMixTrackBarsTO(_ctrl, newValue, callHandler);
                }
            }
        }

        /// <summary>
        /// Band indices 0 to 4 follow trkEQ0 to trkEQ4 from left to right. Does nothing when no
        /// player or EQ exists; LoadAudioFile calls it again after each load.
        /// </summary>
        private void UpdatePlayerEQ()
        {
            if (modelplayer != null && modelplayer.EQ != null)
            {
                modelplayer.EQ.SetBandGain(0, _convertEQTrackbarValue(trkEQ0));
                modelplayer.EQ.SetBandGain(1, _convertEQTrackbarValue(trkEQ1));
                modelplayer.EQ.SetBandGain(2, _convertEQTrackbarValue(trkEQ2));
                modelplayer.EQ.SetBandGain(3, _convertEQTrackbarValue(trkEQ3));
                modelplayer.EQ.SetBandGain(4, _convertEQTrackbarValue(trkEQ4));
            }
        }

        /// <summary>
        /// Maps a 0–Maximum slider linearly to −12…+12: value/Maximum − 0.5 gives −0.5…0.5, then
        /// ×24. Example on the 0–30 sliders: 15 gives 0, 20 gives 4, and 30 gives 12.
        /// </summary>
        private float _convertEQTrackbarValue(TrackBar wCtrl)
        {
            float value = (float)wCtrl.Value;
            float maxValue = 12;
            value = value / wCtrl.Maximum - 0.5f;
            return value * 2 * maxValue;
        }

        private void trkEQ_Scroll(object sender, EventArgs e)
        {
            UpdatePlayerEQ();
        }


        private void btnResetEQ_Click(object sender, EventArgs e)
        {
            // Half of 30 is 15, which _convertEQTrackbarValue turns into a gain of 0.
            trkEQ0.Value = trkEQ0.Maximum / 2;
            trkEQ1.Value = trkEQ1.Maximum / 2;
            trkEQ2.Value = trkEQ2.Maximum / 2;
            trkEQ3.Value = trkEQ3.Maximum / 2;
            trkEQ4.Value = trkEQ4.Maximum / 2;
            UpdatePlayerEQ();
        }

        /// <summary>
        /// Returns the file paths in display order, so saving keeps any manual or sorted order.
        /// </summary>
        private List<string> _GetPlayListFiles()
        {
            List<string> playlistContent = new List<string>();

            foreach (PlaylistItem item in listPlaylist.Items)
            {
                playlistContent.Add(item.filePath);
            }

            return playlistContent;
        }

        /// <summary>
        /// Clears the current list first, so the given files replace the playlist instead of being
        /// added to it.
        /// </summary>
        private void _SetPlaylistItems(List<string> files)
        {
            listPlaylist.Items.Clear();
            foreach (string filePath in files)
            {
                listPlaylist.Items.Add(new PlaylistItem(filePath));
            }
        }

        /// <summary>
        /// Keyed by control Name (trkEQ0 to trkEQ4), looking only at direct children of panelEQ, so
        /// the band labels are skipped.
        /// </summary>
        private Dictionary<string, int> _GetEQSettings()
        {
            Dictionary<string, int> eqSettings = new Dictionary<string, int>();

            foreach (Control ctrl in panelEQ.Controls)
            {
                if (ctrl is TrackBar)
                {
                    TrackBar tbar = (TrackBar)ctrl;
                    eqSettings.Add(tbar.Name, tbar.Value);
                }
            }

            return eqSettings;
        }

        /// <summary>
        /// Keys that are missing leave their slider unchanged, and values the Value setter rejects
        /// are ignored, so that slider keeps its old value. The player is not updated here; the
        /// next LoadAudioFile applies these values.
        /// </summary>
        private void _SetEQSettings(Dictionary<string, int> settings)
        {
            foreach (Control ctrl in panelEQ.Controls)
            {
                if (ctrl is TrackBar)
                {
                    TrackBar tbar = (TrackBar)ctrl;
                    if (settings.ContainsKey(tbar.Name))
                    {
                        try
                        {
                            tbar.Value = settings[tbar.Name];
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }


        private void btnNext_Click(object sender, EventArgs e)
        {
            // With no player loaded, Next does nothing; Play is what starts from an empty state.
            modelplayer?.RaiseFinished();
        }

        private string _toNativeSeparators(string path)
        {
            // Only normalises through GetFullPath, so a relative path is resolved against the
            // current directory.
            string newS = Path.GetFullPath(path);

            return newS;
        }

        /// <summary>
        /// Creates the settings directory if needed, then overwrites EQ.xml and playlist.txt.
        /// Errors from CreateDirectory reach the caller, which on close is the FormClosing handler.
        /// </summary>
        public bool SaveSettings()
        {
            string appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            // Check that dir exists, if not, create it
            string path = _toNativeSeparators(Path.Combine(appData, settingsPath));

            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                throw;
            }

            if (Directory.Exists(path))
            {
                // Path exists, save settings
                string eqPath = _toNativeSeparators( Path.Combine(path, "EQ.xml"));

                Dictionary<string, int> eqSettings = _GetEQSettings();
                DictionarySerializer.Serialize(eqPath, eqSettings);

                string playlistPath = _toNativeSeparators( Path.Combine(path, "playlist.txt"));

                List<string> playlistContent = _GetPlayListFiles();
                File.WriteAllLines(playlistPath, playlistContent);

                return true;
            }
            else return false; // Not possible to save settings
        }

        /// <summary>
        /// Returns false when the directory or playlist.txt cannot be read, which makes the Load
        /// handler use the demo song. An empty playlist.txt returns true and leaves the playlist
        /// empty.
        /// </summary>
        public bool LoadSettings()
        {
            string appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            string path = _toNativeSeparators( Path.Combine(appData, settingsPath));

            if (Directory.Exists(path))
            {
                // Path exists, load settings
                string eqPath = _toNativeSeparators( Path.Combine(path, "EQ.xml"));

                Dictionary<string, int> eqSettings = DictionarySerializer.Deserialize(eqPath);
                _SetEQSettings(eqSettings);

                string playlistPath = _toNativeSeparators(Path.Combine(path, "playlist.txt"));
                string[] lines = Array.Empty<string>();
                try
                {
                    lines = File.ReadAllLines(playlistPath);
                }
                catch
                (Exception)
                {
                    // The EQ values applied just above stay in place even though false sends the
                    // Load handler to the demo playlist.
                    return false;
                }

                _SetPlaylistItems(lines.ToList());

                return true;
            }
            else return false; // Not possible to load settings
        }

        private void btnPlaylistClear_Click(object sender, EventArgs e)
        {
            listPlaylist.Items.Clear();
        }

        /// <summary>
        /// listBox.Tag stores the direction of the last sort, and each click flips it. From null,
        /// sortReverse becomes true, so the first click gives the reversed order of PlaylistItem's
        /// default comparison and the second gives the plain order.
        /// </summary>
        private void btnPlaylistSort_Click(object sender, EventArgs e)
        {
            ListBox listBox = listPlaylist;

            if (listBox.Tag == null) listBox.Tag = (bool)false;

            bool sortReverse = !(bool)listBox.Tag;

            // READ
            List<PlaylistItem> items = new List<PlaylistItem>();
            foreach (var item in listBox.Items)
            {
                items.Add((PlaylistItem)item);
            }

            // MODIFY
            items.Sort();
            if (sortReverse) items.Reverse();

            // WRITE BACK
            listBox.Tag = sortReverse;
            listBox.Items.Clear();
            foreach (var item in items)
            {
                listBox.Items.Add(item);
            }
        }

        /// <summary>
        /// Shared by panelMix and panelEQ. Draws a 2-pixel border 20 levels darker per channel,
        /// clamped at 0; for example, a background of (227,227,227) gives a border of
        /// (207,207,207).
        /// </summary>
        private void panelEQ_Paint(object sender, PaintEventArgs e)
        {
            Panel p = sender as Panel;
            if (p != null)
            {
                Color bg = p.BackColor;
                Color borderColor = Color.FromArgb(Math.Max(bg.R - 20, 0), Math.Max(bg.G - 20, 0), Math.Max(bg.B - 20, 0));
                using (Pen pen = new Pen(borderColor, 2))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, p.Width - 1, p.Height - 1);
                }
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            frmAbout frm = new frmAbout(AppName, Version);
            // The dialog is modal, and the form is disposed once it closes because a form shown
            // with ShowDialog is not disposed on close.
            frm.ShowDialog();
            frm.Dispose();
        }

        private void btnAddFiles_Click(object sender, EventArgs e)
        {
            DialogResult r = openFileDialog1.ShowDialog(this);
            if (r == DialogResult.OK)
            {
                // Appends every selected file to the end of the playlist and keeps the existing
                // entries.
                foreach (string filename in openFileDialog1.FileNames)
                {
                    listPlaylist.Items.Add(new PlaylistItem(filename));
                }
            }
        }
    }
}
