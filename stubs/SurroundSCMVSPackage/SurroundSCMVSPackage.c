/*
 * Stand-in for the native Surround SCM client library SurroundSCMVSPackage.dll, which the package
 * calls through P/Invoke (src/SSCMVSIPImportedFunctions.cs). Built to libSurroundSCMVSPackage.so.
 *
 * Instead of talking to a Surround SCM server it keeps a small file-based repository under the
 * folder named by $SSCM_REPO_ROOT, reads the answers the real client asks in dialogs from
 * $SSCM_REPO_ROOT/answers (key=value lines, else the defaults) and prints a plain text
 * result where the real client shows a window. Only the 46 functions the package calls are
 * exported.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <fnmatch.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <time.h>
#include <unistd.h>

typedef int32_t BOOL32; /* [MarshalAs(Bool)] bool: 4 bytes */
typedef uint8_t BOOL8;  /* C# unsafe bool*: 1 byte */

/* SSCMVSIPErrorCode values (src/SSCMVSIPDefines.cs) */
enum {
    CMD_OK = 0,
    CMD_NOT_ALLOWED = 5,
    CMD_SERVER_NOT_FOUND = 9,
    CMD_COMMUNICATION_ERR = 10,
    CMD_INVALID_PARAMETER = 11,
    CMD_UNSUPPORTED_COMMAND = 15,
    CMD_MERGE_CONFLICT_WARNING = 24,
    CMD_ERROR_CREATING_DIRECTORY = 27,
    CMD_CHECKIN_FAILED = 39,
    CMD_NO_WORKING_DIR = 46,
    CMD_FILE_NOT_CHECKED_OUT = 53,
    CMD_FILE_ALREADY_EXISTS = 57,
    CMD_INVALID_FILE_TYPE_FOR_MERGE = 64,
    CMD_DELETE_FAILED_CHECKED_OUT = 70,
    CMD_OPERATION_CANCELLED = 76,
    CMD_CHECKED_OUT_TO_ANOTHER = 93,
    CMD_RENAME_CHECKED_OUT = 146,
    CMD_RENAME_EXISTS = 151,
    CMD_FILE_NOT_FOUND = 200,
    CMD_NO_WORKFLOW = 237
};

/* SSCMVSIPFileStatus flags (src/SSCMVSIPFileStatus.cs) */
enum {
    ST_CONTROLLED = 1,
    ST_OUTBYUSER = 2,
    ST_OUTOTHER = 4,
    ST_OUTMULTIPLE = 8,
    ST_OUTEXCLUSIVE = 0x40,
    ST_MODIFIED = 0x200
};

#define DEFAULT_OPTIONS "force=0;exclusive=0;keeplocal=0"
#define DEFAULT_WORKFLOW "1\tDevelopment\t2\n2\tReview\t1,3\n3\tReleased\t1\n"
#define DEFAULT_IGNORE "bin\nobj\n.vs\n*.suo\n*.user\n"
#define OUT_MAX 255       /* text bytes for a StringBuilder(256) buffer (257 bytes with the NUL) */
#define STATE_SLOT_MAX 39 /* a 40-byte name slot of VsipGetWorkflowStateInfos */

/* The one static context: its address is handed out by VsipInitialize and
 * VsipResetProjectMappings, it is never freed and incoming context values are never read. */
static struct sscm_context {
    pthread_mutex_t lock;
    int user_set;
    char user[256];
    char *batch_comment;
    char *batch_options;
} g_ctx = { PTHREAD_MUTEX_INITIALIZER, 0, "", NULL, NULL };

/* ---------------------------------------------------------------------------------------------
 * Small helpers
 * ------------------------------------------------------------------------------------------- */

static void *xmalloc(size_t n)
{
    void *p = malloc(n ? n : 1);
    if (!p) abort();
    return p;
}

static void *xrealloc(void *p, size_t n)
{
    p = realloc(p, n ? n : 1);
    if (!p) abort();
    return p;
}

static char *xstrdup(const char *s)
{
    return strcpy(xmalloc(strlen(s) + 1), s);
}

static char *xstrndup(const char *s, size_t n)
{
    char *p = xmalloc(n + 1);
    memcpy(p, s, n);
    p[n] = 0;
    return p;
}

static char *xfmt(const char *fmt, ...)
{
    va_list ap;
    char *s;
    va_start(ap, fmt);
    if (vasprintf(&s, fmt, ap) < 0) abort();
    va_end(ap);
    return s;
}

static int ends_with(const char *s, const char *suffix)
{
    size_t n = strlen(s), k = strlen(suffix);
    return n >= k && strcmp(s + n - k, suffix) == 0;
}

static char *trim(char *s)
{
    while (*s && isspace((unsigned char)*s)) s++;
    size_t n = strlen(s);
    while (n > 0 && isspace((unsigned char)s[n - 1])) s[--n] = 0;
    return s;
}

/* growable byte buffer, always NUL-terminated */
typedef struct {
    char *p;
    size_t n, cap;
} sbuf;

