namespace Privenex.Scrap.AfipShared.CoreLib
{
    /// <summary>Rol con el que AutoLoginV2 entra al kit; viaja por nombre en la URL.</summary>
    public enum RolAutoLogin
    {
        Representante
    }
}
