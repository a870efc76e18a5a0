/// <summary>
/// Report layout choices, declared in the global namespace; DoExportModelRun defaults to
/// Horizontal.
/// </summary>
public enum ReportingStyle
{
    Horizontal,
    Vertical,
    Tidy
}
