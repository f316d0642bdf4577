/*
 * Builds an AUTOSAR System Extract from an ISystem and writes it to a file, either through an
 * interactive dialog or through a headless API that takes the ECUs, path and schema as arguments.
 * Both paths reject systems that live in an ECU configuration or whose root composition is
 * circular. Both submit a preparing message as the message context, run
 * SystemExtractExporter.Transform with undo/redo tracking suspended, and then call Export with the
 * serializer. Both remove the context and clear the warning status in finally. The dialog path
 * also saves the user's choices to Settings before it transforms.
 */
using System.Collections.Generic;
using System;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR;
using torneTec.SystemDesk.DomainModel.EntityFoundation;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.GuiFoundation.ViewModels.Dialogs;
using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Core.Enumerations;
using torneTec.SystemDesk.Components.SystemExtract.Messages;
using torneTec.SystemDesk.Core.MessageHelper;
using System.Linq;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using System.Collections;
using torneTec.SystemDesk.Components.DialogManager.ExportedTypes;
using torneTec.SystemDesk.Components.DialogManager;
using torneTec.SystemDesk.Components.SystemExtract.ExportedTypes;
using torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes;
using torneTec.SystemDesk.Core.UndoRedo;
using System.IO;
using torneTec.SystemDesk.Components.SystemExtract.Properties;
using torneTec.SystemDesk.Components.SystemExtract.SystemExtractExport;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;
using System.Runtime.CompilerServices;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.System;
using torneTec.SystemDesk.Components.SystemExtract.Internal.Composition;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    /// <summary>
    /// Part of SystemExtract component.
    /// </summary>
    public class SystemExtractPart : ComponentPartBase<SystemExtractComponent>, ICreateSystemExtracts
    {
        #region Properties

        /// <summary>
        /// Resolved through the component access helper on every read; nothing is cached in this
        /// part.
        /// </summary>
        internal IAutosarSerializer AutosarSerializer => AutosarSerializerComponentAccess.AutosarSerializer;
        internal IDialogManager DialogManager => DialogManagerComponentAccess.DialogManager;

        #endregion


        #region Methods

        #region ICreateSystemExtracts Members

        /// <summary>
        /// Creates and exports a System Extract.
        /// </summary>
        /// <param name="callingSystem">The System from which the extract shall be created</param>
        public void CreateSystemExtract(object callingSystem)
        {
            // Any argument that is not an ISystem, not only null, raises ArgumentNullException
            // here.
            if (callingSystem is not ISystem sys)
                throw new System.ArgumentNullException(nameof(callingSystem));

            // This outer transaction spans the whole dialog flow, including cancel and failure
            // exits, and is disposed when the method returns.
            using var transaction = UserTransactionManager.CreateTransaction(nameof(CreateSystemExtract) + "(SystemExtract)", Resources.CreateSystemExtractTransaction, UserTransactionType.ModelChangingTransaction);
            CreateSystemExtractWithDialog(sys);
        }

        #endregion

        #region Create SystemExtract with dialog

        /// <summary>
        /// Runs these steps in order: validation, a dialog loop until a usable path is accepted,
        /// saving settings, Transform inside a silent transaction, then Export outside it. Early
        /// returns and exceptions still pass through finally.
        /// </summary>
        private void CreateSystemExtractWithDialog(ISystem sys)
        {
            // Submit may return null, hence the null-conditional; the context groups later
            // messages under this one until finally removes it.
            SystemExtractMessages.PreparingSystemExtractMessage(sys).Submit()?.SetAsContext();
            try
            {
                if (sys.RootAutosar is IEcuConfiguration)
                {
                    SystemExtractMessages.SystemInEcuConfigErrorMessage().Submit()?.Display();
                    return;
                }

                // The root composition may be absent; only an existing one is checked for cycles.
                var rootSoftwareCompositionTref = sys.GetRootSoftwareCompositionTref();
                if (rootSoftwareCompositionTref is not null && rootSoftwareCompositionTref.CheckIsCirculary())
                {
                    SystemExtractMessages.CircularRootCompositionErrorMessage().Submit()?.Display();
                    return;
                }

                SystemExtractViewModel viewModel = new SystemExtractViewModel(AutosarSerializer, sys);

                bool isFilePathValid = false;
                string filePath = String.Empty;
                // The dialog reopens with the same view model until a path is accepted or the user
                // cancels, so earlier entries stay filled in.
                while (!isFilePathValid)
                {
                    // ShowDialog returns a nullable bool, so both false and null count as a
                    // cancel.
                    if (this.DialogManager.ShowDialog(viewModel) != true)
                    {
                        SystemExtractMessages.SystemExtractCanceledByUserMessage().Submit();
                        ServiceProvider.TryGetService<IMessageForwarder>().RemoveContext();
                        WarningHelper.ClearWarningStatus(sys);
                        return;
                    }

                    filePath = viewModel.TrimmedFilePath;
                    var fileExtensions = new string[] {
                            ".arxml",
                            ".xml",
                        };
                    // The suffix check ignores case. For example, "out.ARXML" stays as it is,
                    // "out" becomes "out.arxml" and "out.txt" becomes "out.txt.arxml".
                    if (!fileExtensions.Any(x => filePath.EndsWith(x, true, System.Globalization.CultureInfo.InvariantCulture)))
                    {
                        filePath += fileExtensions[0];
                    }

                    // No is the default button; any answer other than Yes restarts the loop so
                    // another path can be chosen.
                    if (File.Exists(filePath) && SystemExtractMessages.AskFileOverwriteMessage(filePath).Submit().SetDefaultButton(DialogResultCode.No).Display().DialogResult != DialogResultCode.Yes)
                    {
                        continue;
                    }

                    isFilePathValid = true;
                }

                // Settings are written and saved once a path is accepted, so they persist even if
                // Transform or Export later fails.
                UpdateLastUsedFilePaths(filePath);
                UpdateLastSelectedEcus(viewModel.EcuList);
                Settings.Default.SystemId = GetSystemId(sys);
                Settings.Default.SchemaVersion = viewModel.SchemaVersion;
                Settings.Default.ExportOtherSwcs = viewModel.ExportOtherSwcs;
                SettingsManager.TrySave(Settings.Default);

                // The selections are copied into lists once, so the message and Transform see the
                // same snapshot.
                var selectedEcus = viewModel.SelectedEcus.ToList();
                var unselectedEcus = viewModel.UnselectedEcus.ToList();

                // An empty selection passes null instead of an empty name sequence to the message.
                var message = SystemExtractMessages.CreatingSystemExtractMessage(selectedEcus.Count == 0 ? null : selectedEcus.Select(ecu => ecu.ShortName.Value!), viewModel.ExportOtherSwcs);
                message.Submit();
                var exporter = new SystemExtractExporter();
                // The model changes made by Transform leave no undo entries; the inner transaction
                // is silent and uses the message text as its label.
                using (UndoRedoManager.IgnoreUndoRedoTracking())
                {
                    using (var transaction = UserTransactionManager.CreateTransaction(nameof(CreateSystemExtractWithDialog) + "(SystemExtract)", message.GetMessageText(), UserTransactionType.ModelChangingTransaction, silent: true))
                    {
                        exporter.Transform(sys, selectedEcus, unselectedEcus, viewModel.ExportOtherSwcs);
                        SystemExtractMessages.SystemExtractFinishedMessage().Submit();
                    }
                }
                // Export runs only after the inner transaction has been disposed.
                exporter.Export(AutosarSerializer, filePath, viewModel.ArSchemaVersion);
            }
            catch (WarningHelper.CanceledException)
            {
                // A cancel raised through WarningHelper is reported as a user cancel, and no
                // failure dialog is shown.
                SystemExtractMessages.SystemExtractCanceledByUserMessage().Submit();
            }
            catch (Exception exc)
            {
                // The stack trace goes out as its own message before the failure message is
                // displayed.
                SystemExtractMessages.StackTraceMessage(exc.StackTrace).Submit();
                SystemExtractMessages.SystemExtractFailedMessage(exc.Message).Submit().Display();
            }
            finally
            {
                ServiceProvider.TryGetService<IMessageForwarder>().RemoveContext();
                WarningHelper.ClearWarningStatus(sys);
            }
        }

        #endregion

        #region Create SystemExtract without dialog

        /// <summary>
        /// Creates and exports a SystemExtract without showing a UI <br />
        /// Only use this API if you are sure to filter within the SystemExtract algorithm. <br />
        /// Use the other API only to export files manually. e.g. to do regression tests.
        /// </summary>
        /// <param name="system">The <see cref="ISystem" /> from which the SystemExtract shall be created</param>
        /// <param name="includedECUs">
        /// The list of <see cref="IEcuInstance"/> that should be linked in the SystemExtract <br />
        /// Use <c>null</c> or an empty list (default behaviour) if all/none of the existing CUs shall be linked in the SystemExtract
        /// </param>
        /// <param name="includeNotMappedSWCs">
        /// <c>true</c> if all SoftwareComponents shall be extracted. <br />
        /// Normally SoftwareComponents that are mapped to ECUs and given as a CommunicationConnector's element argument should be filtered out. So use <c>false</c>.
        /// </param>
        /// <param name="filePath">The output file path, where the SystemExtract shall be created. File extension name should be ".arxml" or ".xml"</param>
        /// <param name="schemaVersion">The <see cref="ArSchemas" /> definition</param>
        public void CreateSystemExtract(ISystem system, IList<IEcuInstance> includedECUs, bool includeNotMappedSWCs, string filePath, ArSchemas schemaVersion)
        {
            // Headless variant: bad arguments throw before any message context is set, and
            // failures are rethrown to the caller.
            if (system is null)
                throw new System.ArgumentNullException(nameof(system));

            // A null ECU list is treated as empty, so every valid ECU found below becomes
            // unselected.
            if (includedECUs is null)
            {
                includedECUs = new List<IEcuInstance>(0);
            }

            if (filePath is null)
                throw new System.ArgumentNullException(nameof(filePath));
            // The schema must be one of the serializer's supported export schemas.
            if (!this.AutosarSerializer.GetSupportedExportSchemas().Contains(schemaVersion))
                throw new ArgumentException("The given schema version is not supported!");

            // Validation errors reuse the dialog path's message texts as exception messages.
            if (system?.RootAutosar is IEcuConfiguration)
                throw new ArgumentException(SystemExtractMessages.SystemInEcuConfigErrorMessage().GetMessageText());

            var systemRootComposition = system.GetRootSoftwareCompositionTref();
            if (systemRootComposition is not null && systemRootComposition.CheckIsCirculary())
                throw new ArgumentException(SystemExtractMessages.CircularRootCompositionErrorMessage().GetMessageText());

            SystemExtractMessages.PreparingSystemExtractMessage(system).Submit()?.SetAsContext();
            try
            {
                // Even here an existing file triggers the overwrite dialog. Any answer other than
                // Yes throws FileAlreadyExistsException, which is handled below.
                if (File.Exists(filePath) && SystemExtractMessages.AskFileOverwriteMessage(filePath)
                                                      .Submit().SetDefaultButton(DialogResultCode.No).Display()
                                                      .DialogResult != DialogResultCode.Yes)
                {
                    throw new FileAlreadyExistsException(filePath);
                }

                // Each fibex element whose reference WarningHelper does not flag as missing or
                // deleted is read as an IEcuInstance. If it is not in includedECUs, it counts as
                // unselected. For example, elements A, B and C with includedECUs [B] give [A, C].
                var unselectedEcus = new List<IEcuInstance>();
                foreach (var fibexElement in system.FibexElements)
                {
                    if (!WarningHelper.TargetIsMissingOrDeleted(system, system, $"{system.FibexElements.GetGuiPropertyName}.", fibexElement.FibexElementRef, "ECU-INSTANCE"))
                    {
                        var ecu = fibexElement.FibexElementRef.ValueAs<IFibexElement>() as IEcuInstance;
                        if (!includedECUs.Contains(ecu))
                        {
                            unselectedEcus.Add(ecu);
                        }
                    }
                }

                // As in the dialog path, an empty ECU list is reported as null.
                SystemExtractMessages.CreatingSystemExtractMessage(includedECUs.Count == 0 ? null : includedECUs.Select(ecu => ecu.ShortName.Value!), includeNotMappedSWCs).Submit();
                var exporter = new SystemExtractExporter();
                // Unlike the dialog path, no inner transaction is opened around Transform.
                using (UndoRedoManager.IgnoreUndoRedoTracking())
                {
                    exporter.Transform(system, includedECUs, unselectedEcus, includeNotMappedSWCs);
                }

                SystemExtractMessages.SystemExtractFinishedMessage().Submit();
                exporter.Export(AutosarSerializer, filePath, schemaVersion);
            }
            catch (FileAlreadyExistsException)
            {
                // A declined overwrite is reported as a user cancel and then rethrown unchanged.
                SystemExtractMessages.SystemExtractCanceledByUserMessage().Submit();
                throw;
            }
            catch (WarningHelper.CanceledException)
            {
                // A WarningHelper cancel is turned into a plain Exception carrying the cancel
                // text. Because it is thrown inside a catch block, the general handler below does
                // not catch it again.
                throw new Exception(SystemExtractMessages.SystemExtractCanceledByUserMessage().Submit().MessageText);
            }
            catch (Exception exc)
            {
                // The failure is logged and displayed, then the original exception is rethrown.
                SystemExtractMessages.StackTraceMessage(exc.StackTrace).Submit();
                SystemExtractMessages.SystemExtractFailedMessage(exc.Message).Submit().Display();
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the context and warning state never
                // outlive the call.
                ServiceProvider.TryGetService<IMessageForwarder>().RemoveContext();
                WarningHelper.ClearWarningStatus(system);
            }
        }

        /// <summary>
        /// Private marker type that separates a declined overwrite from other failures in the catch
        /// chain.
        /// </summary>
        private sealed class FileAlreadyExistsException : Exception
        {
            public FileAlreadyExistsException(string filePath)
                : base($"The file '{filePath}' already exists!")
            { }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Keys the saved settings to one system. For example, project "P" and path "/Pkg/Sys" give
        /// "P:/Pkg/Sys".
        /// </summary>
        internal static string GetSystemId(ISystem sys)
        {
            return sys.GetProject().Name.Value + ":" + sys.AUTOSARPathName;
        }

        /// <summary>
        /// Keeps a most-recently-used list with at most 10 entries, creating it on first use. A
        /// repeated path moves to the front; for example, [a, b] plus b gives [b, a]. Empty or
        /// whitespace paths leave the settings untouched.
        /// </summary>
        private static void UpdateLastUsedFilePaths(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            Settings.Default.FilePath = filePath;
            var paths = Settings.Default.LastUsedFilePaths ?? (Settings.Default.LastUsedFilePaths = new System.Collections.Specialized.StringCollection());
            if (paths.Contains(filePath))
                paths.Remove(filePath);
            paths.Insert(0, filePath);
            while (paths.Count > 10)
                paths.RemoveAt(paths.Count - 1);
        }

        /// <summary>
        /// Replaces the stored selection with the names of the wrappers marked selected; unselected
        /// ECUs are not remembered.
        /// </summary>
        private static void UpdateLastSelectedEcus(IEnumerable<SystemExtractViewModel.EcuWrapper> ecuList)
        {
            var list = Settings.Default.SelectedEcus ?? (Settings.Default.SelectedEcus = new System.Collections.Specialized.StringCollection());
            list.Clear();
            list.AddRange(ecuList.Where(elemWrapper => elemWrapper.IsSelected).Select(elemWrapper => elemWrapper.Name).ToArray());
        }
        #endregion

        #endregion
    }
}
