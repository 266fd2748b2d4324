using Privenex.Util.Log;
using KITSOCK32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Privenex.MyMaria.KitSock
{
    public class KitSockManager
    {
         /// <summary>
         /// Lookup from aduana code to Host, filled once in the constructor and read only there.
         /// </summary>
         Dictionary<string, Host> hostAduanas ;
        /// <summary>
        /// Host chosen at construction and never changed afterwards; getSrvBuf and getSrvBufTabla
        /// copy its name and workspace into every buffer.
        /// </summary>
        Host _host ;
        

        /// <summary>
        /// Fills the lookup table and then selects the Host for aduana. A code not in the table,
        /// such as 999, falls back to the OTRE entry. A null aduana makes ContainsKey throw
        /// ArgumentNullException, which is logged and rethrown, so no instance is created.
        /// </summary>
        public KitSockManager(string aduana)
        {
            try
            {

                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI KitSockManager");
                hostAduanas = new Dictionary<string, Host>();
                // Keys must stay distinct, because Dictionary.Add throws on a duplicate and every
                // construction would then fail.
                hostAduanas.Add("001", new Host("ceres", "PRUEBA"));
                hostAduanas.Add("052", new Host("triton", "MADUANA"));
                hostAduanas.Add("059", new Host("triton", "MADUANA"));
                hostAduanas.Add("OTRE", new Host("triton", "MADUANA"));
                hostAduanas.Add("045", new Host("triton", "MADUANA"));
                hostAduanas.Add("008", new Host("triton", "MADUANA"));
                hostAduanas.Add("003", new Host("triton", "MADUANA"));
                hostAduanas.Add("073", new Host("vesta", "PRUEBA"));
                hostAduanas.Add("029", new Host("triton", "MADUANA"));
                hostAduanas.Add("026", new Host("triton", "MADUANA"));
                hostAduanas.Add("777", new Host("capaci", "ESCUELA"));

                

                if (hostAduanas.ContainsKey(aduana))
                {
                    _host = hostAduanas[aduana];
                }
                else
                {
                    // This fallback depends on the OTRE key added above; without that key, unknown
                    // codes would throw KeyNotFoundException.
                    _host = hostAduanas["OTRE"];
                }

            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("Fin KitSockManager");
            }

        }
        
        public RespuestaKitSock loginMaria(TokenKitLogin tokenKit) {
            try {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI loginMaria");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_conexion";
                // Field 0 joins the token parts with no separators between them: a fixed marker,
                // Cuil, another marker, then TipoTarjeta, Cuit and TimeStamp, so their order and
                // lengths decide the layout. A null part concatenates as an empty string.
                String cadena = "LDAP" + tokenKit.Cuil + "DESP" + tokenKit.TipoTarjeta + tokenKit.Cuit + tokenKit.TimeStamp;
                srv.SetField(0, 0, cadena);
                // Fields 1 to 7 are positional, so shifting one moves every later value.
                srv.SetField(0, 1, AppMaria.VersionApp);
                srv.SetField(0, 2, tokenKit.Tage);
                srv.SetField(0, 3, tokenKit.Aduana);
                srv.SetField(0, 4, tokenKit.TokenPrivenex);
                srv.SetField(0, 5, "07");
                srv.SetField(0, 6, AppMaria.Licencia);
                srv.SetField(0, 7, "DEE402C0");
                srv.Call();

                // MaxLine is the number of reply lines; with exactly two, the GetField(1, ...)
                // reads below are in range.
                if (srv.MaxLine == 2)
                {
                    if (srv.GetField(0, 0) == "OK" && srv.GetField(1, 0) == "OK")
                    {


                        return new RespuestaKitSock(true, srv.GetField(1, 1));


                    }
                    else
                    {
                        return new RespuestaKitSock(false, srv.GetField(1, 3));
                    }
                }
                else
                {
                    return new RespuestaKitSock(false, "Error no controlado en el login afip. ");

                }



               
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                return new RespuestaKitSock(false, ex.ToString());

            }
            finally {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN loginMaria");
            }
            
        }

        /// <summary>
        /// Returns a new, cleared buffer whose Host and WorkSpace come from _host; callers set
        /// Service and fields afterwards and then call Call. Because each call creates its own
        /// SrvBuf, requests share no buffer state.
        /// </summary>
        public KITSOCK32.SrvBuf getSrvBuf() {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getSrvBuf");
                KITSOCK32.SrvBuf srv = new KITSOCK32.SrvBuf();
                srv.FinBuffer = 1;
                srv.Clear();
                srv.Host = _host.HostName;
                srv.WorkSpace = _host.WorkSpace;
                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;

            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getSrvBuf");
            }
        }


        /// <summary>
        /// Builds the same kind of buffer as getSrvBuf and logs under the same getSrvBuf markers.
        /// </summary>
        public KITSOCK32.SrvBuf getSrvBufTabla()
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getSrvBuf");
                KITSOCK32.SrvBuf srv = new KITSOCK32.SrvBuf();
                srv.FinBuffer = 1;
                srv.Clear();
                srv.Host = _host.HostName;
                srv.WorkSpace = _host.WorkSpace;
                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;

            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getSrvBuf");
            }
        }

        /// <summary>
        /// Sends sd_acar with despacho in field 0 and aduana in field 1, logs the reply and returns
        /// the buffer unread.
        /// </summary>
        public KITSOCK32.SrvBuf avisoDeCargaConsulta(String despacho, String aduana) {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI avisoDeCargaConsulta");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_acar";
                srv.SetField(0, 0, despacho);
                srv.SetField(0, 1, aduana);

                srv.Call();
                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN avisoDeCargaConsulta");
            }
        }


        /// <summary>
        /// Sends the same sd_acar request, with the same two fields, as avisoDeCargaConsulta; only
        /// the log markers differ.
        /// </summary>
        public KITSOCK32.SrvBuf getCaratula(String despacho, String aduana)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getCaratula");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_acar";
                srv.SetField(0, 0, despacho);
                srv.SetField(0, 1, aduana);

                srv.Call();
                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getCaratula");
            }
        }

        /// <summary>
        /// Sends sd_nrec with the DDT selector in field 0, despacho in field 1, fixed values in
        /// fields 2 and 3, and cuitDespa in field 4. obtenerRetI uses the same service with the ART
        /// selector.
        /// </summary>
        public KITSOCK32.SrvBuf getRetC(String despacho, String cuitDespa)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getRetC");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_nrec";
                srv.SetField(0, 0, "DDT");
                srv.SetField(0, 1, despacho);
                srv.SetField(0, 2, "0000");
                srv.SetField(0, 3, "2");
                srv.SetField(0, 4, cuitDespa);
                srv.Call();

                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getRetC");
            }
        }

        /// <summary>
        /// Sends sd_lineas with manifiesto in field 0 and a fixed-width key in field 1. That key is
        /// puerto and documentoTransporte joined and right-padded with spaces to 23 characters,
        /// then manifiesto appended. For example, a 3-character puerto and a 6-character document
        /// give 9 characters plus 14 spaces before the manifest. If the joined part already exceeds
        /// 23 characters, PadRight leaves it as is and manifiesto follows directly.
        /// </summary>
        public KITSOCK32.SrvBuf consultaDeBultosSolapaBultos(String manifiesto, String puerto, String documentoTransporte, String aduana) {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI consultaDeBultosSolapaBultos");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_lineas";
                srv.SetField(0, 0, manifiesto);
                srv.SetField(0, 1, (puerto + documentoTransporte).PadRight(23, ' ') + manifiesto);
                srv.SetField(0, 2, "N");
                srv.SetField(0, 3, "C");
                srv.SetField(0, 4, aduana);
                srv.Call();
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI consultaDeBultosSolapaBultos");
                logSrvCall(srv);
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN consultaDeBultosSolapaBultos");
                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN consultaDeBultosSolapaBultos");
            }


        }

        /// <summary>
        /// Sends sd_mani with puerto and documentoTransporte joined in field 0, an empty field 1,
        /// and fixed values in fields 2 and 3. Field 3 is a single space, not an empty string, and
        /// aduana goes in field 4.
        /// </summary>
        public KITSOCK32.SrvBuf consultaDeBultosManifiesto(String puerto, String documentoTransporte, String aduana)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI consultaDeBultos");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_mani";
                srv.SetField(0, 0, puerto + documentoTransporte);
                srv.SetField(0, 1, "");
                srv.SetField(0, 2, "C");
                srv.SetField(0, 3, " ");
                srv.SetField(0, 4, aduana);
                srv.Call();
                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN consultaDeBultos");
            }

        }

        /// <summary>
        /// Sends sd_nrec with the ART selector, codigodespa in field 1 and a fixed value in field
        /// 4; the reply is returned without passing through logSrvCall.
        /// </summary>
        public KITSOCK32.SrvBuf obtenerRetI(String despacho, String codigodespa, String item)
        {
            try
            {

                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI obtenerRetI");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Clear();
                srv.Service = "sd_nrec";
                srv.SetField(0, 0, "ART");
                srv.SetField(0, 1, codigodespa);
                // Item is left-padded with zeros to five characters, so 7 becomes 00007; longer
                // values are sent unchanged, and a null item throws, which is logged and rethrown.
                srv.SetField(0, 2, item.PadLeft(5, '0'));
                srv.SetField(0, 3, "2");
                srv.SetField(0, 4, "20000000001");
                srv.Call();
                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN obtenerRetI");
            }
        }

        /// <summary>
        /// Sends sd_consddt with fechaDesde and fechaHasta in fields 0 and 1, cuitImpo in field 2,
        /// cuitDespa in field 3 and aduana in field 4; the reply is not passed to logSrvCall.
        /// </summary>
        public KITSOCK32.SrvBuf consultaDeclaracionesOficializadas(String fechaDesde, String fechaHasta, String cuitDespa, String aduana, String cuitImpo)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI consultaDeclaracionesOficializadas");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_consddt";
                srv.SetField(0, 0, fechaDesde);
                srv.SetField(0, 1, fechaHasta);
                // A null cuitImpo is sent as an empty string; the other arguments are passed
                // exactly as given.
                if (cuitImpo != null)
                {
                    srv.SetField(0, 2, cuitImpo);
                }
                else
                {
                    srv.SetField(0, 2, "");
                }
                

                srv.SetField(0, 3, cuitDespa);
                srv.SetField(0, 4, aduana);
                srv.Call();

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN consultaDeclaracionesOficializadas");
            }
        }


        /// <summary>
        /// Sends sd_avc with the values of aviso in a fixed order from field 0 to field 12, plus
        /// field 13 when an observation is present.
        /// </summary>
        public KITSOCK32.SrvBuf EnviarAvisoDescarga(AvisoDeCarga aviso)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI EnviarAvisoDescarga");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_avc";
                srv.SetField(0, 0, aviso.Aduana);
                srv.SetField(0, 1, aviso.despacho);
                srv.SetField(0, 2, aviso.CuitImportador);   //CuitImportador
                srv.SetField(0, 3, aviso.CuitDespachante);   //CuitDespachante
                srv.SetField(0, 4, aviso.CodigoDeposito);       //CodigoDeposito
                srv.SetField(0, 5, aviso.FechaAviso);       //FechaAviso
                srv.SetField(0, 6, aviso.HoraAviso);       //HoraAviso
                srv.SetField(0, 7, aviso.codigo);              //Codigo
                srv.SetField(0, 8, aviso.Canal);              //Canal
                srv.SetField(0, 9, aviso.Calle);                  //Calle
                srv.SetField(0, 10, aviso.NroPuerta);                 //NroPuerta
                srv.SetField(0, 11, aviso.Localidad);        //Localidad
                srv.SetField(0, 12, aviso.Telefono);        //Telefono
                // Field 13 is set only when Observacion differs from the empty string; otherwise
                // it stays as Clear left it. A null Observacion also differs from the empty
                // string, so it is still passed to SetField.
                if (aviso.Observacion != "")
                {
                    srv.SetField(0, 13, aviso.Observacion);     //Observacion Opcional
                }

                srv.Call();

                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN EnviarAvisoDescarga");
            }


        }
        public void logSrvCall(KITSOCK32.SrvBuf srv)
        {



            string mensaje1 = "";
            for (short j = 0; j < srv.MaxLine; j++)
            {
                mensaje1 = string.Format("Linea :{0} ", j);
                string mensaje2 = "";
                for (short i = 0; i < srv[j]; i++)
                {
                    mensaje2 += "\tCampo " + i + ":" + srv.GetField(j, i);

                }

                MyLog.getLog("PrivenexMyMariaKitSock").Debug(mensaje1+" "+mensaje2);
            }


        }

        /// <summary>
        /// Sends sd_canc with despacho and with item and subitem turned to text without padding, so
        /// item 3 is sent as 3, unlike the zero-padded item in obtenerRetI.
        /// </summary>
        public KITSOCK32.SrvBuf getCancelacionSaldo(String despacho, int item, int subitem)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getCancelacionSaldo");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_canc";
                srv.SetField(0, 0, despacho);
                srv.SetField(0, 1, item.ToString());
                srv.SetField(0, 2, subitem.ToString());

                srv.Call();
                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getCancelacionSaldo");
            }
        }

        /// <summary>
        /// Sends sd_consgar with the search values in order and a fixed N in field 6. Values are
        /// passed as given; KitUtil.validarBusquedaGarantia can check them beforehand.
        /// </summary>
        public KITSOCK32.SrvBuf getConsultaGarantias(BusquedaGarantias busqueda)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getConsultaGarantias");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_consgar";
                srv.SetField(0, 0, busqueda.FechaDesde);
                srv.SetField(0, 1, busqueda.FechaHasta);
                srv.SetField(0, 2, busqueda.CuitImpoExpo);
                srv.SetField(0, 3, busqueda.CuitDespa);
                srv.SetField(0, 4, busqueda.Disponibilidad);
                srv.SetField(0, 5, busqueda.Aduana);
                srv.SetField(0, 6, "N");
                srv.Call();

                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getConsultaGarantias");
            }
        }

        /// <summary>
        /// Sends sd_ccm with the seven values of subCuenta at positions 0 to 6.
        /// </summary>
        public KITSOCK32.SrvBuf getSubCuenta(SubCuentaDatos subCuenta)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getSubCuenta");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_ccm";
                srv.SetField(0, 0, subCuenta.AduanaRegistro);
                srv.SetField(0, 1, subCuenta.TipoSubcuenta);
                srv.SetField(0, 2, subCuenta.CuitImportador);
                srv.SetField(0, 3, subCuenta.CuitDespachante);
                srv.SetField(0, 4, subCuenta.FechaDesde);
                srv.SetField(0, 5, subCuenta.FechaHasta);
                srv.SetField(0, 6, subCuenta.DepConSaldoPendiente);
                srv.Call();

                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getSubCuenta");
            }
        }

        /// <summary>
        /// Sends sd_ipr with cuitIE as its only field; its log markers reuse the getSubCuenta
        /// names.
        /// </summary>
        public KITSOCK32.SrvBuf getDatosCuitIE(String cuitIE)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getSubCuenta");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sd_ipr";
                srv.SetField(0, 0, cuitIE);
                srv.Call();

                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getSubCuenta");
            }
        }

        /// <summary>
        /// Sends sg_tele2 with the table name in field 0; its log markers reuse the
        /// getCancelacionSaldo names.
        /// </summary>
        public KITSOCK32.SrvBuf getTabla(string tabla)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getCancelacionSaldo");
                KITSOCK32.SrvBuf srv = getSrvBuf();
                srv.Service = "sg_tele2";
                srv.SetField(0, 0, tabla);
                srv.Call();

                logSrvCall(srv);

                return srv;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                throw ex;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getCancelacionSaldo");
            }
        }

       
        
    }
}
