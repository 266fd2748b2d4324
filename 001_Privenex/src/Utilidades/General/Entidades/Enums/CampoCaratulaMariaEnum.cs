namespace Privenex.Utilidades.General.Entidades.Enums
{
    /// <summary>Campos de la carátula (DDT) de MARIA cuya obligatoriedad depende del subrégimen.</summary>
    public enum CampoCaratulaMariaEnum
    {
        CDDTAGR,
        CDDTBURDST,
        CDDTDEVASS,
        CDDTDEVFLE,
        CDDTDEVFOB,
        CDDTFACPAG,
        CDDTINCOTE,
        CDDTIVA,
        CDDTPAIDST,
        CDDTPRD,
        LDDTNOMFOD,
        MDDTASS,
        MDDTFLE,
        MDDTFOB,
        NDDTIMMIOE
    }
}
