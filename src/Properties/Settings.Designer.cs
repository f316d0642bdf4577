using System.Configuration;
using System.Collections.Specialized;

namespace torneTec.SystemDesk.Components.SystemExtract.Properties
{
    /// <summary>
    /// A configuration wrapper for serialized user settings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Gets the singleton settings provider.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Gets or sets the last used file paths.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public StringCollection LastUsedFilePaths
        {
            get
            {
                return ((global::System.Collections.Specialized.StringCollection)(this["LastUsedFilePaths"]));
            }
            set
            {
                this["LastUsedFilePaths"] = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not SWCs on this level should be included in system extracts.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ExportOtherSwcs
        {
            get
            {
                return ((bool)(this["ExportOtherSwcs"]));
            }
            set
            {
                this["ExportOtherSwcs"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the preferred AUTOSAR schema version used for system extract files.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SchemaVersion
        {
            get
            {
                return ((string)(this["SchemaVersion"]));
            }
            set
            {
                this["SchemaVersion"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ECUs that are included in the system extract.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public StringCollection SelectedEcus
        {
            get
            {
                return ((global::System.Collections.Specialized.StringCollection)(this["SelectedEcus"]));
            }
            set
            {
                this["SelectedEcus"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the id of the system to be extracted.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SystemId
        {
            get
            {
                return ((string)(this["SystemId"]));
            }
            set
            {
                this["SystemId"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the path for the exported system extract file.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FilePath
        {
            get
            {
                return ((string)(this["FilePath"]));
            }
            set
            {
                this["FilePath"] = value;
            }
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e)
        {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
