/*
 * Stand-in for the native cleaner library (SDK\SystemCleanner\FileCleaner.dll), which can't be had
 * here. It exports only the entry points that CleanerService calls and does their work on the file
 * system. Under Mono, LogTool.Core.dll.config maps the DLL's name to libFileCleaner.so.
 *
 * The db file that __InitModule reads is plain UTF-8 text, a line per category with five fields
 * separated by tabs:   id  parent-id  name  folder  file-pattern
 * Top-level categories have parent id "0"; empty lines and lines starting with '#' are skipped.
 * A scan of a category walks its folder and everything below it for files whose names match the
 * pattern (fnmatch, for example "*.log").
 *
 * Strings passed in, callback strings and CategoryInfo's fields are UTF-16, as Mono marshals
 * CharSet.Unicode and LPWStr; HuntedFileInfo's fields are UTF-8, as Mono marshals LPTStr.
 */
#include <dirent.h>
#include <fnmatch.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define FILECLEANER_OK 0
#define FILECLEANER_BUSY 30
#define FILECLEANER_NOMOREINFO 40

typedef uint16_t wchar;

typedef void (*ProgressCallback)(int percent, int64_t total, const wchar *path, int param5, const wchar *param6);
typedef void (*ItemScanFinishedCallback)(const wchar *id, int64_t size, int total, int percent, int type);
typedef void (*ItemDeleteProcessCallback)(int percent, int64_t bytes, const wchar *id, const wchar *path, int scanned, int deleted);
typedef void (*DeleteItemFinishedCallback)(const wchar *id, int64_t bytes, int count, int percent);
typedef void (*LogCallback)(const wchar *text);
typedef void (*ArrayCallback)(int size, void *ptr);
typedef void (*DatasCallback)(int size, void *ptr, int type);
typedef void (*DeleteFailedCallback)(const wchar *id, const wchar *path, int type, int64_t size, int pid);

typedef struct
{
    const wchar *ID, *PID, *INFOKEY, *NAMEKEY, *WARNINGKEY, *ISRECOMMEND, *IConPath;
    int64_t SIZE;
    int32_t COUNT;
    const wchar *ISNODE, *SORTINDEX;
    int32_t SpecialType;
} CategoryInfo;

typedef struct
{
    const char *CID, *Path;
    int64_t SIZE;
} HuntedFileInfo;

typedef struct
{
    char *path;
    int64_t size;
} FileEntry;

typedef struct
{
    FileEntry *items;
    int count, capacity;
    int64_t size;
} FileList;

typedef struct
{
    char *id, *pid, *name, *folder, *pattern;
    wchar *wid, *wpid, *wname;
    FileList files;
} Category;

typedef struct Setting
{
    char *name, *key, *value;
    struct Setting *next;
} Setting;

static ProgressCallback progress_callback;
static ItemScanFinishedCallback scan_finished_callback;
static ItemDeleteProcessCallback delete_process_callback;
static DeleteItemFinishedCallback delete_finished_callback;
static ArrayCallback sub_category_callback;
static ArrayCallback hunted_files_callback;
static DeleteFailedCallback delete_failed_callback;

static Category *categories;
static int category_count;
static FileList test_scan;
static char *cookie_filters;
static Setting *settings;
static volatile int stop_requested;
static volatile int busy;

/* A new UTF-8 copy of a UTF-16 string; NULL gives "". */
static char *to_utf8(const wchar *s)
{
    size_t n = 0;
    while (s && s[n])
    {
        n++;
    }
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            *o++ = c;
        }
        else if (c < 0x800)
        {
            *o++ = 0xC0 | c >> 6;
            *o++ = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            *o++ = 0xE0 | c >> 12;
            *o++ = 0x80 | (c >> 6 & 0x3F);
            *o++ = 0x80 | (c & 0x3F);
        }
        else
        {
            *o++ = 0xF0 | c >> 18;
            *o++ = 0x80 | (c >> 12 & 0x3F);
            *o++ = 0x80 | (c >> 6 & 0x3F);
            *o++ = 0x80 | (c & 0x3F);
        }
    }
    *o = 0;
    return out;
}

/* A new UTF-16 copy of a UTF-8 string. */
static wchar *to_utf16(const char *s)
{
    wchar *out = malloc((strlen(s) + 1) * sizeof(wchar)), *o = out;
    const unsigned char *p = (const unsigned char *)s;
    while (*p)
    {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
        {
            c &= 0x3F >> extra;
        }
        while (extra-- > 0 && (*p & 0xC0) == 0x80)
        {
            c = c << 6 | (*p++ & 0x3F);
        }
        if (c >= 0x10000)
        {
            c -= 0x10000;
            *o++ = 0xD800 | c >> 10;
            *o++ = 0xDC00 | (c & 0x3FF);
        }
        else
        {
            *o++ = c;
        }
    }
    *o = 0;
    return out;
}

static void clear_files(FileList *list)
{
    for (int i = 0; i < list->count; i++)
    {
        free(list->items[i].path);
    }
    list->count = 0;
    list->size = 0;
}

