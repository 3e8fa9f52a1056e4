/*
 * A stand-in for the Windows pieces the module calls: the C runtime, the C++ library (strings,
 * streams, locks, allocators), kernel32 (mutexes, critical sections, the performance counter,
 * text conversion) and OLE (variants). It runs the module in a 64-bit process on Linux, where
 * the module keeps 32-bit pointers: every address it hands out lies below 2 GiB, and its handles
 * are small numbers. strlen, strcpy and abort are libc's own.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <time.h>
#include <unistd.h>

/* The allocator: blocks of power-of-two sizes from a region mapped below 2 GiB, each freed block
   kept for reuse by the next request of its size class. */
#define REGION_SIZE (512u << 20)
#define CLASSES 32

typedef struct block { uint32_t size_class; uint32_t next; uint64_t pad; } block;

static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;
static char *region, *region_top;
static block *free_blocks[CLASSES];

static void *allocate(uint32_t size)
{
    uint32_t size_class = 4;
    while ((1ull << size_class) < (uint64_t)size + sizeof(block))
        size_class++;
    if (size_class >= CLASSES) {
        fputs("win32: out of memory\n", stderr);
        abort();
    }
    pthread_mutex_lock(&heap_lock);
    if (region == NULL) {
#ifdef MAP_32BIT
        region = mmap(NULL, REGION_SIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_32BIT, -1, 0);
#else
        region = mmap((void *)0x10000000, REGION_SIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE, -1, 0);
#endif
        if (region == MAP_FAILED || (uintptr_t)region + REGION_SIZE > 0x80000000u) {
            fputs("win32: no memory region below 2 GiB\n", stderr);
            abort();
        }
        region_top = region;
    }
    block *result = free_blocks[size_class];
    if (result != NULL) {
        free_blocks[size_class] = (block *)(uintptr_t)result->next;
    } else if ((uint64_t)(region_top - region) + (1ull << size_class) <= REGION_SIZE) {
        result = (block *)region_top;
        region_top += 1ull << size_class;
    } else {
        pthread_mutex_unlock(&heap_lock);
        fputs("win32: out of memory\n", stderr);
        abort();
    }
    pthread_mutex_unlock(&heap_lock);
    result->size_class = size_class;
    return result + 1;
}

static void release(void *pointer)
{
    if (pointer == NULL)
        return;
    block *freed = (block *)pointer - 1;
    pthread_mutex_lock(&heap_lock);
    freed->next = (uint32_t)(uintptr_t)free_blocks[freed->size_class];
    free_blocks[freed->size_class] = freed;
    pthread_mutex_unlock(&heap_lock);
}

void *new(uint32_t size) { return allocate(size); }
void delete(void *pointer) { release(pointer); }
void *NewArray(uint32_t size) { return allocate(size); }
void DeleteArray(void *pointer) { release(pointer); }
char *CharAllocatorAllocate(void *allocator, uint32_t count) { return allocate(count); }
void CharAllocatorDeallocate(void *allocator, char *pointer, uint32_t count) { release(pointer); }
uint32_t CharAllocatorMaxSize(void *allocator) { return 0xFFFFFFFFu; }

void _invalid_parameter_noinfo(void)
{
    fputs("Invalid parameter passed to C runtime function.\n", stderr);
    abort();
}

/* Pointer encoding: XOR with a secret chosen once per process. */
static uintptr_t secret;
static pthread_once_t secret_once = PTHREAD_ONCE_INIT;

static void choose_secret(void)
{
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    secret = ((uintptr_t)now.tv_nsec << 16) ^ (uintptr_t)getpid() ^ (uintptr_t)&now ^ 1u;
}

void *_encode_pointer(void *pointer)
{
    pthread_once(&secret_once, choose_secret);
    return (void *)((uintptr_t)pointer ^ secret);
}

void *_decode_pointer(void *pointer) { return _encode_pointer(pointer); }
void *_encoded_null(void) { return _encode_pointer(NULL); }
void _cexit(void) { fflush(NULL); }

/* Locale facets and the library's locks. */
void *FacetRelease(void *facet)
{
    return __atomic_sub_fetch((int32_t *)((char *)facet + 4), 1, __ATOMIC_SEQ_CST) == 0 ? facet : NULL;
}

static pthread_mutex_t lockits[8] = {
    PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP,
    PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP,
    PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP,
    PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP};

void LockitAcquire(int kind) { pthread_mutex_lock(&lockits[kind]); }
void LockitRelease(int kind) { pthread_mutex_unlock(&lockits[kind]); }

