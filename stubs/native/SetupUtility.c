/* Stand-in for the product's native SetupUtility.dll: DBSchema creates a console database (iAll 0)
   and its schema (1) through an ODBC DSN. There is no ODBC driver for SQL Server here: the stand-in
   reads the DSN's Server and Database as the program sees them, through its own Mono runtime's registry
   (Mono writes its registry files only some 3 seconds after a change, so they may still hold an earlier run's values),
   connects to it (host[,port], port 1433 when none is given) and speaks plain TDS 7.4 (pre-login
   without encryption, login, SQL batches). iAll 0 sends CREATE DATABASE [db]; 1 sends USE [db] and one
   CREATE TABLE [owner].[name] per Table of the schema XML (DBSchema/.../Table/Attribute with Name,
   DataType, DataLength, Nullable, KeyType: the types DBSchemaExporter writes, turned back into SQL types).
   Failures as the DLL gives them (ACTION_FAILED = 1): 08001 unreachable server, IM002 no DSN,
   42000 with the server's message when it answers an error.
   initRelation (a new account's contact-group relation) succeeds without doing anything. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <unistd.h>
#include <dlfcn.h>
#include <netdb.h>
#include <sys/socket.h>

/* a value of HKLM\SOFTWARE\ODBC\ODBC.INI\<dsn> as the calling program sees it: Microsoft.Win32.Registry.GetValue
   in the program's own Mono runtime (the DLL is loaded into the program's process), into out */
static int dsnvalue(const char *dsn, const char *name, char *out, int cap)
{
#define MONO(f) ((void *(*)())dlsym(RTLD_DEFAULT, "mono_" #f))
    char key[512];
    void *stack, *cookie = MONO(threads_enter_gc_unsafe_region)(&stack), *exc = NULL, *args[3] = { 0 }, *value;
    snprintf(key, sizeof key, "HKEY_LOCAL_MACHINE\\SOFTWARE\\ODBC\\ODBC.INI\\%s", dsn);
    args[0] = MONO(string_new)(MONO(domain_get)(), key);
    args[1] = MONO(string_new)(MONO(domain_get)(), name);
    value = MONO(runtime_invoke)(MONO(class_get_method_from_name)(MONO(class_from_name)(MONO(get_corlib)(), "Microsoft.Win32", "Registry"), "GetValue", 3), NULL, args, &exc);
    *out = 0;
    if (value && !exc) { char *s = MONO(string_to_utf8)(value); snprintf(out, cap, "%s", s); MONO(free)(s); }
    MONO(threads_exit_gc_unsafe_region)(cookie, &stack);
    return *out != 0;
}

static int fail(char *code, char *msg, const char *state, const char *text)
{
    strcpy(code, state);
    snprintf(msg, 1024, "%s", text);
    return 1;
}

/* the text of name="..." (XML attribute) or of <value name="...">text</value> after p, into out */
static int get(const char *p, const char *end, const char *name, int element, char *out, int cap)
{
    char key[64]; const char *q;
    snprintf(key, sizeof key, element ? "name=\"%s\"" : " %s=\"", name);
    *out = 0;
    if (!(p = strstr(p, key)) || (end && p > end)) return 0;
    p = element ? strchr(p, '>') + 1 : p + strlen(key);
    if (!(q = strchr(p, element ? '<' : '"')) || q - p >= cap) return 0;
    memcpy(out, p, q - p); out[q - p] = 0;
    return 1;
}

