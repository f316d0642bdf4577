using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows.Input;
using DialogManagerComponentAccess = torneTec.SystemDesk.Components.DialogManager.DialogManagerComponentAccess;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes;
using torneTec.SystemDesk.Components.SystemExtract.Properties;
using torneTec.SystemDesk.GuiFoundation.Helper;
using torneTec.SystemDesk.GuiFoundation.Helper.Dialogs;
using torneTec.SystemDesk.GuiFoundation.Helper.Dialogs.PersistentFile;
using torneTec.SystemDesk.GuiFoundation.ViewModels.Dialogs;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;
using torneTec.SystemDesk.DomainModel.EntityFoundation;

namespace torneTec.SystemDesk.Components.SystemExtract.SystemExtractExport
{
    /// <summary>
    /// The <see cref="SystemExtractViewModel" /> provides data for creating a view (derived from <see cref="SystemExtractView" />).
    /// The view displays all information which is needed to configure the creation of a system extract. 
    /// </summary>
    public class SystemExtractViewModel : BaseViewModel<SystemExtractView>
    {

        #region Fields
        private readonly IAutosarSerializer autosarSerializer;
        private string filePath;
        private bool validPath;
        private string schemaVersion;
        private ICommand btnTargetFile_Click_Command;
        #endregion Fields

        /// <summary>
        /// Creates an instance of the view model for the system extract view.
        /// </summary>
        /// <param name="serializer">The AUTOSAR serializer to serialize the exported EcuExtract.</param>
        /// <param name="sys">The selected system in SystemDesk's model hierarchy.</param>
        public SystemExtractViewModel(IAutosarSerializer serializer, ISystem sys)
        {
            MainModuleNumber = 95;
            SubModuleNumber = 800;

            ContextId = 100;

            DialogWidth = 615;
            DialogMinWidth = DialogWidth;
            DialogHeight = 375;
            this.autosarSerializer = serializer;

            // Saved choices apply only when the stored system id matches this system; for any
            // other system every field falls back to its default.
            bool sameSystem = Settings.Default.SystemId == SystemExtractPart.GetSystemId(sys);
            this.FilePath = sameSystem ? Settings.Default.FilePath : null;
            // A null collection means "no saved selection", which selects every ECU below; an
            // empty saved collection selects none.
            var selectedEcus = sameSystem ? Settings.Default.SelectedEcus : null;
            this.ExportOtherSwcs = sameSystem ? Settings.Default.ExportOtherSwcs : true;
            // The SchemaVersion setter ignores null, so this assignment leaves the field unset
            // rather than clearing it.
            this.SchemaVersion = sameSystem ? Settings.Default.SchemaVersion : null;
            this.SupportedArSchemas = serializer.GetSupportedExportSchemas().Select(schema => serializer.GetSchemaName(schema)).ToList();
            // A saved name the serializer no longer supports is replaced as well, so SchemaVersion
            // always holds an entry of SupportedArSchemas.
            if (this.SchemaVersion == null || !this.SupportedArSchemas.Contains(this.SchemaVersion))
            {
                // The first supported export schema is the default; this assumes the serializer
                // returns at least one.
                this.SchemaVersion = serializer.GetSchemaName(serializer.GetSupportedExportSchemas()[0]);
            }

            var fibexItems = new List<EcuWrapper>();
            var index = 0;
            // The index counts every Fibex element, skipped ones included, so the property path in
            // a warning matches the element's position in FibexElements.
            foreach (var fibexElement in sys.FibexElements.ToArray())
            {
                var elem = fibexElement.FibexElementRef.ValueAs<IFibexElement>();
                // Only references whose target exists and is not deleted are listed; the cast to
                // IEcuInstance relies on this check for the ECU-INSTANCE kind.
                if (!WarningHelper.TargetIsMissingOrDeleted(sys, sys, sys.FibexElements.GetGuiPropertyName + "[" + index++ + "].", fibexElement.FibexElementRef, "ECU-INSTANCE"))
                {
                    var ecu = (IEcuInstance)elem;
                    // The display name joins short name and AUTOSAR path, for example "Ecu1
                    // (/Pkg/Ecu1)". It is also the key matched against the saved SelectedEcus, so
                    // renaming or moving an ECU drops its saved selection.
                    var name = ecu.ShortName.Value + "  (" + ecu.AUTOSARPathName + ")";
                    fibexItems.Add(new EcuWrapper { Ecu = ecu, Name = name, IsSelected = selectedEcus == null || selectedEcus.Contains(name) });
                }
            }
            // Sorting by AUTOSAR path keeps the list order stable across openings, whatever the
            // order in FibexElements.
            EcuList = new ObservableCollection<EcuWrapper>(fibexItems.OrderBy(elem => elem.Ecu.AUTOSARPathName));

            if (this.EcuList.Count == 0)
            {
                // With no ECUs the OK button would need ExportOtherSwcs, so it is forced on to
                // keep the dialog confirmable once the path is valid.
                this.ExportOtherSwcs = true;
            }

        }


        /// <summary>
        /// The dialog title for the system extract view.
        /// </summary>
        public override string DialogTitle => Resources.SystemExtractViewDialogTitle;

        /// <summary>
        ///  Gets or sets the target file path (or a empty string for not setted path).
        /// </summary>
        public string FilePath
        {
            // Never returns null, so callers can trim and test the path without a null check.
            get { return this.filePath ?? string.Empty; }
            set
            {
                this.filePath = value;
                // Validation must run before the change notifications, so anything re-querying
                // CanHitOkButton sees the new validPath.
                this.ValidateFilePath();
                OnPropertyChanged("FilePath");
                OnPropertyChanged("TrimmedFilePath");
                OnPropertyChanged("TargetFileToolTip");
            }
        }

