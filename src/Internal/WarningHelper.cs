/*
 * Checks model references and properties for targets that cannot be reached, were deleted, are
 * unset or point to an unexpected destination type, and reports each problem as a warning message.
 * The many overloads reduce a descriptor and an optional name prefix to a property name plus
 * either an ObjectReferenceState or a plain target, then pass it to one of two core checks. Each
 * core check builds a message and hands it to ShowWarning. ShowWarning either counts the problem
 * or shows a dialog and acts on the answer. All state is static and shared by every caller: the
 * counting switch, the error counter and the set of systems whose dialogs are suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.MessageHelper;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.EntityFoundation;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;
using torneTec.SystemDesk.Components.SystemExtract.Messages;

namespace torneTec.SystemDesk.Components.SystemExtract.Internal
{
    public class WarningHelper
    {
        /// <summary>
        /// When true, ShowWarning only increments Errors and shows no dialog.
        /// </summary>
        private static bool _countErrors = false;

        /// <summary>
        /// Re-enables dialogs for a system that was suppressed by YesToAll or by
        /// ignoreFurtherWarningsFunc; returns true only if the system was in the set.
        /// </summary>
        internal static bool ClearWarningStatus(ISystem sys)
        {
            return IgnoreErrorsForSystem.Remove(sys);
        }
        /// <summary>
        /// Setting this to either value resets Errors to 0, so turning counting on starts a fresh
        /// tally.
        /// </summary>
        public static bool COUNT_ERRORS
        {
            get { return _countErrors; } set { _countErrors = value; Errors = 0;}     
        }

        /// <summary>
        /// Counts one per ShowWarning call while counting is on, even for systems in the
        /// suppression set, because counting is checked first.
        /// </summary>
        public static int Errors { get; private set; }

        /// <summary>
        /// Holds the systems whose warnings no longer open a dialog; entries stay until
        /// ClearWarningStatus removes them.
        /// </summary>
        private static readonly ISet<ISystem> IgnoreErrorsForSystem = new HashSet<ISystem>();

        internal static bool TargetsAreMissingOrDeleted(ISystem sys, IReferrable entity, string propertyPrefix,
            IARListDescriptor orListDescriptor, string destType = null)
            => TargetsAreMissingOrDeleted(sys, entity, propertyPrefix + orListDescriptor.GetGuiPropertyName,
                orListDescriptor.AUTOSARReferences, destType);

        internal static bool TargetsAreMissingOrDeleted<T>(ISystem sys, IReferrable entity, string propertyPrefix,
            IARListDescriptor<T> orListDescriptor, string destType = null) where T : IReferrable 
            => TargetsAreMissingOrDeleted(sys, entity, propertyPrefix + orListDescriptor.GetGuiPropertyName,
                orListDescriptor.AUTOSARReferences, destType);

        internal static bool TargetsAreMissingOrDeleted<T>(ISystem sys, IReferrable entity,
            IARListDescriptor<T> orListDescriptor, string destType = null) where T : IReferrable
            => TargetsAreMissingOrDeleted(sys, entity, orListDescriptor.GetGuiPropertyName,
                orListDescriptor.AUTOSARReferences, destType);

        /// <summary>
        /// Uses |= rather than || so that every reference is checked and each bad one gets its own
        /// warning. The index is appended per element, so a property "Ports" with three references
        /// is reported as "Ports[0]", "Ports[1]" and "Ports[2]". Returns true if any element
        /// returns true.
        /// </summary>
        internal static bool TargetsAreMissingOrDeleted(ISystem sys, IReferrable entity,
            string propertyName, IEnumerable<ObjectReferenceState> referenceStates, string destType = null)
        {
            bool result = false;
            int index = 0;
            foreach (var state in referenceStates.ToArray())
                result |= TargetIsMissingOrDeleted(sys, entity, propertyName + "[" + index++ + "]", state, destType);
            return result;
        }

        internal static bool TargetIsMissingOrDeleted<T>(ISystem sys, IReferrable entity, string propertyPrefix,
            IARPropertyDescriptor<T> descriptor, string destType = null) where T : IReferrable
            => TargetIsMissingOrDeleted(sys, entity,  propertyPrefix + descriptor.GetGuiPropertyName,
                descriptor.AUTOSARReference, destType);

        internal static bool TargetIsMissingOrDeleted<T>(ISystem sys, IReferrable entity,
            IARPropertyDescriptor<T> descriptor, string destType = null) where T : IReferrable
            => TargetIsMissingOrDeleted(sys, entity, descriptor.GetGuiPropertyName, descriptor.AUTOSARReference,
                destType);
        
        internal static bool TargetIsMissingOrDeleted(ISystem sys, IReferrable entity, IARPropertyDescriptor descriptor, string destType = null)
            => TargetIsMissingOrDeleted(sys, entity, descriptor.GetGuiPropertyName, descriptor.AUTOSARReference,
                destType);

        /// <summary>
        /// The Func overloads delay building the entity until a message is actually created, so the
        /// entity is not produced for a reference that resolves.
        /// </summary>
        internal static bool TargetIsMissingOrDeleted(ISystem sys, Func<IReferrable> entityFunc, 
            IARPropertyDescriptor descriptor, string destType = null)
            => TargetIsMissingOrDeleted(sys, entityFunc, descriptor.GetGuiPropertyName, descriptor.AUTOSARReference,
                destType);

        internal static bool TargetIsMissingOrDeleted(ISystem sys, IReferrable entity, string propertyPrefix, 
            IARPropertyDescriptor descriptor, string destType = null)
            => TargetIsMissingOrDeleted(sys, entity,  propertyPrefix + descriptor.GetGuiPropertyName, 
                descriptor.AUTOSARReference, destType);
        
        internal static bool TargetIsMissingOrDeleted(ISystem sys, Func<IReferrable> entityFunc, string propertyPrefix, 
            IARPropertyDescriptor descriptor, string destType = null)
            => TargetIsMissingOrDeleted(sys, entityFunc,  propertyPrefix + descriptor.GetGuiPropertyName, 
                descriptor.AUTOSARReference, destType);

        public static bool TargetIsMissingOrDeleted<T>(ISystem sys, Func<IReferrable> entityFunc, string propertyPrefix,
            IARPropertyDescriptor<T> descriptor, string destType = null) where T : IReferrable
            => TargetIsMissingOrDeleted(sys, entityFunc, propertyPrefix + descriptor.GetGuiPropertyName,
                descriptor.AUTOSARReference, destType);

        /// <summary>
        /// Wraps the entity in a lambda so that both entity forms share one implementation.
        /// </summary>
        internal static bool TargetIsMissingOrDeleted(ISystem sys, IReferrable entity, string propertyName, 
            ObjectReferenceState referenceState, string destType = null)
            => TargetIsMissingOrDeleted(sys, () => entity, propertyName, referenceState, destType);

        internal static bool TargetIsMissingOrDeleted(ISystem sys, Func<IReferrable> entityFunc, string propertyName,
            ObjectReferenceState referenceState, string destType = null)
        {
            // A destination mismatch returns true at once, with no message, no dialog and no
            // count.
            if (destType != null)
            {
                if (referenceState.ExportInformation.Dest != destType)
                    return true;
            }

            // A reachable target that is not deleted is the normal case: false, and nothing is
            // reported.
            if (referenceState.AccessError == ORTargetAccessErrorKind.None &&
                !referenceState.Target.IsDeleted)
                return false;

            // An access error takes precedence and reports the state's own message text. Only an
            // accessible but deleted target gets the fixed deleted text.
            var submitted = referenceState.AccessError != ORTargetAccessErrorKind.None
                ? SystemExtractMessages.SystemExtractWarningMessage(
                        entityFunc(), propertyName, referenceState.MessageText).Submit()
                : referenceState.Target.IsDeleted
                    ? SystemExtractMessages.SystemExtractWarningMessage(entityFunc(), propertyName,
                        "The referenced element was deleted").Submit()
                    : null;
            submitted?.SetDefaultButton(DialogResultCode.OK);
            ShowWarning(sys, submitted);

            // Only an access error yields true. A deleted but accessible target is warned about
            // yet returns false: for example, AccessError None with Target.IsDeleted true shows
            // the deleted warning and returns false.
            return referenceState.AccessError != ORTargetAccessErrorKind.None;
        }

        /// <summary>
        /// Thrown from ShowWarning when the user answers Cancel or No, so callers can abort the
        /// whole run.
        /// </summary>
        internal class CanceledException : Exception { }

        /// <summary>
        /// Descriptors that are AUTOSAR references go through the reference-state check. Any other
        /// descriptor is judged by its current Value.
        /// </summary>
        internal static bool TargetIsUnsetOrDeleted<T>(ISystem sys, IReferrable entity, 
            IPropertyDescriptor<T> descriptor) where T : IBaseElement
        {
            if (descriptor is IARPropertyDescriptor arDescriptor)
                return TargetIsMissingOrDeleted(sys, entity, arDescriptor);

            return TargetIsUnsetOrDeleted(sys, entity, descriptor.GetGuiPropertyName, descriptor.Value);
        }

        internal static bool TargetIsUnsetOrDeleted<T>(ISystem sys, IReferrable entity, string propertyPrefix,
            IPropertyDescriptor<T> descriptor) where T : IBaseElement
        {
            if (descriptor is IARPropertyDescriptor arDescriptor)
                return TargetIsMissingOrDeleted(sys, entity, propertyPrefix, arDescriptor);

            return TargetIsUnsetOrDeleted(sys, entity, propertyPrefix + descriptor.GetGuiPropertyName,
                descriptor.Value);
        }

        /// <summary>
        /// Unlike the reference check, this returns true for both unset and deleted targets, and
        /// false only when a live target is present.
        /// </summary>
        internal static bool TargetIsUnsetOrDeleted(ISystem sys, IReferrable entity, string propertyName, IBaseElement target)
        {
            if (target != null && !target.IsDeleted)
                return false;

            var submitted = target == null
                ? SystemExtractMessages.SystemExtractWarningMessage(entity, propertyName,
                    "The property is not set").Submit()
                : target.IsDeleted
                    ? SystemExtractMessages.SystemExtractWarningMessage(entity, propertyName, "The property was deleted").Submit()
                    : null;
            submitted?.SetDefaultButton(DialogResultCode.OK);
            ShowWarning(sys, submitted);

            return true;
        }

        /// <summary>
        /// The order is count, then suppression, then display. A null message throws only when
        /// neither counting nor suppression applies.
        /// </summary>
        internal static void ShowWarning(ISystem sys, SubmittedMessageAdapter submitted, Func<DialogResultCode, bool> ignoreFurtherWarningsFunc = null)
        {
            if (COUNT_ERRORS)
            {
                Errors++;
                return;
            }

            if (IgnoreErrorsForSystem.Contains(sys)) return;
            if (submitted == null) throw new Exception("Unavailable reference-target but warning could not be displayed!");
            var res = submitted.Display(false).DialogResult;
            // The caller's predicate is checked before the switch, so a result it accepts
            // suppresses the system and skips the switch, including the Cancel and No cases.
            if (ignoreFurtherWarningsFunc?.Invoke(res) == true)
            {
                IgnoreErrorsForSystem.Add(sys);
                return;
            }
            switch (res)
            {
                // YesToAll accepts this warning and suppresses dialogs for this system from now
                // on.
                case DialogResultCode.YesToAll:
                    IgnoreErrorsForSystem.Add(sys);
                    break;
                case DialogResultCode.OK:
                case DialogResultCode.Yes:
                // A timed-out dialog is treated like an acknowledgement, and processing continues.
                case DialogResultCode.Timeout:
                    break;
                case DialogResultCode.Cancel:
                case DialogResultCode.No:
                    throw new CanceledException();
                default:
                    // Any other result code means the dialog offered buttons this method does not
                    // handle.
                    throw new Exception("Wrong Dialog-Format. YesNoCancel expected but got: " + res);
            }
        }
    }
}
