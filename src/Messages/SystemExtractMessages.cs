/*
 * Builds the system extract's user-facing messages as RawMessage objects, each identified by
 * "SystemExtract", the module pair 95/800 that the view model also assigns, and a message number
 * from 1 to 11 with its own severity and dialog format. Most messages come in pairs: a private
 * Create method fixes the identity, severity and format, and an internal wrapper adds the
 * parameters in a fixed order. Model elements are attached as entity links whose display text
 * comes from ElementNameHelper.GetMessageInfos. Free text is attached as link items of type None,
 * and a file path as a URL link. Every method is static and keeps no state.
 */
using System.Collections.Generic;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;

namespace torneTec.SystemDesk.Components.SystemExtract.Messages
{
    /// <summary>
    /// Class containing all messages regarding the system extract.
    /// </summary>
    internal class SystemExtractMessages
    {
        /// <summary>
        /// Turns the options into the three parameters of message 4. For example, ECUs ["A","B"]
        /// with unmapped SWCs gives "with", " 'A,B'", "with". A null ECU list gives "without" and
        /// an empty second parameter. An empty but non-null list still gives "with" and " ''".
        /// </summary>
        static internal RawMessage CreatingSystemExtractMessage(IEnumerable<string> includedECUs, bool exportNotMappedSWCs)
        {
            RawMessage message = CreateCreatingSystemExtractMessage();
            message.AddParameter(includedECUs != null ? "with" : "without");
            message.AddParameter(includedECUs != null ? " '" + string.Join(",", includedECUs) + "'" : "");
            message.AddParameter(exportNotMappedSWCs ? "with" : "without");

            return message;
        }

        static private RawMessage CreateNoECUsFound()
        {
            // Message 1 is an Error shown in the Standard dialog format.
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 1, Severity.Error, DialogFormat.Standard, null);
        }

        static internal RawMessage NoECUsFound(ISystem System)
        {
            RawMessage message = CreateNoECUsFound();
            string resultMsgpart1;

            // Only the first out value is used, as the display text of the entity link. The second
            // is discarded.
            ElementNameHelper.GetMessageInfos(System, out resultMsgpart1, out _);
            message.AddParameter(Core.Enumerations.LinkType.Entity, System, resultMsgpart1);
            return message;
        }

        static private RawMessage CreateAskFileOverwriteMessage()
        {
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 2, Severity.Question, DialogFormat.YesNo, null);
        }

        static internal RawMessage AskFileOverwriteMessage(string FilePath)
        {
            RawMessage message = CreateAskFileOverwriteMessage();
            // The path is passed as a URL link item, unlike the free-text parameters elsewhere in
            // this class, which use LinkType.None.
            message.AddParameter(MessageHelper.ParameterLinkItem.Create(Core.Enumerations.LinkType.URL, FilePath, null));
            return message;
        }

        static private RawMessage CreatePreparingSystemExtractMessage()
        {
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 3, Severity.Info, DialogFormat.Message, null);
        }

        static internal RawMessage PreparingSystemExtractMessage(ISystem system)
        {
            RawMessage message = CreatePreparingSystemExtractMessage();
            string resultMsgpart1;

            ElementNameHelper.GetMessageInfos(system, out resultMsgpart1, out _);
            message.AddParameter(Core.Enumerations.LinkType.Entity, system, resultMsgpart1);
            return message;
        }

        /// <summary>
        /// Message 4 is shared by both CreatingSystemExtractMessage overloads, so both must supply
        /// the same three parameter slots.
        /// </summary>
        static private RawMessage CreateCreatingSystemExtractMessage()
        {
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 4, Severity.Info, DialogFormat.Message, null);
        }

        /// <summary>
        /// The caller supplies the three texts already formatted, and this overload does no null or
        /// join handling. Each text is wrapped as a None link item, while the other overload passes
        /// plain strings.
        /// </summary>
        static internal RawMessage CreatingSystemExtractMessage(string withOrWithoutECUs, string includedECUs, string withOrWithoutSWCs)
        {
            RawMessage message = CreateCreatingSystemExtractMessage();

            message.AddParameter(MessageHelper.ParameterLinkItem.Create(Core.Enumerations.LinkType.None, withOrWithoutECUs, null));
            message.AddParameter(MessageHelper.ParameterLinkItem.Create(Core.Enumerations.LinkType.None, includedECUs, null));
            message.AddParameter(MessageHelper.ParameterLinkItem.Create(Core.Enumerations.LinkType.None, withOrWithoutSWCs, null));

            return message;
        }

        static internal RawMessage SystemExtractCanceledByUserMessage()
        {
            // Messages 5 and 6 take no parameters and use the CreateMessage overload without the
            // trailing null argument.
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 5, Severity.Info, DialogFormat.Message);
        }

        static internal RawMessage SystemExtractFinishedMessage()
        {
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 6, Severity.Info, DialogFormat.Message);
        }

        static private RawMessage CreateSystemExtractFailedMessage()
        {
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 7, Severity.Error, DialogFormat.Message, null);
        }

        static internal RawMessage SystemExtractFailedMessage(string msg)
        {
            RawMessage message = CreateSystemExtractFailedMessage();
            // The failure text goes in unchanged as the only parameter of Error message 7.
            message.AddParameter(MessageHelper.ParameterLinkItem.Create(Core.Enumerations.LinkType.None, msg, null));
            return message;
        }

        static private RawMessage CreateSystemExtractWarningMessage()
        {
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 8, Severity.Warning, DialogFormat.Detail, null);
        }

        /// <summary>
        /// Adds three parameters in order: the entity as a link named via GetMessageInfos, then the
        /// property name, then the access error text. Message 8 is a Warning in the Detail format.
        /// </summary>
        static internal RawMessage SystemExtractWarningMessage(IReferrable entity, string property, string AccessErrorMsg)
        {
            RawMessage message = CreateSystemExtractWarningMessage();
            string resultMsgpart1;
            ElementNameHelper.GetMessageInfos(entity, out resultMsgpart1, out _);
            message.AddParameter(Core.Enumerations.LinkType.Entity, entity, resultMsgpart1);
            message.AddParameter(MessageHelper.ParameterLinkItem.Create(Core.Enumerations.LinkType.None, property, null));
            message.AddParameter(MessageHelper.ParameterLinkItem.Create(Core.Enumerations.LinkType.None, AccessErrorMsg, null));
            return message;
        }

        static internal RawMessage SystemInEcuConfigErrorMessage()
        {
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 9, Severity.Error, DialogFormat.Message, null);
        }

        static internal RawMessage CircularRootCompositionErrorMessage()
        {
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 10, Severity.Error, DialogFormat.Message, null);
        }

        static private RawMessage CreateStackTraceMessage()
        {
            // Message 11 has Trace severity and uses the MSRStandard format, and StackTraceMessage
            // attaches the stack trace text as its single parameter.
            return RawMessage.CreateMessage("SystemExtract", 95, 800, 11, Severity.Trace, DialogFormat.MSRStandard, null);
        }

        static internal RawMessage StackTraceMessage(string stacktrace)
        {
            RawMessage message = CreateStackTraceMessage();
            message.AddParameter(MessageHelper.ParameterLinkItem.Create(Core.Enumerations.LinkType.None, stacktrace, null));
            return message;
        }
    }
}