static void sb_add(sbuf *b, const char *s, size_t n)
{
    if (b->n + n + 1 > b->cap) {
        b->cap = (b->n + n + 1) * 2;
        b->p = xrealloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
}

static void sb_str(sbuf *b, const char *s)
{
    sb_add(b, s, strlen(s));
}

static void sb_fmt(sbuf *b, const char *fmt, ...)
{
    va_list ap;
    char *s;
    va_start(ap, fmt);
    if (vasprintf(&s, fmt, ap) < 0) abort();
    va_end(ap);
    sb_str(b, s);
    free(s);
}

/* a value inside a TAB-separated line: TAB, CR and LF are written as a space */
static void sb_field(sbuf *b, const char *s)
{
    for (; s && *s; s++) {
        char c = (*s == '\t' || *s == '\r' || *s == '\n') ? ' ' : *s;
        sb_add(b, &c, 1);
    }
}

/* Writes s into a caller's StringBuilder buffer: at most max bytes of text plus the NUL, never
 * splitting a UTF-8 sequence. */
static void put_text(char *dst, size_t max, const char *s)
{
    if (!dst) return;
    if (!s) s = "";
    size_t n = strlen(s);
    if (n > max) {
        n = max;
        while (n > 0 && ((unsigned char)s[n] & 0xC0) == 0x80) n--;
    }
    memcpy(dst, s, n);
    dst[n] = 0;
}

static void say(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vprintf(fmt, ap);
    va_end(ap);
    putchar('\n');
    fflush(stdout);
}

static void now_text(char *buf, size_t n, const char *fmt)
{
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    strftime(buf, n, fmt, &tm);
}

static int is_url(const char *s)
{
    return s && strstr(s, "://") != NULL;
}

/* ---------------------------------------------------------------------------------------------
 * Files
 * ------------------------------------------------------------------------------------------- */

/* whole file, NUL-terminated; NULL if it cannot be read */
static char *read_file(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    sbuf b = { 0 };
    char tmp[65536];
    size_t k;
    while ((k = fread(tmp, 1, sizeof tmp, f)) > 0) sb_add(&b, tmp, k);
    int err = ferror(f);
    fclose(f);
    if (err) {
        free(b.p);
        return NULL;
    }
    if (!b.p) b.p = xstrdup("");
    if (len) *len = b.n;
    return b.p;
}

/* writes <path>.tmp and renames it over <path> */
static int write_file(const char *path, const char *data, size_t len)
{
    char *tmp = xfmt("%s.tmp", path);
    unlink(tmp);
    int fd = open(tmp, O_WRONLY | O_CREAT | O_TRUNC, 0666);
    int ok = fd >= 0;
    if (ok) {
        size_t off = 0;
        while (off < len) {
            ssize_t w = write(fd, data + off, len - off);
            if (w < 0 && errno == EINTR) continue;
            if (w <= 0) {
                ok = 0;
                break;
            }
            off += (size_t)w;
        }
        if (close(fd) != 0) ok = 0;
    }
    if (ok && rename(tmp, path) != 0) ok = 0;
    if (!ok) unlink(tmp);
    free(tmp);
    return ok;
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int is_file(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

static int is_readonly(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && !(st.st_mode & 0222);
}

static void set_readonly(const char *path)
{
    struct stat st;
    if (stat(path, &st) == 0) chmod(path, (st.st_mode & 07777) & ~0222);
}

static void set_writable(const char *path)
{
    struct stat st;
    if (stat(path, &st) == 0) chmod(path, (st.st_mode & 07777) | 0200);
}

static int mkdir_p(const char *path)
{
    if (!path || !*path) return 0;
    char *p = xstrdup(path);
    int ok = 1;
    for (char *s = p + 1;; s++) {
        if (*s == '/' || *s == 0) {
            char c = *s;
            *s = 0;
            if (mkdir(p, 0777) != 0 && errno != EEXIST) ok = 0;
            *s = c;
            if (!c || !ok) break;
        }
    }
    free(p);
    return ok && is_dir(path);
}

static int cmp_str(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* names in a folder (without . and ..), in name order */
static int list_dir(const char *path, char ***names)
{
    *names = NULL;
    DIR *d = opendir(path);
    if (!d) return 0;
    int n = 0, cap = 0;
    struct dirent *e;
    while ((e = readdir(d)) != NULL) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        if (n == cap) *names = xrealloc(*names, (cap = cap ? cap * 2 : 16) * sizeof(char *));
        (*names)[n++] = xstrdup(e->d_name);
    }
    closedir(d);
    qsort(*names, (size_t)n, sizeof(char *), cmp_str);
    return n;
}

static void free_list(char **v, int n)
{
    for (int i = 0; i < n; i++) free(v[i]);
    free(v);
}

/* ---------------------------------------------------------------------------------------------
 * Paths
 * ------------------------------------------------------------------------------------------- */

/* '\' -> '/', repeated '/' collapsed, '.' segments and a trailing '/' dropped.
 * *endsep tells whether the path ended in a separator. */
static char *map_path(const char *in, int *endsep)
{
    size_t n = strlen(in);
    char *out = xmalloc(n + 2);
    size_t o = 0;
    if (endsep) *endsep = n > 0 && (in[n - 1] == '/' || in[n - 1] == '\\');
    if (in[0] == '/' || in[0] == '\\') out[o++] = '/';
    const char *s = in;
    for (;;) {
        while (*s == '/' || *s == '\\') s++;
        const char *e = s;
        while (*e && *e != '/' && *e != '\\') e++;
        size_t k = (size_t)(e - s);
        if (k == 0) break;
        if (!(k == 1 && s[0] == '.')) {
            if (o > 0 && out[o - 1] != '/') out[o++] = '/';
            memcpy(out + o, s, k);
            o += k;
        }
        s = e;
    }
    out[o] = 0;
    return out;
}

/* Windows form: '/' -> '\' */
static char *win_path(const char *p)
{
    char *w = xstrdup(p);
    for (char *s = w; *s; s++)
        if (*s == '/') *s = '\\';
    return w;
}

static char *path_dir(const char *p)
{
    const char *s = strrchr(p, '/');
    if (!s) return xstrdup("");
    if (s == p) return xstrdup("/");
    return xstrndup(p, (size_t)(s - p));
}

static const char *path_base(const char *p)
{
    const char *s = strrchr(p, '/');
    return s ? s + 1 : p;
}

static char *path_join(const char *a, const char *b)
{
    if (!*a) return xstrdup(b);
    if (!*b) return xstrdup(a);
    return a[strlen(a) - 1] == '/' ? xfmt("%s%s", a, b) : xfmt("%s/%s", a, b);
}

/* "its folder" of a solution or project path: the path itself if it ends in a separator,
 * else its folder part */
static char *folder_of(const char *path)
{
    int endsep;
    char *m = map_path(path, &endsep);
    if (endsep) return m;
    char *d = path_dir(m);
    free(m);
    return d;
}

/* ---------------------------------------------------------------------------------------------
 * Root, answers, options
 * ------------------------------------------------------------------------------------------- */

/* The root, created on first use with the default workflow and ignore files; NULL if unusable. */
static char *root_open(void)
{
    const char *r = getenv("SSCM_REPO_ROOT");
    if (!r || !*r) return NULL;
    char *root = map_path(r, NULL);
    char *branches = path_join(root, "branches");
    int ok = *root && mkdir_p(root) && mkdir_p(branches);
    free(branches);
    if (!ok) {
        free(root);
        return NULL;
    }
    char *wf = path_join(root, "workflow"), *ig = path_join(root, "ignore");
    if (access(wf, F_OK) != 0) write_file(wf, DEFAULT_WORKFLOW, strlen(DEFAULT_WORKFLOW));
    if (access(ig, F_OK) != 0) write_file(ig, DEFAULT_IGNORE, strlen(DEFAULT_IGNORE));
    free(wf);
    free(ig);
    return root;
}

/* The answer for key from <root>/answers (last occurrence wins), or NULL; an empty value counts
 * as no answer. */
static char *answer(const char *root, const char *key)
{
    if (!root) return NULL;
    char *path = path_join(root, "answers");
    char *data = read_file(path, NULL);
    free(path);
    if (!data) return NULL;
    char *val = NULL, *save = NULL;
    for (char *line = strtok_r(data, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *eq = strchr(line, '=');
        if (!eq) continue;
        *eq = 0;
        if (strcmp(trim(line), key) == 0) {
            free(val);
            val = xstrdup(trim(eq + 1));
        }
    }
    free(data);
    if (val && !*val) {
        free(val);
        val = NULL;
    }
    return val;
}

/* the user fixed by the last VsipConnect; before that the `user` answer or its default */
static char *current_user(const char *root)
{
    if (g_ctx.user_set) return xstrdup(g_ctx.user);
    char *a = answer(root, "user");
    if (a) return a;
    const char *u = getenv("USER");
    return xstrdup(u && *u ? u : "user");
}

/* option key is on (=1) in a `key=value;...` string */
static int option_on(const char *options, const char *key)
{
    if (!options) return 0;
    char *copy = xstrdup(options), *save = NULL;
    int on = 0;
    for (char *kv = strtok_r(copy, ";", &save); kv; kv = strtok_r(NULL, ";", &save)) {
        char *eq = strchr(kv, '=');
        if (!eq) continue;
        *eq = 0;
        if (strcmp(trim(kv), key) == 0) on = strcmp(trim(eq + 1), "1") == 0;
    }
    free(copy);
    return on;
}

/* ---------------------------------------------------------------------------------------------
 * Bindings
 * ------------------------------------------------------------------------------------------- */

typedef struct {
    char *folder, *branch, *repo;
} binding;

typedef struct {
    binding *v;
    int n;
} bindings;

static int split_tabs(char *line, char **f, int max)
{
    int n = 0;
    f[n++] = line;
    for (char *s = line; *s && n < max; s++)
        if (*s == '\t') {
            *s = 0;
            f[n++] = s + 1;
        }
    return n;
}

static void binds_load(const char *root, bindings *b)
{
    b->v = NULL;
    b->n = 0;
    char *path = path_join(root, "bindings");
    char *data = read_file(path, NULL);
    free(path);
    if (!data) return;
    char *save = NULL;
    for (char *line = strtok_r(data, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *f[3] = { 0 };
        int k = split_tabs(line, f, 3);
        if (!*f[0]) continue;
        b->v = xrealloc(b->v, (size_t)(b->n + 1) * sizeof(binding));
        b->v[b->n].folder = xstrdup(f[0]);
        b->v[b->n].branch = xstrdup(k > 1 ? f[1] : "");
        b->v[b->n].repo = xstrdup(k > 2 ? f[2] : "");
        b->n++;
    }
    free(data);
}

static void binds_free(bindings *b)
{
    for (int i = 0; i < b->n; i++) {
        free(b->v[i].folder);
        free(b->v[i].branch);
        free(b->v[i].repo);
    }
    free(b->v);
    b->v = NULL;
    b->n = 0;
}

static int binds_save(const char *root, const bindings *b)
{
    sbuf s = { 0 };
    for (int i = 0; i < b->n; i++) {
        sb_field(&s, b->v[i].folder);
        sb_str(&s, "\t");
        sb_field(&s, b->v[i].branch);
        sb_str(&s, "\t");
        sb_field(&s, b->v[i].repo);
        sb_str(&s, "\n");
    }
    char *path = path_join(root, "bindings");
    int ok = write_file(path, s.p ? s.p : "", s.n);
    free(path);
    free(s.p);
    return ok;
}

/* replaces the line for exactly that folder, or appends one */
static void binds_set(bindings *b, const char *folder, const char *branch, const char *repo)
{
    for (int i = 0; i < b->n; i++)
        if (strcmp(b->v[i].folder, folder) == 0) {
            free(b->v[i].branch);
            free(b->v[i].repo);
            b->v[i].branch = xstrdup(branch);
            b->v[i].repo = xstrdup(repo);
            return;
        }
    b->v = xrealloc(b->v, (size_t)(b->n + 1) * sizeof(binding));
    b->v[b->n].folder = xstrdup(folder);
    b->v[b->n].branch = xstrdup(branch);
    b->v[b->n].repo = xstrdup(repo);
    b->n++;
}

static void binds_remove(bindings *b, const char *folder)
{
    for (int i = 0; i < b->n;)
        if (strcmp(b->v[i].folder, folder) == 0) {
            free(b->v[i].folder);
            free(b->v[i].branch);
            free(b->v[i].repo);
            memmove(&b->v[i], &b->v[i + 1], (size_t)(b->n - i - 1) * sizeof(binding));
            b->n--;
        } else
            i++;
}

/* Resolves a (mapped) folder: the line for it or for its nearest ancestor wins. Returns 1 when
 * bound, with malloc'd branch and repository (the line's repository + the remaining components). */
static int binds_resolve(const bindings *b, const char *folder, char **branch, char **repo)
{
    int best = -1;
    size_t bestlen = 0;
    for (int i = 0; i < b->n; i++) {
        const char *lf = b->v[i].folder;
        size_t k = strlen(lf);
        int match = strcmp(folder, lf) == 0 ||
                    (k > 0 && strncmp(folder, lf, k) == 0 && (folder[k] == '/' || lf[k - 1] == '/'));
        if (match && (best < 0 || k >= bestlen)) {
            best = i;
            bestlen = k;
        }
    }
    if (best < 0) return 0;
    const binding *x = &b->v[best];
    if (!*x->branch || !*x->repo) return 0; /* unbound marker */
    const char *rest = folder + bestlen;
    while (*rest == '/') rest++;
    if (branch) *branch = xstrdup(x->branch);
    if (repo) *repo = *rest ? xfmt("%s/%s", x->repo, rest) : xstrdup(x->repo);
    return 1;
}

/* ---------------------------------------------------------------------------------------------
 * Records and meta
 * ------------------------------------------------------------------------------------------- */

typedef struct {
    char *user;
    int exclusive;
    int base;
} checkout;

typedef struct {
    int tip, deleted, has_state;
    uint32_t state;
    checkout *outs;
    int nouts;
    char **rest; /* label, issue and hist lines, in the order they happened */
    int nrest;
} meta;

static int meta_load(const char *rec, meta *m)
{
    memset(m, 0, sizeof *m);
    char *path = path_join(rec, "meta");
    char *data = read_file(path, NULL);
    free(path);
    if (!data) return 0;
    char *save = NULL;
    for (char *line = strtok_r(data, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *copy = xstrdup(line);
        char *f[6] = { 0 };
        int k = split_tabs(line, f, 6);
        if (!strcmp(f[0], "tip") && k > 1)
            m->tip = atoi(f[1]);
        else if (!strcmp(f[0], "deleted") && k > 1)
            m->deleted = atoi(f[1]);
        else if (!strcmp(f[0], "state") && k > 1) {
            m->has_state = 1;
            m->state = (uint32_t)strtoul(f[1], NULL, 10);
        } else if (!strcmp(f[0], "out") && k > 3) {
            m->outs = xrealloc(m->outs, (size_t)(m->nouts + 1) * sizeof(checkout));
            m->outs[m->nouts].user = xstrdup(f[1]);
            m->outs[m->nouts].exclusive = atoi(f[2]);
            m->outs[m->nouts].base = atoi(f[3]);
            m->nouts++;
        } else if (!strcmp(f[0], "label") || !strcmp(f[0], "issue") || !strcmp(f[0], "hist")) {
            m->rest = xrealloc(m->rest, (size_t)(m->nrest + 1) * sizeof(char *));
            m->rest[m->nrest++] = copy;
            copy = NULL;
        }
        free(copy);
    }
    free(data);
    return 1;
}

static void meta_free(meta *m)
{
    for (int i = 0; i < m->nouts; i++) free(m->outs[i].user);
    free(m->outs);
    free_list(m->rest, m->nrest);
    memset(m, 0, sizeof *m);
}

static int meta_save(const char *rec, const meta *m)
{
    sbuf s = { 0 };
    sb_fmt(&s, "tip\t%d\ndeleted\t%d\n", m->tip, m->deleted ? 1 : 0);
    if (m->has_state) sb_fmt(&s, "state\t%u\n", m->state);
    for (int i = 0; i < m->nouts; i++) {
        sb_str(&s, "out\t");
        sb_field(&s, m->outs[i].user);
        sb_fmt(&s, "\t%d\t%d\n", m->outs[i].exclusive ? 1 : 0, m->outs[i].base);
    }
    for (int i = 0; i < m->nrest; i++) {
        sb_str(&s, m->rest[i]);
        sb_str(&s, "\n");
    }
    char *path = path_join(rec, "meta");
    int ok = write_file(path, s.p, s.n);
    free(path);
    free(s.p);
    return ok;
}

/* appends a label/issue/hist line: type, then the NULL-terminated fields */
static void meta_add(meta *m, const char *type, ...)
{
    sbuf s = { 0 };
    sb_str(&s, type);
    va_list ap;
    va_start(ap, type);
    const char *f;
    while ((f = va_arg(ap, const char *)) != NULL) {
        sb_str(&s, "\t");
        sb_field(&s, f);
    }
    va_end(ap);
    m->rest = xrealloc(m->rest, (size_t)(m->nrest + 1) * sizeof(char *));
    m->rest[m->nrest++] = s.p;
}

/* appends a hist line for the current time */
static void meta_hist(meta *m, int version, const char *user, const char *action, const char *comment)
{
    char t[32], v[16];
    now_text(t, sizeof t, "%Y-%m-%d %H:%M:%S");
    snprintf(v, sizeof v, "%d", version);
    meta_add(m, "hist", v, t, user, action, comment ? comment : "", (const char *)NULL);
}

static int find_out(const meta *m, const char *user)
{
    for (int i = 0; i < m->nouts; i++)
        if (strcmp(m->outs[i].user, user) == 0) return i;
    return -1;
}

static void drop_out(meta *m, int i)
{
    free(m->outs[i].user);
    memmove(&m->outs[i], &m->outs[i + 1], (size_t)(m->nouts - i - 1) * sizeof(checkout));
    m->nouts--;
}

static char *version_path(const char *rec, int v)
{
    return xfmt("%s/%d", rec, v);
}

static char *read_version(const char *rec, int v, size_t *len)
{
    char *p = version_path(rec, v);
    char *d = read_file(p, len);
    free(p);
    return d;
}

static int same_bytes(const char *a, size_t alen, const char *b, size_t blen)
{
    return a && b && alen == blen && memcmp(a, b, alen) == 0;
}

/* the local file exists and holds exactly version v */
static int local_equals_version(const char *local, const char *rec, int v)
{
    size_t a = 0, b = 0;
    char *x = read_file(local, &a), *y = read_version(rec, v, &b);
    int eq = same_bytes(x, a, y, b);
    free(x);
    free(y);
    return eq;
}

/* replaces a local file with version v of a record; parents are created */
static int write_local_version(const char *local, const char *rec, int v)
{
    size_t len = 0;
    char *data = read_version(rec, v, &len);
    if (!data) return 0;
    char *dir = path_dir(local);
    if (*dir) mkdir_p(dir);
    free(dir);
    int ok = write_file(local, data, len);
    free(data);
    return ok;
}

/* A local file path as the package hands it: mapped path, folder, binding, record and meta. */
typedef struct {
    char *local;  /* mapped local path */
    char *dir;    /* its folder */
    const char *name;
    int folder;   /* ended in a separator */
    int bound;
    char *branch, *repo; /* of its folder */
    char *rec;           /* record folder (bound files only) */
    int has_meta;
    meta m;
} fileref;

static int fref_open(const char *root, const bindings *b, const char *path, fileref *f)
{
    memset(f, 0, sizeof *f);
    if (!root || !path || !*path || is_url(path)) return 0;
    f->local = map_path(path, &f->folder);
    f->dir = path_dir(f->local);
    f->name = path_base(f->local);
    if (f->folder || !*f->name) {
        f->folder = 1;
        return 1;
    }
    f->bound = binds_resolve(b, f->dir, &f->branch, &f->repo);
    if (f->bound && !ends_with(f->name, ",v")) {
        f->rec = xfmt("%s/branches/%s/%s/%s,v", root, f->branch, f->repo, f->name);
        f->has_meta = meta_load(f->rec, &f->m);
    }
    return 1;
}

static void fref_close(fileref *f)
{
    free(f->local);
    free(f->dir);
    free(f->branch);
    free(f->repo);
    free(f->rec);
    meta_free(&f->m);
    memset(f, 0, sizeof *f);
}

static int fref_controlled(const fileref *f)
{
    return f->has_meta && !f->m.deleted;
}

/* <branch>:<repository>/<name> */
static char *fref_id(const fileref *f)
{
    return xfmt("%s:%s/%s", f->branch, f->repo, f->name);
}

/* ---------------------------------------------------------------------------------------------
 * Workflow and ignore
 * ------------------------------------------------------------------------------------------- */

typedef struct {
    uint32_t id;
    char *name;
    uint32_t *targets;
    int ntargets;
} wfstate;

typedef struct {
    wfstate *v;
    int n;
} workflow;

static void wf_load(const char *root, workflow *w)
{
    w->v = NULL;
    w->n = 0;
    if (!root) return;
    char *path = path_join(root, "workflow");
    char *data = read_file(path, NULL);
    free(path);
    if (!data) return;
    char *save = NULL;
    for (char *line = strtok_r(data, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *f[3] = { 0 };
        int k = split_tabs(line, f, 3);
        if (!*trim(f[0])) continue;
        w->v = xrealloc(w->v, (size_t)(w->n + 1) * sizeof(wfstate));
        wfstate *s = &w->v[w->n++];
        s->id = (uint32_t)strtoul(f[0], NULL, 10);
        s->name = xstrdup(k > 1 ? trim(f[1]) : "");
        s->targets = NULL;
        s->ntargets = 0;
        char *save2 = NULL;
        for (char *t = k > 2 ? strtok_r(f[2], ",", &save2) : NULL; t; t = strtok_r(NULL, ",", &save2)) {
            if (!*trim(t)) continue;
            s->targets = xrealloc(s->targets, (size_t)(s->ntargets + 1) * sizeof(uint32_t));
            s->targets[s->ntargets++] = (uint32_t)strtoul(t, NULL, 10);
        }
    }
    free(data);
}

static void wf_free(workflow *w)
{
    for (int i = 0; i < w->n; i++) {
        free(w->v[i].name);
        free(w->v[i].targets);
    }
    free(w->v);
    w->v = NULL;
    w->n = 0;
}

static wfstate *wf_find(const workflow *w, uint32_t id)
{
    for (int i = 0; i < w->n; i++)
        if (w->v[i].id == id) return &w->v[i];
    return NULL;
}

static wfstate *wf_find_name(const workflow *w, const char *name)
{
    for (int i = 0; i < w->n; i++)
        if (strcmp(w->v[i].name, name) == 0) return &w->v[i];
    return NULL;
}

/* the file's state: meta `state`, else the initial state (w->n > 0) */
static uint32_t wf_file_state(const workflow *w, const meta *m)
{
    return m->has_state ? m->state : w->v[0].id;
}

static int path_ignored(const char *root, const char *path)
{
    if (!root || !path) return 0;
    char *ipath = path_join(root, "ignore");
    char *patterns = read_file(ipath, NULL);
    free(ipath);
    if (!patterns) return 0;
    char *mapped = map_path(path, NULL);
    int hit = 0;
    char *save = NULL;
    for (char *p = strtok_r(patterns, "\n", &save); p && !hit; p = strtok_r(NULL, "\n", &save)) {
        size_t n = strlen(p);
        if (n > 0 && p[n - 1] == '\r') p[--n] = 0;
        if (!*p || *p == '#') continue;
        char *copy = xstrdup(mapped), *save2 = NULL;
        for (char *c = strtok_r(copy, "/", &save2); c && !hit; c = strtok_r(NULL, "/", &save2))
            hit = fnmatch(p, c, 0) == 0;
        free(copy);
    }
    free(mapped);
    free(patterns);
    return hit;
}

/* ---------------------------------------------------------------------------------------------
 * Walking the store
 * ------------------------------------------------------------------------------------------- */

/* Called once per repository folder with the names of its records (without ",v"), in name order. */
typedef void (*folder_visit)(const char *branch, const char *repo, const char *dir, char **files,
                             int nfiles, void *arg);

static void walk_repo(const char *branch, const char *repo, const char *dir, folder_visit fn, void *arg)
{
    char **names;
    int n = list_dir(dir, &names);
    char **files = xmalloc((size_t)(n + 1) * sizeof(char *));
    int nfiles = 0;
    for (int i = 0; i < n; i++) {
        char *full = path_join(dir, names[i]);
        if (is_dir(full) && ends_with(names[i], ",v"))
            files[nfiles++] = xstrndup(names[i], strlen(names[i]) - 2);
        free(full);
    }
    if (*repo) fn(branch, repo, dir, files, nfiles, arg);
    free_list(files, nfiles);
    for (int i = 0; i < n; i++) {
        char *full = path_join(dir, names[i]);
        if (is_dir(full) && !ends_with(names[i], ",v")) {
            char *sub = *repo ? xfmt("%s/%s", repo, names[i]) : xstrdup(names[i]);
            walk_repo(branch, sub, full, fn, arg);
            free(sub);
        }
        free(full);
    }
    free_list(names, n);
}

/* every branch; branch_fn (optional) is called before each branch's folders */
static void walk_all(const char *root, void (*branch_fn)(const char *, void *), folder_visit fn, void *arg)
{
    char *bdir = path_join(root, "branches");
    char **branches;
    int nb = list_dir(bdir, &branches);
    for (int i = 0; i < nb; i++) {
        char *full = path_join(bdir, branches[i]);
        if (is_dir(full)) {
            if (branch_fn) branch_fn(branches[i], arg);
            walk_repo(branches[i], "", full, fn, arg);
        }
        free(full);
    }
    free_list(branches, nb);
    free(bdir);
}

/* ---------------------------------------------------------------------------------------------
 * Text comparison: lines split on '\n', longest common subsequence
 * ------------------------------------------------------------------------------------------- */

typedef struct {
    const char *s;
    size_t n;
} line;

typedef struct {
    line *v;
    int n;
} lines;

static int is_binary(const char *data, size_t len)
{
    return data && memchr(data, 0, len) != NULL;
}

static void split_lines(const char *data, size_t len, lines *L)
{
    L->v = NULL;
    L->n = 0;
    size_t start = 0;
    for (size_t i = 0; data && i <= len; i++) {
        if (i == len && start == len) break; /* no empty last line after a final '\n' */
        if (i == len || data[i] == '\n') {
            L->v = xrealloc(L->v, (size_t)(L->n + 1) * sizeof(line));
            L->v[L->n].s = data + start;
            L->v[L->n].n = i - start;
            L->n++;
            start = i + 1;
        }
    }
}

static int line_eq(const line *a, const line *b)
{
    return a->n == b->n && memcmp(a->s, b->s, a->n) == 0;
}

/* ma[i] = the line of B matched to A's line i, or -1; mb likewise */
static void lcs_match(const lines *A, const lines *B, int *ma, int *mb)
{
    int n = A->n, m = B->n;
    for (int i = 0; i < n; i++) ma[i] = -1;
    for (int j = 0; j < m; j++) mb[j] = -1;
    int pre = 0;
    while (pre < n && pre < m && line_eq(&A->v[pre], &B->v[pre])) {
        ma[pre] = mb[pre] = pre;
        pre++;
    }
    int suf = 0;
    while (suf < n - pre && suf < m - pre && line_eq(&A->v[n - 1 - suf], &B->v[m - 1 - suf])) {
        ma[n - 1 - suf] = m - 1 - suf;
        mb[m - 1 - suf] = n - 1 - suf;
        suf++;
    }
    size_t N = (size_t)(n - pre - suf), M = (size_t)(m - pre - suf);
    if (N == 0 || M == 0 || (N + 1) * (M + 1) > 50000000u) return;
    int *t = xmalloc((N + 1) * (M + 1) * sizeof(int));
#define T(i, j) t[(size_t)(i) * (M + 1) + (size_t)(j)]
    for (size_t i = N + 1; i-- > 0;)
        for (size_t j = M + 1; j-- > 0;) {
            if (i == N || j == M)
                T(i, j) = 0;
            else if (line_eq(&A->v[pre + i], &B->v[pre + j]))
                T(i, j) = T(i + 1, j + 1) + 1;
            else
                T(i, j) = T(i + 1, j) > T(i, j + 1) ? T(i + 1, j) : T(i, j + 1);
        }
    size_t i = 0, j = 0;
    while (i < N && j < M) {
        if (line_eq(&A->v[pre + i], &B->v[pre + j]) && T(i, j) == T(i + 1, j + 1) + 1) {
            ma[pre + i] = (int)(pre + j);
            mb[pre + j] = (int)(pre + i);
            i++;
            j++;
        } else if (T(i + 1, j) >= T(i, j + 1))
            i++;
        else
            j++;
    }
#undef T
    free(t);
}

/* ---------------------------------------------------------------------------------------------
 * 6.1 Connection and session
 * ------------------------------------------------------------------------------------------- */

static int do_initialize(void **pctx)
{
    if (pctx) *pctx = &g_ctx;
    return CMD_OK;
}

static int do_connect(char *name, char *server, BOOL8 *lazy)
{
    if (lazy) *lazy = 0;
    char *root = root_open();
    if (!root) return CMD_SERVER_NOT_FOUND;
    char *c = answer(root, "connect");
    int cancel = c && strcmp(c, "cancel") == 0;
    free(c);
    if (cancel) {
        free(root);
        return CMD_OPERATION_CANCELLED;
    }
    g_ctx.user_set = 0;
    char *user = current_user(root);
    put_text(g_ctx.user, sizeof g_ctx.user - 1, user);
    g_ctx.user_set = 1;
    put_text(name, OUT_MAX, g_ctx.user);
    put_text(server, OUT_MAX, root);
    free(user);
    free(root);
    return CMD_OK;
}

static int do_context_menu_defaults(int max, int *defaults)
{
    static const int ids[] = { 3, 4, 5, 6, 7, 10, 11, 12, 17, 19, 22, 0 };
    for (int i = 0; defaults && i < max && i < (int)(sizeof ids / sizeof ids[0]); i++) defaults[i] = ids[i];
    return CMD_OK;
}

static int do_uninitialize(void)
{
    free(g_ctx.batch_comment);
    free(g_ctx.batch_options);
    g_ctx.batch_comment = g_ctx.batch_options = NULL;
    return CMD_OK;
}

static int do_refresh_connection(void)
{
    char *root = root_open();
    int r = root ? CMD_OK : CMD_COMMUNICATION_ERR;
    free(root);
    return r;
}

static void scc_branch(const char *branch, void *arg)
{
    (void)arg;
    say("Branch %s", branch);
}

static void scc_folder(const char *branch, const char *repo, const char *dir, char **files, int nfiles, void *arg)
{
    (void)branch;
    (void)arg;
    meta *ms = xmalloc((size_t)(nfiles + 1) * sizeof(meta));
    int k = 0;
    for (int i = 0; i < nfiles; i++) {
        char *rec = xfmt("%s/%s,v", dir, files[i]);
        if (!meta_load(rec, &ms[i]) || ms[i].deleted) meta_free(&ms[i]);
        else
            k++;
        free(rec);
    }
    if (k > 0) {
        say("  %s: %d files", repo, k);
        for (int i = 0; i < nfiles; i++)
            for (int j = 0; j < ms[i].nouts; j++) say("    %s checked out by %s", files[i], ms[i].outs[j].user);
    }
    for (int i = 0; i < nfiles; i++) meta_free(&ms[i]);
    free(ms);
}

static int do_run_scc(void)
{
    char *root = root_open();
    if (!root) return CMD_SERVER_NOT_FOUND;
    say("Repository %s", root);
    walk_all(root, scc_branch, scc_folder, NULL);
    free(root);
    return CMD_OK;
}

/* ---------------------------------------------------------------------------------------------
 * 6.2 Bindings
 * ------------------------------------------------------------------------------------------- */

static int do_refresh_bind(const char *path, char *branch, char *repo)
{
    put_text(branch, OUT_MAX, "");
    put_text(repo, OUT_MAX, "");
    char *root = root_open();
    if (!root || !path || !*path || is_url(path)) {
        free(root);
        return CMD_OK;
    }
    bindings b;
    binds_load(root, &b);
    char *folder = folder_of(path), *br = NULL, *re = NULL;
    if (binds_resolve(&b, folder, &br, &re)) {
        put_text(branch, OUT_MAX, br);
        put_text(repo, OUT_MAX, re);
    }
    free(br);
    free(re);
    free(folder);
    binds_free(&b);
    free(root);
    return CMD_OK;
}

/* The branch/repository choice of VsipBind. Returns a code; on 0 *branch and
 * *repo are set, *write tells whether the binding for *folder must be written. */
static int choose_binding(const char *root, const bindings *b, const char *path, char **folder,
                          char **branch, char **repo, int *write)
{
    *folder = *branch = *repo = NULL;
    *write = 0;
    if (!path || !*path) return CMD_INVALID_PARAMETER;
    if (is_url(path)) return CMD_UNSUPPORTED_COMMAND;
    if (!root) return CMD_SERVER_NOT_FOUND;
    int endsep;
    char *mapped = map_path(path, &endsep);
    *folder = endsep ? xstrdup(mapped) : path_dir(mapped);
    const char *last = path_base(mapped);
    const char *name = (endsep || !strchr(last, '.')) ? last : path_base(*folder);
    char *abranch = answer(root, "branch"), *arepo = answer(root, "repository");
    if (abranch || arepo) {
        *branch = abranch ? abranch : xstrdup("Mainline");
        *repo = arepo ? arepo : xfmt("%s/%s", *branch, name);
        *write = 1;
    } else if (!binds_resolve(b, *folder, branch, repo)) {
        *branch = xstrdup("Mainline");
        *repo = xfmt("Mainline/%s", name);
        *write = 1;
    }
    free(mapped);
    return CMD_OK;
}

static int do_bind(const char *path, char *branch, char *repo)
{
    put_text(branch, OUT_MAX, "");
    put_text(repo, OUT_MAX, "");
    char *root = root_open();
    bindings b = { 0 };
    if (root) binds_load(root, &b);
    char *folder, *br, *re;
    int write;
    int r = choose_binding(root, &b, path, &folder, &br, &re, &write);
    if (r == CMD_OK) {
        if (write) {
            binds_set(&b, folder, br, re);
            binds_save(root, &b);
        }
        char *store = xfmt("%s/branches/%s/%s", root, br, re);
        mkdir_p(store);
        free(store);
        put_text(branch, OUT_MAX, br);
        put_text(repo, OUT_MAX, re);
    }
    free(folder);
    free(br);
    free(re);
    binds_free(&b);
    free(root);
    return r;
}

static int do_select_branch_repository(const char *path, char *branch, char *repo)
{
    char *root = root_open();
    bindings b = { 0 };
    if (root) binds_load(root, &b);
    char *folder, *br, *re;
    int write;
    int r = choose_binding(root, &b, path, &folder, &br, &re, &write);
    if (r == CMD_OK) {
        put_text(branch, OUT_MAX, br);
        put_text(repo, OUT_MAX, re);
    }
    free(folder);
    free(br);
    free(re);
    binds_free(&b);
    free(root);
    return r;
}

static int do_set_working_directory(const char *path, const char *branch, const char *repo)
{
    if (!path || !*path || !branch || !*branch || !repo || !*repo) return CMD_INVALID_PARAMETER;
    char *root = root_open();
    if (!root) return CMD_SERVER_NOT_FOUND;
    bindings b;
    binds_load(root, &b);
    char *folder = folder_of(path);
    binds_set(&b, folder, branch, repo);
    binds_save(root, &b);
    char *store = xfmt("%s/branches/%s/%s", root, branch, repo);
    mkdir_p(store);
    free(store);
    free(folder);
    binds_free(&b);
    free(root);
    return CMD_OK;
}

static int do_unbind(const char *path)
{
    if (!path || !*path) return CMD_INVALID_PARAMETER;
    char *root = root_open();
    if (!root) return CMD_SERVER_NOT_FOUND;
    bindings b;
    binds_load(root, &b);
    char *folder = folder_of(path);
    binds_remove(&b, folder);
    if (binds_resolve(&b, folder, NULL, NULL)) binds_set(&b, folder, "", "");
    binds_save(root, &b);
    free(folder);
    binds_free(&b);
    free(root);
    return CMD_OK;
}

static int do_create_directory_for_project(const char *pbranch, const char *prepo, const char *ppath)
{
    if (!prepo || !*prepo || !ppath || !*ppath) return CMD_INVALID_PARAMETER;
    char *root = root_open();
    if (!root) return CMD_SERVER_NOT_FOUND;
    char *folder = map_path(ppath, NULL);
    int r = CMD_OK;
    if (!mkdir_p(folder))
        r = CMD_ERROR_CREATING_DIRECTORY;
    else {
        bindings b;
        binds_load(root, &b);
        char *br = NULL, *re = NULL;
        int bound = binds_resolve(&b, folder, &br, &re);
        if (!bound || strcmp(re, prepo) != 0) {
            char *branch;
            if (pbranch && *pbranch)
                branch = xstrdup(pbranch);
            else if (bound)
                branch = xstrdup(br);
            else {
                const char *slash = strchr(prepo, '/');
                branch = slash ? xstrndup(prepo, (size_t)(slash - prepo)) : xstrdup(prepo);
            }
            binds_set(&b, folder, branch, prepo);
            binds_save(root, &b);
            free(branch);
        }
        free(br);
        free(re);
        binds_free(&b);
    }
    free(folder);
    free(root);
    return r;
}

/* ---------------------------------------------------------------------------------------------
 * 6.4 Get (shared by VsipGet and VsipOpenFromSCC)
 * ------------------------------------------------------------------------------------------- */

static void log_line(sbuf *log, const char *local, const char *fmt, ...)
{
    if (!log) return;
    va_list ap;
    char *text;
    va_start(ap, fmt);
    if (vasprintf(&text, fmt, ap) < 0) abort();
    va_end(ap);
    char *w = win_path(local);
    sb_str(log, w);
    sb_str(log, text);
    sb_str(log, "\n");
    free(w);
    free(text);
}

/* the VsipGet rows for one controlled file whose folder is bound */
static int get_record(const char *local, const char *rec, const meta *m, const char *user, int force, sbuf *log)
{
    int mine = find_out(m, user) >= 0;
    if (mine && !force) {
        log_line(log, local, ": checked out, kept");
        return CMD_OK;
    }
    if (!force && is_file(local) && !is_readonly(local) && !local_equals_version(local, rec, m->tip)) {
        log_line(log, local, ": writable and changed, kept");
        return CMD_OK;
    }
    if (!write_local_version(local, rec, m->tip)) {
        log_line(log, local, ": cannot write the local file");
        return CMD_ERROR_CREATING_DIRECTORY;
    }
    if (mine)
        set_writable(local);
    else
        set_readonly(local);
    log_line(log, local, " v%d", m->tip);
    return CMD_OK;
}

typedef struct {
    const char *base_repo, *local_dir, *user;
    int force;
    sbuf *log;
} get_tree_arg;

static void get_tree_folder(const char *branch, const char *repo, const char *dir, char **files, int nfiles, void *varg)
{
    (void)branch;
    get_tree_arg *a = varg;
    const char *rel = repo + strlen(a->base_repo);
    while (*rel == '/') rel++;
    char *ldir = path_join(a->local_dir, rel);
    for (int i = 0; i < nfiles; i++) {
        char *rec = xfmt("%s/%s,v", dir, files[i]);
        meta m;
        if (meta_load(rec, &m) && !m.deleted) {
            char *local = path_join(ldir, files[i]);
            get_record(local, rec, &m, a->user, a->force, a->log);
            free(local);
        }
        meta_free(&m);
        free(rec);
    }
    free(ldir);
}

/* every controlled file of a repository and its sub-repositories into a local folder */
static void get_tree(const char *root, const char *branch, const char *repo, const char *local_dir,
                     const char *user, int force, sbuf *log)
{
    char *dir = xfmt("%s/branches/%s/%s", root, branch, repo);
    get_tree_arg a = { repo, local_dir, user, force, log };
    if (is_dir(dir)) walk_repo(branch, repo, dir, get_tree_folder, &a);
    free(dir);
}

static int do_get(int n, char **files, const char *options, int *rc, char *logmsg)
{
    if (n < 0) n = 0;
    put_text(logmsg, 0, "");
    char *root = root_open();
    if (!root) {
        for (int i = 0; rc && i < n; i++) rc[i] = CMD_SERVER_NOT_FOUND;
        return CMD_SERVER_NOT_FOUND;
    }
    char *user = current_user(root);
    int force = option_on(options, "force");
    bindings b;
    binds_load(root, &b);
    sbuf log = { 0 };
    for (int i = 0; i < n; i++) {
        int r;
        fileref f;
        if (!fref_open(root, &b, files[i], &f))
            r = CMD_FILE_NOT_FOUND;
        else if (f.folder || is_dir(f.local)) {
            char *br = NULL, *re = NULL;
            if (!binds_resolve(&b, f.local, &br, &re)) {
                log_line(&log, f.local, ": no working directory");
                r = CMD_NO_WORKING_DIR;
            } else {
                get_tree(root, br, re, f.local, user, force, &log);
                r = CMD_OK;
            }
            free(br);
            free(re);
        } else if (!f.bound) {
            log_line(&log, f.local, ": no working directory");
            r = CMD_NO_WORKING_DIR;
        } else if (!fref_controlled(&f)) {
            log_line(&log, f.local, ": not in repository");
            r = CMD_FILE_NOT_FOUND;
        } else
            r = get_record(f.local, f.rec, &f.m, user, force, &log);
        fref_close(&f);
        if (rc) rc[i] = r;
    }
    /* lines are cut to 254 bytes + '\n' and appended while they fit into 256*n bytes - 1 */
    if (logmsg && n > 0) {
        size_t cap = (size_t)n * 256 - 1, used = 0;
        char *save = NULL;
        for (char *l = log.p ? strtok_r(log.p, "\n", &save) : NULL; l; l = strtok_r(NULL, "\n", &save)) {
            char cut[256];
            put_text(cut, 254, l);
            size_t k = strlen(cut);
            if (used + k + 1 > cap) break;
            memcpy(logmsg + used, cut, k);
            logmsg[used + k] = '\n';
            used += k + 1;
        }
        logmsg[used] = 0;
    }
    free(log.p);
    binds_free(&b);
    free(user);
    free(root);
    return CMD_OK;
}

static int do_open_from_scc(char *filename, char *branch_out)
{
    put_text(filename, OUT_MAX, "");
    put_text(branch_out, OUT_MAX, "");
    char *root = root_open();
    if (!root) return CMD_SERVER_NOT_FOUND;
    int r = CMD_OK;
    char *branch = answer(root, "open_branch");
    if (!branch) branch = xstrdup("Mainline");
    char *repo = answer(root, "open_repository");
    if (!repo) {
        char *bdir = xfmt("%s/branches/%s", root, branch);
        char **l1;
        int n1 = list_dir(bdir, &l1);
        for (int i = 0; i < n1 && !repo; i++) {
            char *d1 = path_join(bdir, l1[i]);
            if (is_dir(d1) && !ends_with(l1[i], ",v")) {
                char **l2;
                int n2 = list_dir(d1, &l2);
                for (int j = 0; j < n2 && !repo; j++) {
                    char *d2 = path_join(d1, l2[j]);
                    if (is_dir(d2) && !ends_with(l2[j], ",v")) repo = xfmt("%s/%s", l1[i], l2[j]);
                    free(d2);
                }
                free_list(l2, n2);
            }
            free(d1);
        }
        free_list(l1, n1);
        free(bdir);
    }
    char *store = repo ? xfmt("%s/branches/%s/%s", root, branch, repo) : NULL;
    char *folder = NULL;
    if (!repo)
        r = CMD_OPERATION_CANCELLED;
    else if (!is_dir(store))
        r = CMD_FILE_NOT_FOUND;
    else {
        char *dir = answer(root, "open_directory");
        if (dir)
            folder = map_path(dir, NULL);
        else {
            char *cwd = getcwd(NULL, 0);
            char *tmp = xfmt("%s/%s", cwd ? cwd : "", path_base(repo));
            folder = map_path(tmp, NULL);
            free(tmp);
            free(cwd);
        }
        free(dir);
        char *wfolder = win_path(folder);
        if (strlen(wfolder) > OUT_MAX)
            r = CMD_INVALID_PARAMETER;
        else if (!mkdir_p(folder))
            r = CMD_ERROR_CREATING_DIRECTORY;
        else {
            bindings b;
            binds_load(root, &b);
            binds_set(&b, folder, branch, repo);
            binds_save(root, &b);
            binds_free(&b);
            char *user = current_user(root);
            get_tree(root, branch, repo, folder, user, 0, NULL);
            free(user);
            put_text(filename, OUT_MAX, wfolder);
            put_text(branch_out, OUT_MAX, branch);
        }
        free(wfolder);
    }
    free(folder);
    free(store);
    free(repo);
    free(branch);
    free(root);
    return r;
}

/* ---------------------------------------------------------------------------------------------
 * 6.3 Status and workflow queries
 * ------------------------------------------------------------------------------------------- */

static int do_query_info(int n, char **files, int *status)
{
    if (n <= 0 || !status) return CMD_OK;
    for (int i = 0; i < n; i++) status[i] = 0;
    char *root = root_open();
    if (!root || !files) {
        free(root);
        return CMD_OK;
    }
    char *user = current_user(root);
    bindings b;
    binds_load(root, &b);
    for (int i = 0; i < n; i++) {
        fileref f;
        if (fref_open(root, &b, files[i], &f) && !f.folder && fref_controlled(&f) && !is_dir(f.local)) {
            int s = ST_CONTROLLED;
            int mine = find_out(&f.m, user);
            if (mine >= 0) s |= ST_OUTBYUSER;
            for (int j = 0; j < f.m.nouts; j++)
                if (f.m.outs[j].exclusive) s |= ST_OUTEXCLUSIVE;
            /* another user's exclusive check-out is reported with the exclusive flag alone */
            if (f.m.nouts > (mine >= 0 ? 1 : 0) && !(s & ST_OUTEXCLUSIVE)) s |= ST_OUTOTHER;
            if (f.m.nouts > 1) s |= ST_OUTMULTIPLE;
            if (mine >= 0 && is_file(f.local) && !local_equals_version(f.local, f.rec, f.m.outs[mine].base))
                s |= ST_MODIFIED;
            status[i] = s;
        }
        fref_close(&f);
    }
    binds_free(&b);
    free(user);
    free(root);
    return CMD_OK;
}

static int do_query_state_info(uint32_t n, char **files, uint32_t *wids, uint32_t *sids, BOOL32 *can)
{
    char *root = root_open();
    if (!root || n == 0 || !files) {
        free(root);
        return CMD_OK;
    }
    workflow w;
    wf_load(root, &w);
    bindings b;
    binds_load(root, &b);
    char *over = answer(root, "override"); /* the user holds the right to override the workflow */
    for (uint32_t i = 0; w.n > 0 && i < n; i++) {
        fileref f;
        if (fref_open(root, &b, files[i], &f) && !f.folder && fref_controlled(&f)) {
            if (wids) wids[i] = 1;
            if (sids) sids[i] = wf_file_state(&w, &f.m);
            if (can && over && !strcmp(over, "1")) can[i] = 1;
        }
        fref_close(&f);
    }
    free(over);
    binds_free(&b);
    wf_free(&w);
    free(root);
    return CMD_OK;
}

/* the workflow for an id, or a code */
static int load_workflow(uint32_t wid, workflow *w)
{
    w->v = NULL;
    w->n = 0;
    if (wid != 1) return CMD_NO_WORKFLOW;
    char *root = root_open();
    wf_load(root, w);
    free(root);
    return w->n > 0 ? CMD_OK : CMD_NO_WORKFLOW;
}

static int do_workflow_state_count(uint32_t wid, uint32_t *count)
{
    workflow w;
    int r = load_workflow(wid, &w);
    if (r == CMD_OK && count) *count = (uint32_t)w.n;
    wf_free(&w);
    return r;
}

static int do_workflow_state_infos(uint32_t wid, uint32_t n, uint32_t *ids, char **names, uint32_t *tcounts)
{
    workflow w;
    int r = load_workflow(wid, &w);
    if (r == CMD_OK && n != (uint32_t)w.n) r = CMD_INVALID_PARAMETER;
    for (uint32_t i = 0; r == CMD_OK && i < n; i++) {
        if (ids) ids[i] = w.v[i].id;
        if (tcounts) tcounts[i] = (uint32_t)w.v[i].ntargets;
        if (names && names[i]) put_text(names[i], STATE_SLOT_MAX, w.v[i].name); /* in place */
    }
    wf_free(&w);
    return r;
}

static int do_workflow_state_transitions(uint32_t wid, uint32_t sid, uint32_t n, uint32_t *targets)
{
    workflow w;
    int r = load_workflow(wid, &w);
    if (r == CMD_OK) {
        wfstate *s = wf_find(&w, sid);
        if (!s)
            r = CMD_INVALID_PARAMETER;
        else
            for (uint32_t i = 0; targets && i < n && i < (uint32_t)s->ntargets; i++) targets[i] = s->targets[i];
    }
    wf_free(&w);
    return r;
}

/* ---------------------------------------------------------------------------------------------
 * 6.4 File operations
 * ------------------------------------------------------------------------------------------- */

/* common start of the per-file operations: root, user and bindings, or 9 written to every rc */
typedef struct {
    char *root, *user;
    bindings b;
} session;

static int session_open(session *s, int n, int *rc)
{
    memset(s, 0, sizeof *s);
    s->root = root_open();
    if (!s->root) {
        for (int i = 0; rc && i < n; i++) rc[i] = CMD_SERVER_NOT_FOUND;
        return 0;
    }
    s->user = current_user(s->root);
    binds_load(s->root, &s->b);
    return 1;
}

static void session_close(session *s)
{
    binds_free(&s->b);
    free(s->user);
    free(s->root);
}

static int checkout_one(session *s, const char *path, const char *comment, int exclusive)
{
    fileref f;
    int r = CMD_OK;
    if (fref_open(s->root, &s->b, path, &f) && f.bound && fref_controlled(&f) && find_out(&f.m, s->user) < 0) {
        int blocked = 0;
        for (int j = 0; j < f.m.nouts; j++)
            if (f.m.outs[j].exclusive || exclusive) blocked = 1;
        if (blocked)
            r = CMD_CHECKED_OUT_TO_ANOTHER;
        else {
            f.m.outs = xrealloc(f.m.outs, (size_t)(f.m.nouts + 1) * sizeof(checkout));
            f.m.outs[f.m.nouts].user = xstrdup(s->user);
            f.m.outs[f.m.nouts].exclusive = exclusive;
            f.m.outs[f.m.nouts].base = f.m.tip;
            f.m.nouts++;
            if (!is_file(f.local) || is_readonly(f.local)) write_local_version(f.local, f.rec, f.m.tip);
            set_writable(f.local);
            meta_hist(&f.m, f.m.tip, s->user, "checkout", comment);
            meta_save(f.rec, &f.m);
        }
    }
    fref_close(&f);
    return r;
}

static int do_checkout(int n, char **files, const char *comment, const char *options, int *rc)
{
    if (n < 0) n = 0;
    session s;
    if (!session_open(&s, n, rc)) return CMD_SERVER_NOT_FOUND;
    int exclusive = option_on(options, "exclusive");
    for (int i = 0; i < n; i++) {
        int r = checkout_one(&s, files[i], comment, exclusive);
        if (rc) rc[i] = r;
    }
    session_close(&s);
    return CMD_OK;
}

static int undo_one(session *s, const char *path, int keeplocal)
{
    fileref f;
    int r = CMD_FILE_NOT_CHECKED_OUT;
    int k;
    if (fref_open(s->root, &s->b, path, &f) && f.bound && fref_controlled(&f) && (k = find_out(&f.m, s->user)) >= 0) {
        int base = f.m.outs[k].base;
        drop_out(&f.m, k);
        if (!keeplocal) write_local_version(f.local, f.rec, base);
        set_readonly(f.local);
        meta_hist(&f.m, f.m.tip, s->user, "undocheckout", "");
        meta_save(f.rec, &f.m);
        r = CMD_OK;
    }
    fref_close(&f);
    return r;
}

static int do_undo_checkout(int n, char **files, const char *options, int *rc)
{
    if (n < 0) n = 0;
    session s;
    if (!session_open(&s, n, rc)) return CMD_SERVER_NOT_FOUND;
    int keeplocal = option_on(options, "keeplocal");
    for (int i = 0; i < n; i++) {
        int r = undo_one(&s, files[i], keeplocal);
        if (rc) rc[i] = r;
    }
    session_close(&s);
    return CMD_OK;
}

static int remove_one(session *s, const char *path)
{
    fileref f;
    int r;
    if (!fref_open(s->root, &s->b, path, &f) || !fref_controlled(&f))
        r = CMD_FILE_NOT_FOUND;
    else if (f.m.nouts > 0)
        r = CMD_DELETE_FAILED_CHECKED_OUT;
    else {
        f.m.deleted = 1;
        meta_hist(&f.m, f.m.tip, s->user, "remove", "");
        meta_save(f.rec, &f.m);
        r = CMD_OK;
    }
    fref_close(&f);
    return r;
}

static int do_remove(int n, char **files, int *rc)
{
    if (n < 0) n = 0;
    session s;
    if (!session_open(&s, n, rc)) return CMD_SERVER_NOT_FOUND;
    for (int i = 0; i < n; i++) {
        int r = remove_one(&s, files[i]);
        if (rc) rc[i] = r;
    }
    session_close(&s);
    return CMD_OK;
}

static int do_rename(const char *oldname, const char *newname)
{
    if (!oldname || !newname || !*oldname || !*newname) return CMD_INVALID_PARAMETER;
    session s;
    if (!session_open(&s, 0, NULL)) return CMD_SERVER_NOT_FOUND;
    fileref f;
    int r;
    char *newlocal = map_path(newname, NULL), *newdir = path_dir(newlocal);
    if (!fref_open(s.root, &s.b, oldname, &f) || !fref_controlled(&f))
        r = CMD_FILE_NOT_FOUND;
    else if (f.m.nouts > 0)
        r = CMD_RENAME_CHECKED_OUT;
    else if (strcmp(newdir, f.dir) != 0 || !*path_base(newlocal))
        r = CMD_NOT_ALLOWED;
    else {
        char *newrec = xfmt("%s/branches/%s/%s/%s,v", s.root, f.branch, f.repo, path_base(newlocal));
        if (ends_with(newlocal, ",v"))
            r = CMD_NOT_ALLOWED; /* names ending in ,v are not supported */
        else if (access(newrec, F_OK) == 0)
            r = CMD_RENAME_EXISTS;
        else if (rename(f.rec, newrec) != 0)
            r = CMD_NOT_ALLOWED;
        else {
            char *comment = xfmt("%s -> %s", f.name, path_base(newlocal));
            meta_hist(&f.m, f.m.tip, s.user, "rename", comment);
            meta_save(newrec, &f.m);
            free(comment);
            r = CMD_OK;
        }
        free(newrec);
    }
    fref_close(&f);
    free(newdir);
    free(newlocal);
    session_close(&s);
    return r;
}

/* ---------------------------------------------------------------------------------------------
 * 6.5 Batch (add and check in) and advanced options
 * ------------------------------------------------------------------------------------------- */

static int do_get_default_options(char *options)
{
    put_text(options, OUT_MAX, DEFAULT_OPTIONS);
    return CMD_OK;
}

static int do_make_options_valid(char *comment, char *options)
{
    (void)comment; /* unchanged */
    if (options && !*options) put_text(options, OUT_MAX, DEFAULT_OPTIONS);
    return CMD_OK;
}

static int do_begin_batch(const char *comment, const char *options)
{
    free(g_ctx.batch_comment);
    free(g_ctx.batch_options);
    g_ctx.batch_comment = xstrdup(comment ? comment : "");
    g_ctx.batch_options = xstrdup(options ? options : "");
    return CMD_OK;
}

static int do_end_batch(void)
{
    return do_uninitialize();
}

static int add_one(session *s, const char *path)
{
    fileref f;
    int r;
    size_t len = 0;
    char *data = NULL;
    if (!fref_open(s->root, &s->b, path, &f) || f.folder || !(data = read_file(f.local, &len)) || !is_file(f.local))
        r = CMD_FILE_NOT_FOUND;
    else if (!f.bound || !f.rec)
        r = CMD_NO_WORKING_DIR;
    else if (fref_controlled(&f))
        r = CMD_FILE_ALREADY_EXISTS;
    else {
        int v = f.m.tip + 1;
        char *vp = version_path(f.rec, v);
        if (!mkdir_p(f.rec) || !write_file(vp, data, len))
            r = CMD_ERROR_CREATING_DIRECTORY;
        else {
            f.m.tip = v;
            f.m.deleted = 0;
            meta_hist(&f.m, v, s->user, "add", g_ctx.batch_comment);
            meta_save(f.rec, &f.m);
            set_readonly(f.local);
            r = CMD_OK;
        }
        free(vp);
    }
    free(data);
    fref_close(&f);
    return r;
}

static int checkin_one(session *s, const char *path, int keep)
{
    fileref f;
    int r, k = -1;
    size_t len = 0;
    char *data = NULL;
    if (!fref_open(s->root, &s->b, path, &f) || !fref_controlled(&f) || !is_file(f.local) ||
        !(data = read_file(f.local, &len)))
        r = CMD_FILE_NOT_FOUND;
    else if ((k = find_out(&f.m, s->user)) < 0)
        r = CMD_FILE_NOT_CHECKED_OUT;
    else if (f.m.outs[k].base < f.m.tip)
        r = CMD_CHECKIN_FAILED;
    else {
        size_t blen = 0;
        char *base = read_version(f.rec, f.m.outs[k].base, &blen);
        r = CMD_OK;
        if (same_bytes(data, len, base, blen)) {
            if (!keep) {
                drop_out(&f.m, k);
                meta_save(f.rec, &f.m);
                set_readonly(f.local);
            }
        } else {
            int v = f.m.tip + 1;
            char *vp = version_path(f.rec, v);
            if (!write_file(vp, data, len))
                r = CMD_CHECKIN_FAILED;
            else {
                f.m.tip = v;
                meta_hist(&f.m, v, s->user, "checkin", g_ctx.batch_comment);
                if (keep) {
                    f.m.outs[k].base = v;
                    set_writable(f.local);
                } else {
                    drop_out(&f.m, k);
                    set_readonly(f.local);
                }
                meta_save(f.rec, &f.m);
            }
            free(vp);
        }
        free(base);
    }
    free(data);
    fref_close(&f);
    return r;
}

static int do_batch_commit(int nadd, char **adds, int *addrc, int nci, char **cis, int *circ, int keep)
{
    if (nadd < 0) nadd = 0;
    if (nci < 0) nci = 0;
    session s;
    if (!session_open(&s, nadd, addrc)) {
        for (int i = 0; circ && i < nci; i++) circ[i] = CMD_SERVER_NOT_FOUND;
        return CMD_SERVER_NOT_FOUND;
    }
    for (int i = 0; i < nadd; i++) {
        int r = add_one(&s, adds[i]);
        if (addrc) addrc[i] = r;
    }
    for (int i = 0; i < nci; i++) {
        int r = checkin_one(&s, cis[i], keep);
        if (circ) circ[i] = r;
    }
    session_close(&s);
    return CMD_OK;
}

static int do_show_advanced(int type, char *options)
{
    static const char *const keys[] = { "advanced_get", "advanced_checkin", "advanced_checkout", "advanced_undocheckout" };
    if (type < 0 || type > 3) return CMD_INVALID_PARAMETER;
    char *root = root_open();
    char *a = answer(root, keys[type]);
    put_text(options, OUT_MAX, a ? a : DEFAULT_OPTIONS);
    say("Advanced options %d: %s", type, options ? options : (a ? a : DEFAULT_OPTIONS));
    free(a);
    free(root);
    return CMD_OK;
}

/* ---------------------------------------------------------------------------------------------
 * 6.6 Window actions (printed results)
 * ------------------------------------------------------------------------------------------- */

/* opens a controlled file for a window action; 0 on success, else the code */
static int open_controlled(session *s, const char *path, fileref *f)
{
    if (!session_open(s, 0, NULL)) {
        memset(f, 0, sizeof *f);
        return CMD_SERVER_NOT_FOUND;
    }
    if (!fref_open(s->root, &s->b, path, f) || f->folder || !fref_controlled(f)) {
        fref_close(f);
        session_close(s);
        return CMD_FILE_NOT_FOUND;
    }
    return CMD_OK;
}

static void print_labels_issues(const meta *m)
{
    for (int i = 0; i < m->nrest; i++) {
        char *copy = xstrdup(m->rest[i]);
        char *f[6] = { 0 };
        int k = split_tabs(copy, f, 6);
        if (!strcmp(f[0], "label") && k > 2) say("Label %s v%s", f[1], f[2]);
        free(copy);
    }
    for (int i = 0; i < m->nrest; i++) {
        char *copy = xstrdup(m->rest[i]);
        char *f[6] = { 0 };
        int k = split_tabs(copy, f, 6);
        if (!strcmp(f[0], "issue") && k > 2) say("Issue %s v%s", f[1], f[2]);
        free(copy);
    }
}

static int do_history(const char *path)
{
    session s;
    fileref f;
    int r = open_controlled(&s, path, &f);
    if (r) return r;
    char *id = fref_id(&f);
    say("History %s", id);
    for (int i = 0; i < f.m.nrest; i++) {
        char *copy = xstrdup(f.m.rest[i]);
        char *x[6] = { 0 };
        int k = split_tabs(copy, x, 6);
        if (!strcmp(x[0], "hist") && k > 4) {
            const char *comment = k > 5 ? x[5] : "";
            say("v%s %s %s %s%s%s", x[1], x[2], x[3], x[4], *comment ? " " : "", comment);
        }
        free(copy);
    }
    print_labels_issues(&f.m);
    free(id);
    fref_close(&f);
    session_close(&s);
    return CMD_OK;
}

/* the base version for the current user: its check-out base, else the tip */
static int user_base(const fileref *f, const char *user)
{
    int k = find_out(&f->m, user);
    return k >= 0 ? f->m.outs[k].base : f->m.tip;
}

static int do_diff(const char *path)
{
    session s;
    fileref f;
    int r = open_controlled(&s, path, &f);
    if (r) return r;
    int base = user_base(&f, s.user);
    char *id = fref_id(&f), *wlocal = win_path(f.local);
    say("Differences %s v%d %s", id, base, wlocal);
    size_t blen = 0, llen = 0;
    char *bdata = read_version(f.rec, base, &blen);
    char *ldata = is_file(f.local) ? read_file(f.local, &llen) : NULL;
    if (!bdata) bdata = xstrdup("");
    if (!ldata)
        say("Local file missing");
    else if (same_bytes(bdata, blen, ldata, llen))
        say("No differences");
    else if (is_binary(bdata, blen) || is_binary(ldata, llen))
        say("Binary files differ");
    else {
        lines A, B;
        split_lines(bdata, blen, &A);
        split_lines(ldata, llen, &B);
        int *ma = xmalloc((size_t)(A.n + 1) * sizeof(int)), *mb = xmalloc((size_t)(B.n + 1) * sizeof(int));
        lcs_match(&A, &B, ma, mb);
        int i = 0, j = 0;
        while (i < A.n || j < B.n) {
            if (i < A.n && ma[i] < 0) {
                say("-%.*s", (int)A.v[i].n, A.v[i].s);
                i++;
            } else if (j < B.n && mb[j] < 0) {
                say("+%.*s", (int)B.v[j].n, B.v[j].s);
                j++;
            } else {
                say(" %.*s", (int)A.v[i].n, A.v[i].s);
                i++;
                j++;
            }
        }
        free(ma);
        free(mb);
        free(A.v);
        free(B.v);
    }
    free(bdata);
    free(ldata);
    free(id);
    free(wlocal);
    fref_close(&f);
    session_close(&s);
    return CMD_OK;
}

static int do_properties(const char *path)
{
    session s;
    fileref f;
    int r = open_controlled(&s, path, &f);
    if (r) return r;
    char *id = fref_id(&f);
    say("Properties %s", id);
    say("tip v%d", f.m.tip);
    for (int i = 0; i < f.m.nouts; i++)
        say("checked out by %s%s base v%d", f.m.outs[i].user, f.m.outs[i].exclusive ? " exclusive" : "", f.m.outs[i].base);
    if (f.m.nouts == 0) say("not checked out");
    workflow w;
    wf_load(s.root, &w);
    if (w.n > 0) {
        uint32_t sid = wf_file_state(&w, &f.m);
        wfstate *st = wf_find(&w, sid);
        if (st)
            say("state %s", st->name);
        else
            say("state %u", sid);
    }
    wf_free(&w);
    print_labels_issues(&f.m);
    if (!is_file(f.local))
        say("local missing");
    else
        say("local %s", local_equals_version(f.local, f.rec, user_base(&f, s.user)) ? "unchanged" : "modified");
    free(id);
    fref_close(&f);
    session_close(&s);
    return CMD_OK;
}

/* the user of the add/checkin history line that created version v */
static char *version_user(const meta *m, int v)
{
    char *user = NULL;
    for (int i = 0; i < m->nrest; i++) {
        char *copy = xstrdup(m->rest[i]);
        char *x[6] = { 0 };
        int k = split_tabs(copy, x, 6);
        if (!strcmp(x[0], "hist") && k > 4 && atoi(x[1]) == v && (!strcmp(x[4], "add") || !strcmp(x[4], "checkin"))) {
            free(user);
            user = xstrdup(x[3]);
        }
        free(copy);
    }
    return user ? user : xstrdup("?");
}

static int do_annotate(const char *path)
{
    session s;
    fileref f;
    int r = open_controlled(&s, path, &f);
    if (r) return r;
    char *id = fref_id(&f);
    say("Annotate %s v%d", id, f.m.tip);
    size_t tlen = 0;
    char *tip = read_version(f.rec, f.m.tip, &tlen);
    if (tip && is_binary(tip, tlen))
        say("Binary file");
    else {
        char *prev = NULL;
        lines P = { 0 };
        int *pattr = NULL;
        for (int v = 1; v <= f.m.tip; v++) {
            size_t len = 0;
            char *data = read_version(f.rec, v, &len);
            if (!data) {
                data = xstrdup("");
                len = 0;
            }
            lines C;
            split_lines(data, len, &C);
            int *cattr = xmalloc((size_t)(C.n + 1) * sizeof(int));
            int *ma = xmalloc((size_t)(P.n + 1) * sizeof(int)), *mb = xmalloc((size_t)(C.n + 1) * sizeof(int));
            lcs_match(&P, &C, ma, mb);
            for (int j = 0; j < C.n; j++) cattr[j] = mb[j] >= 0 ? pattr[mb[j]] : v;
            free(ma);
            free(mb);
            free(prev);
            free(P.v);
            free(pattr);
            prev = data;
            P = C;
            pattr = cattr;
        }
        for (int j = 0; j < P.n; j++) {
            char *u = version_user(&f.m, pattr[j]);
            say("v%d %s: %.*s", pattr[j], u, (int)P.v[j].n, P.v[j].s);
            free(u);
        }
        free(prev);
        free(P.v);
        free(pattr);
    }
    free(tip);
    free(id);
    fref_close(&f);
    session_close(&s);
    return CMD_OK;
}

static int do_show_in_surround(const char *path)
{
    session s;
    fileref f;
    int r = open_controlled(&s, path, &f);
    if (r) return r;
    char *id = fref_id(&f);
    say("%s v%d", id, f.m.tip);
    free(id);
    fref_close(&f);
    session_close(&s);
    return CMD_OK;
}

static void add_lines(sbuf *b, const lines *L, int from, int to)
{
    for (int i = from; i < to; i++) {
        sb_add(b, L->v[i].s, L->v[i].n);
        sb_str(b, "\n");
    }
}

static int do_merge(const char *path)
{
    session s;
    fileref f;
    int r = open_controlled(&s, path, &f);
    if (r) return r;
    int k = find_out(&f.m, s.user);
    char *id = fref_id(&f);
    size_t blen = 0, tlen = 0, llen = 0;
    char *bdata = NULL, *tdata = NULL, *ldata = NULL;
    if (k < 0)
        r = CMD_FILE_NOT_CHECKED_OUT;
    else {
        int base = f.m.outs[k].base;
        bdata = read_version(f.rec, base, &blen);
        tdata = read_version(f.rec, f.m.tip, &tlen);
        ldata = is_file(f.local) ? read_file(f.local, &llen) : NULL;
        if (!bdata) bdata = xstrdup("");
        if (!tdata) tdata = xstrdup("");
        if (!ldata) ldata = xstrdup("");
        if (base == f.m.tip || same_bytes(ldata, llen, tdata, tlen)) {
            f.m.outs[k].base = f.m.tip;
            meta_save(f.rec, &f.m);
            say("Merge %s: nothing to merge", id);
        } else if (is_binary(bdata, blen) || is_binary(tdata, tlen) || is_binary(ldata, llen))
            r = CMD_INVALID_FILE_TYPE_FOR_MERGE;
        else if (same_bytes(ldata, llen, bdata, blen)) {
            write_local_version(f.local, f.rec, f.m.tip);
            set_writable(f.local);
            f.m.outs[k].base = f.m.tip;
            meta_save(f.rec, &f.m);
            say("Merge %s: took v%d", id, f.m.tip);
        } else {
            lines L, T;
            split_lines(ldata, llen, &L);
            split_lines(tdata, tlen, &T);
            int pre = 0, suf = 0;
            while (pre < L.n && pre < T.n && line_eq(&L.v[pre], &T.v[pre])) pre++;
            while (suf < L.n - pre && suf < T.n - pre && line_eq(&L.v[L.n - 1 - suf], &T.v[T.n - 1 - suf])) suf++;
            sbuf out = { 0 };
            add_lines(&out, &L, 0, pre);
            sb_str(&out, "<<<<<<< local\n");
            add_lines(&out, &L, pre, L.n - suf);
            sb_str(&out, "=======\n");
            add_lines(&out, &T, pre, T.n - suf);
            sb_fmt(&out, ">>>>>>> v%d\n", f.m.tip);
            add_lines(&out, &L, L.n - suf, L.n);
            write_file(f.local, out.p, out.n);
            set_writable(f.local);
            free(out.p);
            free(L.v);
            free(T.v);
            f.m.outs[k].base = f.m.tip;
            meta_save(f.rec, &f.m);
            say("Merge %s: conflicts marked", id);
            r = CMD_MERGE_CONFLICT_WARNING;
        }
    }
    free(bdata);
    free(tdata);
    free(ldata);
    free(id);
    fref_close(&f);
    session_close(&s);
    return r;
}

static int do_label(int n, char **files)
{
    if (n < 0) n = 0;
    session s;
    if (!session_open(&s, 0, NULL)) return CMD_SERVER_NOT_FOUND;
    char *name = answer(s.root, "label");
    if (!name) {
        char t[32];
        now_text(t, sizeof t, "L%Y%m%d-%H%M%S");
        name = xstrdup(t);
    }
    int first = CMD_OK;
    for (int i = 0; i < n; i++) {
        fileref f;
        if (!fref_open(s.root, &s.b, files[i], &f) || f.folder || !fref_controlled(&f)) {
            if (first == CMD_OK) first = CMD_FILE_NOT_FOUND;
        } else {
            for (int j = 0; j < f.m.nrest;) {
                char *copy = xstrdup(f.m.rest[j]);
                char *x[6] = { 0 };
                int k = split_tabs(copy, x, 6);
                int same = !strcmp(x[0], "label") && k > 1 && !strcmp(x[1], name);
                free(copy);
                if (same) {
                    free(f.m.rest[j]);
                    memmove(&f.m.rest[j], &f.m.rest[j + 1], (size_t)(f.m.nrest - j - 1) * sizeof(char *));
                    f.m.nrest--;
                } else
                    j++;
            }
            char t[32], v[16];
            now_text(t, sizeof t, "%Y-%m-%d %H:%M:%S");
            snprintf(v, sizeof v, "%d", f.m.tip);
            meta_add(&f.m, "label", name, v, t, s.user, (const char *)NULL);
            meta_save(f.rec, &f.m);
            char *id = fref_id(&f);
            say("Label %s: %s v%d", name, id, f.m.tip);
            free(id);
        }
        fref_close(&f);
    }
    free(name);
    session_close(&s);
    return first;
}

static int do_change_state(int n, char **files, const char *state_name)
{
    if (n < 0) n = 0;
    session s;
    if (!session_open(&s, 0, NULL)) return CMD_SERVER_NOT_FOUND;
    workflow w;
    wf_load(s.root, &w);
    if (w.n == 0) {
        wf_free(&w);
        session_close(&s);
        return CMD_NO_WORKFLOW;
    }
    char *target = state_name && *state_name ? xstrdup(state_name) : answer(s.root, "state");
    char *over = answer(s.root, "override");
    int first = CMD_OK;
    for (int i = 0; i < n; i++) {
        fileref f;
        int r = CMD_OK;
        if (!fref_open(s.root, &s.b, files[i], &f) || f.folder || !fref_controlled(&f))
            r = CMD_FILE_NOT_FOUND;
        else {
            uint32_t cur = wf_file_state(&w, &f.m);
            wfstate *from = wf_find(&w, cur), *to = NULL;
            if (from && target) {
                wfstate *t = wf_find_name(&w, target);
                for (int j = 0; t && j < from->ntargets; j++)
                    if (from->targets[j] == t->id) to = t;
                if (t && t != from && over && !strcmp(over, "1")) to = t;
            } else if (from && from->ntargets > 0)
                to = wf_find(&w, from->targets[0]);
            if (!to)
                r = CMD_NOT_ALLOWED;
            else {
                char *comment = xfmt("%s -> %s", from->name, to->name);
                f.m.has_state = 1;
                f.m.state = to->id;
                meta_hist(&f.m, f.m.tip, s.user, "state", comment);
                meta_save(f.rec, &f.m);
                char *id = fref_id(&f);
                say("%s: %s", id, comment);
                free(id);
                free(comment);
            }
        }
        if (r != CMD_OK && first == CMD_OK) first = r;
        fref_close(&f);
    }
    free(target);
    free(over);
    wf_free(&w);
    session_close(&s);
    return first;
}

typedef struct {
    const char *user;
    int count;
} changelist_arg;

static void changelist_folder(const char *branch, const char *repo, const char *dir, char **files, int nfiles, void *varg)
{
    changelist_arg *a = varg;
    for (int i = 0; i < nfiles; i++) {
        char *rec = xfmt("%s/%s,v", dir, files[i]);
        meta m;
        int k;
        if (meta_load(rec, &m) && !m.deleted && (k = find_out(&m, a->user)) >= 0) {
            say("%s:%s/%s base v%d", branch, repo, files[i], m.outs[k].base);
            a->count++;
        }
        meta_free(&m);
        free(rec);
    }
}

static int do_changelist2(BOOL8 *changes)
{
    if (changes) *changes = 0;
    char *root = root_open();
    if (!root) return CMD_SERVER_NOT_FOUND;
    char *user = current_user(root);
    say("Pending changes for %s", user);
    changelist_arg a = { user, 0 };
    walk_all(root, NULL, changelist_folder, &a);
    if (a.count == 0) say("none");
    free(user);
    free(root);
    return CMD_OK;
}

static int do_attach(int n, char **files)
{
    if (n < 0) n = 0;
    session s;
    if (!session_open(&s, 0, NULL)) return CMD_SERVER_NOT_FOUND;
    char *issue = answer(s.root, "issue");
    if (!issue) issue = xstrdup("1");
    int first = CMD_OK;
    for (int i = 0; i < n; i++) {
        fileref f;
        if (!fref_open(s.root, &s.b, files[i], &f) || f.folder || !fref_controlled(&f)) {
            if (first == CMD_OK) first = CMD_FILE_NOT_FOUND;
        } else {
            char t[32], v[16];
            now_text(t, sizeof t, "%Y-%m-%d %H:%M:%S");
            snprintf(v, sizeof v, "%d", f.m.tip);
            meta_add(&f.m, "issue", issue, v, t, s.user, (const char *)NULL);
            meta_save(f.rec, &f.m);
            char *id = fref_id(&f);
            say("%s v%d attached to issue %s", id, f.m.tip, issue);
            free(id);
        }
        fref_close(&f);
    }
    free(issue);
    session_close(&s);
    return first;
}

/* ---------------------------------------------------------------------------------------------
 * 6.7 Ignore handling
 * ------------------------------------------------------------------------------------------- */

static int do_should_ignore(const char *path, BOOL8 *ignore)
{
    char *root = root_open();
    int hit = path_ignored(root, path);
    free(root);
    if (ignore) *ignore = hit ? 1 : 0; /* one byte */
    return CMD_OK;
}

/* ---------------------------------------------------------------------------------------------
 * Exports: the 46 functions the package calls. Each locks the one mutex and
 * calls an internal function; exports never call one another. Context and window arguments are
 * ignored.
 * ------------------------------------------------------------------------------------------- */

#define EXPORT __attribute__((visibility("default")))
#define LOCKED(expr)                              \
    do {                                          \
        pthread_mutex_lock(&g_ctx.lock);          \
        int result_ = (expr);                     \
        pthread_mutex_unlock(&g_ctx.lock);        \
        return result_;                           \
    } while (0)

EXPORT int VsipGet(void *ctx, void *hwnd, int nFiles, char **files, const char *advancedOptions, int *rc, char *logMessage)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_get(nFiles, files, advancedOptions, rc, logMessage));
}

EXPORT int VsipCheckOut(void *ctx, void *hwnd, int nFiles, char **files, const char *comments, const char *advancedOptions, int *rc)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_checkout(nFiles, files, comments, advancedOptions, rc));
}

EXPORT int VsipUndoCheckOut(void *ctx, void *hwnd, int nFiles, char **files, const char *advancedOptions, int *rc)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_undo_checkout(nFiles, files, advancedOptions, rc));
}

EXPORT int VsipRemove(void *ctx, void *hwnd, int nFiles, char **files, int *rc)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_remove(nFiles, files, rc));
}

