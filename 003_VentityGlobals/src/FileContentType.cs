/*
 * Content layout kinds a data file may be classified as.
 */
namespace VentityGlobals
{
    public enum FileContentType
    {
        Tidy,
        TabularAcross,
        TabularDown,
        Relational,
        FirstExcelFormat,
        Other
    }
}