/* one TDS message (split into packets) of the given type; the reply read into buf (returns its length) */
static int exchange(int s, int type, const unsigned char *data, int len, unsigned char *buf, int cap)
{
    unsigned char pkt[4096];
    for (int at = 0, n; at < len; at += n) {
        n = len - at < 4088 ? len - at : 4088;
        pkt[0] = type; pkt[1] = at + n >= len; pkt[2] = (n + 8) >> 8; pkt[3] = n + 8;
        memset(pkt + 4, 0, 4); memcpy(pkt + 8, data + at, n);
        if (write(s, pkt, n + 8) != n + 8) return -1;
    }
    int got = 0, eom = 0;
    while (!eom) {
        unsigned char h[8]; int n, body;
        for (int r = 0; r < 8; r += n) if ((n = read(s, h + r, 8 - r)) <= 0) return -1;
        eom = h[1] & 1; body = (h[2] << 8 | h[3]) - 8;
        for (int r = 0; r < body; r += n) {
            unsigned char tmp[4096];
            if ((n = read(s, tmp, body - r < 4096 ? body - r : 4096)) <= 0) return -1;
            if (got + n <= cap) memcpy(buf + got, tmp, n);
            got += n;
        }
    }
    return got < cap ? got : cap;
}

static int wide(unsigned char *out, const char *s, int obfuscate)
{
    int n = 0;
    for (; *s; s++, n += 2) {
        out[n] = *s; out[n + 1] = 0;
        if (obfuscate) for (int i = 0; i < 2; i++) out[n + i] = (unsigned char)((out[n + i] << 4 | out[n + i] >> 4) ^ 0xA5);
    }
    return n;
}

/* a SQL batch; an ERROR token (0xAA) in the reply fails with its message */
static int batch(int s, const char *sql, char *code, char *msg)
{
    int len = strlen(sql);
    unsigned char *d = calloc(1, 22 + 2 * len), reply[8192];
    d[0] = 22; d[4] = 18; d[8] = 2; d[18] = 1; /* ALL_HEADERS: transaction descriptor 0, one request */
    wide(d + 22, sql, 0);
    int n = exchange(s, 1, d, 22 + 2 * len, reply, sizeof reply);
    free(d);
    if (n < 0) return fail(code, msg, "08S01", "Communication link failure");
    if (n > 11 && reply[0] == 0xAA) {
        char text[512]; int tl = reply[9] | reply[10] << 8, i;
        for (i = 0; i < tl && i < 511 && 11 + 2 * i < n; i++) text[i] = reply[11 + 2 * i];
        text[i] = 0;
        return fail(code, msg, "42000", text);
    }
    return 0;
}

static const char *sqltype(const char *t, const char *len, char *out)
{
    static const char *map[][2] = { {"integer", "int"}, {"seq_integer", "int IDENTITY"}, {"seq_biginteger", "bigint IDENTITY"},
        {"unsignedByte", "tinyint"}, {"date_time", "datetime"}, {"string", "varchar"}, {"unicode_string", "nvarchar"},
        {"boolean", "bit"}, {"blob", "image"}, {"unique_identifier", "uniqueidentifier"}, {"guid", "char(36)"} };
    const char *sql = t;
    for (unsigned i = 0; i < sizeof map / sizeof map[0]; i++) if (!strcmp(t, map[i][0])) sql = map[i][1];
    if (!*len || !strcmp(len, "default")) return strcpy(out, sql);
    sprintf(out, "%s(%s)", sql, len);
    return out;
}

