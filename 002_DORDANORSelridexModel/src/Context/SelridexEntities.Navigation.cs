using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : INavigation
    {
        public IEnumerable<Navigation> GetNavigationByUserAndType(int? userId, int? typeId)
        {
            throw new NotImplementedException("GetNavigationByUserAndType");
        }
    }
}
