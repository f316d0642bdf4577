// Stand-in for the SystemDesk host: messages, written to the console.

using System.Collections.Generic;
using torneTec.SystemDesk.Core.Enumerations;
using torneTec.SystemDesk.Core.MessageHelper;
// Inside namespace torneTec.SystemDesk.Core the name MessageHelper means the namespace, hence the alias.
using ParameterLinkItem = torneTec.SystemDesk.MessageHelper.ParameterLinkItem;

namespace torneTec.SystemDesk.Core;

/// <summary>
/// Keeps the component name, the module numbers, the code and the parameter texts. Submit prints
/// the severity and the GetMessageText result, indented two spaces per open message context. It
/// returns an adapter that can display the message or open a context.
/// </summary>
public class RawMessage
{
    private readonly string component;
    private readonly int mainModuleNumber;
    private readonly int subModuleNumber;
    private readonly int messageCode;
    private readonly List<string> parameters = new List<string>();

    private RawMessage(string component, int mainModuleNumber, int subModuleNumber, int messageCode,
        Severity severity, DialogFormat dialogFormat)
    {
        this.component = component;
        this.mainModuleNumber = mainModuleNumber;
        this.subModuleNumber = subModuleNumber;
        this.messageCode = messageCode;
        Severity = severity;
        DialogFormat = dialogFormat;
    }

    public Severity Severity { get; }

    public DialogFormat DialogFormat { get; }

    // The context argument is accepted and ignored.
    public static RawMessage CreateMessage(string component, int mainModuleNumber, int subModuleNumber, int messageCode,
        Severity severity, DialogFormat dialogFormat, object context = null)
    {
        return new RawMessage(component, mainModuleNumber, subModuleNumber, messageCode, severity, dialogFormat);
    }

    public void AddParameter(string text) => parameters.Add(text ?? "");

    public void AddParameter(ParameterLinkItem item) => parameters.Add(item?.Text ?? "");

    public void AddParameter(LinkType linkType, object entity, string text) => parameters.Add(text ?? "");

    // No message catalogue: "{component} {main}.{sub}.{code}" plus ": " and the parameters joined with "; ".
    public string GetMessageText()
    {
        string text = $"{component} {mainModuleNumber}.{subModuleNumber}.{messageCode}";
        return parameters.Count == 0 ? text : text + ": " + string.Join("; ", parameters);
    }

    public SubmittedMessageAdapter Submit()
    {
        var adapter = new SubmittedMessageAdapter(this, GetMessageText());
        MessageContexts.WriteLine($"{Severity}: {adapter.MessageText}");
        return adapter;
    }
}
