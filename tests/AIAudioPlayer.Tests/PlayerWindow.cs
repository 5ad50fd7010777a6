/*
 * Opens the real frmCNNPlayer for the window tests and gives them handles on it. The constructor
 * points settings at a test folder, shows the form, installs a WinForms synchronization context
 * and pumps messages once. The helpers find controls by name, read the private player field, fill
 * the playlist and imitate slider moves. Dispose closes and disposes the form.
 */
using System.Threading;
using AIAudioPlayer.ML;
using AIAudioPlayer.modelCNNPlayer.Playlist;

namespace AIAudioPlayer.Tests
{
    /// <summary>
    /// The real main window, shown under Xvfb and driven through its controls.
    /// </summary>
    sealed class PlayerWindow : IDisposable
    {
        public readonly frmCNNPlayer Form;

        public PlayerWindow(string settingsFolder = null)
        {
            // The folder is set before the form is built, so whatever the form reads or writes at
            // start and close goes to the test folder.
            TestEnv.UseSettingsFolder(settingsFolder);
            Form = new frmCNNPlayer();
            Form.Show();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Application.DoEvents();
        }

        public T Get<T>(string name) where T : Control
        {
            // Find searches child controls as well. The [0] throws if no control has that name.
            return (T)Form.Controls.Find(name, true)[0];
        }

        public ToolStripItem Tool(string name)
        {
            return Get<ToolStrip>("toolStrip1").Items[name];
        }

        public ListBox Playlist => Get<ListBox>("listPlaylist");

        public ModelPlayer Player => (ModelPlayer)TestEnv.Field(Form, "modelplayer");

        public void SetPlaylist(params string[] files)
        {
            Playlist.Items.Clear();
            foreach (string file in files)
                Playlist.Items.Add(new PlaylistItem(file));
        }

        /// <summary>
        /// This is null when nothing is selected or the selected item is not a PlaylistItem.
        /// </summary>
        public string CurrentFile => (Playlist.SelectedItem as PlaylistItem)?.filePath;

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
        }

        /// <summary>
        /// Moves a slider as a user does: the value changes, then Scroll is raised.
        /// </summary>
        public void Slide(TrackBar trackBar, int value)
        {
            trackBar.Value = value;
            TestEnv.Raise(trackBar, "OnScroll", EventArgs.Empty);
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }
    }
}