static Category *find_category(const char *id)
{
    for (int i = 0; i < category_count; i++)
    {
        if (strcmp(categories[i].id, id) == 0)
        {
            return &categories[i];
        }
    }
    return NULL;
}

/* Adds each file below folder whose name matches pattern, reporting it through the progress callback. */
static void walk(const char *folder, const char *pattern, FileList *list, int percent)
{
    DIR *dir = opendir(folder);
    if (dir == NULL)
    {
        return;
    }
    struct dirent *entry;
    while (!stop_requested && (entry = readdir(dir)) != NULL)
    {
        if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0)
        {
            continue;
        }
        char *path = malloc(strlen(folder) + strlen(entry->d_name) + 2);
        sprintf(path, "%s/%s", folder, entry->d_name);
        struct stat st;
        int exists = lstat(path, &st) == 0;
        if (exists && S_ISDIR(st.st_mode))
        {
            walk(path, pattern, list, percent);
        }
        else if (exists && S_ISREG(st.st_mode) && fnmatch(pattern, entry->d_name, 0) == 0)
        {
            if (list->count == list->capacity)
            {
                list->capacity = list->capacity ? list->capacity * 2 : 16;
                list->items = realloc(list->items, list->capacity * sizeof(FileEntry));
            }
            list->items[list->count].path = path;
            list->items[list->count++].size = st.st_size;
            list->size += st.st_size;
            wchar *wpath = to_utf16(path);
            progress_callback(percent, list->size, wpath, 0, NULL);
            free(wpath);
            continue;
        }
        free(path);
    }
    closedir(dir);
}

/* Calls work for each category named in the ';'-separated ids, with the percent done before and after it. */
static int for_each_category(const wchar *ids, void (*work)(Category *, int, int))
{
    if (busy)
    {
        return FILECLEANER_BUSY;
    }
    busy = 1;
    stop_requested = 0;
    char *list = to_utf8(ids), *cursor = list, *id;
    int total = 1, done = 0;
    for (char *p = list; *p; p++)
    {
        total += *p == ';';
    }
    while (!stop_requested && (id = strsep(&cursor, ";")) != NULL)
    {
        Category *category = find_category(id);
        done++;
        if (category != NULL)
        {
            work(category, (done - 1) * 100 / total, done * 100 / total);
        }
    }
    free(list);
    busy = 0;
    return FILECLEANER_OK;
}

static void scan_category(Category *category, int percent, int percent_after)
{
    clear_files(&category->files);
    walk(category->folder, category->pattern, &category->files, percent);
    scan_finished_callback(category->wid, category->files.size, category->files.count, percent_after, 0);
}

/* Deletes the listed files; those that fail stay in the list. */
static void delete_files(FileList *list, const wchar *wid, int percent)
{
    int kept = 0, deleted = 0;
    int64_t bytes = 0;
    for (int i = 0; i < list->count; i++)
    {
        FileEntry file = list->items[i];
        wchar *wpath = to_utf16(file.path);
        if (!stop_requested && unlink(file.path) == 0)
        {
            deleted++;
            bytes += file.size;
            delete_process_callback(percent, bytes, wid, wpath, i + 1, deleted);
            free(file.path);
        }
        else
        {
            if (!stop_requested)
            {
                delete_failed_callback(wid, wpath, 0, file.size, 0);
            }
            list->items[kept++] = file;
        }
        free(wpath);
    }
    list->count = kept;
    list->size = 0;
    for (int i = 0; i < kept; i++)
    {
        list->size += list->items[i].size;
    }
}

static void clean_category(Category *category, int percent, int percent_after)
{
    int64_t size = category->files.size;
    int count = category->files.count;
    delete_files(&category->files, category->wid, percent);
    delete_finished_callback(category->wid, size - category->files.size, count - category->files.count, percent_after);
}

/* The setting's place in the list, added empty when it isn't there. */
static Setting **find_setting(const wchar *name, const wchar *key)
{
    char *name8 = to_utf8(name), *key8 = to_utf8(key);
    Setting **setting = &settings;
    while (*setting != NULL && (strcmp((*setting)->name, name8) != 0 || strcmp((*setting)->key, key8) != 0))
    {
        setting = &(*setting)->next;
    }
    if (*setting == NULL)
    {
        *setting = calloc(1, sizeof(Setting));
        (*setting)->name = name8;
        (*setting)->key = key8;
    }
    else
    {
        free(name8);
        free(key8);
    }
    return setting;
}