/* std::string in 28 bytes: +0 aux, +4 the text (in place below 16 bytes, else its address), +20
   size, +24 capacity. */
typedef struct {
    uint32_t aux;
    union { char text[16]; uint32_t pointer; } u;
    uint32_t size, capacity;
} string;

static char *text_of(string *s) { return s->capacity < 16 ? s->u.text : (char *)(uintptr_t)s->u.pointer; }

string *StringConstructEmpty(string *s)
{
    s->aux = 0;
    s->size = 0;
    s->capacity = 15;
    s->u.text[0] = 0;
    return s;
}

static string *assign_chars(string *s, const char *text, uint32_t count)
{
    if (count > s->capacity) {
        char *buffer = allocate(count + 1);
        memcpy(buffer, text, count);
        if (s->capacity >= 16)
            release(text_of(s));
        s->u.pointer = (uint32_t)(uintptr_t)buffer;
        s->capacity = count;
    } else {
        memmove(text_of(s), text, count);
    }
    s->size = count;
    text_of(s)[count] = 0;
    return s;
}

string *StringConstructCStr(string *s, const char *text) { return assign_chars(StringConstructEmpty(s), text, strlen(text)); }
string *StringConstructChars(string *s, const char *text, uint32_t length) { return assign_chars(StringConstructEmpty(s), text, length); }
string *StringConstructCopy(string *s, string *source) { return assign_chars(StringConstructEmpty(s), text_of(source), source->size); }
string *StringAssign(string *s, string *source) { return s == source ? s : assign_chars(s, text_of(source), source->size); }
char *StringCStr(string *s) { return text_of(s); }
uint32_t StringSize(string *s) { return s->size; }
uint32_t StringLength(string *s) { return s->size; }
bool StringEquals(string *left, string *right) { return left->size == right->size && memcmp(text_of(left), text_of(right), left->size) == 0; }
void StringClear(string *s) { assign_chars(s, "", 0); }

void StringDestroy(string *s)
{
    if (s->capacity >= 16)
        release(text_of(s));
    StringConstructEmpty(s);
}

/* Text conversion: the ANSI page (code page 3) maps each byte to the code point of the same value. */
int MultiByteToWideChar(uint32_t codePage, uint32_t flags, const char *text, int length, uint16_t *wide, int wideLength)
{
    if (codePage != 3 || length == 0)
        return 0;
    if (wideLength == 0)
        return length;
    if (wideLength < length)
        return 0;
    for (int i = 0; i < length; i++)
        wide[i] = (unsigned char)text[i];
    return length;
}

int InterlockedIncrement(int32_t *value) { return __atomic_add_fetch(value, 1, __ATOMIC_SEQ_CST); }

/* OLE variants: +0 the type, +8 the value. */
void VariantInit(uint16_t *variant) { *variant = 0; }

int VariantCopy(uint16_t *destination, uint16_t *source)
{
    uint16_t type = *source;
    if (!(type <= 7 || type == 10 || type == 11 || type == 14 || (type >= 16 && type <= 23)))
        return (int)0x80020008u; /* DISP_E_BADVARTYPE */
    memmove(destination, source, 16);
    return 0;
}

/* Streams: an ostream is its ios part; its buffer is a file buffer over a C file. */
typedef struct { FILE *file; } filebuf;
typedef struct { int32_t state, flags, width, precision; char fill; filebuf *buffer; } ostream;

enum { GOODBIT = 0, BADBIT = 4, SKIPWS = 0x1, DEC = 0x200 };
enum { IN = 0x1, OUT = 0x2, ATE = 0x4, APP = 0x8, TRUNC = 0x10, BINARY = 0x20 };

_Static_assert(sizeof(ostream) == 32 && sizeof(filebuf) == 8, "the module's std.ostream and std.filebuf sizes");

filebuf *FileBufConstruct(filebuf *buffer)
{
    buffer->file = NULL;
    return buffer;
}

filebuf *FileBufOpen(filebuf *buffer, const char *fileName, int mode, int protection, int flags)
{
    const char *fileMode;
    switch (mode & ~(ATE | BINARY)) {
    case OUT: case OUT | TRUNC: fileMode = "w"; break;
    case OUT | APP: case APP: fileMode = "a"; break;
    case IN: fileMode = "r"; break;
    case IN | OUT: fileMode = "r+"; break;
    case IN | OUT | TRUNC: fileMode = "w+"; break;
    case IN | OUT | APP: case IN | APP: fileMode = "a+"; break;
    default: return NULL;
    }
    if (buffer->file != NULL || (buffer->file = fopen(fileName, fileMode)) == NULL)
        return NULL;
    if ((mode & ATE) && fseek(buffer->file, 0, SEEK_END) != 0) {
        fclose(buffer->file);
        buffer->file = NULL;
        return NULL;
    }
    return buffer;
}

