/*
 * Declares a lookup of navigation entries by an optional user id and type id.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface INavigation
    {
        IEnumerable<Navigation> GetNavigationByUserAndType(int? userId, int? typeId);
    }
}
