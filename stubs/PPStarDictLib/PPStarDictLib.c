/*
 * Stand-in for the native StarDict engine PPStarDictLib.dll (outside code that can't be had),
 * written from the DllImport declarations and callers in 002_PPTranslationCSharp/src/StarDict.cs.
 *
 * It keeps StarDict dictionaries (an .ifo, an .idx and an uncompressed .dict of one name) in the
 * root folder that Initial is given. ImportDict copies one there from its .ifo's path; the list
 * holds each dictionary of the folder, named by its .ifo's bookname and opened by its file name;
 * OpenDict loads one; Search gives an exact word's definition (its text fields, one per line);
 * IsStringInDict mode 5 gives the dictionary word that a scanned word stands for (the same word
 * without the spaces and punctuation around it, in any letter case), which StarDict.SearchOnDict
 * then searches again. Strings cross as UTF-16; on Linux a '\' in a path is read as '/', as
 * MONO_IOMAP does for the managed side.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#ifdef _WIN32
#include <windows.h>
#define API(type) __declspec(dllexport) type __stdcall
#else
#include <dirent.h>
#include <strings.h>
#define API(type) __attribute__((visibility("default"))) type
#endif

#define MAX_NAME 256
#define MAX_PATH_UNITS 1024
#define RESULT_UNITS 4096 /* the StringBuilder that SearchOnDict hands to IsStringInDict */
#define WM_APP_MSG 0x8000 /* WM_APP */

typedef uint16_t u16;

/* The files of one dictionary. */
static const char *const dictExtensions[] = { ".ifo", ".idx", ".dict" };

/* PSTARDICT_LIST */
typedef struct DictNode
{
    u16 wszGuid[MAX_NAME];        /* the file name without extension: what OpenDict takes */
    u16 wszDictName[MAX_NAME];    /* the .ifo's bookname */
    u16 wszDatFilePath[MAX_NAME]; /* the .idx */
    u16 wszDictFilePath[MAX_NAME];
    struct DictNode *pPrevDict;
    struct DictNode *pNextDict;
} DictNode;

typedef struct
{
    const char *word; /* UTF-8, in the loaded .idx */
    uint64_t offset;
    uint32_t size;
} Entry;

typedef struct
{
    u16 root[MAX_PATH_UNITS];
    DictNode *list;
    int count;
    /* the open dictionary */
    char *idx, *dict;
    size_t dictSize;
    Entry *entries;
    size_t entryCount;
    char types[64]; /* sametypesequence, empty when each field carries its type */
    u16 *result;
} Service;

static size_t len16(const u16 *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static int cmp16(const u16 *a, const u16 *b)
{
    while (*a && *a == *b)
        a++, b++;
    return *a - *b;
}

/* Copies at most cap - 1 units and always ends the copy. */
static void copy16(u16 *dst, const u16 *src, size_t n, size_t cap)
{
    if (n > cap - 1)
        n = cap - 1;
    memcpy(dst, src, n * sizeof(u16));
    dst[n] = 0;
}

/* UTF-8 to UTF-16, allocated; one unit per byte is always enough. */
static u16 *to16(const char *s, size_t n)
{
    u16 *out = malloc((n + 1) * sizeof(u16)), *o = out;
    const unsigned char *p = (const unsigned char *)s, *end = p + n;
    while (p < end)
    {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        while (more-- && p < end)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            c -= 0x10000;
            *o++ = (u16)(0xD800 | c >> 10);
            c = 0xDC00 | (c & 0x3FF);
        }
        *o++ = (u16)c;
    }
    *o = 0;
    return out;
}

