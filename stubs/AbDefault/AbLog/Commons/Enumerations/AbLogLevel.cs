// Stands in for the maker's library AbLog: the levels of log lines, lowest first.
namespace AbLog.Commons.Enumerations
{
    public enum AbLogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error
    }
}
