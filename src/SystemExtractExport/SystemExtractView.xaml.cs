using torneTec.SystemDesk.GuiFoundation.Controls.Dialogs;
using System.Windows;

namespace torneTec.SystemDesk.Components.SystemExtract.SystemExtractExport
{
    /// <summary>
    /// Interaction logic for SystemExtractView.xaml
    /// </summary>
    public partial class SystemExtractView : BaseView
    {

        #region Constructor

        /// <summary>
        /// Initializes an instance of the instance <see cref="SystemExtractView"/>.
        /// </summary>
        public SystemExtractView()
            : base()
        {
            // Loads the XAML markup, which declares the ECU list box; it must run before the view
            // is used.
            InitializeComponent();
        }

        #endregion
    }
}
