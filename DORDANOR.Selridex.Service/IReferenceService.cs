/*
 * Declares the reference-data service contract over Reference, IReference and IPermission, and
 * every member declared here takes a companyId. Listing calls return either plain sequences or
 * Data<T> pages driven by pageNumber and pageSize: GetListCategory pages strings, and
 * GetListCategoryItem pages the Reference rows for one category and period. SearchReference
 * returns an untyped Object. Periods are DateTime values, nullable where a call may have none, as
 * in the result of GetLastPeriod.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service.Abstracts;
using Service.Pattern;
using System;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class RefereceService Interface
    /// </summary>
    public interface IReferenceService : IService<Reference>, IReference, IPermission
    {
        IEnumerable<DateTime?> GetListReferencePeriod(int companyId);

        Data<string> GetListCategory(DateTime period, int companyId, int pageNumber, int pageSize);

        Data<Reference> GetListCategoryItem(string category, DateTime period, int companyId, int pageNumber, int pageSize);

        IEnumerable<Reference> GetListAllCategory(int companyId);

        IEnumerable<Reference> GetListReferenceByCategory(DateTime? period, string category, int companyId);

        DateTime? GetLastPeriod(int companyId);

        void SaveReference(IEnumerable<Reference> entities, int companyId);

        Object SearchReference(DateTime? period, string category, string categoryReference, int companyId, string value, int pageNumber, int pageSize);

    }

  
}
