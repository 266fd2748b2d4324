/*
 * Plain data holder for DVD rows, linked through AutomatizadorMaria_DDTID, where NART is kept as
 * text, unlike its numeric CCM counterpart.
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.AvisodeCargaApiNet.Models
{
    public class DVD_NoSelfLoop
    {
        public int ID { get; set; }
        public string IDVD { get; set; }
        public string NART { get; set; }
        public int AutomatizadorMaria_DDTID { get; set; }
        public string CDVDDOC { get; set; }
        public string CDVDPRSDOC { get; set; }
        public string LDVDREFDOC { get; set; }
    }
}
