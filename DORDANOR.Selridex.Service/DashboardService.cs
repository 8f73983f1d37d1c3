/*
 * Builds the dashboard data for a user or company: menu tiles laid out in four columns, counts of
 * company records, and a version label. GetDashBoardTiles reads enabled child menu entries through
 * the stored-procedure wrapper and turns each one into an anonymous tile with a view template
 * path. GetCountDashboard asks the injected entity services for counts filtered by company.
 * GetVersionInfo asks the stored-procedure wrapper whether the company has the extended package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using System.Linq.Expressions;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Service.Abstracts;

namespace DORDANOR.Selridex.Service
{
    public class DashboardService : IDashboardService
    {
        /// <summary>
        /// Stored-procedure wrapper used for the navigation lookup and for the extended-version
        /// check.
        /// </summary>
        private readonly ICustomStoredProcedure _customStoredProcedure;
        private readonly ICompanyReportingTypeService _companyReportingTypeService;
        private readonly ISegmenService _segmenService;
        private readonly ISegmenDetailService _segmenDetailService;
        private readonly IUserService _userService;
        private readonly IGroupService _groupService;
        private readonly IValidationService _validationService;
        private readonly IConditionalService _conditionalService;

        public DashboardService(
            ICustomStoredProcedure customStoredProcedure,
            ICompanyReportingTypeService companyReportingTypeService,
            ISegmenService segmenService,
            ISegmenDetailService segmenDetailService,
            IUserService userService,
            IGroupService groupService,
            IValidationService validationService,
            IConditionalService conditionalService
            )
        {
            this._customStoredProcedure = customStoredProcedure;
            this._companyReportingTypeService = companyReportingTypeService;
            this._segmenService = segmenService;
            this._segmenDetailService = segmenDetailService;
            this._userService = userService;
            this._groupService = groupService;
            this._validationService = validationService;
            this._conditionalService = conditionalService;
        }
        /// <summary>
        /// Returns a list of exactly four tile lists, one per dashboard column, and any of them can
        /// be empty. Tiles come from menu navigation entries that have a parent and are enabled.
        /// </summary>
        public dynamic GetDashBoardTiles(int? userId)
        {
            var navigation = _customStoredProcedure.GetNavigationByUserAndType(userId, (int)NavigationTypes.Menu).Where(o=>o.ParentId != null && o.IsEnable == (int)IsEnablePrivilege.Aktif).ToList();
            #region SEPERATE DATA TO VIEW
            List<List<dynamic>> manager = new List<List<dynamic>>();
            int totalValue = navigation.Count();
            // Column capacity is the tile count divided by 4.4, rounded to one decimal place. A
            // column takes tiles while its count is at most that value, so it holds
            // floor(capacity)+1 tiles. For 10 tiles, 10/4.4 = 2.27 rounds to 2.3, so the columns
            // get 3, 3, 3 and 1.
            double maxCountDataInArray = 4.4;
            double maxCountDataInArrayActual = Math.Round(totalValue / maxCountDataInArray, 1, MidpointRounding.AwayFromZero);
            List<dynamic> data1 = new List<dynamic>();
            List<dynamic> data2 = new List<dynamic>();
            List<dynamic> data3 = new List<dynamic>();
            List<dynamic> data4 = new List<dynamic>();
            var tempList = new List<Model.StoredProcedures.Model.Navigation>();
            int counter = 0;
            foreach (var item in navigation)
            {
                // MakerChecker maps to the Administrator views, MakerCheckerMaintainer maps to the
                // User views, and every other role falls back to Administrator.
                var pathType = item.RoleId == (int)Roles.MakerChecker ? "Administrator" : item.RoleId == (int)Roles.MakerCheckerMaintainer ? "User" : "Administrator";
                var title = item.Title;
                var description = item.Description;
                // For example, Template "list" with role MakerCheckerMaintainer gives
                // "/App/App_View/User/Pages/Partials/list.html".
                var template = "/App/App_View/" + pathType + "/Pages/Partials/" + item.Template + ".html";
                var isActive = item.IsEnable == (int)IsEnablePrivilege.Aktif ? true : false;
                var tile = new { Title = title, Description = description, Template = template, IsActive = isActive, Id = item.Id, ParentId = item.ParentId, IconClass = item.IconClass, URL = item.Url };

                // Columns fill in order, and once all four reach capacity the remaining tiles go
                // to the first column. For 100 tiles the capacity is 22.7, so each column takes 23
                // and the last 8 go to data1.
                if (data1.Count <= maxCountDataInArrayActual)
                    data1.Add(tile);
                else if (data2.Count <= maxCountDataInArrayActual)
                    data2.Add(tile);
                else if (data3.Count <= maxCountDataInArrayActual)
                    data3.Add(tile);
                else if (data4.Count <= maxCountDataInArrayActual)
                    data4.Add(tile);
                else
                    data1.Add(tile);

                counter++;
            }
            manager.Add(data1);
            manager.Add(data2);
            manager.Add(data3);
            manager.Add(data4);
            #endregion
            return manager;
        }
        /// <summary>
        /// Counts of the company's reporting types, segments, columns of the segments' current
        /// versions, users, groups and validation rules.
        /// </summary>
        public object GetCountDashboard(int? companyId)
        {
            // Reused for the segment count and for matching segment details on SegmenId and
            // Version together, so detail rows whose version differs from their segment's Version
            // are not counted.
            var segmens = _segmenService.Queryable().Where(o => o.CompanyId == companyId);
            return new
            {
                ReportingType = _companyReportingTypeService.Queryable().Count(o => o.CompanyId == companyId),
                Segmen = segmens.Count(),
                SegmenDetail = _segmenDetailService.Queryable().Count(o => segmens.Any(s => s.SegmenId == o.SegmenId && s.Version == o.Version)),
                User = _userService.Queryable().Count(o => o.CompanyId == companyId),
                Group = _groupService.Queryable().Count(o => o.CompanyId == companyId),
                Conditional = _conditionalService.Queryable().Count(o => o.SegmenDetail.Segmen.CompanyId == companyId)
            };
        }
        #region DASHBOARD PRIVATE METHOD
        /// <summary>
        /// Returns the index of the first of the first three lists whose Count is at most the
        /// limit, or 3 otherwise. The fourth list is returned without checking its size. Items are
        /// read as dynamic, so each one must expose Count.
        /// </summary>
        private int SaveDashboardTileTemp(double maxCountDataInArray, List<dynamic> tempList)
        {
            if (tempList[0].Count <= maxCountDataInArray)
                return 0;
            else if (tempList[1].Count <= maxCountDataInArray)
                return 1;
            else if (tempList[2].Count <= maxCountDataInArray)
                return 2;
            return 3;
        }
        /// <summary>
        /// Returns the version followed by the package name: for a company that is not extended,
        /// "X" gives "X - Simple".
        /// </summary>
        public string GetVersionInfo(int companyId, string versionNumber)
        {
            var isExtended = _customStoredProcedure.IsExtendedVersion(companyId);
            var packageType = isExtended ? "Extended" : "Simple";
            return String.Format("{0} - {1}", versionNumber, packageType);
        }
        #endregion
    }
}
