/*
 * Stand-in for the native half of the module and the native libraries it linked (the C runtime,
 * MFC/ATL CString, CArchive and exception throwers, CtrlEx CDate and CAmt, DSERV data lists,
 * Win32 EncodePointer/DecodePointer). All native memory comes from one arena mapped below 2 GiB,
 * so that the 32-bit build's 4-byte pointer slots can hold it.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <time.h>

#ifndef MAP_FIXED_NOREPLACE
#define MAP_FIXED_NOREPLACE 0x100000
#endif

typedef uint32_t slot_t;

/* ---- arena ------------------------------------------------------------------------------ */

#define ARENA_SIZE (256u * 1024u * 1024u)
#define ARENA_CLASSES 32

static char *arena_base;
static uint32_t arena_used;
static uint32_t arena_free[ARENA_CLASSES];

static void arena_open(void)
{
    static const uintptr_t candidates[] = { 0x20000000u, 0x30000000u, 0x48000000u, 0x10000000u, 0x60000000u };
    for (size_t i = 0; i < sizeof candidates / sizeof candidates[0] && arena_base == NULL; i++)
    {
        void *p = mmap((void *)candidates[i], ARENA_SIZE, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (p == MAP_FAILED)
            continue;
        if ((uintptr_t)p != candidates[i])
        {
            munmap(p, ARENA_SIZE);
            continue;
        }
        arena_base = p;
        arena_used = 16;
    }
    if (arena_base == NULL)
    {
        fprintf(stderr, "native: no arena below 2 GiB\n");
        abort();
    }
}

static int size_class(uint32_t size)
{
    int c = 4;
    while ((1u << c) < size + 8u)
        c++;
    return c;
}

void *new(uint32_t size)
{
    if (arena_base == NULL)
        arena_open();
    int c = size_class(size);
    uint32_t *block;
    if (arena_free[c] != 0)
    {
        block = (uint32_t *)(uintptr_t)arena_free[c];
        arena_free[c] = block[2];
    }
    else
    {
        if (arena_used + (1u << c) > ARENA_SIZE)
            return NULL;
        block = (uint32_t *)(arena_base + arena_used);
        arena_used += 1u << c;
    }
    block[0] = (uint32_t)c;
    block[1] = 0xA11CA7EDu;
    memset(block + 2, 0, (1u << c) - 8u);
    return block + 2;
}

void delete(void *p)
{
    if (p == NULL)
        return;
    uint32_t *block = (uint32_t *)p - 2;
    if (block[1] != 0xA11CA7EDu)
        return;
    block[1] = 0;
    int c = (int)block[0];
    block[2] = arena_free[c];
    arena_free[c] = (uint32_t)(uintptr_t)block;
}

void delete_2(void *p, uint32_t size) { (void)size; delete(p); }
void *NewArray(uint32_t size) { return new(size); }
void DeleteArray(void *p) { delete(p); }
void native_free(void *p) { delete(p); }
int ArenaContains(void *p)
{
    return arena_base != NULL && (char *)p >= arena_base && (char *)p < arena_base + ARENA_SIZE;
}

/* ---- C runtime -------------------------------------------------------------------------- */

typedef void (*thrower_t)(int kind, int cause);
static thrower_t thrower;
static int errno_value;
static int cexit_calls;
static void *current_exception;
static void *current_exception_context;

void SetThrower(thrower_t t) { thrower = t; }
static void throw_kind(int kind, int cause)
{
    if (thrower != NULL)
        thrower(kind, cause);
    fprintf(stderr, "native: exception %d (%d) with no thrower\n", kind, cause);
    abort();
}
void AfxThrowInvalidArgException(void) { throw_kind(1, 0); }
void AfxThrowArchiveException(int cause, const char *name) { (void)name; throw_kind(2, cause); }
void AfxThrowMemoryException(void) { throw_kind(3, 0); }
void native_terminate(void) { throw_kind(4, 0); }
void native_abort(void) { throw_kind(4, 1); }
void _invalid_parameter_noinfo(void) { }
void _invalid_parameter_noinfo_noreturn(void) { throw_kind(1, 0); }
int *native_errno(void) { return &errno_value; }
int native_atoi(const char *s) { return atoi(s); }
void *native_memmove(void *destination, const void *source, uint32_t count) { return memmove(destination, source, count); }
void _cexit(void) { cexit_calls++; }
int CExitCalls(void) { return cexit_calls; }
void **__current_exception(void) { return &current_exception; }
void **__current_exception_context(void) { return &current_exception_context; }
int __FrameUnwindFilter(void *p) { (void)p; return 0; }
void Sleep(uint32_t ms) { struct timespec t = { ms / 1000, (long)(ms % 1000) * 1000000L }; nanosleep(&t, NULL); }
void *LocalFree(void *p) { delete(p); return NULL; }
void *EncodePointer(void *p) { return (void *)((uintptr_t)p ^ (uintptr_t)0x5A5A5A5Au); }
void *DecodePointer(void *p) { return (void *)((uintptr_t)p ^ (uintptr_t)0x5A5A5A5Au); }
int AnsiLength(const char *s) { return (int)strlen(s); }

/* ---- CString: a 4-byte slot holding an arena pointer to an ANSI buffer; 0 is empty ------- */

static char empty_string[1];
static char *string_of(slot_t *s) { return *s != 0 ? (char *)(uintptr_t)*s : empty_string; }

static slot_t *string_set(slot_t *s, const char *text, size_t length)
{
    char *old = *s != 0 ? (char *)(uintptr_t)*s : NULL;
    slot_t value = 0;
    if (length > 0)
    {
        char *buffer = new((uint32_t)length + 1u);
        memcpy(buffer, text, length);
        buffer[length] = 0;
        value = (slot_t)(uintptr_t)buffer;
    }
    *s = value;
    delete(old);
    return s;
}

slot_t *InitString(slot_t *s) { *s = 0; return s; }
slot_t *ConstructString(slot_t *s, void *manager) { (void)manager; *s = 0; return s; }
slot_t *ConstructString_2(slot_t *s, const char *text) { *s = 0; return string_set(s, text ? text : "", text ? strlen(text) : 0); }
slot_t *ConstructString_3(slot_t *s, slot_t *other) { *s = 0; return string_set(s, string_of(other), strlen(string_of(other))); }
slot_t *ConstructString_4(slot_t *s) { *s = 0; return s; }
slot_t *ConstructAnsiString(slot_t *s, void *manager) { (void)manager; *s = 0; return s; }
void DestroyString(slot_t *s) { delete(*s != 0 ? (void *)(uintptr_t)*s : NULL); *s = 0; }
void DestroyAnsiString(slot_t *s) { DestroyString(s); }
slot_t *StringFromAnsi(slot_t *s, const char *text) { return string_set(s, text ? text : "", text ? strlen(text) : 0); }
slot_t *StringFromAnsi_2(slot_t *s, slot_t *other)
{
    if (s == other)
        return s;
    return string_set(s, string_of(other), strlen(string_of(other)));
}
slot_t *AssignString_2(slot_t *s, slot_t *other) { return StringFromAnsi_2(s, other); }
slot_t *AssignString_5(slot_t *s, const char *text) { return StringFromAnsi(s, text); }
slot_t *AssignString_6(slot_t *s, const unsigned char *text) { return StringFromAnsi(s, (const char *)text); }
slot_t *AssignString(slot_t *s, const uint16_t *text)
{
    size_t length = 0;
    while (text != NULL && text[length] != 0)
        length++;
    char *buffer = malloc(length + 1);
    for (size_t i = 0; i < length; i++)
        buffer[i] = text[i] < 256 ? (char)text[i] : '?';
    string_set(s, buffer, length);
    free(buffer);
    return s;
}
const char *GetAnsiBuffer(slot_t *s) { return string_of(s); }
int AnsiStringIsEmpty(slot_t *s) { return string_of(s)[0] == 0; }
int AnsiStringLength(slot_t *s) { return (int)strlen(string_of(s)); }
int CompareString(slot_t *s, const char *text) { return strcmp(string_of(s), text ? text : ""); }
void ConcatenateAnsi(slot_t *s, const char *first, int firstLength, const char *second, int secondLength)
{
    char *buffer = malloc((size_t)firstLength + (size_t)secondLength + 1);
    memcpy(buffer, first, (size_t)firstLength);
    memcpy(buffer + firstLength, second, (size_t)secondLength);
    string_set(s, buffer, (size_t)firstLength + (size_t)secondLength);
    free(buffer);
}
static int string_manager;
void *AfxGetStringManager(void) { return &string_manager; }
void *GetStringManager(slot_t *s) { (void)s; return &string_manager; }

/* ---- CtrlEx CDate and ATL COleDateTime: { double m_dt; int m_status; } in 12 bytes ------- */

#pragma pack(push, 4)
typedef struct { double dt; int32_t status; } date_t;
typedef struct { double value; int32_t flags; int32_t reserved[5]; } amount_t;
#pragma pack(pop)

static double date_serial(int year, int month, int day)
{
    /* days since 30 December 1899, as COleDateTime counts them */
    int a = (14 - month) / 12, y = year + 4800 - a, m = month + 12 * a - 3;
    long jdn = day + (153 * m + 2) / 5 + 365L * y + y / 4 - y / 100 + y / 400 - 32045;
    return (double)(jdn - 2415019L);
}

static void date_parts(double serial, int *year, int *month, int *day)
{
    long jdn = (long)serial + 2415019L;
    long a = jdn + 32044, b = (4 * a + 3) / 146097, c = a - 146097 * b / 4;
    long d = (4 * c + 3) / 1461, e = c - 1461 * d / 4, m = (5 * e + 2) / 153;
    *day = (int)(e - (153 * m + 2) / 5 + 1);
    *month = (int)(m + 3 - 12 * (m / 10));
    *year = (int)(100 * b + d - 4800 + m / 10);
}

date_t *ConstructDate(date_t *d) { d->dt = 0; d->status = 0; return d; }
date_t *ConstructDate_2(date_t *d, date_t *other) { *d = *other; return d; }
date_t *ConstructDate_3(date_t *d, int year, int month, int day) { d->dt = date_serial(year, month, day); d->status = 0; return d; }
date_t *AssignDate(date_t *d, date_t *other) { if (d != other) *d = *other; return d; }
date_t *AssignDate_2(date_t *d, date_t *other) { return AssignDate(d, other); }
void DestroyDate(date_t *d) { (void)d; }
void DateAddDays(date_t *d, int days) { d->dt += days; }
int DateGetYear(date_t *d) { int y, m, day; date_parts(d->dt, &y, &m, &day); return y; }
int DateGetMonth(date_t *d) { int y, m, day; date_parts(d->dt, &y, &m, &day); return m; }
void DateAddMonths(date_t *d, int months)
{
    int y, m, day;
    date_parts(d->dt, &y, &m, &day);
    int total = y * 12 + (m - 1) + months;
    y = total / 12;
    m = total % 12 + 1;
    static const int lengths[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int last = lengths[m - 1] + (m == 2 && ((y % 4 == 0 && y % 100 != 0) || y % 400 == 0));
    d->dt = date_serial(y, m, day > last ? last : day);
}
slot_t *FormatDate(date_t *d, slot_t *out)
{
    char text[16];
    int y, m, day;
    *out = 0;
    if (d->status != 0)
        return out;
    date_parts(d->dt, &y, &m, &day);
    snprintf(text, sizeof text, "%02d/%02d/%04d", day, m, y);
    return string_set(out, text, strlen(text));
}
typedef struct { uint16_t year, month, dayOfWeek, day, hour, minute, second, milliseconds; } systemtime_t;
int VariantTimeToSystemTime(double serial, systemtime_t *st)
{
    int y, m, day;
    date_parts(serial, &y, &m, &day);
    double fraction = serial - (double)(long)serial;
    long seconds = (long)(fraction * 86400.0 + 0.5);
    st->year = (uint16_t)y; st->month = (uint16_t)m; st->day = (uint16_t)day;
    st->dayOfWeek = (uint16_t)(((long)serial + 6) % 7);
    st->hour = (uint16_t)(seconds / 3600); st->minute = (uint16_t)(seconds / 60 % 60); st->second = (uint16_t)(seconds % 60);
    st->milliseconds = 0;
    return 1;
}

amount_t *ConstructAmount(amount_t *a, double value) { memset(a, 0, sizeof *a); a->value = value; return a; }
amount_t *ConstructAmount_2(amount_t *a) { memset(a, 0, sizeof *a); return a; }
amount_t *ConstructAmount_3(amount_t *a, amount_t *other) { *a = *other; return a; }
amount_t *AssignAmount(amount_t *a, amount_t *other) { if (a != other) *a = *other; return a; }
void DestroyAmount(amount_t *a) { (void)a; }
slot_t *FormatAmount(amount_t *a, slot_t *out, int decimals, int p3, int p4)
{
    (void)p3; (void)p4;
    char text[64];
    *out = 0;
    snprintf(text, sizeof text, "%.*f", decimals < 0 ? 2 : decimals, a->value);
    return string_set(out, text, strlen(text));
}

int WideCharToMultiByte(uint32_t codePage, uint32_t flags, const uint16_t *wide, int wideLength, char *out, int outLength, const char *defaultChar, int *usedDefault)
{
    (void)codePage; (void)flags;
    int length = 0;
    if (wideLength < 0)
        while (wide[length] != 0)
            length++;
    else
        length = wideLength;
    int needed = wideLength < 0 ? length + 1 : length;
    if (outLength == 0)
        return needed;
    if (outLength < needed)
        return 0;
    for (int i = 0; i < length; i++)
    {
        int narrow = wide[i] < 256;
        out[i] = narrow ? (char)wide[i] : (defaultChar ? *defaultChar : '?');
        if (!narrow && usedDefault)
            *usedDefault = 1;
    }
    if (wideLength < 0)
        out[length] = 0;
    return needed;
}

/* ---- MFC CArchive over a memory buffer: m_nMode at 24, bit 0 = loading ------------------- */

typedef struct
{
    slot_t vfptr;
    slot_t buffer;
    uint32_t length;
    uint32_t capacity;
    uint32_t position;
    uint32_t reserved;
    int32_t mode;
    uint32_t reserved2;
} archive_t;

archive_t *ArchiveCreate(int loading)
{
    archive_t *ar = new(sizeof(archive_t));
    ar->mode = loading ? 1 : 0;
    return ar;
}
void ArchiveLoad(archive_t *ar) { ar->mode = 1; ar->position = 0; }
uint32_t ArchiveLength(archive_t *ar) { return ar->length; }
void ArchiveDestroy(archive_t *ar) { delete((void *)(uintptr_t)ar->buffer); delete(ar); }

void ArchiveWrite(archive_t *ar, const void *data, uint32_t count)
{
    if (ar->length + count > ar->capacity)
    {
        uint32_t capacity = ar->capacity ? ar->capacity : 64;
        while (capacity < ar->length + count)
            capacity *= 2;
        char *buffer = new(capacity);
        if (ar->length)
            memcpy(buffer, (char *)(uintptr_t)ar->buffer, ar->length);
        delete((void *)(uintptr_t)ar->buffer);
        ar->buffer = (slot_t)(uintptr_t)buffer;
        ar->capacity = capacity;
    }
    memcpy((char *)(uintptr_t)ar->buffer + ar->length, data, count);
    ar->length += count;
}

uint32_t ArchiveRead(archive_t *ar, void *data, uint32_t count)
{
    uint32_t left = ar->length - ar->position;
    uint32_t n = count < left ? count : left;
    memcpy(data, (char *)(uintptr_t)ar->buffer + ar->position, n);
    ar->position += n;
    return n;
}

void ArchiveWriteCount(archive_t *ar, uint32_t count)
{
    if (count < 0xFFFFu)
    {
        uint16_t word = (uint16_t)count;
        ArchiveWrite(ar, &word, 2);
        return;
    }
    uint16_t escape = 0xFFFFu;
    ArchiveWrite(ar, &escape, 2);
    ArchiveWrite(ar, &count, 4);
}

uint32_t ArchiveReadCount(archive_t *ar)
{
    uint16_t word = 0;
    if (ArchiveRead(ar, &word, 2) != 2)
        AfxThrowArchiveException(3, NULL);
    if (word != 0xFFFFu)
        return word;
    uint32_t count = 0;
    if (ArchiveRead(ar, &count, 4) != 4)
        AfxThrowArchiveException(3, NULL);
    return count;
}

/* ---- DSERV CDataList: records with a cursor { int count; int cursor; } -------------------- */

typedef struct { int32_t count; int32_t cursor; } datalist_t;

datalist_t *DataListCreate(int count) { datalist_t *list = new(sizeof(datalist_t)); list->count = count; list->cursor = -1; return list; }
int DataListCursor(datalist_t *list) { return list->cursor; }
int DataListMoveFirst(datalist_t *list) { list->cursor = 0; return list->count > 0; }
int DataListMove(datalist_t *list, int step)
{
    /* -1 moves on to the next record */
    list->cursor += step < 0 ? 1 : step;
    if (list->cursor >= list->count)
    {
        list->cursor = list->count;
        return 0;
    }
    return 1;
}

/* ---- CStringArray: { vfptr, m_pData, m_nSize, m_nMaxSize, m_nGrowBy } of CString slots ---- */

typedef struct { slot_t vfptr; slot_t data; int32_t size; int32_t maxSize; int32_t growBy; } array_t;

array_t *ConstructStringArray(array_t *a) { memset(a, 0, sizeof *a); return a; }
void DestroyStringArray(array_t *a)
{
    slot_t *data = (slot_t *)(uintptr_t)a->data;
    for (int i = 0; i < a->size; i++)
        DestroyString(&data[i]);
    delete(data);
    a->data = 0;
    a->size = a->maxSize = 0;
}
static void string_array_grow(array_t *a, int size)
{
    if (size > a->maxSize)
    {
        int maxSize = a->maxSize ? a->maxSize * 2 : 4;
        while (maxSize < size)
            maxSize *= 2;
        slot_t *data = new((uint32_t)maxSize * 4u);
        if (a->size)
            memcpy(data, (void *)(uintptr_t)a->data, (size_t)a->size * 4u);
        delete((void *)(uintptr_t)a->data);
        a->data = (slot_t)(uintptr_t)data;
        a->maxSize = maxSize;
    }
    if (size > a->size)
        a->size = size;
}
void StringArraySetAtGrow_2(array_t *a, int index, const char *text)
{
    if (index < 0)
        AfxThrowInvalidArgException();
    string_array_grow(a, index + 1);
    StringFromAnsi((slot_t *)(uintptr_t)a->data + index, text);
}
void StringArraySetAtGrow(array_t *a, int index, slot_t *text) { StringArraySetAtGrow_2(a, index, string_of(text)); }

/* ---- the host's message box and help: answers set beforehand, calls recorded -------------- */

static int message_box_answer = 1;
static int message_box_calls;
static uint32_t help_topic, help_year;
static int help_calls;
void SetMessageBoxAnswer(int answer) { message_box_answer = answer; }
int MessageBoxCalls(void) { return message_box_calls; }
int AfxMessageBox(const char *text, uint32_t type, uint32_t help) { (void)text; (void)type; (void)help; message_box_calls++; return message_box_answer; }
void ShowNewDialogHelp(uint32_t topic, uint32_t year) { help_topic = topic; help_year = year; help_calls++; }
int HelpCalls(uint32_t *topic, uint32_t *year) { *topic = help_topic; *year = help_year; return help_calls; }
void _CxxThrowException(void *object, void *info) { (void)object; (void)info; throw_kind(5, 0); }
