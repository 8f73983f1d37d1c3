using System.ComponentModel.DataAnnotations;

namespace DORDANOR.Selridex.API.ViewModels
{
    public class LoginViewModel
    {
        [Required]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
        /// <summary>
        /// LOCAL, WINDOWS or MACHINE: where the credentials are checked.
        /// </summary>
        [Required]
        public string ProviderKey { get; set; }
    }
}
