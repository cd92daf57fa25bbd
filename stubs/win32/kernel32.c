/* Stand-in for the kernel32.dll calls of PropertyFile (see README.md): reads and writes INI
 * files of [section] headers and key=value lines. Backslashes in a path are read as '/'. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* The whole file at the path, or an empty text when it can't be read; the path's slashes are
 * mended in place. */
static char *read_file(char *path)
{
    char *c, *text;
    long size;
    FILE *f;
    for (c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    f = fopen(path, "rb");
    if (!f)
        return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    rewind(f);
    text = calloc(size + 1, 1);
    size = fread(text, 1, size, f);
    fclose(f);
    return text;
}

static int same(const char *s, const char *e, const char *name)
{
    return (size_t)(e - s) == strlen(name) && strncasecmp(s, name, e - s) == 0;
}

/* Finds the key's line in the section: its start and end, and its value, trimmed. When the key
 * is missing, *after is where the section's header line ends, or NULL with no such section. */
static int find(const char *text, const char *section, const char *key, const char **start,
                const char **end, const char **value, const char **value_end, const char **after)
{
    const char *line, *s, *e, *mark;
    int in = 0;
    *after = NULL;
    for (line = text; *line; line = *end + (**end == '\n')) {
        *end = line + strcspn(line, "\n");
        for (s = line; s < *end && isspace((unsigned char)*s); s++);
        for (e = *end; e > s && isspace((unsigned char)e[-1]); e--);
        if (*s == '[' && (mark = memchr(s, ']', e - s))) {
            in = same(s + 1, mark, section);
            if (in)
                *after = *end + (**end == '\n');
        } else if (in && (mark = memchr(s, '=', e - s))) {
            const char *v = mark + 1;
            for (; mark > s && isspace((unsigned char)mark[-1]); mark--);
            if (same(s, mark, key)) {
                for (; v < e && isspace((unsigned char)*v); v++);
                *start = line;
                *value = v;
                *value_end = e;
                return 1;
            }
        }
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret,
                            int size, const char *path)
{
    char *file = strdup(path), *text = read_file(file);
    const char *start, *end, *after, *value = def ? def : "", *value_end = value + strlen(value);
    int n;
    find(text, section, key, &start, &end, &value, &value_end, &after);
    n = value_end - value < size - 1 ? value_end - value : size - 1;
    memcpy(ret, value, n);
    ret[n] = 0;
    free(text);
    free(file);
    return n;
}

/* Replaces the key's value in place, or adds the key to its section, or the section to the end
 * of the file, which is made when missing. */
long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *path)
{
    char *file = strdup(path), *text = read_file(file);
    const char *start, *end, *value, *value_end, *after;
    FILE *f = fopen(file, "wb");
    if (f) {
        if (find(text, section, key, &start, &end, &value, &value_end, &after))
            fprintf(f, "%.*s%s=%s%s", (int)(start - text), text, key, val, end);
        else if (after)
            fprintf(f, "%.*s%s%s=%s\n%s", (int)(after - text), text,
                    after > text && after[-1] != '\n' ? "\n" : "", key, val, after);
        else
            fprintf(f, "%s%s[%s]\n%s=%s\n", text,
                    *text && text[strlen(text) - 1] != '\n' ? "\n" : "", section, key, val);
        fclose(f);
    }
    free(text);
    free(file);
    return f != NULL;
}
