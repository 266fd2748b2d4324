/*
 * Defines plain data carriers for query results and request parameters, mostly string fields or
 * property pairs with no parsing or checks. Each RespuestaX class derives from Respuesta, which
 * holds one Resultado (success flag, error code, message), and adds a payload field or list that
 * stays null until a caller assigns it. Code that fills a response sets the payload and calls
 * setResultado. Readers should check Exito, CodError and Msg, which all read through the current
 * Resultado. RespuestaKitSock stands apart with its own flag and message.
 */
using System;

using System.Collections.Generic;




namespace Privenex.MyMaria.KitSock
{
    /// <summary>
    /// Outcome record shared by every Respuesta; fields are public and mutable.
    /// </summary>
    public class Resultado
    {
        public bool Exito;
		public string CodError = "";
		public string Msg = "";
		/// <summary>
		/// Leaves Exito false and CodError and Msg as empty strings, so a fresh response reads as a
		/// failure with no code.
		/// </summary>
		public Resultado()
		{ }
		/// <summary>
		/// Takes the three values as given; null codError or msg replaces the "" defaults.
		/// </summary>
		public Resultado(bool exito,string codError, string msg)
		{
			this.Exito = exito;
			this.CodError = codError;
			this.Msg = msg;
		}
	}


    /// <summary>
    /// All fields are strings and start null, including the date FechaOficializacion; no format is
    /// enforced.
    /// </summary>
    public class ConsultaAviso{
	   public string CuitImportador;
	   public string FechaOficializacion;
	   public string DescripcionImportador;
	   public string EstadoOperacion;
	   public string CodigoDeposito;
	   public string DescripcionDeposito;
	   public string Canal;
	   public string Codigo;
	}

    /// <summary>
    /// Query data plus the shared outcome inherited from Respuesta. Check Exito before reading
    /// ConsultaAvisoDatos, which stays null unless filled.
    /// </summary>
    public class RespuestaConsultaAviso:Respuesta{
	   public ConsultaAviso ConsultaAvisoDatos;
    }

    /// <summary>
    /// Each property only gets or sets its private field. Amounts (TotalAPagar, TotalAGarantizar)
    /// and dates are kept as strings, so callers must parse them.
    /// </summary>
    public class DespachosOficializados{
        private string despacho;
        private string fechaOficializacion;
        private string nombreImportador;
        private string estado;
        private string canal;
        private string totalAPagar;
        private string totalAGarantizar;
        private string fechaAVC;
        private string identificadorAVC;

        public string Despacho
        {
            get
            {
                return despacho;
            }

            set
            {
                despacho = value;
            }
        }

        public string FechaOficializacion
        {
            get
            {
                return fechaOficializacion;
            }

            set
            {
                fechaOficializacion = value;
            }
        }

        public string NombreImportador
        {
            get
            {
                return nombreImportador;
            }

            set
            {
                nombreImportador = value;
            }
        }

        public string Estado
        {
            get
            {
                return estado;
            }

            set
            {
                estado = value;
            }
        }

        public string Canal
        {
            get
            {
                return canal;
            }

            set
            {
                canal = value;
            }
        }

        public string TotalAPagar
        {
            get
            {
                return totalAPagar;
            }

            set
            {
                totalAPagar = value;
            }
        }

        public string TotalAGarantizar
        {
            get
            {
                return totalAGarantizar;
            }

            set
            {
                totalAGarantizar = value;
            }
        }

        public string FechaAVC
        {
            get
            {
                return fechaAVC;
            }

            set
            {
                fechaAVC = value;
            }
        }

        public string IdentificadorAVC
        {
            get
            {
                return identificadorAVC;
            }

            set
            {
                identificadorAVC = value;
            }
        }
    }

    /// <summary>
    /// Single-record form; RespuestaDespachosOficializados carries a list of the same type.
    /// </summary>
    public class RespuestaDespachoOficializado:Respuesta{
	   public DespachosOficializados DespachoOficializado;
    }

	/// <summary>
	/// Header data as public string fields, null until assigned.
	/// </summary>
	public class Caratulas
    {
        public string Despacho;
        public string CuitDepachante;
        public string Estado;
        public string TipoOperacion;
        public string Canal;
        public string CuitImpoExpo;
        public string NombreImpoExpo;
        public string FechaOficializacion;
        public string Aduana;
    }

	/// <summary>
	/// Caratula is null until filled, even when Exito is true, unless the filling code sets it.
	/// </summary>
	public class RespuestaCaratula:Respuesta
    {
		public Caratulas Caratula;
	}

