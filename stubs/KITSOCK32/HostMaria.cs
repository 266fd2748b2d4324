// Stand-in for the MARIA customs host (ceres/triton/vesta/capaci) that the KitSock component talks to, which can't be had here.
// Each service answers from the records below, found by the request's fields, in the line/field layout that
// Privenex.MyMaria.KitSock.KitMaria reads: line 0 "OK" and the data lines, or "ERR" and a message. sd_avc records the notice.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace KITSOCK32
{
    internal static class HostMaria
    {
        static readonly object bloqueo = new object();
        static int ultimoAvc = 1;

        // despacho, aduana, cuit despachante, cuit impo/expo, nombre impo/expo, estado, canal, tipo operacion, fecha oficializacion,
        // deposito, descripcion deposito, codigo, total a pagar, total a garantizar, fecha AVC, identificador AVC
        static readonly List<string[]> Ddt = Filas(
            "22777SIMI001202N|777|20000000001|20123456786|IMPORTADORA DEL SUR SA|OFIC|V|IMPO|15/03/2022|1234|DEPOSITO FISCAL UNO|1|1500.00|0.00|16/03/2022 10:30|22777AVC000001",
            "22777EC01000123R|777|20000000001|27111111117|EXPORTADORA NORTE SRL|OFIC|N|EXPO|15/03/2022|1234|DEPOSITO FISCAL UNO|1|320.50|0.00||",
            "22001IC04000045K|001|20333333334|20123456786|IMPORTADORA DEL SUR SA|CANC|R|IMPO|02/05/2022|5678|TERMINAL 4|2|0.00|0.00||");

        // despacho, item, subitem + la linea de sd_canc
        static readonly List<string[]> Cancelaciones = Filas(
            "22777SIMI001202N|1|0|22777SIMI001202N|OFIC|IT|15/09/2022|8471.30.12.000R|100|N|40|0|20123456786|15/03/2022",
            "22777SIMI001202N|2|1|22777SIMI001202N|OFIC|IT|15/09/2022|8473.30.99.000K|50|S|50|20|20123456786|15/03/2022");

        // aduana, tipo, cuit importador, cuit despachante + anio, tipo, medio, nro deposito, importe, fecha acreditacion, saldo
        static readonly List<string[]> Subcuentas = Filas(
            "777|SIM|20123456786|20000000001|{a-2}|SIM|VEP|0000123456|250000.00|{d-2}|120000.00",
            "777|SIM|20123456786|20000000001|{a-5}|SIM|TRF|0000123457|80000.00|{d-5}|0.00",
            "777|SIM|20123456786|20000000001|{a-40}|SIM|VEP|0000120001|10000.00|{d-40}|10000.00");

        // aduana, cuit impo/expo, cuit despachante + la linea de sd_consgar (campo 7 fecha de creacion, 12 total disponible)
        static readonly List<string[]> Garantias = Filas(
            "777|20123456786|20000000001|22777GARA000010X|PERM|SC|IMPO|30500000009|POL-55821|100000.00|10/01/2022|VIGE|N||40000.00|60000.00|IMPORTADORA DEL SUR SA|DOL|10/01/2022|ASEGURADORA CAUCION SA",
            "777|20123456786|20000000001|22777GARA000011Y|ESPE|SC|TEMP|30500000009|POL-56002|20000.00|20/02/2022|AFEC|N||20000.00|0.00|IMPORTADORA DEL SUR SA|DOL|21/02/2022|ASEGURADORA CAUCION SA",
            "777|27111111117|20000000001|22777GARA000012Z|PERM|EF|EXPO|0|DEP-1180|5000.00|01/03/2022|VIGE|N||0.00|5000.00|EXPORTADORA NORTE SRL|PES|01/03/2022|");

        // puerto + documento de transporte, aduana + la linea de sd_mani (13 deposito, 14 cierre ingreso deposito, 17 estado)
        static readonly List<string[]> Manifiestos = Filas(
            "ARBUEMSCU1234567|001|22001MANI000321A|SIN MARCA|30712345671|MSC ARIANE|10/03/2022|8|PA|CONT||N||||5678|S|N||PRES|AGENCIA MARITIMA SUR SA|0",
            "ARBUEMSCU1234567|001|22001MANI000322B|S/M|30712345671|MSC ARIANE|10/03/2022|8|PA|CAJA||S||||1234|N|S||PRES|AGENCIA MARITIMA SUR SA|0");

        // manifiesto, puerto + documento de transporte, aduana + la linea de sd_lineas
        static readonly List<string[]> Bultos = Filas(
            "22001MANI000321A|ARBUEMSCU1234567|001|CONT|2|2|18500.50|KGM|MSCU7654321|2|CONT||0",
            "22001MANI000322B|ARBUEMSCU1234567|001|CAJA|40|15|620.00|KGM|1-40|15|CAJA||-1");

        static readonly Dictionary<string, string[]> Tablas = new Dictionary<string, string[]>
        {
            { "POR", new[] { "ARBUE@BUENOS AIRES@AR@S@19900101@99991231", "IDJKT@JAKARTA@ID@S@19900101@99991231", "BRSSZ@SANTOS@BR@S@19900101@99991231" } },
            { "CIE", new[] { "EZE@MINISTRO PISTARINI", "AEP@AEROPARQUE JORGE NEWBERY", "FRA@FRANKFURT" } },
            { "MAG", new[] { "001@5678@TERM@TERMINAL 4@N@S@20000101@99991231@N", "777@1234@DF@DEPOSITO FISCAL UNO@N@S@20000101@99991231@N" } },
        };

        internal static List<string[]> Atender(string host, string servicio, string[] p)
        {
            if (string.IsNullOrEmpty(host)) return Err("Host no definido");
            lock (bloqueo)
            {
                switch (servicio)
                {
                    case "sd_conexion": return Conexion(p);
                    case "sd_acar": return Acar(p);
                    case "sd_nrec": return Nrec(p);
                    case "sd_consddt": return Consddt(p);
                    // A notice is registered only where the kit holds a MARIA session (sd_conexion, behind the Privenex licence,
                    // which this stand-in refuses); the school host capaci (aduana 777) needs none.
                    case "sd_avc": return host == "capaci" ? Avc(p) : Err("Sin sesion MARIA en " + host + ": ingrese con sd_conexion");
                    case "sd_canc": return Ok(Cancelaciones.Where(c => c[0] == C(p, 0) && c[1] == C(p, 1) && c[2] == C(p, 2)).Select(c => c.Skip(3).ToArray()), "Item/subitem sin saldo para cancelar");
                    case "sd_ccm": return Ccm(p);
                    case "sd_consgar": return Consgar(p);
                    case "sd_mani": return Ok(Manifiestos.Where(m => m[0] == C(p, 0) && m[1] == C(p, 4)).Select(m => m.Skip(2).ToArray()));
                    case "sd_lineas":
                        var doc = C(p, 1).Length > 23 ? C(p, 1).Substring(0, 23).Trim() : C(p, 1).Trim();
                        return Ok(Bultos.Where(b => b[0] == C(p, 0) && b[1] == doc && b[2] == C(p, 4)).Select(b => b.Skip(3).ToArray()));
                    case "sg_tele2":
                        string[] tabla;
                        return Tablas.TryGetValue(C(p, 0), out tabla) ? Ok(tabla.Select(f => new[] { f })) : Err("Tabla inexistente: " + C(p, 0));
                    default: return Err("Servicio inexistente: " + servicio);
                }
            }
        }

        // La sesion MARIA pide el token de licencia Privenex (campo 4), que solo da el servidor de licencias: no hay ninguno valido.
        static List<string[]> Conexion(string[] p)
        {
            var motivo = !C(p, 0).StartsWith("LDAP") ? "Credenciales de kit invalidas" : "Token de licencia Privenex no valido para la aduana " + C(p, 3);
            return new List<string[]> { new[] { "OK" }, new[] { "ERR", "", "", motivo } };
        }

        static List<string[]> Acar(string[] p)
        {
            var d = Ddt.FirstOrDefault(x => x[0] == C(p, 0) && x[1] == C(p, 1));
            if (d == null) return Err("Destinacion inexistente: " + C(p, 0));
            return new List<string[]> { new[] { "OK" }, new[] { d[0], d[1] }, new[] { d[3], d[8], d[4], d[5], d[9], d[10], d[11], d[6] } };
        }

        static List<string[]> Nrec(string[] p)
        {
            if (C(p, 0) != "DDT") return Err("Registro no disponible: " + C(p, 0));
            var d = Ddt.FirstOrDefault(x => x[0] == C(p, 1));
            if (d == null) return Err("Destinacion inexistente: " + C(p, 1));
            var c = Enumerable.Repeat("", 70).ToArray();
            c[0] = d[0]; c[12] = d[1]; c[17] = d[2]; c[21] = d[5]; c[23] = d[6]; c[35] = d[3]; c[36] = d[7]; c[69] = d[8];
            return new List<string[]> { new[] { "OK" }, new[] { "DDT", d[0] }, c };
        }

        static List<string[]> Consddt(string[] p)
        {
            DateTime desde, hasta;
            if (!Fecha(C(p, 0), out desde) || !Fecha(C(p, 1), out hasta)) return Err("Fecha invalida, formato dd/mm/aaaa");
            return Ok(Ddt.Where(d => d[1] == C(p, 4) && d[2] == C(p, 3) && (C(p, 2) == "" || d[3] == C(p, 2)) && EnRango(d[8], desde, hasta))
                .Select(d => new[] { d[0], d[8], d[4], d[5], d[6], d[12], d[13], d[14], d[15] }));
        }

        static List<string[]> Avc(string[] p)
        {
            if (p.Length < 13) return Err("Faltan campos del aviso de carga");
            var d = Ddt.FirstOrDefault(x => x[0] == p[1] && x[1] == p[0] && x[3] == p[2] && x[2] == p[3]);
            if (d == null) return new List<string[]> { new[] { "OK", "NODDT" } };
            DateTime aviso;
            if (!DateTime.TryParseExact(p[5] + " " + p[6], "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out aviso) || aviso <= DateTime.Now)
                return new List<string[]> { new[] { "OK", "MALFECHA" } };
            d[14] = p[5] + " " + p[6];
            d[15] = aviso.ToString("yy") + d[1] + "AVC" + (++ultimoAvc).ToString("D6");
            return new List<string[]> { new[] { "OK", "OK" }, new[] { d[15] } };
        }

        static List<string[]> Ccm(string[] p)
        {
            DateTime desde, hasta;
            if (!Fecha(C(p, 4), out desde) || !Fecha(C(p, 5), out hasta)) return Err("Fecha invalida, formato dd/mm/aaaa");
            return Ok(Subcuentas.Where(s => s[0] == C(p, 0) && (C(p, 1) == "" || s[1] == C(p, 1)) && s[2] == C(p, 2) && s[3] == C(p, 3)
                    && EnRango(s[9], desde, hasta) && (C(p, 6) != "S" || Importe(s[10]) > 0))
                .Select(s => s.Skip(4).ToArray()));
        }

        static List<string[]> Consgar(string[] p)
        {
            DateTime desde, hasta;
            if (!Fecha(C(p, 0), out desde) || !Fecha(C(p, 1), out hasta)) return Err("Fecha invalida, formato dd/mm/aaaa");
            return Ok(Garantias.Where(g => g[0] == C(p, 5) && g[1] == C(p, 2) && g[2] == C(p, 3) && EnRango(g[10], desde, hasta)
                    && (C(p, 4) != "S" || Importe(g[15]) > 0))
                .Select(g => g.Skip(3).ToArray()));
        }

        static List<string[]> Ok(IEnumerable<string[]> filas, string siNinguna = null)
        {
            var r = new List<string[]> { new[] { "OK" } };
            r.AddRange(filas);
            return r.Count == 1 && siNinguna != null ? Err(siNinguna) : r;
        }

        static List<string[]> Err(string mensaje)
        {
            return new List<string[]> { new[] { "ERR", mensaje } };
        }

        static string C(string[] p, int i)
        {
            return i < p.Length ? p[i] : "";
        }

        static bool Fecha(string s, out DateTime d)
        {
            return DateTime.TryParseExact(s, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        static bool EnRango(string fecha, DateTime desde, DateTime hasta)
        {
            DateTime d;
            return Fecha(fecha, out d) && d >= desde && d <= hasta;
        }

        static decimal Importe(string s)
        {
            return decimal.Parse(s, CultureInfo.InvariantCulture);
        }

        // {d-N}: la fecha de hace N dias, {a-N}: su anio; asi los depositos recientes siguen siendolo.
        static List<string[]> Filas(params string[] filas)
        {
            return filas.Select(f => Regex.Replace(f, @"\{([da])-(\d+)\}", m =>
            {
                var d = DateTime.Today.AddDays(-int.Parse(m.Groups[2].Value));
                return m.Groups[1].Value == "d" ? d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : d.Year.ToString();
            }).Split('|')).ToList();
        }
    }
}
