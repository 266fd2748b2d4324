/*
 * Checks KitUtil's validators and the MySrvBuf reader with table-driven cases. Each validator case
 * starts from a record whose fields all pass and overwrites one field by reflection. The returned
 * message is then compared, so a row passes only when that one changed field produces the expected
 * text. The last test writes a tab-separated temporary file, reads it into a buffer and deletes
 * it, so a second read of the same path reaches the missing-file error.
 */
using System.IO;
using Privenex.MyMaria.KitSock;
using Xunit;

namespace Privenex.Tests.Part005
{
    public class KitUtilTests
    {
        [Theory]
        [InlineData("00:00", true)]
        [InlineData("24:00", false)]
        [InlineData("12:60", false)]
        [InlineData("9:30", false)]
        [InlineData("12-30", false)]
        [InlineData("1a:30", false)]
        public void ValidarFormatoHora_HHmmDentroDelDia(string hora, bool valida)
        {
            // The rows expect exactly two digits, a colon and two digits, with the hour below 24
            // and the minutes below 60; single-digit hours, other separators and letters all fail.
            Assert.Equal(valida, KitUtil.validarFormatoHora(hora));
        }

        /// <summary>
        /// Rows cover a day without its leading zero, an impossible calendar date (31 February), a
        /// flag outside N/S, a CUIT that differs from the valid baseline only in its last digit,
        /// and a missing required field.
        /// </summary>
        [Theory]
        [InlineData("FechaDesde", "01/03/2022", "OK")]
        [InlineData("FechaDesde", "1/03/2022", "Fecha Desde, el formato correcto es: 'dd/mm/aaaa'.")]
        [InlineData("FechaHasta", "31/02/2022", "Fecha Hasta, el formato correcto es: 'dd/mm/aaaa'.")]
        [InlineData("Disponibilidad", "X", "Disponibilidad - Debe ingresar el Valor 'N' o 'S'.")]
        [InlineData("CuitDespa", "20000000002", "Cuit Despachante inválido.")]
        [InlineData("Aduana", null, "Aduana - Debe ingresar un valor.")]
        public void ValidarBusquedaGarantia_FechasCuitsYDisponibilidad(string campo, string valor, string mensaje)
        {
            // Every baseline value is acceptable, so the single overwrite below is the only cause
            // of the expected message; that is why the FechaDesde row with a well-formed date
            // yields OK.
            var b = new BusquedaGarantias { FechaDesde = "01/01/2022", FechaHasta = "31/12/2022", CuitImpoExpo = "27111111117", CuitDespa = "20000000001", Aduana = "777", Disponibilidad = "S" };
            // GetField finds only public fields; if these members were properties it would return
            // null and SetValue would throw a NullReferenceException here.
            typeof(BusquedaGarantias).GetField(campo).SetValue(b, valor);
            Assert.Equal(mensaje, KitMariaTests.EnArgentina(() => KitUtil.validarBusquedaGarantia(b)).Msg);
        }

        [Theory]
        [InlineData("CuitDespachante", "20123456787", "Cuit Despachante inválido.")]
        [InlineData("Despacho", "22777EC01000123", "Despacho - 402 - Letra clave incorrecta.")]
        [InlineData("Calle", null, "Calle - Debe ingresar un valor.")]
        [InlineData("Calle", "1234567890123456789012345678901234567890X", "El tamaño maximo para el campo Calle es 40 caracteres.")]
        [InlineData("Localidad", "1234567890123456789012345678901", "El tamaño maximo para el campo Localidad es 30 caracteres.")]
        [InlineData("NroPuerta", "123456", "El tamaño maximo para el campo Nro. Puerta es 5 caracteres.")]
        [InlineData("Telefono", "1234567890123456789012345678901", "El tamaño maximo para el campo Telefono es 30 caracteres.")]
        [InlineData("HoraAviso", "7:15", "8018 - Codigo de Hora inválido")]
        [InlineData("Observacion", null, "OK")]
        public void ValidarAvisoDatos_CuitDespachoYLongitudes(string campo, string valor, string mensaje)
        {
            // Each limited field starts exactly at its maximum (40, 30, 5 and 30 characters), so
            // rows that add one character test the boundary, e.g. Calle going from 40 to 41. The
            // Despacho row drops the final letter of the 16-character baseline. Observacion starts
            // at 250 characters, and null still gives OK.
            var a = new AvisoDatos { CuitDespachante = "20333333334", Despacho = "22777EC01000123R", Calle = "1234567890123456789012345678901234567890",
                Localidad = "123456789012345678901234567890", NroPuerta = "12345", Telefono = "123456789012345678901234567890", HoraAviso = "07:15", Observacion = new string('x', 250) };
            typeof(AvisoDatos).GetField(campo).SetValue(a, valor);
            Assert.Equal(mensaje, KitUtil.validarAvisoDatos(a).Msg);
        }

        [Fact]
        public void MySrvBuf_LeeLineasYCamposDelArchivo_YFallaSiNoExiste()
        {
            // GetTempFileName creates an empty file; it is overwritten with two lines, the first
            // with two tab-separated fields and the second with three.
            var archivo = Path.GetTempFileName();
            File.WriteAllText(archivo, "OK\t1\nA\tB\tC");
            var buf = new MySrvBuf();
            buf.ReadSrvBuf(archivo);
            // Deleting right after the read shows the buffer keeps the content in memory, and it
            // frees the path for the missing-file check below.
            File.Delete(archivo);
            Assert.Equal(2, buf.MaxLine());
            Assert.Equal(3, buf.MaxField(1));
            Assert.Equal("C", buf.GetField(1, 2));

            Assert.Equal("Archivo no encontrado", Assert.Throws<StrBufException>(() => new MySrvBuf().ReadSrvBuf(archivo)).Message);
        }
    }
}