EXPORT int VsipRename(void *ctx, void *hwnd, const char *oldName, const char *newName)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_rename(oldName, newName));
}

EXPORT int VsipDiff(void *ctx, void *hwnd, const char *file, BOOL32 bIsFile)
{
    (void)ctx; (void)hwnd; (void)bIsFile;
    LOCKED(do_diff(file));
}

EXPORT int VsipMerge(void *ctx, void *hwnd, const char *file)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_merge(file));
}

EXPORT int VsipChangeState(void *ctx, void *hwnd, int nFiles, char **files, const char *stateName)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_change_state(nFiles, files, stateName));
}

EXPORT int VsipHistory(void *ctx, void *hwnd, const char *file, BOOL32 bIsFile, BOOL32 bAllowChangeActions)
{
    (void)ctx; (void)hwnd; (void)bIsFile; (void)bAllowChangeActions;
    LOCKED(do_history(file));
}

EXPORT int VsipLabel(void *ctx, void *hwnd, int nFiles, char **files)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_label(nFiles, files));
}

EXPORT int VsipProperties(void *ctx, void *hwnd, const char *file, BOOL32 bIsFile)
{
    (void)ctx; (void)hwnd; (void)bIsFile;
    LOCKED(do_properties(file));
}

EXPORT int VsipChangelist2(void *ctx, void *hwnd, BOOL8 *pbChangesWereMade)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_changelist2(pbChangesWereMade));
}

