// Stand-in for the SystemDesk host: message parameters that link to something.

using torneTec.SystemDesk.Core.Enumerations;

namespace torneTec.SystemDesk;

public static class MessageHelper
{
    public class ParameterLinkItem
    {
        private ParameterLinkItem(string text)
        {
            Text = text;
        }

        public string Text { get; }

        // The link itself is not kept: the console only shows the text.
        public static ParameterLinkItem Create(LinkType linkType, object value, object linkInfo)
            => new ParameterLinkItem(value?.ToString() ?? "");
    }
}
