/* Stand-in for the product's native SetupUtility.dll: DBSchema creates a console database (iAll 0)
   and its schema (1) through an ODBC DSN. There is no ODBC driver for SQL Server here: the stand-in
   reads the DSN's Server from the registry where the program wrote it (Mono's registry files, which
   Mono writes some 3 seconds after a change, so it waits up to 6 seconds for them) and connects to it (host[,port], port 1433 when none is given). An unreachable server fails as the DLL
   does (ACTION_FAILED = 1, ODBC state 08001); creating the database itself is not done here, so a
   reachable server answers ACTION_FAILED with state IM001 (driver does not support this function). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <unistd.h>
#include <netdb.h>
#include <sys/socket.h>

static int fail(char *code, char *msg, const char *state, const char *text)
{
    strcpy(code, state);
    snprintf(msg, 1024, "%s", text);
    return 1;
}

int DBSchema(const char *type, const char *db, const char *owner, const char *dsn, const char *uid,
             const char *pwd, const char *xml, const char *dbfile, const char *logname,
             const char *logfile, int all, char *code, char *msg, int size)
{
    char path[1024], server[256] = "", *p, *q, *port;
    int n = snprintf(path, sizeof path, "/etc/mono/registry/LocalMachine/software/odbc/odbc.ini/%s/values.xml", dsn);
    for (p = path + n - strlen(dsn) - 11; *p; p++) *p = tolower((unsigned char)*p);
    for (int i = 0; i < 60 && !*server; i++) {
        FILE *f = fopen(path, "r");
        char buf[8192] = "";
        if (f) { buf[fread(buf, 1, sizeof buf - 1, f)] = 0; fclose(f); }
        if ((p = strstr(buf, "name=\"Server\"")) && (p = strchr(p, '>')) && (q = strchr(++p, '<')) && q - p < 255)
            memcpy(server, p, q - p);
        else
            usleep(100000);
    }
    if (!*server) return fail(code, msg, "IM002", "Data source name not found");
    port = strchr(server, ',');
    if (port) *port++ = 0;
    struct addrinfo hints = { 0 }, *ai;
    hints.ai_socktype = SOCK_STREAM;
    int ok = 0;
    if (getaddrinfo(server, port ? port : "1433", &hints, &ai) == 0) {
        int s = socket(ai->ai_family, SOCK_STREAM, 0);
        ok = s >= 0 && connect(s, ai->ai_addr, ai->ai_addrlen) == 0;
        if (s >= 0) close(s);
        freeaddrinfo(ai);
    }
    if (!ok) return fail(code, msg, "08001", "Unable to connect to the SQL Server");
    return fail(code, msg, "IM001", "Driver does not support this function");
}
