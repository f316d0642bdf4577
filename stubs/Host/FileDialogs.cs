// Stand-in for the SystemDesk host: the save-file dialog settings and result.

namespace torneTec.SystemDesk.GuiFoundation.Helper.Dialogs
{
    /// <summary>
    /// Plain holders; a result counts as true only when it is non-null and Result is set.
    /// </summary>
    public class SaveFileDialogConfiguration
    {
        public bool AddExtension { get; set; }
        public string DefaultExt { get; set; }
        public string DefaultFileName { get; set; }
        public bool OverwritePrompt { get; set; }
        public string InitialDirectory { get; set; }
        public string Filter { get; set; }
        public bool ValidateNames { get; set; }
        public bool CheckPathExists { get; set; }
        public bool CreatePrompt { get; set; }
    }

    public class SaveFileDialogResult
    {
        public bool Result { get; set; }
        public string FileName { get; set; }

        public static implicit operator bool(SaveFileDialogResult r) => r != null && r.Result;
    }
}

namespace torneTec.SystemDesk.GuiFoundation.Helper.Dialogs.PersistentFile
{
    public enum PersistentFileDialogCategories { ImportExport }
}