	/// <summary>
	/// The list starts null, not empty; test for null before iterating.
	/// </summary>
	public class RespuestaDespachosOficializados:Respuesta
    {
		public List<DespachosOficializados> ListDespachosOficializados;
	}

	/// <summary>
	/// Shares several field names with AvisoDeCarga but is a separate type with no conversion
	/// between them.
	/// </summary>
	public class AvisoDatos
    {
        public string Aduana;
        public string CuitDespachante;
        public string Despacho;
        public string FechaAviso;
        public string HoraAviso;
        public string Calle;
        public string NroPuerta;
        public string Localidad;
        public string Observacion;
        public string Telefono ;
    }

    /// <summary>
    /// Two fields, despacho and codigo, are lowercase; any code that matches members by name must
    /// use that exact spelling.
    /// </summary>
    public class AvisoDeCarga
    {
        public string Aduana;
        public string despacho;
        public string CuitImportador;
        public string CuitDespachante;
        public string CodigoDeposito;
        public string FechaAviso;
        public string HoraAviso;
        public string codigo;
        public string Canal;
        public string Calle;
        public string NroPuerta;
        public string Localidad;
        public string Observacion;
        public string Telefono;

        /// <summary>
        /// Puts Aduana and despacho on the first line, then each further field on its own line
        /// after CRLF and eight spaces, with a tab and "=  " before the value. Null fields
        /// concatenate as empty text: Aduana "001" and despacho "X" start the output " Aduana = 001
        /// despacho\t=  X", followed by "\r\n        CuitImportador\t=  ".
        /// </summary>
        public override string ToString()
        {
            return " Aduana = " + Aduana + "  despacho\t=  " + despacho +
        "\r\n        CuitImportador\t=  " + CuitImportador +
        "\r\n        CuitDespachante\t=  " + CuitDespachante +
        "\r\n        CodigoDeposito\t=  " + CodigoDeposito +
        "\r\n        FechaAviso\t=  " + FechaAviso +
        "\r\n        HoraAviso\t=  " + HoraAviso +
        "\r\n        codigo\t=  " + codigo +
        "\r\n        Canal\t=  " + Canal +
        "\r\n        Calle\t=  " + Calle +
        "\r\n        NroPuerta\t=  " + NroPuerta +
        "\r\n        Localidad\t=  " + Localidad +
        "\r\n        Observacion\t=  " + Observacion +
        "\r\n        Telefono\t=  " + Telefono;
        }
    }

    /// <summary>
    /// IdentificadorAVC sits beside the aviso data rather than inside AvisoDeCarga, so it must be
    /// set on the response itself.
    /// </summary>
    public class RespuestaAvisoDeCarga:Respuesta
    {
		public AvisoDeCarga AvisoDeCargaDatos;
		public string IdentificadorAVC;
	}

	/// <summary>
	/// Every value, including year, amount and balance, is a string wrapped in a plain property.
	/// </summary>
	public class SubCuenta{
        private string anio;
        private string tipoSubCuenta;
        private string medioDeposito;
        private string nroDeposito;
        private string importeDeposito;
        private string fechaAcreditacion;
        private string saldoPendienteAfectacion;

        public string Anio
        {
            get
            {
                return anio;
            }

            set
            {
                anio = value;
            }
        }

        public string TipoSubCuenta
        {
            get
            {
                return tipoSubCuenta;
            }

            set
            {
                tipoSubCuenta = value;
            }
        }

        public string MedioDeposito
        {
            get
            {
                return medioDeposito;
            }

            set
            {
                medioDeposito = value;
            }
        }

        public string NroDeposito
        {
            get
            {
                return nroDeposito;
            }

            set
            {
                nroDeposito = value;
            }
        }

        public string ImporteDeposito
        {
            get
            {
                return importeDeposito;
            }

            set
            {
                importeDeposito = value;
            }
        }

        public string FechaAcreditacion
        {
            get
            {
                return fechaAcreditacion;
            }

            set
            {
                fechaAcreditacion = value;
            }
        }

        public string SaldoPendienteAfectacion
        {
            get
            {
                return saldoPendienteAfectacion;
            }

            set
            {
                saldoPendienteAfectacion = value;
            }
        }
    }

    /// <summary>
    /// Parameter set of strings, including FechaDesde and FechaHasta; nothing checks their format
    /// or order.
    /// </summary>
    public class SubCuentaDatos
    {
        public string AduanaRegistro;
        public string TipoSubcuenta;
        public string CuitImportador;
        public string CuitDespachante;
        public string FechaDesde;
        public string FechaHasta;
        public string DepConSaldoPendiente;
    }