EXPORT int VsipQueryInfo(void *ctx, int nFiles, char **files, int *status)
{
    (void)ctx;
    LOCKED(do_query_info(nFiles, files, status));
}

EXPORT int VsipQueryStateInfo(void *ctx, uint32_t nFiles, char **files, uint32_t *workflowIds, uint32_t *stateIds, BOOL32 *canOverride)
{
    (void)ctx; /* can-override is set only with the answer override=1, otherwise left as the caller set it */
    LOCKED(do_query_state_info(nFiles, files, workflowIds, stateIds, canOverride));
}

EXPORT int VsipGetWorkflowStateCount(void *ctx, uint32_t workflowId, uint32_t *nStateCount)
{
    (void)ctx;
    LOCKED(do_workflow_state_count(workflowId, nStateCount));
}

EXPORT int VsipGetWorkflowStateInfos(void *ctx, uint32_t workflowId, uint32_t nStateCount, uint32_t *stateIds, char **stateNames, uint32_t *transitionCounts)
{
    (void)ctx;
    LOCKED(do_workflow_state_infos(workflowId, nStateCount, stateIds, stateNames, transitionCounts));
}

EXPORT int VsipGetWorkflowStateTransitions(void *ctx, uint32_t workflowId, uint32_t stateId, uint32_t nTransitionCount, uint32_t *transitionStateIds)
{
    (void)ctx;
    LOCKED(do_workflow_state_transitions(workflowId, stateId, nTransitionCount, transitionStateIds));
}

