/*
 * Checks the ConsultaConstacia routes over HTTP. The Dummy route is called without a token, while
 * the other routes go through a logged-in Api. The svmc test seeds receipt rows for a CUIT
 * straight into the database through the BaseDatos003 helper. It then reads them back through the
 * API with a verifier code derived from that CUIT, and deletes the rows before and after. The
 * padron test sends known CUITs and compares the "label: value" strings that come back in each
 * field.
 */
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using Db = Privenex.Tests.Part003.BaseDatos003;

namespace Privenex.Tests.Part004
{
    public class ConsultaConstanciaTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test logs in again
        /// through this field.
        /// </summary>
        readonly Api api = new Api();

        [Fact]
        public void Dummy_DevuelveUnaCaratulaDeMuestra()
        {
            // Sent with no Authorization header, yet expected to answer 200.
            var c = Api.Post("api/ConsultaConstacia/Dummy", null, null);
            Assert.Equal(HttpStatusCode.OK, c.StatusCode);
            Assert.Contains("\"Despacho\":\"22777SIMI001202N\"", Registro004.Texto(c));
        }

        [Fact]
        public void Svmc_DevuelveLosComprobantesDelCuit_ConElCodigoVerificador()
        {
            const string cuit = "20301112220";
            // The verifier code is the lowercase hex SHA-256 of the CUIT's UTF-8 text: 32 bytes,
            // each written as two hex digits, giving 64 characters.
            string codigo = string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(cuit)).Select(b => b.ToString("x2")));
            // Clears rows left by an earlier failed run so they cannot add to the expected list.
            Db.Escalar("DELETE FROM AfipScrap_Comprobantes WHERE CuitConsulta = @p0", cuit);
            try
            {
                // Inserts two receipts, numbered 101 and 102, with ImporteOp 1000 + n, that is
                // 1101 and 1102.
                foreach (int n in new[] { 101, 102 })
                    Db.Insertar("AfipScrap_Comprobantes", new { CuitConsulta = cuit, Fecha = "05/02/2024", Tipo = 11, PuntoVenta = 3, NumeroDesde = n, NumeroHasta = n, CodigoAutorizacion = "7406" + n, DenominacionReceptor = "IMPORTADORA DEL SUR SA", Moneda = "$", ImporteOp = 1000m + n });
                var l = api.PostOk("api/ConsultaConstacia/svmc", new { CuitConsulta = cuit, CodigoVerificador = codigo });
                // Formatting with "0.00" and the invariant culture turns 1101 into "1101.00" on
                // any machine. The array also fixes the answer order: 101, then 102.
                Assert.Equal(new[] { "101|1101.00", "102|1102.00" }, l.Select(x => x["NumeroDesde"] + "|" + ((decimal)x["ImporteOp"]).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).ToArray());
                // Drops the first hex digit and appends "0". The code keeps its 64-character
                // length but no longer matches, so the call must answer 400 with a JSON string
                // body.
                var r = api.Post("api/ConsultaConstacia/svmc", new { CuitConsulta = cuit, CodigoVerificador = codigo.Substring(1) + "0" });
                Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
                Assert.Equal("\"CodigoVerificador No Valido\"", Registro004.Texto(r));
            }
            finally { Db.Escalar("DELETE FROM AfipScrap_Comprobantes WHERE CuitConsulta = @p0", cuit); }
        }

        [Fact]
        public void DatosDelPadron_PorPersona()
        {
            // Each field comes back as "label: value" text, and ImpuestoMONOTRIBUTO is null for
            // this person.
            var d = api.PostOk("api/ConsultaConstacia/getDatos", new { idPersona = "20123456786" });
            Assert.Equal(new[] { "apellido: GOMEZ", "direccion: AV CORRIENTES 1234", "idImpuesto: 30", null }, new[] { (string)d["Apellido"], (string)d["Direccion"], (string)d["ImpuestoIVA"], (string)d["ImpuestoMONOTRIBUTO"] });
            // getDatosADV for a second CUIT, where ImpuestoMONOTRIBUTO is filled and ImpuestoIVA
            // is null, the reverse of the case above.
            var a = api.PostOk("api/ConsultaConstacia/getDatosADV", new { idPersona = "20301112220" });
            Assert.Equal(new[] { "apellido: PAZ", "localidad: MENDOZA", "idImpuesto: 20", null }, new[] { (string)a["Apellido"], (string)a["Localidad"], (string)a["ImpuestoMONOTRIBUTO"], (string)a["ImpuestoIVA"] });
            // A CUIT starting with 30 is expected to come back with RazonSocial filled.
            Assert.Equal("razonSocial: DESPACHOS DEL SUR SRL", (string)api.PostOk("api/ConsultaConstacia/getDatos", new { idPersona = "30712345671" })["RazonSocial"]);
            // A three-character id is expected to give 500, not 400.
            Assert.Equal(HttpStatusCode.InternalServerError, api.Post("api/ConsultaConstacia/getDatos", new { idPersona = "123" }).StatusCode);
        }
    }
}
