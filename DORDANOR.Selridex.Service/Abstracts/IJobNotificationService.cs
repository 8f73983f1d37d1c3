/*
 * Contract that updates or completes JobNotification records, each call taking a notification type
 * number, a count and a company id.
 */
using DORDANOR.Selridex.Model.Entities;
using Service.Pattern;

namespace DORDANOR.Selridex.Service.Abstracts
{
    public interface IJobNotificationService : IService<JobNotification>
    {
        void UpdateJobNotification(int typeJobNotification, int count, int companyId);
        void DoneJobNotification(int typeJobNotification, int count, int companyId);
    }
}
