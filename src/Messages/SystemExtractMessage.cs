namespace torneTec.SystemDesk.Components.SystemExtract.Messages
{
	using System;
	using System.Collections.Generic;

	using torneTec.SystemDesk.Components.SystemExtract;
	using torneTec.SystemDesk.Core;
	using ES = torneTec.SystemDesk.Entities.AUTOSAR403;
	using IGS = torneTec.SystemDesk.Entities.AUTOSAR403.GenericStructure;
	using IGT = torneTec.SystemDesk.Entities.AUTOSAR403.GenericStructure.GeneralTemplateClasses;
	using ST = torneTec.SystemDesk.Entities.AUTOSAR403.SystemTemplate;

	/// <summary>
	/// Base class for all <see cref="RawMessage"/>s of the System Extract component.
	/// </summary>
	public abstract class SystemExtractMessage : RawMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="SystemExtractMessage"/>.
		/// </summary>
		/// <param name="messageCode">The code identifying the message.</param>
		/// <param name="severity">The message severity.</param>
		/// <param name="dialogFormat">Whether to use the message details or not</param>
		protected SystemExtractMessage(int messageCode, Severity severity, DialogFormat dialogFormat)
			: base(severity)
		{
			// Module name and numbers are shared by every message of this component. Only
			// MessageCode differs between subclasses, so each subclass must pass a code not used
			// by another.
			this.ModuleName = "System Extract";
			this.MainModuleNumber = 95;
			this.SubModuleNumber = 800;
			this.MessageCode = messageCode;
			this.DialogFormat = dialogFormat;
		}
	}

	/// <summary>
	/// <see cref="SystemExtractMessage"/> to be raised when no ECUs to be extracted have been found.
	/// </summary>
	public class NoECUsFoundMessage : SystemExtractMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="NoECUsFoundMessage"/>.
		/// </summary>
		/// <param name="system">The <see cref="ST.ISystem"/> whose ECUs have not been found.</param>
		public NoECUsFoundMessage(ST.ISystem system)
			: base(1, Severity.Error, DialogFormat.Compact)
		{
			// The short name is the displayed text, and the link info points back to the system
			// element itself. A null system or short name throws here, before the message exists.
			this.AddParameter(system.ShortName.Value, MessageForwarder.EncodeParameterLinkInfo(Core.Enumerations.LinkType.String, system));
		}
	}

	/// <summary>
	/// <see cref="SystemExtractMessage"/> to be raised when prompting for file overwrite.
	/// </summary>
	public class AskFileOverwriteMessage : SystemExtractMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="AskFileOverwriteMessage"/>.
		/// </summary>
		/// <param name="filePath">The path of the file to be potentially overwritten.</param>
		public AskFileOverwriteMessage(string filePath)
			: base(2, Severity.Question, DialogFormat.YesNo)
		{
			// The path is both the shown text and the link target, encoded as a file path link.
			// Severity Question with YesNo format makes this a prompt, not just a notice.
			this.AddParameter(filePath, MessageForwarder.EncodeParameterLinkInfo(Core.Enumerations.LinkType.FilePath, filePath));
		}
	}

	/// <summary>
	/// <see cref="SystemExtractMessage"/> to be raised when the exctraction process starts.
	/// </summary>
	public class PreparingSystemExtractMessage : SystemExtractMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="PreparingSystemExtractMessage"/>.
		/// </summary>
		/// <param name="system">The <see cref="ST.ISystem"/> the extraction process is referring to.</param>
		public PreparingSystemExtractMessage(ST.ISystem system)
			: base(3, Severity.Info, DialogFormat.MessageOnly)
		{
			// The system is shown by its short name, with the element itself attached as the link,
			// the same way as in the missing-ECU message.
			this.AddParameter(system.ShortName.Value, MessageForwarder.EncodeParameterLinkInfo(Core.Enumerations.LinkType.String, system));
		}
	}

	/// <summary>
	/// <see cref="SystemExtractMessage"/> to be raised when the exctraction process is about to start.
	/// </summary>
	public class CreatingSystemExtractMessage : SystemExtractMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="CreatingSystemExtractMessage"/>.
		/// </summary>
		/// <param name="includedECUs"><b>null</b> if all ECUs are included; otherwise the <see cref="IEnumerable{T}"/> holding the path of required <see cref="ES.PhysicalElements.IECU"/>.</param>
		/// <param name="exportNotMappedSWCs">Whether to export not mapped SWCs or not.</param>
		public CreatingSystemExtractMessage(IEnumerable<string> includedECUs, bool exportNotMappedSWCs)
			: base(4, Severity.Info, DialogFormat.MessageOnly)
		{
			// Parameter order is positional: the first two slots describe the ECU filter and the
			// third the unmapped-SWC option, so the message text must use them in that order. A
			// null list means all ECUs are included and yields "without".
			this.AddParameter(includedECUs != null ? "with" : "without");
			// With a list, the paths are joined by commas and quoted with a leading space. For
			// example {"A","B"} gives " 'A,B'". Without a list the slot is filled with an empty
			// string rather than skipped, so later parameters keep their positions. An empty but
			// non-null list still gives "with" and " ''".
			this.AddParameter(includedECUs != null ? " '" + string.Join(",", includedECUs) + "'" : "");
			this.AddParameter(exportNotMappedSWCs ? "with" : "without");
		}
	}

	/// <summary>
	/// <see cref="SystemExtractMessage"/> to be raised when the exctraction process is canceled by the user.
	/// </summary>
	public class SystemExtractCanceledByUserMessage : SystemExtractMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="SystemExtractCanceledByUserMessage"/>.
		/// </summary>
		public SystemExtractCanceledByUserMessage()
			: base(5, Severity.Info, DialogFormat.MessageOnly)
		{
		}
	}

	/// <summary>
	/// <see cref="SystemExtractMessage"/> to be raised when the exctraction process is successfully finished.
	/// </summary>
	public class SystemExtractFinishedMessage : SystemExtractMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="SystemExtractFinishedMessage"/>.
		/// </summary>
		public SystemExtractFinishedMessage()
			: base(6, Severity.Info, DialogFormat.MessageOnly)
		{
		}
	}

	/// <summary>
	/// <see cref="SystemExtractMessage"/> to be raised when the exctraction process fails.
	/// </summary>
	public class SystemExtractFailedMessage : SystemExtractMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="SystemExtractFailedMessage"/>.
		/// </summary>
		/// <param name="ex">The underlying <see cref="Exception"/>.</param>
		public SystemExtractFailedMessage(Exception ex)
			: base(7, Severity.Error, DialogFormat.MessageOnly)
		{
			// Only the exception's message text is kept. The stack trace and inner exceptions are
			// not passed on.
			this.AddParameter(ex.Message);
		}
	}

	/// <summary>
	/// <see cref="SystemExtractMessage"/> to be raised when the exctraction process faces problems accessing entities.
	/// </summary>
	public class SystemExtractWarningMessage : SystemExtractMessage
	{
		/// <summary>
		///  Initializes a new instance of <see cref="SystemExtractWarningMessage"/>.
		/// </summary>
		/// <param name="entity">The entity to inquire the property value from.</param>
		/// <param name="propertyName">The name of the property to inquire.</param>
		/// <param name="accessErrorMessage">The message that the underlying exception returns.</param>
		public SystemExtractWarningMessage(IGT.IReferrable entity, string propertyName, string accessErrorMessage)
			: base(8, Severity.Warning, DialogFormat.WarningCompact)
		{
			// The entity is identified by its full AUTOSAR path rather than its short name, so
			// elements with equal short names can be told apart. The three parameters must stay in
			// this order: path, property, error text.
			this.AddParameter(entity.AUTOSARPathName);
			this.AddParameter(propertyName);
			this.AddParameter(accessErrorMessage);
		}
	}
}
