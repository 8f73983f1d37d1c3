/*
 * Adds a PasswordText string, stored as given, to everything DataSource carries.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    public class DataSourceCustomModel : DataSource
    {
        private string _passwordText;

        public string PasswordText { get => _passwordText; set => _passwordText = value; }
    }
}
