/* Stand-in for the search engine KIS.exe that the tray keeps alive, which this machine lacks: a
 * process that runs until it is ended, as the engine does. It is native, not managed, because Mono
 * names every managed process after the runtime, and the tray finds KIS by its name.
 *   cc -o KIS.exe stubs/Kis/kis.c */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