    /// <summary>
    /// ConsultaGarantias starts null, not as an empty list.
    /// </summary>
    public class RespuestaConsultaGarantias:Respuesta
    {
		public List<ConsultaGarantia> ConsultaGarantias;
	}

    /// <summary>
    /// Auto-properties, so every value is a string defaulting to null.
    /// </summary>
    public class ConsultaGarantia {
        public string NroGarantia { get; set; }
        public string ClaseGarantia { get; set; }
        public string TipoGarantia { get; set; }
        public string MotivoConstitucion { get; set; }
        public string CodigoGarante { get; set; }
        public string NroExtGarantia { get; set; }
        public string ImporteGarantia { get; set; }
        public string FechaCreacion { get; set; }
        public string Estado { get; set; }
        public string DevBloqueada { get; set; }
        public string TotalAfectado { get; set; }
        public string TotalDisponible { get; set; }
        public string NombreImportadorExportador { get; set; }
        public string Moneda { get; set; }
        public string FechaEstado { get; set; }
        public string NombreGarante { get; set; }
        public string CuitImpoExpo { get; set; }

        public string CuitDespa { get; set; }

        public string Aduana { get; set; }

    }

    /// <summary>
    /// Search criteria as strings; CuitImpoExpo, CuitDespa and Aduana share names with
    /// ConsultaGarantia properties.
    /// </summary>
    public class BusquedaGarantias {
		public string FechaDesde;
		public string FechaHasta;
		public string CuitImpoExpo;
		public string CuitDespa;
		public string Aduana;
		public string Disponibilidad;
	}

	/// <summary>
	/// The list field is lowercase consultaManifiesto and starts null.
	/// </summary>
	public class RespuestaConsultaManifiestos:Respuesta
    {
		public List<ConsultaManifiesto> consultaManifiesto;
	}

    /// <summary>
    /// List field consultaTablaMAG starts null.
    /// </summary>
    public class RespuestaConsultaTablaMAG : Respuesta
    {
        public List<ConsultaMAG> consultaTablaMAG;
    }
    /// <summary>
    /// List field consultaAeroPuertos starts null; it holds ConsultaCIE items.
    /// </summary>
    public class RespuestaConsultaTablaCIE : Respuesta
    {
        public List<ConsultaCIE> consultaAeroPuertos;
    }
    /// <summary>
    /// List field consultaPuertos starts null; it holds ConsultaPOR items.
    /// </summary>
    public class RespuestaConsultaTablaPOR : Respuesta
    {
        public List<ConsultaPOR> consultaPuertos;
    }
    /// <summary>
    /// Holds one ConsultaBultos object, not a list, and starts null.
    /// </summary>
    public class RespuestaConsultaBultos : Respuesta
    {
        public ConsultaBultos consultaBultos;
    }

    /// <summary>
    /// Each public property wraps a private string field; quantities and weights stay text.
    /// </summary>
    public class ConsultaBultos
    {

        string _CodigoEmbalaje;

        string _CantidadTotal;

        string _CantidadParcial;

        string _PesoVolumen;

        string _UnidadDeMedida;

        string _NroDeBulto;

        string _CantidadAAfectar;

        string _TipoEmbalaje;

        string _CantSobFaltantes;

        string _PesoVolumenManif;

        public string CodigoEmbalaje
        {
            get
            {
                return _CodigoEmbalaje;
            }

            set
            {
                _CodigoEmbalaje = value;
            }
        }

        public string CantidadTotal
        {
            get
            {
                return _CantidadTotal;
            }

            set
            {
                _CantidadTotal = value;
            }
        }

        public String CantidadParcial
        {
            get
            {
                return _CantidadParcial;
            }

            set
            {
                _CantidadParcial = value;
            }
        }

        public String PesoVolumen
        {
            get
            {
                return _PesoVolumen;
            }

            set
            {
                _PesoVolumen = value;
            }
        }

        public String UnidadDeMedida
        {
            get
            {
                return _UnidadDeMedida;
            }

            set
            {
                _UnidadDeMedida = value;
            }
        }

        public string NroDeBulto
        {
            get
            {
                return _NroDeBulto;
            }

            set
            {
                _NroDeBulto = value;
            }
        }

        public String CantidadAAfectar
        {
            get
            {
                return _CantidadAAfectar;
            }

            set
            {
                _CantidadAAfectar = value;
            }
        }

        public String TipoEmbalaje
        {
            get
            {
                return _TipoEmbalaje;
            }

            set
            {
                _TipoEmbalaje = value;
            }
        }

