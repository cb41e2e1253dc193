namespace LorbeTec
{
    /// <summary>
    /// How grave a log entry is. Callers spell some levels in two ways; those names share a value.
    /// </summary>
    public enum Severity
    {
        NotSet,
        Debug,
        DEBUG = Debug,
        Info,
        INFO = Info,
        INFO_L1,
        INFO_NOTETOSELF,
        WARNING,
        ModerateError,
        Error,
        ERROR = Error,
        ERROR_ANOMALY,
        FAIL
    }
}
