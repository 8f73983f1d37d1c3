/* Stand-in for advapi32's QueryServiceStatusEx (Windows service control), which
 * WindowsServiceUtility.GetProcessId calls with the handle of the service-control stand-in
 * (ServiceController.ServiceHandle: the process id of the service's program). It answers
 * SERVICE_STATUS_PROCESS (nine 32-bit fields) with that process id, or, for too small a buffer,
 * the size needed and ERROR_INSUFFICIENT_BUFFER (122) as the last error. scripts/start.sh builds
 * it into libadvapi32.so, which Mono loads for "advapi32.dll". */
#include <errno.h>
#include <stdint.h>
#include <string.h>

int QueryServiceStatusEx(intptr_t service, int infoLevel, uint32_t *buffer, uint32_t size, uint32_t *needed)
{
    *needed = 9 * sizeof(uint32_t);
    if (infoLevel != 0 || size < *needed)
    {
        errno = 122;
        return 0;
    }
    memset(buffer, 0, *needed);
    buffer[7] = (uint32_t)service;  /* dwProcessId */
    return 1;
}