EXPORT int VsipRunScc(void)
{
    LOCKED(do_run_scc());
}

EXPORT int VsipOpenFromSCC(void *ctx, void *hwnd, char *fileName, char *branch)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_open_from_scc(fileName, branch));
}

EXPORT int VsipInitialize(void **pCtx, const char *callerName, int nProjects, char **projectNames, char **projectPaths)
{
    (void)callerName; (void)nProjects; (void)projectNames; (void)projectPaths;
    LOCKED(do_initialize(pCtx));
}

EXPORT int VsipResetProjectMappings(void **pCtx, int nProjects, char **projectNames, char **projectPaths)
{
    (void)nProjects; (void)projectNames; (void)projectPaths;
    LOCKED(do_initialize(pCtx));
}

EXPORT int VsipUninitialize(void *ctx, const char *callerName)
{
    (void)ctx; (void)callerName;
    LOCKED(do_uninitialize());
}

EXPORT int VsipConnect(void *ctx, void *hwnd, char *connectionName, char *connectionServer, BOOL32 bForcePrompt, BOOL8 *bAllowLazyLocking)
{
    (void)ctx; (void)hwnd; (void)bForcePrompt;
    LOCKED(do_connect(connectionName, connectionServer, bAllowLazyLocking));
}

EXPORT int VsipGetContextMenuDefaults(void *ctx, int nMaxSize, int *lpDefaults)
{
    (void)ctx;
    LOCKED(do_context_menu_defaults(nMaxSize, lpDefaults));
}

