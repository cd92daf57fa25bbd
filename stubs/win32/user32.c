/* Stand-in for the user32.dll calls of NativeMethods (see README.md). */

/* The same id in 0xC000-0xFFFF for the same name, in every process. */
unsigned int RegisterWindowMessage(const char *name)
{
    unsigned int hash = 2166136261u;
    while (*name)
        hash = (hash ^ (unsigned char)*name++) * 16777619u;
    return 0xC000 + hash % 0x4000;
}

/* No window of a Mono program can be reached from here, so nothing is posted. */
int PostMessage(void *window, unsigned int message, void *wparam, void *lparam)
{
    return 0;
}