/* UTF-16 to UTF-8, allocated; with path set a '\' becomes '/' on Linux. */
static char *to8(const u16 *s, int path)
{
    char *out = malloc(len16(s) * 3 + 1), *o = out;
    while (*s)
    {
        uint32_t c = *s++;
        if (c >= 0xD800 && c < 0xDC00 && *s >= 0xDC00 && *s < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
#ifndef _WIN32
        if (path && c == '\\')
            c = '/';
#endif
        if (c < 0x80)
            *o++ = (char)c;
        else if (c < 0x800)
            *o++ = (char)(0xC0 | c >> 6), *o++ = (char)(0x80 | (c & 0x3F));
        else if (c < 0x10000)
            *o++ = (char)(0xE0 | c >> 12), *o++ = (char)(0x80 | (c >> 6 & 0x3F)), *o++ = (char)(0x80 | (c & 0x3F));
        else
            *o++ = (char)(0xF0 | c >> 18), *o++ = (char)(0x80 | (c >> 12 & 0x3F)), *o++ = (char)(0x80 | (c >> 6 & 0x3F)),
            *o++ = (char)(0x80 | (c & 0x3F));
    }
    *o = 0;
    return out;
}

/* dir\name.ext into out of cap units; empty when it does not fit. */
static void join16(u16 *out, size_t cap, const u16 *dir, const u16 *name, const char *ext)
{
    size_t n = len16(dir), m = len16(name), e = strlen(ext), i;
    if (n + m + e + 2 > cap)
    {
        out[0] = 0;
        return;
    }
    memcpy(out, dir, n * sizeof(u16));
    out[n++] = '\\';
    memcpy(out + n, name, m * sizeof(u16));
    n += m;
    for (i = 0; i <= e; i++)
        out[n + i] = (u16)ext[i];
}

static FILE *open16(const u16 *path, int write)
{
#ifdef _WIN32
    return _wfopen((const wchar_t *)path, write ? L"wb" : L"rb");
#else
    char *p = to8(path, 1);
    FILE *f = fopen(p, write ? "wb" : "rb");
    free(p);
    return f;
#endif
}

static void remove16(const u16 *path)
{
#ifdef _WIN32
    _wremove((const wchar_t *)path);
#else
    char *p = to8(path, 1);
    remove(p);
    free(p);
#endif
}

/* The whole file, ended by a 0 byte that is not counted. */
static char *read_all(const u16 *path, size_t *size)
{
    FILE *f = open16(path, 0);
    char *data = NULL;
    long n;
    if (!f)
        return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (n = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0 && (data = malloc((size_t)n + 1)) != NULL)
    {
        if (fread(data, 1, (size_t)n, f) != (size_t)n)
        {
            free(data);
            data = NULL;
        }
        else
        {
            data[n] = 0;
            if (size)
                *size = (size_t)n;
        }
    }
    fclose(f);
    return data;
}

static int copy_file(const u16 *from, const u16 *to)
{
    size_t n;
    char *data = read_all(from, &n);
    FILE *f;
    int ok = 0;
    if (!data)
        return 0;
    if ((f = open16(to, 1)) != NULL)
    {
        ok = fwrite(data, 1, n, f) == n;
        ok = fclose(f) == 0 && ok;
    }
    free(data);
    return ok;
}

/* The value of "key=value" in an .ifo, without its line end; 0 when the key is missing. */
static int ifo_value(const char *ifo, const char *key, char *out, size_t cap)
{
    size_t k = strlen(key), n;
    const char *line = ifo;
    while (line)
    {
        if (strncmp(line, key, k) == 0 && line[k] == '=')
        {
            line += k + 1;
            n = strcspn(line, "\r\n");
            if (n > cap - 1)
                n = cap - 1;
            memcpy(out, line, n);
            out[n] = 0;
            return 1;
        }
        line = strchr(line, '\n');
        if (line)
            line++;
    }
    return 0;
}

/* The .ifo of root\stem, when it is a StarDict one with a bookname. */
static char *read_ifo(const u16 *root, const u16 *stem, char *bookname, size_t cap)
{
    u16 path[MAX_PATH_UNITS];
    char *ifo;
    join16(path, MAX_PATH_UNITS, root, stem, ".ifo");
    ifo = read_all(path, NULL);
    if (ifo && (strncmp(ifo, "StarDict's dict ifo file", 24) != 0 || !ifo_value(ifo, "bookname", bookname, cap)))
    {
        free(ifo);
        ifo = NULL;
    }
    return ifo;
}

static int file_exists(const u16 *path)
{
    FILE *f = open16(path, 0);
    if (f)
        fclose(f);
    return f != NULL;
}

/* Adds root\stem to the list, ordered by name, when its three files are there. */
static void add_dict(Service *s, const u16 *stem, size_t stemLength)
{
    DictNode *node = calloc(1, sizeof(DictNode)), **at = &s->list, *prev = NULL;
    char bookname[MAX_NAME * 3];
    char *ifo;
    u16 *name;
    copy16(node->wszGuid, stem, stemLength, MAX_NAME);
    join16(node->wszDatFilePath, MAX_NAME, s->root, node->wszGuid, ".idx");
    join16(node->wszDictFilePath, MAX_NAME, s->root, node->wszGuid, ".dict");
    ifo = read_ifo(s->root, node->wszGuid, bookname, sizeof(bookname));
    if (!ifo || !bookname[0] || !file_exists(node->wszDatFilePath) || !file_exists(node->wszDictFilePath))
    {
        free(ifo);
        free(node);
        return;
    }
    free(ifo);
    name = to16(bookname, strlen(bookname));
    copy16(node->wszDictName, name, len16(name), MAX_NAME);
    free(name);
    while (*at && cmp16((*at)->wszDictName, node->wszDictName) <= 0)
    {
        prev = *at;
        at = &(*at)->pNextDict;
    }
    node->pPrevDict = prev;
    node->pNextDict = *at;
    if (*at)
        (*at)->pPrevDict = node;
    *at = node;
    s->count++;
}

static void free_list(Service *s)
{
    while (s->list)
    {
        DictNode *next = s->list->pNextDict;
        free(s->list);
        s->list = next;
    }
    s->count = 0;
}

/* Lists the dictionaries of the root folder again; 0 when the folder can't be read. */
static int scan_root(Service *s)
{
    free_list(s);
#ifdef _WIN32
    {
        WIN32_FIND_DATAW found;
        u16 pattern[MAX_PATH_UNITS], star[] = { '*', 0 };
        HANDLE h;
        join16(pattern, MAX_PATH_UNITS, s->root, star, ".ifo");
        h = FindFirstFileW((const wchar_t *)pattern, &found);
        if (h == INVALID_HANDLE_VALUE)
            return GetLastError() == ERROR_FILE_NOT_FOUND;
        do
            add_dict(s, (const u16 *)found.cFileName, wcslen(found.cFileName) - 4);
        while (FindNextFileW(h, &found));
        FindClose(h);
    }
#else
    {
        char *root = to8(s->root, 1);
        DIR *dir = opendir(root);
        struct dirent *e;
        free(root);
        if (!dir)
            return 0;
        while ((e = readdir(dir)) != NULL)
        {
            size_t n = strlen(e->d_name);
            if (n > 4 && strcmp(e->d_name + n - 4, ".ifo") == 0)
            {
                u16 *stem = to16(e->d_name, n - 4);
                add_dict(s, stem, len16(stem));
                free(stem);
            }
        }
        closedir(dir);
    }
#endif
    return 1;
}

static DictNode *find_dict(Service *s, const u16 *guid)
{
    DictNode *node = s->list;
    while (node && cmp16(node->wszGuid, guid) != 0)
        node = node->pNextDict;
    return node;
}

static uint64_t big_endian(const unsigned char *p, int bytes)
{
    uint64_t v = 0;
    while (bytes--)
        v = v << 8 | *p++;
    return v;
}

/* The text fields of one entry's data, one per line; sound, picture and other binary fields are
 * skipped. With a sametypesequence the types are not stored, and the last field runs to the end. */
static char *decode_entry(const char *types, const unsigned char *p, size_t n)
{
    const unsigned char *end = p + n;
    char *out = malloc(2 * n + 1), *o = out;
    int sameTypes = *types != 0;
    while (p < end && (!sameTypes || *types))
    {
        char type = sameTypes ? *types++ : (char)*p++;
        int last = sameTypes && *types == 0;
        size_t rest = (size_t)(end - p), length;
        if (islower((unsigned char)type))
        {
            length = last ? rest : strnlen((const char *)p, rest);
            if (o != out)
                *o++ = '\n';
            memcpy(o, p, length);
            o += length;
            p += length < rest ? length + 1 : length;
        }
        else if (!last && rest >= 4)
        {
            length = (size_t)big_endian(p, 4);
            p += 4 + (length < rest - 4 ? length : rest - 4);
        }
        else
            p = end;
    }
    *o = 0;
    return out;
}

static void close_dict(Service *s)
{
    free(s->idx);
    free(s->dict);
    free(s->entries);
    s->idx = s->dict = NULL;
    s->entries = NULL;
    s->entryCount = s->dictSize = 0;
}

API(int) PPSD_Initial(Service **pdwServiceID, const u16 *lpRootPath, DictNode **pStarDictList, int InitType)
{
    Service *s = calloc(1, sizeof(Service));
    int ok;
    copy16(s->root, lpRootPath, len16(lpRootPath), MAX_PATH_UNITS);
    ok = scan_root(s);
    *pdwServiceID = s;
    *pStarDictList = s->list;
    return ok;
}

API(int) PPSD_GetDictLit(Service *s, DictNode **pStarDictList)
{
    *pStarDictList = s->list;
    return s->count;
}

API(int) PPSD_GetStructValue(DictNode *node, DictNode **pPrev, DictNode **pNext)
{
    if (!node)
        return 0;
    *pPrev = node->pPrevDict;
    *pNext = node->pNextDict;
    return 1;
}

API(u16 *) PPSD_GetStructDictName(DictNode *node)
{
    return node->wszDictName;
}

API(u16 *) PPSD_GetStructOpenDict(DictNode *node)
{
    return node->wszGuid;
}

/* The window messages of an import's count, progress and end. */
API(int) PPSD_GetMsgID(Service *s, uint32_t *Msg_Count, uint32_t *Msg_Progress, uint32_t *Msg_Finish)
{
    *Msg_Count = WM_APP_MSG + 1;
    *Msg_Progress = WM_APP_MSG + 2;
    *Msg_Finish = WM_APP_MSG + 3;
    return 1;
}

/* lpFilePath is the dictionary's .ifo; 1 when it was copied into the root folder and listed. */
API(int) PPSD_ImportDict(Service *s, void *hWnd, const u16 *lpFilePath)
{
    u16 from[MAX_PATH_UNITS], to[MAX_PATH_UNITS], dir[MAX_PATH_UNITS], stem[MAX_NAME];
    char bookname[MAX_NAME * 3];
    char *ifo;
    size_t n = len16(lpFilePath), slash = 0, i;
    for (i = 0; i < n; i++)
        if (lpFilePath[i] == '\\' || lpFilePath[i] == '/')
            slash = i + 1;
    if (n < slash + 5 || n - 4 - slash >= MAX_NAME || !slash)
        return 0;
    copy16(dir, lpFilePath, slash - 1, MAX_PATH_UNITS);
    copy16(stem, lpFilePath + slash, n - 4 - slash, MAX_NAME);
    if ((ifo = read_ifo(dir, stem, bookname, sizeof(bookname))) == NULL)
        return 0;
    free(ifo);
    for (i = 0; i < 3; i++)
    {
        join16(from, MAX_PATH_UNITS, dir, stem, dictExtensions[i]);
        join16(to, MAX_PATH_UNITS, s->root, stem, dictExtensions[i]);
        if (!copy_file(from, to))
            return 0;
    }
    scan_root(s);
    return find_dict(s, stem) != NULL;
}

/* lpGuid is a node's open-dict string (its file name); 1 when its index is loaded. */
API(int) PPSD_OpenDict(Service *s, const u16 *lpGuid)
{
    DictNode *node = find_dict(s, lpGuid);
    char bookname[MAX_NAME * 3], bits[8] = "32";
    char *ifo, *p, *end;
    size_t idxSize, capacity = 0;
    int offsetBytes;
    close_dict(s);
    if (!node || (ifo = read_ifo(s->root, lpGuid, bookname, sizeof(bookname))) == NULL)
        return 0;
    if (!ifo_value(ifo, "sametypesequence", s->types, sizeof(s->types)))
        s->types[0] = 0;
    ifo_value(ifo, "idxoffsetbits", bits, sizeof(bits));
    free(ifo);
    offsetBytes = strcmp(bits, "64") == 0 ? 8 : 4;
    s->idx = read_all(node->wszDatFilePath, &idxSize);
    s->dict = read_all(node->wszDictFilePath, &s->dictSize);
    if (!s->idx || !s->dict)
    {
        close_dict(s);
        return 0;
    }
    for (p = s->idx, end = s->idx + idxSize; p < end;)
    {
        Entry *e;
        size_t wordLength = strlen(p); /* read_all ends the data with a 0 */
        if ((size_t)(end - p) < wordLength + 1 + offsetBytes + 4)
            break;
        if (s->entryCount == capacity)
        {
            capacity = capacity ? capacity * 2 : 64;
            s->entries = realloc(s->entries, capacity * sizeof(Entry));
        }
        e = &s->entries[s->entryCount++];
        e->word = p;
        p += wordLength + 1;
        e->offset = big_endian((const unsigned char *)p, offsetBytes);
        e->size = (uint32_t)big_endian((const unsigned char *)p + offsetBytes, 4);
        p += offsetBytes + 4;
    }
    return 1;
}

API(void) PPSD_CloseDict(Service *s)
{
    close_dict(s);
}

/* Non-zero with the definition in lpResult, kept until the next search; 0 when the open
 * dictionary has no such word. */
API(int) PPSD_Search(Service *s, const u16 *lpSearchWord, u16 **lpResult)
{
    char *word = to8(lpSearchWord, 0), *text;
    size_t i;
    free(s->result);
    s->result = *lpResult = NULL;
    for (i = 0; i < s->entryCount; i++)
    {
        Entry *e = &s->entries[i];
        if (strcmp(e->word, word) == 0 && e->offset + e->size <= s->dictSize)
        {
            text = decode_entry(s->types, (const unsigned char *)s->dict + e->offset, e->size);
            s->result = *lpResult = to16(text, strlen(text));
            free(text);
            break;
        }
    }
    free(word);
    return *lpResult != NULL;
}

/* Mode 5: writes into lpResult the dictionary word that lpSearchWord stands for, compared
 * without the spaces and punctuation around it and ignoring the case of A to Z; gives its
 * length, or 0 when there is none. */
API(int) PPSD_IsStringInDict(Service *s, uint32_t dwMode, const u16 *lpSearchWord, u16 *lpResult)
{
    char *word = to8(lpSearchWord, 0), *start = word, *stop;
    size_t i, length = 0;
    u16 *found;
    stop = word + strlen(word);
    while (start < stop && (unsigned char)*start < 0x80 && !isalnum((unsigned char)*start))
        start++;
    while (stop > start && (unsigned char)stop[-1] < 0x80 && !isalnum((unsigned char)stop[-1]))
        stop--;
    *stop = 0;
    for (i = 0; dwMode == 5 && *start && i < s->entryCount; i++)
    {
#ifdef _WIN32
        if (_stricmp(s->entries[i].word, start) == 0)
#else
        if (strcasecmp(s->entries[i].word, start) == 0)
#endif
        {
            found = to16(s->entries[i].word, strlen(s->entries[i].word));
            length = len16(found);
            copy16(lpResult, found, length, RESULT_UNITS);
            free(found);
            break;
        }
    }
    free(word);
    return (int)length;
}

/* Removes the dictionary's files from the root folder and the list. */
API(int) PPSD_DeleteDict(Service *s, const u16 *lpGuid)
{
    u16 path[MAX_PATH_UNITS];
    int i;
    if (!find_dict(s, lpGuid))
        return 0;
    for (i = 0; i < 3; i++)
    {
        join16(path, MAX_PATH_UNITS, s->root, lpGuid, dictExtensions[i]);
        remove16(path);
    }
    scan_root(s);
    return 1;
}

/* The stand-in's only setting is its root folder, read again here. */
API(int) PPSD_ReadSetting(Service *s)
{
    return scan_root(s);
}

API(void) PPSD_Uninitial(Service *s)
{
    close_dict(s);
    free_list(s);
    free(s->result);
    free(s);
}