EXPORT int VsipDisconnect(void *ctx, const char *connectionName, const char *connectionServer)
{
    (void)ctx; (void)connectionName; (void)connectionServer;
    LOCKED(CMD_OK);
}

EXPORT int VsipSelectBranchRepository(void *ctx, void *hwnd, const char *localPath, char *branch, char *repo, BOOL32 bShowNewPendingRepos)
{
    (void)ctx; (void)hwnd; (void)bShowNewPendingRepos;
    LOCKED(do_select_branch_repository(localPath, branch, repo));
}

EXPORT int VsipSetWorkingDirectory(void *ctx, void *hwnd, const char *localPath, const char *branch, const char *repo)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_set_working_directory(localPath, branch, repo));
}

EXPORT int VsipBind(void *ctx, void *hwnd, const char *path, BOOL32 isSoln, BOOL32 isWebSite, char *branch, char *repo, BOOL32 bShowNewPendingRepos)
{
    (void)ctx; (void)hwnd; (void)isSoln; (void)isWebSite; (void)bShowNewPendingRepos;
    LOCKED(do_bind(path, branch, repo));
}

EXPORT int VsipUnbind(void *ctx, const char *path)
{
    (void)ctx;
    LOCKED(do_unbind(path));
}

EXPORT int VsipRefreshBind(void *ctx, const char *path, char *branch, char *repo)
{
    (void)ctx;
    LOCKED(do_refresh_bind(path, branch, repo));
}

