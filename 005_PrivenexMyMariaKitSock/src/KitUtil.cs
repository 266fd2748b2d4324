/*
 * Checks input values before requests are built. The bool helpers test single values. The
 * Resultado methods run their checks in a fixed order and return the first failure with its
 * message, or OK when all pass, so reordering checks changes which message a caller sees. Despacho
 * and CUIT checks are delegated to Privenex.Util.Validation.
 */
using System;

namespace Privenex.MyMaria.KitSock
{
    public static class KitUtil
    {
        public static bool validarDespacho(String despacho) {
            return Privenex.Util.Validation.isValidDestinacion(despacho);
        }
        public static bool validarCuit(string cuit) {
            return Privenex.Util.Validation.isValidCuit(cuit);
        }

        /// <summary>
        /// Accepts only the form HH:MM: exactly five characters, one colon with two characters on
        /// each side, both parts numeric, hours 0 to 23 and minutes 0 to 59. For example, 09:30
        /// passes, 9:30 fails on length, 24:00 on the hour range and 12:60 on minutes. A null hora
        /// throws NullReferenceException.
        /// </summary>
        public static bool validarFormatoHora(String hora) {
         
            if (hora.Length != 5)
            {
                return false;
            }
            
            // This split runs after the length test, so five characters in two two-character parts
            // put the colon at index 2.
            String[] hs = hora.Split(':');

            if (hs.Length != 2)
            {
                return false;
            }

            if (hs[0].Length!=2)
            {
                return false;
            }
            if (hs[1].Length != 2)
            {
                return false;
            }
            
            int horas;

            if  (!int.TryParse(hs[0],out horas)){
                return false;
            }
            int minutos;
            if (!int.TryParse(hs[1], out minutos))
            {
                return false;
            }

            if (horas <0 || horas >=24)
            {
                return false;
            }

            if (minutos <0 || minutos >= 60)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the parsed date only when validarFormatoFecha accepts the text, otherwise null.
        /// </summary>
        private static DateTime? getFecha(String fecha) {
            if (validarFormatoFecha(fecha))
            {
                DateTime d;
                if (DateTime.TryParse(fecha, out d))
                {
                    return d;
                }
            }

            return null;
        }

        /// <summary>
        /// Requires that DateTime.TryParse succeeds under the current culture and that the text has
        /// three slash-separated parts of two, two and four characters. A null or unparsable value
        /// fails at the first test. Because parsing follows the current culture, whether a
        /// day-first value is accepted depends on that culture; the part lengths only fix the
        /// shape.
        /// </summary>
        private static bool validarFormatoFecha(String fecha) {
            DateTime d;
            if (!DateTime.TryParse(fecha, out d))
            {
                return false;
            }

            String[] fs = fecha.Split('/');

            if (fs.Length != 3) {
                return false;
            }

            if (fs[0].Length != 2)
            {
                return false;
            }


            if (fs[1].Length != 2)
            {
                return false;
            }
            if (fs[2].Length != 4)
            {
                return false;
            }

            return true;
           
        }

        /// <summary>
        /// A null result is invalid, and EstadoOperacion must equal OFIC exactly, case included.
        /// </summary>
        public static Resultado validarConsultaResultado(ConsultaAviso consultaAviso) {
            if (consultaAviso == null)
            {
                return new Resultado(false, "ERROR", "Resultado inválido.");
            }
            else
            {
                if (consultaAviso.EstadoOperacion != "OFIC")
                {
                    return new Resultado(false, "ERROR", "9134 - Estado Declaracion Invalido o Falta Ratificar la Autoria");
                }
                else
                {
                    return new Resultado(true, "OK", "OK");
                }
            }

            
        }

        /// <summary>
        /// Only null counts as missing here, so an empty aduana passes; despacho must also satisfy
        /// validarDespacho.
        /// </summary>
        public static Resultado validarConsultaDatos(String despacho, String aduana) {
            if (despacho == null) {
                return new Resultado(false,"ERROR","Despacho requerido");
            }
            if (aduana == null)
            {
                return new Resultado(false, "ERROR", "Aduana requerido");
            }
            if (!validarDespacho(despacho))
            {
                return new Resultado(false, "ERROR", "Número de Despacho inválido.");

            }
            return new Resultado(true, "OK", "OK");
        }

        /// <summary>
        /// busqueda itself must not be null. Checks run in the order Aduana, Disponibilidad,
        /// CuitDespa, CuitImpoExpo, FechaDesde, FechaHasta, and each date is checked on its own
        /// with no comparison between the two.
        /// </summary>
        public static Resultado validarBusquedaGarantia(BusquedaGarantias busqueda)
        {

            if (busqueda.Aduana == null)
            {
                return new Resultado(false, "ERROR", "Aduana - Debe ingresar un valor.");
            }

            if (busqueda.Disponibilidad == null)
            {
                return new Resultado(false, "ERROR", "Disponibilidad - Debe ingresar el Valor 'N' o 'S'.");
            }
            else {
                // Only uppercase S or N is accepted; a lowercase s or an empty string fails.
                if (busqueda.Disponibilidad != "S" && busqueda.Disponibilidad !="N")
                {
                    return new Resultado(false, "ERROR", "Disponibilidad - Debe ingresar el Valor 'N' o 'S'.");
                }
            }
            if (busqueda.CuitDespa == null)
            {
                return new Resultado(false, "ERROR", "Cuit Despachante - Debe ingresar un valor.");
            }
            else
            {
                if (!validarCuit(busqueda.CuitDespa))
                {
                    return new Resultado(false, "ERROR", "Cuit Despachante inválido.");
                }
            }

            if (busqueda.CuitImpoExpo == null)
            {
                return new Resultado(false, "ERROR", "Cuit Impor/Expo - Debe ingresar un valor.");
            }
            else
            {
                if (!validarCuit(busqueda.CuitImpoExpo))
                {
                    return new Resultado(false, "ERROR", "Cuit Impo/Expo inválido.");
                }
            }

            if (!validarFormatoFecha(busqueda.FechaDesde)) {
                return new Resultado(false, "ERROR", "Fecha Desde, el formato correcto es: 'dd/mm/aaaa'.");
            }


            if (!validarFormatoFecha(busqueda.FechaHasta))
            {
                return new Resultado(false, "ERROR", "Fecha Hasta, el formato correcto es: 'dd/mm/aaaa'.");
            }

            return new Resultado(true, "OK", "OK");
        }

        /// <summary>
        /// aviso itself must not be null. Required fields are checked first for null and then for
        /// length: Calle up to 40, Localidad 30, NroPuerta 5 and Telefono 30. Observacion may be
        /// null but not longer than 250, and HoraAviso must pass validarFormatoHora. Empty strings
        /// pass both checks, so a Calle of 41 characters fails while an empty Calle does not.
        /// </summary>
        public static Resultado validarAvisoDatos(AvisoDatos aviso) {

            if (aviso.CuitDespachante == null)
            {
                return new Resultado(false, "ERROR", "Cuit Despachante - Debe ingresar un valor.");
            }
            else {
                if (!validarCuit(aviso.CuitDespachante))
                {
                    return new Resultado(false, "ERROR", "Cuit Despachante inválido.");
                }
            }
            if (aviso.Despacho == null) {
                return new Resultado(false, "ERROR", "Despacho - Debe ingresar un valor.");
            }else {
                if (!validarDespacho(aviso.Despacho)) {
                   return  new Resultado(false, "ERROR", "Despacho - 402 - Letra clave incorrecta.");
                }
            }

            if (aviso.Calle == null) {
                return new Resultado(false, "ERROR", "Calle - Debe ingresar un valor.");
            }
            if (aviso.Calle.Length>40) {
                return new Resultado(false, "ERROR", "El tamaño maximo para el campo Calle es 40 caracteres.");
            }

            if (aviso.Localidad == null)
            {
                return new Resultado(false, "ERROR", "Localidad - Debe ingresar un valor.");
            }
            if (aviso.Localidad.Length > 30)
            {
                return new Resultado(false, "ERROR", "El tamaño maximo para el campo Localidad es 30 caracteres.");
            }

            if (aviso.NroPuerta == null)
            {
                return new Resultado(false, "ERROR", "Nro. Puerta - Debe ingresar un valor.");
            }
            if (aviso.NroPuerta.Length > 5)
            {
                return new Resultado(false, "ERROR", "El tamaño maximo para el campo Nro. Puerta es 5 caracteres.");
            }

            if (aviso.Telefono == null)
            {
                return new Resultado(false, "ERROR", "Telefono - Debe ingresar un valor.");
            }
            if (aviso.Telefono.Length > 30)
            {
                return new Resultado(false, "ERROR", "El tamaño maximo para el campo Telefono es 30 caracteres.");
            }

            if (aviso.Observacion != null && aviso.Observacion.Length > 250)
            {
                return new Resultado(false, "ERROR", "El tamaño maximo para el campo Observacion es 250 caracteres.");
            }

            if (aviso.HoraAviso == null) {
                return new Resultado(false, "ERROR", "Hora Aviso - Debe ingresar un valor.");
            }else {
                if (!validarFormatoHora(aviso.HoraAviso))
                {
                    return new Resultado(false, "ERROR", "8018 - Codigo de Hora inválido");
                }
            }
            return new Resultado(true, "OK", "OK");
        }
    }
}
