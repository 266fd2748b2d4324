namespace Privenex.Scrap.AfipShared.CoreLib
{
    /// <summary>Resultado de una operación sobre el portal de AFIP.</summary>
    public enum AfipScrapResultType
    {
        Control_Inicial_Pendiente,
        Ok_Login,
        Wrong_Data,
        No_Authorized,
        Warnning_to_be_Checked,
        OtrasCuestiones
    }
}