        public String CantSobFaltantes
        {
            get
            {
                return _CantSobFaltantes;
            }

            set
            {
                _CantSobFaltantes = value;
            }
        }

        public String PesoVolumenManif
        {
            get
            {
                return _PesoVolumenManif;
            }

            set
            {
                _PesoVolumenManif = value;
            }
        }
    }

    /// <summary>
    /// Two string fields named as they stand; no parsing.
    /// </summary>
    public class ConsultaCIE
    {

        public string CCIE;

        public string LCIE;
    }
    /// <summary>
    /// Public string fields only, null until set.
    /// </summary>
    public class ConsultaPOR
    {
        public string CPOR;

        public string LPOR;

        public string CPORPAY;

        public string CPORIND;

        public string DPOREFF;

        public string DPORFIN;

        public string ADUANA;
    }

    /// <summary>
    /// Public string fields only, null until set.
    /// </summary>
    public class ConsultaMAG
    {
        public string CMAGCODBUR;

        public string CMAG;

        public string TMAG;

        public string LMAG;

        public string CMAGDEPVIR;

        public string CMAGIND;

        public string DMAGEFF;

        public string DMAGFIN;

        public string CMAGINDZF;
    }

    /// <summary>
    /// Properties wrap private string fields one to one, except that _CierreIngresoDeposito2 is
    /// exposed under the name xxxxx.
    /// </summary>
    public class ConsultaManifiesto{
        private string _Manifiesto;

        private string _Marca;

        private string _CuitAgenteTransporte;

        private string _NombreTranspore;

        private string _FechaArribo;

        private string _Via;

        private string _Bandera;

        private string _TipoEmbalaje;

        private string _Deposito;

        private string _CierreIngresoDeposito;

        private string _EstadoManifiesto;

        private string _NombreAgenteTranspore;

        private string _CierreIngresoDeposito2;

        private string _Cancelado;

        private string _Consolidado;

        private string _Fraccionado;

        private string _Traslados;
        private string _puerto;

        private string _documentoTransporte;
        private string _aduana;

        public string Manifiesto
        {
            get
            {
                return _Manifiesto;
            }

            set
            {
                _Manifiesto = value;
            }
        }

        public String Marca
        {
            get
            {
                return _Marca;
            }

            set
            {
                _Marca = value;
            }
        }

        public string CuitAgenteTransporte
        {
            get
            {
                return _CuitAgenteTransporte;
            }

            set
            {
                _CuitAgenteTransporte = value;
            }
        }

        public string NombreTranspore
        {
            get
            {
                return _NombreTranspore;
            }

            set
            {
                _NombreTranspore = value;
            }
        }

        public string FechaArribo
        {
            get
            {
                return _FechaArribo;
            }

            set
            {
                _FechaArribo = value;
            }
        }

        public string Via
        {
            get
            {
                return _Via;
            }

            set
            {
                _Via = value;
            }
        }

        public String Bandera
        {
            get
            {
                return _Bandera;
            }

            set
            {
                _Bandera = value;
            }
        }

        public String TipoEmbalaje
        {
            get
            {
                return _TipoEmbalaje;
            }

            set
            {
                _TipoEmbalaje = value;
            }
        }

        public string Deposito
        {
            get
            {
                return _Deposito;
            }

            set
            {
                _Deposito = value;
            }
        }

        public string CierreIngresoDeposito
        {
            get
            {
                return _CierreIngresoDeposito;
            }

            set
            {
                _CierreIngresoDeposito = value;
            }
        }

        public string EstadoManifiesto
        {
            get
            {
                return _EstadoManifiesto;
            }

            set
            {
                _EstadoManifiesto = value;
            }
        }

        public string NombreAgenteTranspore
        {
            get
            {
                return _NombreAgenteTranspore;
            }

            set
            {
                _NombreAgenteTranspore = value;
            }
        }

        /// <summary>
        /// Only path to _CierreIngresoDeposito2; code that reads or sets that field must use xxxxx.
        /// </summary>
        public string xxxxx
        {
            get
            {
                return _CierreIngresoDeposito2;
            }

            set
            {
                _CierreIngresoDeposito2 = value;
            }
        }

        public String Cancelado
        {
            get
            {
                return _Cancelado;
            }

            set
            {
                _Cancelado = value;
            }
        }

        public String Consolidado
        {
            get
            {
                return _Consolidado;
            }

            set
            {
                _Consolidado = value;
            }
        }

        public String Fraccionado
        {
            get
            {
                return _Fraccionado;
            }

            set
            {
                _Fraccionado = value;
            }
        }

