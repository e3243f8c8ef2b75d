/*
 * Stand-in for the setup library of the Windows "Microsoft Access Driver (*.MDB)", which unixODBC
 * calls from SQLConfigDataSource: ConfigDSN adds a data source with each attribute given, and
 * removes one, failing for a data source that isn't there.
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <odbcinst.h>

BOOL ConfigDSN(HWND parent, WORD request, LPCSTR driver, LPCSTR attributes)
{
    char dsn[256] = "", key[256], value[256];
    LPCSTR pair;

    /* attributes is a list of key=value pairs, each ended by a null, the list by a second null */
    for (pair = attributes; *pair && !*dsn; pair += strlen(pair) + 1)
        if (strncasecmp(pair, "DSN=", 4) == 0)
            snprintf(dsn, sizeof dsn, "%s", pair + 4);
    if (!*dsn)
        return 0;

    if (request == ODBC_REMOVE_DSN)
        return SQLGetPrivateProfileString(dsn, NULL, "", value, sizeof value, "odbc.ini") > 0
            && SQLRemoveDSNFromIni(dsn);
    if (request != ODBC_ADD_DSN || !SQLWriteDSNToIni(dsn, driver))
        return 0;

    for (pair = attributes; *pair; pair += strlen(pair) + 1)
    {
        const char *equals = strchr(pair, '=');
        if (!equals || strncasecmp(pair, "DSN=", 4) == 0)
            continue;
        snprintf(key, sizeof key, "%.*s", (int)(equals - pair), pair);
        if (!SQLWritePrivateProfileString(dsn, key, equals + 1, "odbc.ini"))
            return 0;
    }
    return 1;
}
