using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : IReference
    {
        public void ImportReference(string fileUrl, int companyId)
        {
            throw new NotImplementedException("ImportReference");
        }
    }
}
