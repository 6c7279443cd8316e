/*
 * Fixed numeric codes for database kinds; 255 marks an undefined kind.
 */
#pragma warning disable SA1600 // Elements should be documented


namespace WeltaVan
{
    public enum DatabaseTypes
    {
        Unused = 0,
        SQLServer = 1,
        MySQL = 2,
        SQLite = 3,
        Undefined = 255,
    }
}
