/*
 * Plain data holder for CCM rows, linked through AutomatizadorMaria_DDTID; NART and DESARROLLO are
 * nullable doubles, so missing numbers stay null instead of zero.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Privenex.AvisodeCargaApiNet.Models
{
    public class CCM_NoSelfLoop
    {
        public int ID { get; set; }
        public string IDDT { get; set; }
        public int AutomatizadorMaria_DDTID { get; set; }
        public Nullable<double> NART { get; set; }
        public string CCCM { get; set; }
        public string MCCM { get; set; }
        public Nullable<double> DESARROLLO { get; set; }
        public string CCCMNART { get; set; }
    }
}
