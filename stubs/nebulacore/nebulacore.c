/* Replacement of the analytics native library "nebulacore" that src/Nebula calls by P/Invoke.
 * Values (arrays, maps, events) are kept as trees; sent events are queued on the platform and
 * flushed as one JSON array POSTed over plain HTTP to the endpoint given at initialise. */
#include <netdb.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

enum { RESULT_OK = 0, RESULT_ERR_FFI = 1, RESULT_ERR_NULL_PTR = 2, RESULT_ERR_DUPLICATE_KEY = 3,
       RESULT_ERR_IO = 0x11, RESULT_ERR_UNDEFINED = 0x12 };
enum kind { K_NIL, K_BOOL, K_INT, K_FLOAT, K_STRING, K_BINARY, K_ARRAY, K_MAP };

typedef struct node {
    enum kind kind;
    char *key;               /* set for entries of a map or an event */
    int64_t i;
    double f;
    char *s;                 /* string, or binary bytes */
    int size;                /* binary length */
    struct node *first, *last, *next;  /* children of arrays and maps */
} node;

typedef struct { char *endpoint; node *events; } platform;

static node *node_new(enum kind kind) { node *n = calloc(1, sizeof(node)); if (n) n->kind = kind; return n; }

static void node_free(node *n) {
    while (n) {
        node *next = n->next;
        node_free(n->first);
        free(n->key); free(n->s); free(n);
        n = next;
    }
}

static void append(node *parent, node *child) {
    if (parent->last) parent->last->next = child; else parent->first = child;
    parent->last = child;
}

static int put(node *parent, const char *key, node *child) {
    if (!parent || !child) { node_free(child); return RESULT_ERR_NULL_PTR; }
    if (key) {
        for (node *c = parent->first; c; c = c->next)
            if (strcmp(c->key, key) == 0) { node_free(child); return RESULT_ERR_DUPLICATE_KEY; }
        child->key = strdup(key);
    }
    append(parent, child);
    return RESULT_OK;
}

static node *scalar(enum kind kind, int64_t i, double f, const char *s, const uint8_t *bytes, int size) {
    node *n = node_new(kind);
    if (!n) return NULL;
    n->i = i; n->f = f;
    if (s) n->s = strdup(s);
    if (bytes) { n->s = malloc(size > 0 ? size : 1); memcpy(n->s, bytes, size); n->size = size; }
    return n;
}

/* Every value kind shares these writers; a NULL key appends to an array. */
#define WRITERS(prefix, KIND, KEYPARAM, KEY)                                                                   \
    void *prefix##_new(void) { return node_new(KIND); }                                                 \
    int prefix##_destroy(void *p) { if (!p) return RESULT_ERR_NULL_PTR; node_free(p); return RESULT_OK; } \
    int prefix##_write_nil(void *p KEYPARAM) { return put(p, KEY, node_new(K_NIL)); }                    \
    int prefix##_write_boolean(void *p KEYPARAM, int32_t v) { return put(p, KEY, scalar(K_BOOL, v != 0, 0, NULL, NULL, 0)); } \
    int prefix##_write_integer(void *p KEYPARAM, int64_t v) { return put(p, KEY, scalar(K_INT, v, 0, NULL, NULL, 0)); } \
    int prefix##_write_float(void *p KEYPARAM, double v) { return put(p, KEY, scalar(K_FLOAT, 0, v, NULL, NULL, 0)); } \
    int prefix##_write_string(void *p KEYPARAM, const char *v) { return v ? put(p, KEY, scalar(K_STRING, 0, 0, v, NULL, 0)) : RESULT_ERR_NULL_PTR; } \
    int prefix##_write_binary(void *p KEYPARAM, const uint8_t *v, int size) { return put(p, KEY, scalar(K_BINARY, 0, 0, NULL, v ? v : (const uint8_t *)"", size)); } \
    int prefix##_write_array(void *p KEYPARAM, void *v) { return put(p, KEY, v); } \
    int prefix##_write_map(void *p KEYPARAM, void *v) { return put(p, KEY, v); }

#define WITH_KEY , const char *key
#define NO_KEY
WRITERS(nebula_map, K_MAP, WITH_KEY, key)
WRITERS(nebula_event, K_MAP, WITH_KEY, key)
WRITERS(nebula_array, K_ARRAY, NO_KEY, NULL)

/* A growing text buffer for the JSON body. */
typedef struct { char *data; size_t len, cap; } buf;

static void add(buf *b, const char *s, size_t n) {
    if (b->len + n + 1 > b->cap) { b->cap = (b->len + n + 1) * 2; b->data = realloc(b->data, b->cap); }
    memcpy(b->data + b->len, s, n); b->len += n; b->data[b->len] = 0;
}
static void adds(buf *b, const char *s) { add(b, s, strlen(s)); }

static void add_string(buf *b, const char *s, size_t n) {
    char esc[8];
    adds(b, "\"");
    for (size_t i = 0; i < n; i++) {
        unsigned char c = (unsigned char)s[i];
        if (c == '"' || c == '\\') { esc[0] = '\\'; esc[1] = c; add(b, esc, 2); }
        else if (c < 0x20) { snprintf(esc, sizeof esc, "\\u%04x", c); adds(b, esc); }
        else add(b, (const char *)&c, 1);
    }
    adds(b, "\"");
}

