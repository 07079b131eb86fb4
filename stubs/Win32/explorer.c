/*
 * Stand-in for the Windows Explorer process: a program named explorer that runs until it is ended,
 * so that RegOxShellEx finds a process called explorer to restart.
 */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