        public string Traslados
        {
            get
            {
                return _Traslados;
            }

            set
            {
                _Traslados = value;
            }
        }

        public string Puerto
        {
            get
            {
                return _puerto;
            }

            set
            {
                _puerto = value;
            }
        }

        public string DocumentoTransporte
        {
            get
            {
                return _documentoTransporte;
            }

            set
            {
                _documentoTransporte = value;
            }
        }

        public string Aduana
        {
            get
            {
                return _aduana;
            }

            set
            {
                _aduana = value;
            }
        }
    }
    /// <summary>
    /// ListSubCuenta starts null, not empty.
    /// </summary>
    public class RespuestaSubCuenta:Respuesta
    {
		public List<SubCuenta> ListSubCuenta;
	}
    /// <summary>
    /// Unlike the other carriers, item numbers are ints, so an unset NroItem or NroSubitem reads as
    /// 0, not null.
    /// </summary>
    public class ConsultaCancelacion{
		private string aduana;
		private string despacho;
		private int nroItem;
		private int nroSubitem;

		public string Aduana
		{
			get
			{
				return aduana;
			}

			set
			{
				aduana = value;
			}
		}

		public string Despacho
		{
			get
			{
				return despacho;
			}

			set
			{
				despacho = value;
			}
		}

		public int NroItem
		{
			get
			{
				return nroItem;
			}

			set
			{
				nroItem = value;
			}
		}

		public int NroSubitem
		{
			get
			{
				return nroSubitem;
			}

			set
			{
				nroSubitem = value;
			}
		}

		/// <summary>
		/// Leaves strings null and both item numbers 0.
		/// </summary>
		public ConsultaCancelacion()
		{
		}
		/// <summary>
		/// Assigns through the properties; they only store the values, so the result is the same as
		/// assigning the fields.
		/// </summary>
		public ConsultaCancelacion(string aduana,string despacho,int nroItem,int nroSubitem)
		{
			this.Aduana = aduana;
			this.Despacho = despacho;
			this.NroItem = nroItem;
			this.NroSubitem = nroSubitem;
		}
	}

	/// <summary>
	/// Public string fields, null until filled.
	/// </summary>
	public class Cancelacion{
        public string Destinacion;
		public string Estado;
		public string Campo2;
		public string FechaVencimiento;
		public string NCM;
		public string Declarado;
		public string TieneSubItem;
		public string DisponibleItem;
		public string DisponibleSubItem;
		public string CuitImportador;
		public string FechaOficializado;
    }

	/// <summary>
	/// CancelacionDatos starts null.
	/// </summary>
	public class RespuestaCancelacion:Respuesta{
		public Cancelacion CancelacionDatos;
	}

    /// <summary>
    /// Base for every query response. It starts with a new Resultado, so Exito is false and
    /// CodError and Msg are "" until setResultado or the Result setter replaces it.
    /// </summary>
    public class Respuesta
    {
        private Resultado result = new Resultado();

        /// <summary>
        /// Setting null is accepted, but CodError, Exito and Msg then throw NullReferenceException.
        /// </summary>
        public Resultado Result
        {
            get
            {
                return result;
            }

            set
            {
                result = value;
            }
        }

        /// <summary>
        /// Replaces the Resultado rather than changing it, so a Resultado fetched earlier through
        /// Result keeps its old values.
        /// </summary>
        public void setResultado(bool exito,string codError, string msg)
        {
            result = new Resultado(exito,codError,msg);
        }

        /// <summary>
        /// Uses codError as the message too: setResultado(false, "E01") gives CodError "E01" and
        /// Msg "E01".
        /// </summary>
        public void setResultado(bool exito,string codError)
        {
            result = new Resultado(exito,codError,codError);
        }
        /// <summary>
        /// Read-only pass-through to the current Resultado; setting it requires setResultado or
        /// Result.
        /// </summary>
        public string CodError {
            get {
                return result.CodError;
            }            
        }

        public bool Exito {
            get {
                return result.Exito;
            }           
        }

        public string Msg {
            get {
                return result.Msg;
            }            
        }

    }

    /// <summary>
    /// Standalone status for the socket layer, not derived from Respuesta. It has no parameterless
    /// constructor.
    /// </summary>
    public class RespuestaKitSock
    {
        public bool Estado;
        /// <summary>
        /// The constructor always overwrites this default, so a null msg leaves Msg null.
        /// </summary>
        public string Msg = "";

        public RespuestaKitSock(bool estado,string msg)
        {
            Estado = estado;
            Msg = msg;
        }
    }
}
