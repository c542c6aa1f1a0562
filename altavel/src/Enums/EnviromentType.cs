/*
 * Holds two environment values, PROD and STG, for choosing an environment.
 */
namespace altavel.Enums
{
    public enum EnviromentType
    {
        PROD,
        STG,
    }
}
