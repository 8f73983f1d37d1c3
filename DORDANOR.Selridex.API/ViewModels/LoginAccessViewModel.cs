/*
 * Holds a user name together with its access token, with no logic.
 */
using System.ComponentModel.DataAnnotations;

namespace DORDANOR.Selridex.API.ViewModels
{
    public class LoginAccessViewModel
    {
        public string UserName { get; set; }
        public string AccessToken { get; set; }
    }
}
