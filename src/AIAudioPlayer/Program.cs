using GalsaRix;

namespace AIAudioPlayer
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();


            // Device -1 picks the default output at 44100 Hz; BASS must be initialised before the
            // player form plays anything.
            int r = GalsaRix.Bass.Init(-1, 44100, 0, 0, 0);
            
            if (r != 1)
            {
                MessageBox.Show("Error loading bass");
            }
            else
            {
                Application.Run(new frmCNNPlayer());

                // Reached only after the main form closes, so the device stays open for the whole
                // session.
                Bass.Free();
            }

        }
    }
}
