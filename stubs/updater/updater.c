/* Stand-in of the updater: a native program named as the process the restarter waits for
   ("VelriFen Updater"); it sleeps the seconds given as its argument, then exits. */
#include <stdlib.h>
#include <unistd.h>

int main(int argc, char **argv)
{
	sleep(argc > 1 ? (unsigned)atoi(argv[1]) : 5);
	return 0;
}
