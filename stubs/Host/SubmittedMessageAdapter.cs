// Stand-in for the SystemDesk host: submitted messages, message contexts and console answers.

using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SystemDesk.Core.MessageHelper;

public class DisplayResult
{
    public DisplayResult(DialogResultCode dialogResult)
    {
        DialogResult = dialogResult;
    }

    public DialogResultCode DialogResult { get; }
}

public class SubmittedMessageAdapter
{
    private readonly RawMessage message;
    private DialogResultCode defaultButton = DialogResultCode.None;

    internal SubmittedMessageAdapter(RawMessage message, string messageText)
    {
        this.message = message;
        MessageText = messageText;
    }

    public string MessageText { get; }

    // Messages submitted from now on are indented one level more, until IMessageForwarder.RemoveContext().
    public SubmittedMessageAdapter SetAsContext()
    {
        MessageContexts.Push(this);
        return this;
    }

    public SubmittedMessageAdapter SetDefaultButton(DialogResultCode code)
    {
        defaultButton = code;
        return this;
    }

    // Asks on the console when the format offers a choice; otherwise OK at once.
    public DisplayResult Display(bool showDetails = true)
    {
        DialogResultCode[] choices = message.DialogFormat switch
        {
            DialogFormat.YesNo => new[] { DialogResultCode.Yes, DialogResultCode.No },
            DialogFormat.Detail => new[] { DialogResultCode.OK, DialogResultCode.YesToAll, DialogResultCode.Cancel },
            _ => null,
        };
        if (choices == null)
        {
            return new DisplayResult(DialogResultCode.OK);
        }

        DialogResultCode fallback = choices.Contains(defaultButton) ? defaultButton : choices[0];
        string offered = string.Join("/", choices);
        while (true)
        {
            MessageContexts.WriteLine($"  [{offered}, default {fallback}] ?");
            string line = Console.In.ReadLine();
            string answer = line?.Trim();
            if (string.IsNullOrEmpty(answer))
            {
                MessageContexts.WriteLine($"  -> {fallback} (default)");
                return new DisplayResult(fallback);
            }

            foreach (DialogResultCode choice in choices)
            {
                if (string.Equals(choice.ToString(), answer, StringComparison.OrdinalIgnoreCase))
                {
                    MessageContexts.WriteLine($"  -> {choice}");
                    return new DisplayResult(choice);
                }
            }

            MessageContexts.WriteLine($"  '{answer}' is not one of {offered}; answer again.");
        }
    }
}

public interface IMessageForwarder
{
    void RemoveContext();
}

public class MessageForwarder : IMessageForwarder
{
    // Closes the innermost open context; nothing happens when none is open.
    public void RemoveContext() => MessageContexts.Pop();
}

// The process-wide stack of open message contexts.
internal static class MessageContexts
{
    private static readonly Stack<SubmittedMessageAdapter> Open = new Stack<SubmittedMessageAdapter>();
    private static readonly object Gate = new object();

    public static void Push(SubmittedMessageAdapter adapter)
    {
        lock (Gate) { Open.Push(adapter); }
    }

    public static void Pop()
    {
        lock (Gate)
        {
            if (Open.Count > 0)
            {
                Open.Pop();
            }
        }
    }

    // Writes a line to Console.Out, two spaces in for every open context.
    public static void WriteLine(string text)
    {
        int depth;
        lock (Gate) { depth = Open.Count; }
        Console.Out.WriteLine(new string(' ', 2 * depth) + text);
    }
}
