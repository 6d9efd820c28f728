namespace GaldeTro.Helpers;

public enum LogLevel
{
    Debug,
    Info,
    Warning,
    Error
}
