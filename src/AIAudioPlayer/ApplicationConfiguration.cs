namespace AIAudioPlayer
{
    /// <summary>
    /// What the Windows Forms templates generate for newer frameworks, written out for net48.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