EXPORT int VsipShowAdvancedDlg(void *ctx, void *hwnd, int commandType, const char *projectName, char *advancedOptions)
{
    (void)ctx; (void)hwnd; (void)projectName;
    LOCKED(do_show_advanced(commandType, advancedOptions));
}

EXPORT int VsipCreateDirectoryForProject(void *ctx, const char *projectBranch, const char *projectRepo, const char *projectPath)
{
    (void)ctx;
    LOCKED(do_create_directory_for_project(projectBranch, projectRepo, projectPath));
}

EXPORT int VsipShowInSurround(void *ctx, const char *file)
{
    (void)ctx;
    LOCKED(do_show_in_surround(file));
}

EXPORT int VsipAnnotate(void *ctx, void *hwnd, const char *file)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_annotate(file));
}

EXPORT int VsipAttachToTTPro(void *ctx, void *hwnd, int nFiles, char **files)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_attach(nFiles, files));
}

EXPORT int VsipIsIssuePlugInActive(void *ctx, BOOL32 *bActive)
{
    (void)ctx;
    pthread_mutex_lock(&g_ctx.lock);
    char *root = root_open(), *plugin = answer(root, "issue_plugin"); /* the issue-tracker plug-in is installed */
    if (bActive) *bActive = plugin && !strcmp(plugin, "1");
    free(plugin);
    free(root);
    pthread_mutex_unlock(&g_ctx.lock);
    return CMD_OK;
}

