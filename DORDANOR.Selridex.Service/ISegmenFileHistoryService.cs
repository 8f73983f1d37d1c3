/*
 * Service contract over SegmenFileHistory entities that adds nothing to IService.
 */
using DORDANOR.Selridex.Model.Entities;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public interface ISegmenFileHistoryService : IService<SegmenFileHistory>
    {
    }
}
