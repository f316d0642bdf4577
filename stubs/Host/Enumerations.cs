// Stand-in for the SystemDesk host: the enumerations used by plug-ins.

namespace torneTec.SystemDesk.Core.Enumerations
{
    public enum LinkType { None, Entity, URL, String }

    public enum UserTransactionType { ModelChangingTransaction }
}

namespace torneTec.SystemDesk.Core
{
    public enum Severity { Trace, Info, Question, Warning, Error }

    public enum DialogFormat { Message, Standard, Compact, Detail, MSRStandard, YesNo }

    public enum DialogResultCode { None, OK, Cancel, Yes, No, YesToAll, Timeout }
}
