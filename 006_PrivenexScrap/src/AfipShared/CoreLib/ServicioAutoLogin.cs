namespace Privenex.Scrap.AfipShared.CoreLib
{
    /// <summary>Servicio de AutoLoginV2 que se pide; viaja por nombre en la URL.</summary>
    public enum ServicioAutoLogin
    {
        FuncionesLogin
    }
}