int DBSchema(const char *type, const char *db, const char *owner, const char *dsn, const char *uid,
             const char *pwd, const char *xml, const char *dbfile, const char *logname,
             const char *logfile, int all, char *code, char *msg, int size)
{
    char server[256] = "", database[256] = "", *port;
    if (!dsnvalue(dsn, "Server", server, sizeof server)) return fail(code, msg, "IM002", "Data source name not found");
    dsnvalue(dsn, "Database", database, sizeof database);
    port = strchr(server, ',');
    if (port) *port++ = 0;
    struct addrinfo hints = { 0 }, *ai;
    hints.ai_socktype = SOCK_STREAM;
    int s = -1, ok = 0;
    if (getaddrinfo(server, port ? port : "1433", &hints, &ai) == 0) {
        s = socket(ai->ai_family, SOCK_STREAM, 0);
        ok = s >= 0 && connect(s, ai->ai_addr, ai->ai_addrlen) == 0;
        freeaddrinfo(ai);
    }
    if (!ok) { if (s >= 0) close(s); return fail(code, msg, "08001", "Unable to connect to the SQL Server"); }

    unsigned char prelogin[] = { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 0, 0, 0, 0, 0, 0, 2 }, reply[8192], login[2048] = { 0 };
    int at = 94, rc = 0, offs[] = { 40, 44, 68 }; /* LOGIN7: user name, password, database */
    const char *vals[] = { uid, pwd, database };
    for (int i = 0; i < 3; i++) {
        int len = wide(login + at, vals[i], offs[i] == 44);
        login[offs[i]] = at; login[offs[i] + 1] = at >> 8; login[offs[i] + 2] = len / 2;
        at += len;
    }
    login[0] = at; login[1] = at >> 8; login[4] = 4; login[7] = 0x74; login[9] = 0x10; /* length, TDS 7.4, packet size 4096 */
    if (exchange(s, 18, prelogin, sizeof prelogin, reply, sizeof reply) < 0 || exchange(s, 16, login, at, reply, sizeof reply) < 0)
        rc = fail(code, msg, "08001", "Unable to log in to the SQL Server");
    else if (all == 0) {
        char sql[600];
        snprintf(sql, sizeof sql, *db == '[' ? "CREATE DATABASE %s" : "CREATE DATABASE [%s]", db); /* 072 passes the name bracketed */
        rc = batch(s, sql, code, msg);
    } else {
        char sql[65536], col[1024], name[256], dtype[64], dlen[32], nullable[16], key[16], ty[128];
        FILE *f = fopen(xml, "r");
        static char doc[1 << 20];
        doc[f ? fread(doc, 1, sizeof doc - 1, f) : 0] = 0;
        if (f) fclose(f); else rc = fail(code, msg, "HY000", "Cannot open the schema file");
        snprintf(sql, sizeof sql, "USE [%s]", db);
        if (!rc) rc = batch(s, sql, code, msg);
        for (char *t = doc; !rc && (t = strstr(t, "<Table ")); t++) {
            char *end = strstr(t, "</Table>"), *self = strstr(t, "/>");
            if (!end || (self && self < end && !memchr(t, '>', self - t))) end = self;
            get(t, end, "Name", 0, name, sizeof name);
            int cols = 0;
            snprintf(sql, sizeof sql, "CREATE TABLE [%s].[%s] (", owner, name);
            for (char *a = t; (a = strstr(a, "<Attribute ")) && (!end || a < end); a++) {
                get(a, NULL, "Name", 0, col, sizeof col); get(a, NULL, "DataType", 0, dtype, sizeof dtype);
                get(a, NULL, "DataLength", 0, dlen, sizeof dlen); get(a, NULL, "Nullable", 0, nullable, sizeof nullable);
                get(a, NULL, "KeyType", 0, key, sizeof key);
                snprintf(sql + strlen(sql), sizeof sql - strlen(sql), "%s[%s] %s %sNULL%s", cols++ ? ", " : "", col,
                         sqltype(dtype, dlen, ty), strcmp(nullable, "true") ? "NOT " : "", strcmp(key, "primary") ? "" : " PRIMARY KEY");
            }
            strcat(sql, ")");
            if (cols) rc = batch(s, sql, code, msg);
        }
    }
    close(s);
    if (!rc) { strcpy(code, "00000"); *msg = 0; }
    return rc;
}

int initRelation(const char *user, const char *dsn, const char *uid, const char *pwd, char *code, char *msg)
{
    *code = *msg = 0;
    return 0;
}

/* InitNSDebug (the installer engine 072 calls it when it loads the DLL): names the DLL's debug log;
   the stand-in keeps no log. */
void InitNSDebug(const char *logName, const char *logFile, int level)
{
    (void)logName; (void)logFile; (void)level;
}

/* CreateDS (072's database step) records the data source in DataSource.xml with the password encrypted by
   the DLL's own cipher, which can't be had here: it answers 1 (failed), so the step takes its failure path. */
int CreateDS(const char *file, const char *dsn, const char *uid, const char *pwd)
{
    (void)file; (void)dsn; (void)uid; (void)pwd;
    return 1;
}
