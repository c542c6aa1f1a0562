using altavel.Enums;

namespace altavel.Models.Settings
{
    /// <summary>
    /// The environment (PROD or STG) the user chose last.
    /// </summary>
    public class SettingsEnviroment
    {
        public EnviromentType Enviroment { get; set; }
    }
}
