using System.Globalization;
using System.Resources;

namespace torneTec.SystemDesk.Components.SystemExtract.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("torneTec.SystemDesk.Components.SystemExtract.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create System Extract.
        /// </summary>
        public static string CreateSystemExtractTransaction
        {
            get
            {
                return ResourceManager.GetString("CreateSystemExtractTransaction", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ECUs to export:.
        /// </summary>
        public static string LabelECUsToExport
        {
            get
            {
                return ResourceManager.GetString("LabelECUsToExport", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export not mapped SWCs.
        /// </summary>
        public static string LabelNotMappedSWCs
        {
            get
            {
                return ResourceManager.GetString("LabelNotMappedSWCs", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Schema version:.
        /// </summary>
        public static string LabelSchemaVersion
        {
            get
            {
                return ResourceManager.GetString("LabelSchemaVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Target file:.
        /// </summary>
        public static string LabelTargetFile
        {
            get
            {
                return ResourceManager.GetString("LabelTargetFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The EcuInstance &apos;{0}&apos; is not referenced in FibexElements..
        /// </summary>
        public static string SwcToEcuMappingWithEcuNotInFibexElementsMsg
        {
            get
            {
                return ResourceManager.GetString("SwcToEcuMappingWithEcuNotInFibexElementsMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export System Extract.
        /// </summary>
        public static string SystemExtractViewDialogTitle
        {
            get
            {
                return ResourceManager.GetString("SystemExtractViewDialogTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Choose a file path....
        /// </summary>
        public static string ToolTip_ChooseFilePath
        {
            get
            {
                return ResourceManager.GetString("ToolTip_ChooseFilePath", resourceCulture);
            }
        }
    }
}
