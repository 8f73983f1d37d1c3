/*
 * Entity holding a theme's name and class string, optionally tied to a company through CompanyId
 * and its Company navigation.
 */
using Repository.Pattern.Ef6;
using System;

namespace DORDANOR.Selridex.Model.Entities
{
    public partial class Theme : Entity
    {
        public int ThemeId { get; set; }
        public string ThemeName { get; set; }
        public string ThemeClass { get; set; }
        public Nullable<int> CompanyId { get; set; }
    
        public virtual Company Company { get; set; }
    }
}
