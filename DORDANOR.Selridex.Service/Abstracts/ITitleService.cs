/*
 * Service contract over Title entities that adds nothing to IService.
 */
using DORDANOR.Selridex.Model.Entities;
using Service.Pattern;

namespace DORDANOR.Selridex.Service.Abstracts
{
    public interface ITitleService : IService<Title>
    {
    }
}
