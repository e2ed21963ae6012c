/*
 * Stand-in for kernel32.dll's stream functions on Linux: FindFirstStreamW, FindNextStreamW and
 * FindClose only. A file's default stream "::$DATA" is its data; each named stream ":NAME:$DATA"
 * is its extended attribute "user.NAME", as ntfs-3g shows an NTFS volume's named streams.
 * A failure leaves the Win32 error code in errno, which Mono reads for GetLastWin32Error.
 */
#include <errno.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/xattr.h>

typedef struct {
	int64_t StreamSize;
	uint16_t cStreamName[296];
} WIN32_FIND_STREAM_DATA;

/* a search: the file's path, its attribute names and the offset of the next one */
typedef struct {
	char path[4096];
	char names[65536];
	ssize_t length, next;
} FIND;

/* converts n bytes at in into at most max bytes at out; -1 on failure */
static int convert(const char *to, const char *from, const void *in, size_t n, void *out, size_t max) {
	iconv_t cd = iconv_open(to, from);
	char *inp = (char *)in, *outp = out;
	size_t result = iconv(cd, &inp, &n, &outp, &max);
	iconv_close(cd);
	return result == (size_t)-1 ? -1 : 0;
}

/* sets errno to the Win32 code for an errno: ERROR_FILE_NOT_FOUND or ERROR_ACCESS_DENIED */
static int fail(int error) {
	errno = error == ENOENT || error == ENOTDIR ? 2 : 5;
	return 0;
}

/* fills data with a stream's name and size */
static void found(const char *name, int64_t size, WIN32_FIND_STREAM_DATA *data) {
	memset(data, 0, sizeof *data);
	data->StreamSize = size;
	convert("UTF-16LE", "UTF-8", name, strlen(name), data->cStreamName, sizeof data->cStreamName - 2);
}

int FindNextStreamW(FIND *find, WIN32_FIND_STREAM_DATA *data) {
	while (find->next < find->length) {
		char *name = find->names + find->next, stream[1024];
		find->next += strlen(name) + 1;
		if (strncmp(name, "user.", 5) == 0) {
			ssize_t size = getxattr(find->path, name, NULL, 0);
			if (size < 0) {
				return fail(errno);
			}
			snprintf(stream, sizeof stream, ":%s:$DATA", name + 5);
			found(stream, size, data);
			return 1;
		}
	}
	errno = 38; /* ERROR_HANDLE_EOF */
	return 0;
}

void *FindFirstStreamW(const uint16_t *fileName, int infoLevel, WIN32_FIND_STREAM_DATA *data, uint32_t flags) {
	FIND *find = calloc(1, sizeof *find);
	struct stat st;
	size_t n = 0;
	while (fileName[n] != 0) {
		n++;
	}
	if (convert("UTF-8", "UTF-16LE", fileName, n * 2, find->path, sizeof find->path - 1) < 0
			|| stat(find->path, &st) < 0
			|| ((find->length = listxattr(find->path, find->names, sizeof find->names)) < 0 && errno != ENOTSUP)) {
		int error = errno;
		free(find);
		fail(error);
		return (void *)-1; /* INVALID_HANDLE_VALUE */
	}
	found("::$DATA", st.st_size, data);
	return find;
}

int FindClose(FIND *find) {
	free(find);
	return 1;
}