        /// <summary>
        /// Gets the target file path without " characters at start and end of the raw path.
        /// </summary>
        public string TrimmedFilePath
        {
            // Quotes are stripped because a pasted path may arrive wrapped in them, e.g.
            // "\"C:\\x.arxml\"" becomes C:\x.arxml.
            get { return this.FilePath.Trim('"'); }
        }

        /// <summary>
        /// Gets the UI tool tip for the target file path. 
        /// </summary>
        public string TargetFileToolTip
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FilePath))
                {
                    return Resources.ToolTip_ChooseFilePath;
                }
                else
                {
                    return FilePath;
                }
            }
        }

        /// <summary>
        /// Gets the list of ECUs in the current system model.
        /// </summary>
        public ObservableCollection<EcuWrapper> EcuList { get; private set; }

        /// <summary>
        /// Gets the selected ECUs of <code>EcuList</code>.
        /// </summary>
        public IEnumerable<IEcuInstance> SelectedEcus => this.EcuList.Where(elem => elem.IsSelected).Select(elem => elem.Ecu);

        /// <summary>
        /// Gets the unselected ECUs of <code>EcuList</code>.
        /// </summary>
        public IEnumerable<IEcuInstance> UnselectedEcus => this.EcuList.Where(elem => !elem.IsSelected).Select(elem => elem.Ecu);

        /// <summary>
        /// Gets or Sets if on this level unmapped SWCs should be exported to the EcuExtract.
        /// </summary>
        public bool ExportOtherSwcs { get; set; }

        /// <summary>
        /// Gets which AUTOSAR schema version should be used for the target file.
        /// </summary>
        public ArSchemas ArSchemaVersion => this.autosarSerializer.ParseSchemaString(this.SchemaVersion);

        /// <summary>
        /// Gets a list of the supported AUTOSAR schemas.
        /// </summary>
        public IList<string> SupportedArSchemas { get; private set; }

        /// <summary>
        /// Gets or sets the user's selected AUTOSAR schema.
        /// </summary>
        public string SchemaVersion
        {
            get => this.schemaVersion;
            set
            {
                // Null is ignored so the current value stays; a cleared selection in the view
                // cannot leave the schema unset.
                if (value != null)
                {
                    this.schemaVersion = value;
                }
            }
        }


        /// <summary>
        /// Gets the LastUsedFilePaths from the settings.
        /// </summary>
        public System.Collections.Specialized.StringCollection LastUsedFilePaths => Settings.Default.LastUsedFilePaths;

        /// <summary>
        /// Gets the Command to select the target path.
        /// </summary>
        public ICommand BtnTargetFile_Click_Command
        {
            get { return btnTargetFile_Click_Command ?? (btnTargetFile_Click_Command = new RelayCommand(BtnTargetFile_Click)); }
        }

        private void BtnTargetFile_Click(object sender)
        {
            // Both parts come from the trimmed path, so a quoted path passes no quotes into the
            // dialog defaults.
            var initialDirectory = !string.IsNullOrWhiteSpace(this.FilePath) ? Path.GetDirectoryName(this.TrimmedFilePath) : String.Empty;
            var defaultFileName = string.IsNullOrWhiteSpace(this.FilePath) ? "" : Path.GetFileName(this.TrimmedFilePath);
            var configuration = new SaveFileDialogConfiguration
            {
                AddExtension = true,
                DefaultExt = ".arxml",
                DefaultFileName = defaultFileName,
                OverwritePrompt = false,
                InitialDirectory = initialDirectory,
                Filter = "AUTOSAR XML File|*.arxml",
                ValidateNames = true,
                CheckPathExists = true,
                CreatePrompt = false
            };

            SaveFileDialogResult dialogResult = DialogManagerComponentAccess.DialogManager.ShowSaveFileDialog(
                PersistentFileDialogCategories.ImportExport,
                configuration);

            // The result converts to bool; FileName is applied only on confirmation, and assigning
            // it revalidates the path.
            if (dialogResult)
            {
                this.FilePath = dialogResult.FileName;
            }
        }
        #region  Override Methods

        /// <summary>
        /// Checks whether the dialog can be confirmed with OK.
        /// </summary>
        protected override bool CanHitOkButton() => validPath && (EcuList.Count(wrapper => wrapper.IsSelected) > 0 || this.ExportOtherSwcs);

        #endregion Override Methods

        #region Helper Methods

        private void ValidateFilePath()
        {
            if (string.IsNullOrWhiteSpace(this.filePath))
            {
                this.validPath = false;
            }
            else
            {
                try
                {
                    // Path methods can throw on malformed input, which the catch below turns into
                    // an invalid path.
                    string directory = Path.GetDirectoryName(TrimmedFilePath);
                    string file = Path.GetFileName(TrimmedFilePath);
                    if (TrimmedFilePath == null
                       || Path.GetInvalidPathChars().Any(TrimmedFilePath.Contains)
                       || file == null
                       || Path.GetInvalidFileNameChars().Any(file.Contains))
                    {
                        this.validPath = false;
                    }
                    else
                    {
                        // check if directory exists
                        this.validPath = (string.IsNullOrEmpty(directory) || Directory.Exists(directory));
                    }
                }
                catch (Exception)
                {
                    this.validPath = false;
                }
            }
        }

        #endregion Helper Methods

        #region inner class

        /// <summary>
        /// A class to wrap Ecus with their selected status.
        /// </summary>
        public class EcuWrapper
        {
            /// <summary>
            /// Gets or sets the ecu.
            /// </summary>
            public IEcuInstance Ecu { get; set; }

            /// <summary>
            /// Gets or sets the name (for displaying it).
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets if the Ecu is selected.
            /// </summary>
            public bool IsSelected { get; set; }
        }
        #endregion inner class

    }
}