static void add_base64(buf *b, const uint8_t *d, int n) {
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    adds(b, "\"");
    for (int i = 0; i < n; i += 3) {
        uint32_t v = d[i] << 16 | (i + 1 < n ? d[i + 1] << 8 : 0) | (i + 2 < n ? d[i + 2] : 0);
        char q[4] = { t[v >> 18 & 63], t[v >> 12 & 63], i + 1 < n ? t[v >> 6 & 63] : '=', i + 2 < n ? t[v & 63] : '=' };
        add(b, q, 4);
    }
    adds(b, "\"");
}

static void to_json(buf *b, const node *n) {
    char num[64];
    switch (n->kind) {
    case K_NIL: adds(b, "null"); break;
    case K_BOOL: adds(b, n->i ? "true" : "false"); break;
    case K_INT: snprintf(num, sizeof num, "%lld", (long long)n->i); adds(b, num); break;
    case K_FLOAT: snprintf(num, sizeof num, "%.17g", n->f); adds(b, num); break;
    case K_STRING: add_string(b, n->s, strlen(n->s)); break;
    case K_BINARY: add_base64(b, (const uint8_t *)n->s, n->size); break;
    case K_ARRAY:
    case K_MAP:
        adds(b, n->kind == K_ARRAY ? "[" : "{");
        for (const node *c = n->first; c; c = c->next) {
            if (c != n->first) adds(b, ",");
            if (n->kind == K_MAP) { add_string(b, c->key, strlen(c->key)); adds(b, ":"); }
            to_json(b, c);
        }
        adds(b, n->kind == K_ARRAY ? "]" : "}");
        break;
    }
}

void *nebula_platform_new(void) { return calloc(1, sizeof(platform)); }

int nebula_platform_destroy(void *p) {
    if (!p) return RESULT_ERR_NULL_PTR;
    platform *pf = p;
    node_free(pf->events);
    free(pf->endpoint); free(pf);
    return RESULT_OK;
}

int nebula_platform_initialise(void *p, const char *endpoint, void *activity) {
    (void)activity;
    if (!p || !endpoint) return RESULT_ERR_NULL_PTR;
    platform *pf = p;
    free(pf->endpoint);
    pf->endpoint = strdup(endpoint);
    pf->events = node_new(K_ARRAY);
    return RESULT_OK;
}

int nebula_event_send(void *event, void *p) {
    if (!event || !p) return RESULT_ERR_NULL_PTR;
    platform *pf = p;
    if (!pf->events) { node_free(event); return RESULT_ERR_UNDEFINED; }
    return put(pf->events, NULL, event);
}

/* POSTs body to an http:// URL; returns the response status, or -1. */
static int http_post(const char *url, const char *body, size_t len) {
    char host[256], port[8] = "80";
    const char *path, *p = url;
    if (strncmp(p, "http://", 7) != 0) return -1;
    p += 7;
    path = strchr(p, '/');
    if (!path) path = p + strlen(p);
    size_t hostlen = path - p;
    if (hostlen >= sizeof host) return -1;
    memcpy(host, p, hostlen); host[hostlen] = 0;
    char *colon = strchr(host, ':');
    if (colon) { *colon = 0; snprintf(port, sizeof port, "%s", colon + 1); }

    struct addrinfo hints = { .ai_family = AF_UNSPEC, .ai_socktype = SOCK_STREAM }, *res, *ai;
    if (getaddrinfo(host, port, &hints, &res) != 0) return -1;
    int fd = -1;
    for (ai = res; ai; ai = ai->ai_next) {
        fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
        if (fd < 0) continue;
        struct timeval tv = { 10, 0 };
        setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
        setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
        if (connect(fd, ai->ai_addr, ai->ai_addrlen) == 0) break;
        close(fd); fd = -1;
    }
    freeaddrinfo(res);
    if (fd < 0) return -1;

    char head[768];
    int n = snprintf(head, sizeof head,
                     "POST %s HTTP/1.1\r\nHost: %s:%s\r\nContent-Type: application/json\r\n"
                     "Content-Length: %zu\r\nConnection: close\r\n\r\n", *path ? path : "/", host, port, len);
    int status = -1;
    char reply[64] = { 0 };
    if (send(fd, head, n, 0) == n && send(fd, body, len, 0) == (ssize_t)len &&
        recv(fd, reply, sizeof reply - 1, 0) > 0)
        sscanf(reply, "HTTP/%*s %d", &status);
    close(fd);
    return status;
}

int nebula_events_flush(void *p) {
    if (!p) return RESULT_ERR_NULL_PTR;
    platform *pf = p;
    if (!pf->events || !pf->endpoint) return RESULT_ERR_UNDEFINED;
    if (!pf->events->first) return RESULT_OK;
    buf body = { 0 };
    to_json(&body, pf->events);
    int status = http_post(pf->endpoint, body.data, body.len);
    free(body.data);
    if (status < 200 || status > 299) return RESULT_ERR_IO;
    node_free(pf->events->first);
    pf->events->first = pf->events->last = NULL;
    return RESULT_OK;
}
