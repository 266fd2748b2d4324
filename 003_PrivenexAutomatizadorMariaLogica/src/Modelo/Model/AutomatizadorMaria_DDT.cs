namespace Privenex.AutomatizadorMaria.Modelo.Model
{
    /// <summary>Carátula (DDT) de un despacho de MARIA, con el estado de su validación y oficialización por el automatizador.</summary>
    public class AutomatizadorMaria_DDT
    {
        public int ID { get; set; }
        public string IEXT { get; set; }
        public string IDDT { get; set; }
        public string ISTA { get; set; }
        public string CDDTAGR { get; set; }
        public string CDDTBUR { get; set; }
        public string CDDTBURDST { get; set; }
        public string CDDTCRPZN1 { get; set; }
        public string CDDTDEVASS { get; set; }
        public string CDDTDEVFLE { get; set; }
        public string CDDTDEVFOB { get; set; }
        public string CDDTFACPAG { get; set; }
        public string CDDTINCOTE { get; set; }
        public string CDDTIVA { get; set; }
        public string CDDTPAIDST { get; set; }
        public string CDDTPFXTIT { get; set; }
        public string CDDTPRD { get; set; }
        public string LDDTNOMFOD { get; set; }
        public string LDDTNOMIOE { get; set; }
        public string NDDTIMMIOE { get; set; }
        public double? MDDTASS { get; set; }
        public double? MDDTFLE { get; set; }
        public double? MDDTFOB { get; set; }
        public int? EstadoValidacionID { get; set; }
        public int? EstadoOficializacionID { get; set; }
        public string ErrorValidacion { get; set; }
        public string ErrorOficializacion { get; set; }
        public bool ErrorValidacionAceptado { get; set; }
        public bool ErrorOficializacionAceptado { get; set; }
        public bool ValidacionCorrectaAceptada { get; set; }
        public int? TipoValidacionID { get; set; }
        public int? PerfilVentanasMariaID { get; set; }
        /// <summary>Perfil cargado con el despacho (campo extendido); si está, DespachoDA.Modificar guarda su ID.</summary>
        public PerfilVentanasMaria PerfilVentanasMaria { get; set; }
        public bool? DatosValidos { get; set; }
        /// <summary>Referencia del importador/exportador (IEXTS); no se guarda en la carátula.</summary>
        public string Referencia { get; set; }
    }
}
