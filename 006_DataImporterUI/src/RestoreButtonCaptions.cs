namespace DataImporterUI
{
    /// <summary>
    /// Captions of the restore/maximize button of the borderless windows, as glyphs of the Marlett
    /// font the title bar buttons use. The button shows the action it performs next.
    /// </summary>
    public static class RestoreButtonCaptions
    {
        public const string Maximize = "1";
        public const string Restore = "2";
    }
}