int __InitModule(unsigned char isPrintDebugLog, const wchar *dbPath, ProgressCallback progress,
                 ItemScanFinishedCallback scanFinished, ItemDeleteProcessCallback deleteProcess,
                 DeleteItemFinishedCallback deleteFinished, LogCallback log, ArrayCallback subCategories,
                 ArrayCallback huntedFiles, DatasCallback datas, DeleteFailedCallback deleteFailed)
{
    progress_callback = progress;
    scan_finished_callback = scanFinished;
    delete_process_callback = deleteProcess;
    delete_finished_callback = deleteFinished;
    sub_category_callback = subCategories;
    hunted_files_callback = huntedFiles;
    delete_failed_callback = deleteFailed;

    char *path = to_utf8(dbPath);
    FILE *db = fopen(path, "r");
    free(path);
    if (db == NULL)
    {
        return FILECLEANER_NOMOREINFO;
    }
    category_count = 0;
    char *line = NULL;
    size_t length = 0;
    while (getline(&line, &length, db) != -1)
    {
        line[strcspn(line, "\r\n")] = 0;
        char *cursor = line, *fields[5];
        int n = 0;
        while (n < 5 && (fields[n] = strsep(&cursor, "\t")) != NULL)
        {
            n++;
        }
        if (n < 5 || line[0] == '#')
        {
            continue;
        }
        categories = realloc(categories, (category_count + 1) * sizeof(Category));
        Category *category = &categories[category_count++];
        memset(category, 0, sizeof(Category));
        category->id = strdup(fields[0]);
        category->pid = strdup(fields[1]);
        category->name = strdup(fields[2]);
        category->folder = strdup(fields[3]);
        category->pattern = strdup(fields[4]);
        category->wid = to_utf16(fields[0]);
        category->wpid = to_utf16(fields[1]);
        category->wname = to_utf16(fields[2]);
    }
    free(line);
    fclose(db);
    return FILECLEANER_OK;
}

int __GetSubCategory(const wchar *categoryID)
{
    char *id = to_utf8(categoryID);
    CategoryInfo *infos = calloc(category_count + 1, sizeof(CategoryInfo));
    int n = 0;
    for (int i = 0; i < category_count; i++)
    {
        if (strcmp(categories[i].pid, id) == 0)
        {
            infos[n].ID = categories[i].wid;
            infos[n].PID = categories[i].wpid;
            infos[n].NAMEKEY = categories[i].wname;
            infos[n].SIZE = categories[i].files.size;
            infos[n++].COUNT = categories[i].files.count;
        }
    }
    if (n > 0)
    {
        sub_category_callback(n, infos);
    }
    free(infos);
    free(id);
    return n > 0 ? FILECLEANER_OK : FILECLEANER_NOMOREINFO;
}

int __CleanSearchResult(void)
{
    for (int i = 0; i < category_count; i++)
    {
        clear_files(&categories[i].files);
    }
    return FILECLEANER_OK;
}

int __StartScan(const wchar *categoryIDs)
{
    return for_each_category(categoryIDs, scan_category);
}

int __GetScannedFiles(const wchar *categoryID, int startIndex, int size)
{
    char *id = to_utf8(categoryID);
    Category *category = find_category(id);
    free(id);
    if (category == NULL || startIndex < 0 || size <= 0 || startIndex >= category->files.count)
    {
        return FILECLEANER_NOMOREINFO;
    }
    if (size > category->files.count - startIndex)
    {
        size = category->files.count - startIndex;
    }
    HuntedFileInfo *infos = calloc(size, sizeof(HuntedFileInfo));
    for (int i = 0; i < size; i++)
    {
        infos[i].CID = category->id;
        infos[i].Path = category->files.items[startIndex + i].path;
        infos[i].SIZE = category->files.items[startIndex + i].size;
    }
    hunted_files_callback(size, infos);
    free(infos);
    return FILECLEANER_OK;
}

int __StopScan(void)
{
    stop_requested = 1;
    return FILECLEANER_OK;
}

int __StartClean(const wchar *categoryIDs)
{
    return for_each_category(categoryIDs, clean_category);
}

int __StopClean(void)
{
    stop_requested = 1;
    return FILECLEANER_OK;
}

/* deletemethods is taken for the signature; the files are always deleted by __TestDelete. */
int __TestScan(const wchar *path, const wchar *filterstr, const wchar *deletemethods)
{
    if (busy)
    {
        return FILECLEANER_BUSY;
    }
    busy = 1;
    stop_requested = 0;
    char *folder = to_utf8(path), *pattern = to_utf8(filterstr);
    clear_files(&test_scan);
    walk(folder, pattern, &test_scan, 0);
    free(folder);
    free(pattern);
    busy = 0;
    return FILECLEANER_OK;
}

int __TestDelete(void)
{
    stop_requested = 0;
    delete_files(&test_scan, NULL, 100);
    return FILECLEANER_OK;
}

int __SetCookieFilters(const wchar *filters)
{
    free(cookie_filters);
    cookie_filters = to_utf8(filters);
    return FILECLEANER_OK;
}

int __SetCustomConfig(const wchar *configName, const wchar *key, const wchar *value)
{
    Setting *setting = *find_setting(configName, key);
    free(setting->value);
    setting->value = to_utf8(value);
    return FILECLEANER_OK;
}

int __DeleteCustomConfig(const wchar *configName, const wchar *key)
{
    Setting **place = find_setting(configName, key), *setting = *place;
    *place = setting->next;
    free(setting->name);
    free(setting->key);
    free(setting->value);
    free(setting);
    return FILECLEANER_OK;
}