void FileBufClose(filebuf *buffer)
{
    if (buffer->file != NULL)
        fclose(buffer->file);
    buffer->file = NULL;
}

void FileBufDestroy(filebuf *buffer) { FileBufClose(buffer); }

int StreamBufPutN(filebuf *buffer, const char *text, int count)
{
    return buffer->file == NULL ? 0 : (int)fwrite(text, 1, (size_t)count, buffer->file);
}

int StreamBufPutC(filebuf *buffer, char value)
{
    return buffer->file == NULL ? EOF : fputc((unsigned char)value, buffer->file);
}

int EndOfFile(void) { return EOF; }
uint32_t CharTraitsLength(const char *text) { return strlen(text); }

ostream *OStreamConstruct(ostream *stream, filebuf *buffer)
{
    stream->state = buffer == NULL ? BADBIT : GOODBIT;
    stream->flags = SKIPWS | DEC;
    stream->width = 0;
    stream->precision = 6;
    stream->fill = ' ';
    stream->buffer = buffer;
    return stream;
}

ostream *OStreamFlush(ostream *stream)
{
    if (stream->buffer != NULL && stream->buffer->file != NULL && fflush(stream->buffer->file) == EOF)
        stream->state |= BADBIT;
    return stream;
}

filebuf *IosRdbuf(ostream *ios) { return ios->buffer; }
bool IosGood(ostream *ios) { return ios->state == GOODBIT; }
void IosClear(ostream *ios, int state, bool reraise) { ios->state = state | (ios->buffer == NULL ? BADBIT : GOODBIT); }
int IosWidth(ostream *ios) { return ios->width; }
int IosFlags(ostream *ios) { return ios->flags; }
char IosFill(ostream *ios) { return ios->fill; }

int IosWidthSet(ostream *ios, int width)
{
    int old = ios->width;
    ios->width = width;
    return old;
}

int IosFlagsSet(ostream *ios, int flags)
{
    int old = ios->flags;
    ios->flags = flags;
    return old;
}

char IosFillSet(ostream *ios, char fill)
{
    char old = ios->fill;
    ios->fill = fill;
    return old;
}

/* Mutexes: kernel objects behind small handle numbers; a name gives the same mutex while any
   handle to it is open, and to other processes through a lock file held while it is owned. An
   empty name is no name. */
typedef struct mutex {
    pthread_mutex_t lock;
    pthread_cond_t released;
    pthread_t owner;
    int count, handles, file;
    char *name;
} mutex;

#define HANDLES 1024
static mutex *handles[HANDLES];
static pthread_mutex_t handles_lock = PTHREAD_MUTEX_INITIALIZER;

static mutex *mutex_of(void *handle)
{
    uintptr_t index = (uintptr_t)handle;
    return index > 0 && index < HANDLES ? handles[index] : NULL;
}

static void *open_handle(mutex *object)
{
    for (uintptr_t index = 1; index < HANDLES; index++) {
        if (handles[index] == NULL) {
            handles[index] = object;
            object->handles++;
            return (void *)index;
        }
    }
    return NULL;
}

void *CreateMutexA(void *attributes, int initialOwner, const char *name)
{
    pthread_mutex_lock(&handles_lock);
    mutex *object = NULL;
    bool named = name != NULL && *name != 0;
    for (int index = 1; named && object == NULL && index < HANDLES; index++)
        if (handles[index] != NULL && handles[index]->name != NULL && strcmp(handles[index]->name, name) == 0)
            object = handles[index];
    int file = -1;
    if (object == NULL && named) {
        char path[4096];
        snprintf(path, sizeof path, "/tmp/win32-mutex-%s", name);
        for (char *slash = strchr(path + 5, '/'); slash != NULL; slash = strchr(slash, '/'))
            *slash = '\\';
        if ((file = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666)) < 0) {
            pthread_mutex_unlock(&handles_lock);
            return NULL;
        }
    }
    if (object == NULL) {
        object = calloc(1, sizeof(mutex));
        pthread_mutex_init(&object->lock, NULL);
        pthread_cond_init(&object->released, NULL);
        object->file = file;
        object->name = named ? strdup(name) : NULL;
    }
    void *handle = open_handle(object);
    pthread_mutex_unlock(&handles_lock);
    return handle;
}

