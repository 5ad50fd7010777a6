using AIAudioPlayer;
using GalsaRix;

namespace WaveEditorExample
{
    /// <summary>
    /// Loads the audio file named on the command line into editor A and silence of the same
    /// length into editor B; "Move to ..." moves the right-click selection between them.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Bass.Init(-1, 44100, 0, 0, 0);

            float[] stereo = new AudioFile(args[0]).GetStereoData();
            Form form = new Form { Text = "Wave editor example: " + Path.GetFileName(args[0]), Width = 900, Height = 420 };
            Dictionary<string, ctrlWaveEditor> editors = new Dictionary<string, ctrlWaveEditor>();
            foreach (string name in new[] { "B", "A" })
            {
                ctrlWaveEditor editor = new ctrlWaveEditor { EditorName = name, Dock = DockStyle.Top, Height = 190 };
                editors[name] = editor;
                form.Controls.Add(editor);
            }
            editors["A"].SetWaveData(stereo);
            editors["B"].SetWaveData(new float[stereo.Length]);
            foreach (ctrlWaveEditor editor in editors.Values)
            {
                editor.SetMoveButtons(new List<string> { "A", "B" });
                editor.MoveButtonClicked += (sender, target, data) => editors[target].WriteTransferData(data);
                editor.PlaybackCursorChanged += (sender, samplePos) => sender.PlayCursor_SamplePos = samplePos;
            }

            Application.Run(form);
            Bass.Free();
        }
    }
}
