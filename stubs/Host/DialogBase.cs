// Stand-in for the SystemDesk host: the base classes of dialog views and view models (no WPF).

using System.ComponentModel;
using System.Windows.Input;
using torneTec.SystemDesk.GuiFoundation.Controls.Dialogs;
using torneTec.SystemDesk.GuiFoundation.Helper;

namespace torneTec.SystemDesk.GuiFoundation.Controls.Dialogs
{
    public class BaseView
    {
        // Stands in for the WPF loader; does nothing.
        protected void InitializeComponent()
        {
        }
    }
}

namespace torneTec.SystemDesk.GuiFoundation.ViewModels.Dialogs
{
    // The non-generic part, used by the dialog manager.
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        protected BaseViewModel()
        {
            OkCommand = new RelayCommand(_ => { }, _ => CanHitOkButton());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int MainModuleNumber { get; protected set; }
        public int SubModuleNumber { get; protected set; }
        public int ContextId { get; protected set; }
        public double DialogWidth { get; protected set; }
        public double DialogMinWidth { get; protected set; }
        public double DialogHeight { get; protected set; }

        public virtual string DialogTitle => "";

        // The dialog can be confirmed only while this command can execute.
        public ICommand OkCommand { get; }

        protected virtual bool CanHitOkButton() => true;

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public abstract class BaseViewModel<TView> : BaseViewModel where TView : BaseView
    {
    }
}