/* Another process's owner holds the lock file: poll it until the deadline. */
static bool lock_file(int file, uint32_t milliseconds, struct timespec *deadline)
{
    struct timespec now, pause = {0, 1000000};
    while (flock(file, LOCK_EX | LOCK_NB) != 0) {
        clock_gettime(CLOCK_REALTIME, &now);
        if (milliseconds != 0xFFFFFFFFu && (now.tv_sec > deadline->tv_sec || (now.tv_sec == deadline->tv_sec && now.tv_nsec >= deadline->tv_nsec)))
            return false;
        nanosleep(&pause, NULL);
    }
    return true;
}

uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
    pthread_mutex_lock(&handles_lock);
    mutex *object = mutex_of(handle);
    pthread_mutex_unlock(&handles_lock);
    if (object == NULL)
        return 0xFFFFFFFFu;
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += milliseconds / 1000;
    deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000L;
    }
    uint32_t result = 0;
    pthread_mutex_lock(&object->lock);
    while (object->count > 0 && !pthread_equal(object->owner, pthread_self()) && result == 0) {
        if (milliseconds == 0xFFFFFFFFu)
            pthread_cond_wait(&object->released, &object->lock);
        else if (pthread_cond_timedwait(&object->released, &object->lock, &deadline) != 0)
            result = 0x102; /* WAIT_TIMEOUT */
    }
    bool first = result == 0 && object->count == 0;
    if (result == 0) {
        object->owner = pthread_self();
        object->count++;
    }
    pthread_mutex_unlock(&object->lock);
    if (first && object->file >= 0 && !lock_file(object->file, milliseconds, &deadline)) {
        pthread_mutex_lock(&object->lock);
        object->count = 0;
        pthread_cond_broadcast(&object->released);
        pthread_mutex_unlock(&object->lock);
        result = 0x102;
    }
    return result;
}

int ReleaseMutex(void *handle)
{
    pthread_mutex_lock(&handles_lock);
    mutex *object = mutex_of(handle);
    pthread_mutex_unlock(&handles_lock);
    if (object == NULL)
        return 0;
    pthread_mutex_lock(&object->lock);
    int owned = object->count > 0 && pthread_equal(object->owner, pthread_self());
    if (owned && --object->count == 0) {
        if (object->file >= 0)
            flock(object->file, LOCK_UN);
        pthread_cond_broadcast(&object->released);
    }
    pthread_mutex_unlock(&object->lock);
    return owned;
}

int CloseHandle(void *handle)
{
    pthread_mutex_lock(&handles_lock);
    mutex *object = mutex_of(handle);
    if (object != NULL) {
        handles[(uintptr_t)handle] = NULL;
        if (--object->handles == 0) {
            pthread_mutex_destroy(&object->lock);
            pthread_cond_destroy(&object->released);
            if (object->file >= 0)
                close(object->file);
            free(object->name);
            free(object);
        }
    }
    pthread_mutex_unlock(&handles_lock);
    return object != NULL;
}

void *GetCurrentProcess(void) { return (void *)(intptr_t)-1; }

int DuplicateHandle(void *sourceProcess, void *sourceHandle, void *targetProcess, uint32_t *targetHandle,
                    uint32_t desiredAccess, int inheritHandle, uint32_t options)
{
    pthread_mutex_lock(&handles_lock);
    mutex *object = mutex_of(sourceHandle);
    void *handle = object != NULL ? open_handle(object) : NULL;
    pthread_mutex_unlock(&handles_lock);
    if (handle == NULL)
        return 0;
    *targetHandle = (uint32_t)(uintptr_t)handle;
    return 1;
}

/* Critical sections: a recursive lock, its address kept in the section's first 4 bytes. */
void InitializeCriticalSection(uint32_t *section)
{
    pthread_mutexattr_t attributes;
    pthread_mutex_t *lock = allocate(sizeof(pthread_mutex_t));
    pthread_mutexattr_init(&attributes);
    pthread_mutexattr_settype(&attributes, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(lock, &attributes);
    pthread_mutexattr_destroy(&attributes);
    *section = (uint32_t)(uintptr_t)lock;
}

void EnterCriticalSection(uint32_t *section) { pthread_mutex_lock((pthread_mutex_t *)(uintptr_t)*section); }
void LeaveCriticalSection(uint32_t *section) { pthread_mutex_unlock((pthread_mutex_t *)(uintptr_t)*section); }

void DeleteCriticalSection(uint32_t *section)
{
    pthread_mutex_destroy((pthread_mutex_t *)(uintptr_t)*section);
    release((void *)(uintptr_t)*section);
    *section = 0;
}

/* The performance counter: a monotonic clock in nanoseconds. */
int QueryPerformanceCounter(int64_t *counter)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *counter = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}
