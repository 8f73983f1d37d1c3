/*
 * Explicit values keep each watcher kind's number stable if members are reordered.
 */
namespace DORDANOR.Selridex.Service
{
    public enum WatcherTypeEnum
    {
        Export = 0, Import = 1, Archive = 2        
    }
}