EXPORT int VsipIsTestTrackIntegrationEnabled(void *ctx, BOOL32 *bEnabled)
{
    (void)ctx;
    pthread_mutex_lock(&g_ctx.lock);
    if (bEnabled) *bEnabled = 1;
    pthread_mutex_unlock(&g_ctx.lock);
    return CMD_OK;
}

EXPORT int VsipGetDefaultOptions(void *ctx, char *advancedOptions)
{
    (void)ctx;
    LOCKED(do_get_default_options(advancedOptions));
}

EXPORT int VsipMakeOptionsValid(void *ctx, void *hwnd, const char *projectPath, char *comment, char *advancedOptions)
{
    (void)ctx; (void)hwnd; (void)projectPath;
    LOCKED(do_make_options_valid(comment, advancedOptions));
}

EXPORT int VsipBatchCommit(void *ctx, void *hwnd, const char *projectName, int nAddFiles, char **addFiles, int *addRc, int nCheckinFiles, char **checkinFiles, int *checkinRc, BOOL32 bKeepCheckedOut)
{
    (void)ctx; (void)hwnd; (void)projectName;
    LOCKED(do_batch_commit(nAddFiles, addFiles, addRc, nCheckinFiles, checkinFiles, checkinRc, bKeepCheckedOut != 0));
}

EXPORT int VsipBeginBatch(void *ctx, const char *comments, const char *advancedOptions)
{
    (void)ctx;
    LOCKED(do_begin_batch(comments, advancedOptions));
}

EXPORT int VsipEndBatch(void *ctx, void *hwnd)
{
    (void)ctx; (void)hwnd;
    LOCKED(do_end_batch());
}

EXPORT int VsipGetIgnoreLists(void *ctx, const char *projectPath, char *extensions, char *names)
{
    (void)ctx; (void)projectPath; (void)extensions; (void)names;
    LOCKED(CMD_UNSUPPORTED_COMMAND);
}

EXPORT int VsipRefreshIgnoreFileSession(void *ctx, const char *projectPath)
{
    (void)ctx; (void)projectPath;
    LOCKED(CMD_OK);
}

EXPORT int VsipShouldIgnorePath(void *ctx, const char *path, BOOL8 *pbShouldIgnore)
{
    (void)ctx;
    LOCKED(do_should_ignore(path, pbShouldIgnore));
}

EXPORT int VsipRefreshConnection(void *ctx)
{
    (void)ctx;
    LOCKED(do_refresh_connection());
}
