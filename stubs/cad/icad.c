/* Stand-in for the CAD program, which is not on these machines and is not rebuilt: it only stays
   running, as the CAD program does, until it is ended. Built as a real executable named icad, so
   that the process is found under that name (Mono names a script's process after its interpreter). */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
