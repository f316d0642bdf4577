// Stand-in for the SystemDesk host: the dialog manager contract and its access point.

using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Components.DialogManager.ExportedTypes;
using torneTec.SystemDesk.GuiFoundation.Helper.Dialogs;
using torneTec.SystemDesk.GuiFoundation.Helper.Dialogs.PersistentFile;
using torneTec.SystemDesk.GuiFoundation.ViewModels.Dialogs;

namespace torneTec.SystemDesk.Components.DialogManager.ExportedTypes
{
    /// <summary>
    /// DialogManager returns the IDialogManager last registered with ServiceProvider, or null if
    /// none was.
    /// </summary>
    public interface IDialogManager
    {
        bool? ShowDialog(BaseViewModel viewModel);

        SaveFileDialogResult ShowSaveFileDialog(PersistentFileDialogCategories category, SaveFileDialogConfiguration configuration);
    }
}

namespace torneTec.SystemDesk.Components.DialogManager
{
    public static class DialogManagerComponentAccess
    {
        public static IDialogManager DialogManager => ServiceProvider.TryGetService<IDialogManager>();
    }
}
