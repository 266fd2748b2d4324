#!/usr/bin/env python3
"""Stand-in for the outside servers the Privenex code calls (Python 3 standard library only):
config service, AFIP session manager and AutoLoginV2 API on http://127.0.0.1:5080 and :5000; https (443) api.sessionhub.example
(session manager) and serviciosadu.afip.gob.ar (AFIP customs portal, ratification); kit login http://kit-login.example:4000;
padron http://padron-interno.example:30080; licence server licencias.example:9275 (always refuses).
Each answer is worked out from the request and the data below (users, people, declarations, open sessions)."""
import base64, hashlib, hmac, json, os, re, secrets, socketserver, ssl, threading, time, uuid, zlib
import xml.etree.ElementTree as ET
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qsl, quote

STATE = os.environ.get("PRIVENEX_STANDIN_DIR", "/var/lib/privenex-standin")
SECRET = secrets.token_bytes(32)  # signs the tokens this program issues; the portal accepts only those
LOCK = threading.RLock()

# Clave fiscal users: CUIT -> password, the companies (CUIT -> agent types) they act for, kit card type
USERS = {
    "20123456786": {"clave": "Raul2024", "tarjeta": "CF3", "empresas": {"20123456786": ["DESP"], "30712345671": ["DESP", "ATA"]}},
    "27234567891": {"clave": "Maria2024", "tarjeta": "CF3", "empresas": {"27234567891": ["DESP"]}},
}
AGENTES = {"DESP": "Despachante de Aduana", "ATA": "Agente de Transporte Aduanero"}
SERVICIOS = {"gestion_raf": "Ratificación de Declaraciones (MALVINA)", "kit_maria": "Kit MARIA"}
# Padron: people by idPersona
PEOPLE = {
    "20123456786": dict(tipoPersona="FISICA", apellido="GOMEZ", nombre="RAUL ALBERTO", direccion="AV CORRIENTES 1234", localidad="CAPITAL FEDERAL",
                        codPostal="1043", idProvincia="0", descripcionProvincia="CIUDAD AUTONOMA BUENOS AIRES", datoAdicional="PISO 3 OF B",
                        impuestos=[(30, "IVA"), (11, "GANANCIAS PERSONAS FISICAS")]),
    "27234567891": dict(tipoPersona="FISICA", apellido="LOPEZ", nombre="MARIA INES", direccion="SAN MARTIN 455", localidad="ROSARIO",
                        codPostal="2000", idProvincia="12", descripcionProvincia="SANTA FE", impuestos=[(32, "IVA EXENTO")]),
    "30712345671": dict(tipoPersona="JURIDICA", razonSocial="DESPACHOS DEL SUR SRL", direccion="ALEM 820", localidad="BAHIA BLANCA",
                        codPostal="8000", idProvincia="1", descripcionProvincia="BUENOS AIRES", impuestos=[(30, "IVA"), (10, "GANANCIAS SOCIEDADES")]),
    "20301112220": dict(tipoPersona="FISICA", apellido="PAZ", nombre="JORGE", direccion="BELGRANO 77", localidad="MENDOZA",
                        codPostal="5500", idProvincia="7", descripcionProvincia="MENDOZA", impuestos=[(20, "MONOTRIBUTO")]),
}
# Portal declarations: Anio+Aduana+Tipo+Secuencia+DV -> broker (despachante) CUIT, ratified or not, channel
DECLS = {
    "24001IC04000101A": {"despa": "20123456786", "ratificada": False, "canal": "VERDE"},
    "24001IC04000102B": {"despa": "20123456786", "ratificada": True, "canal": "NARANJA"},
    "24073EC01000201C": {"despa": "30712345671", "ratificada": False, "canal": "ROJO"},
    "24001IC04000301D": {"despa": "27234567891", "ratificada": False, "canal": "VERDE"},
}
CONFIG = {"privenex.jaldemex": ["sessionmanagerurl", "autologinv2url"]}  # solution -> names whose value is this server's base URL
SESSIONS = {}  # CUIT -> open AFIP session
ISSUED = {}  # token -> CUIT, for every token this program gave out
PORTAL = {}  # portal session id (cookie) -> state


def now(): return datetime.now().isoformat(timespec="seconds")
def nombre(c): p = PEOPLE.get(c, {}); return p.get("razonSocial") or (p.get("apellido", "") + " " + p.get("nombre", "")).strip() or c
def firma(t): return base64.b64encode(hmac.new(SECRET, t.encode(), hashlib.sha256).digest()).decode()
def resp(ok, code, msg, exc=None): return {"success": ok, "code": code, "message": msg, "messageException": exc, "date": now()}
def token_ok(tok, cuit): return bool(tok) and ISSUED.get(tok) == cuit


def emitir(cuit, service):
    t = int(time.time())
    rel = "".join(f'<relation key="{c}" reltype="4"/>' for c in USERS[cuit]["empresas"])
    xml = (f'<?xml version="1.0" encoding="UTF-8" standalone="yes"?><sso version="2.0"><id src="CN=standin" dst="{service}" '
           f'unique_id="{secrets.randbits(31)}" gen_time="{t}" exp_time="{t + 43200}"/><operation type="login" value="granted">'
           f'<login entity="33693450239" service="{service}" uid="{cuit}" authmethod="cms"><relations>{rel}</relations></login></operation></sso>')
    tok = base64.b64encode(xml.encode()).decode()
    ISSUED[tok] = cuit
    return tok, firma(tok)


def leer_token(tok, sign, service):
    try:
        if not hmac.compare_digest(firma(tok), sign or ""): return None
        x = ET.fromstring(base64.b64decode(tok))
        lg = x.find("operation/login")
        return lg if lg.get("service") == service and int(x.find("id").get("exp_time")) > time.time() else None
    except Exception:
        return None


def registro_kit(login, despa):
    """Location with the kit token (base64 XML that LoginMariaAfip.getTokenKit reads) and its sign."""
    xml = (f'<?xml version="1.0" encoding="UTF-8"?><kitRegistro><cuil>{login}</cuil><cuit>{despa}</cuit><tage>{USERS[login]["empresas"][despa][0]}</tage>'
           f'<timestamp>{datetime.now().strftime("%Y%m%d%H%M%S")}</timestamp><tipoTarjeta>{USERS[login]["tarjeta"]}</tipoTarjeta></kitRegistro>')
    tok = base64.b64encode(xml.encode()).decode()
    ISSUED[tok] = login
    return f"/Login/KitMariaToken?token={quote(tok, safe='')}&sign={quote(firma(tok), safe='')}"


def abrir_sesion(cuit, cid):
    with LOCK:
        s = SESSIONS.get(cuit)
        if s:
            s["lastRefresh"], s["refreshCount"] = now(), s["refreshCount"] + 1
            s["id"] = cid or s["id"]
            r = resp(True, 0, f"Sesión renovada para el CUIT {cuit}")
        else:
            s = SESSIONS[cuit] = {"id": cid or str(uuid.uuid4()), "cuit": cuit, "afip": {"cuit": cuit, "logueado": True, "servicios": []},
                                  "creationDate": now(), "lastRefresh": now(), "refreshCount": 0, "requestResults": []}
            r = resp(True, 0, f"Sesión iniciada para el CUIT {cuit}")
        s["requestResults"].append(r)
        return r


class H(BaseHTTPRequestHandler):
    server_version = "StandIn/1.0"

    def log_message(self, f, *a):
        print(f"{datetime.now():%H:%M:%S} [{self.server.kind}:{self.server.server_port}] {f % a}")

    def do_GET(self): self.route({})

    def do_POST(self):
        n = int(self.headers.get("Content-Length") or 0)
        self.body = self.rfile.read(n).decode("utf-8", "replace") if n else ""
        self.route(dict(parse_qsl(self.body, keep_blank_values=True)))

    def send(self, code, body, ctype="application/json; charset=utf-8", headers=()):
        b = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(b)))
        for k, v in headers: self.send_header(k, v)
        self.end_headers()
        self.wfile.write(b)

    def wrap(self, code, msg, obj=None, http=None):
        self.send(http or code, json.dumps({"statusCode": code, "apiMessage": msg, "responseObject": obj}, ensure_ascii=False))

    def route(self, form):
        u = urlsplit(self.path)
        path, self.q = u.path.lower().rstrip("/"), {k.lower(): v for k, v in parse_qsl(u.query, keep_blank_values=True)}
        kind = self.server.kind
        if kind == "tls":
            host = (self.headers.get("Host") or "").split(":")[0].lower()
            if host == "serviciosadu.afip.gob.ar": return self.portal(path, form)
            if host == "api.sessionhub.example" and path.startswith("/afipsessionmanager/"): return self.api(path[19:])
        elif kind == "api": return self.api(path)
        elif kind == "kit" and path == "/login/kitmariaregistro": return self.kit_login()
        elif kind == "padron" and path == "/api/values": return self.padron()
        self.wrap(404, f"Ruta inexistente: {u.path}")

    # ---- configuration service, AFIP session manager, AutoLoginV2 ----
    def api(self, path):
        f = {"/api/configuracion/postobtenerconfiguraciones": self.config, "/afipsession/login": self.s_login,
             "/afipsession/getapp": self.s_getapp, "/afipsession/getsessioninfo": self.s_info, "/afipsession/listsessions": self.s_list,
             "/afipsession/removesessionbycuit": lambda: self.s_rm("cuit"), "/afipsession/removesessionbyid": lambda: self.s_rm("id"),
             "/login/kitmariaregistro": self.al_registro, "/login/kitdelegado": self.al_delegado,
             "/login/getoperadorescombokit": self.al_operadores}.get(path)
        if f is None: return self.wrap(404, f"Ruta inexistente: {self.path}")
        with LOCK: f()

    def config(self):
        try:
            app = {k.lower(): v for k, v in json.loads(self.body).items()}["aplicacion"]
            sol = {k.lower(): v for k, v in app.items()}["solucion"]
        except Exception:
            return self.send(400, json.dumps("Se esperaba IdentificacionAplicacionWS con Aplicacion.Solucion"))
        base = "http://" + self.headers.get("Host", "127.0.0.1:5080")
        self.send(200, json.dumps([{"Nombre": n, "Valor": base} for n in CONFIG.get((sol or "").lower(), [])]))

    def s_login(self):
        q = self.q
        cuit, pw = q.get("cuit", ""), q.get("password", "")
        if not cuit: return self.wrap(400, "Falta el parámetro Cuit", resp(False, 1, "El CUIT es obligatorio"))
        u = USERS.get(cuit)
        if not u: return self.wrap(401, "Login fallido", resp(False, 250, f"El CUIT/CUIL {cuit} no está registrado en Clave Fiscal"))
        if pw != u["clave"] and not token_ok(q.get("token"), cuit):
            r = resp(False, 4, "Clave o usuario incorrecto")
            if cuit in SESSIONS: SESSIONS[cuit]["requestResults"].append(r)
            return self.wrap(401, "Login fallido", r)
        self.wrap(200, "OK", abrir_sesion(cuit, q.get("id")))

    def s_getapp(self):
        q = self.q
        cuit, service = q.get("cuit", ""), q.get("service", "")
        if cuit not in SESSIONS and cuit in USERS and (q.get("password") == USERS[cuit]["clave"] or token_ok(q.get("token"), cuit)):
            abrir_sesion(cuit, None)
        s = SESSIONS.get(cuit)
        if not s: return self.wrap(404, f"No existe sesión para el CUIT {cuit}", resp(False, 404, "Sesión inexistente"))
        if service not in SERVICIOS:
            msg = f"El servicio '{service}' no está habilitado para el CUIT {cuit}"
            if q.get("killonfail", "true").lower() != "false":
                del SESSIONS[cuit]
                msg += "; sesión cerrada"
            return self.wrap(404, msg, resp(False, 10, msg))
        tok, sign = emitir(cuit, service)
        r = resp(True, 0, f"Servicio {SERVICIOS[service]} obtenido")
        s["requestResults"].append(r)
        s["lastRefresh"] = now()
        if service not in s["afip"]["servicios"]: s["afip"]["servicios"].append(service)
        self.wrap(200, "OK", dict(r, service=service, serviceCredential={"token": tok, "sign": sign}))

    def s_info(self):
        s = SESSIONS.get(self.q.get("cuit", ""))
        # not found: status 404 in the body of a 200 answer (AfipSessionManager of 005 reads it without a WebException handler)
        self.wrap(200, "OK", s) if s else self.wrap(404, f"No existe sesión para el CUIT {self.q.get('cuit', '')}", http=200)

    def s_list(self):
        i = self.q.get("id")
        self.wrap(200, "OK", [s for s in SESSIONS.values() if not i or s["id"] == i])

    def s_rm(self, by):
        v = self.q.get(by, "")
        cs = [c for c, s in SESSIONS.items() if v and s[by] == v]
        for c in cs: del SESSIONS[c]
        if cs: return self.wrap(200, "OK", "Sesión cerrada: " + ", ".join(cs))
        self.wrap(404, f"No existe sesión con {by} {v}")

    def al_usuario(self, cl, abierta_basta):
        """CuitLogin's user if Pass, TokenLogin (or an open session, when allowed) authenticates it; else answers 401."""
        q, u = self.q, USERS.get(cl)
        if u and (q.get("pass") == u["clave"] or token_ok(q.get("tokenlogin"), cl)
                  or (abierta_basta and not q.get("pass") and not q.get("tokenlogin") and cl in SESSIONS)):
            return u
        self.wrap(401, f"Credenciales inválidas para el CUIT {cl}")

    def al_falta(self, *names):
        falta = [n for n in names if not self.q.get(n.lower())]
        if falta: self.wrap(400, "Faltan valores requeridos: " + ", ".join(falta))
        return bool(falta)

    def al_registro(self):
        q = self.q
        if self.al_falta("CuitLogin", "CuitDespa", "UserId"): return
        if not q.get("pass") and not q.get("tokenlogin"): return self.wrap(400, "Faltan valores requeridos: Pass o TokenLogin")
        cl, cd = q["cuitlogin"], q["cuitdespa"]
        u = self.al_usuario(cl, False)
        if not u: return
        if cd not in u["empresas"]: return self.wrap(403, f"El CUIT {cl} no actúa como {q.get('rol') or 'Representante'} de {cd}")
        abrir_sesion(cl, None)
        self.wrap(200, "OK", registro_kit(cl, cd))

    def al_delegado(self):
        q = self.q
        if self.al_falta("CuitDespa"): return
        cd, cl = q["cuitdespa"], q.get("cuitlogin")
        if cl:
            if not self.al_usuario(cl, True): return
        else:
            cl = next((c for c in SESSIONS if cd in USERS[c]["empresas"]), None)
            if not cl: return self.wrap(404, f"No hay sesión abierta de un delegado del CUIT {cd}")
        if cd not in USERS[cl]["empresas"]: return self.wrap(403, f"El CUIT {cl} no es delegado de {cd}")
        self.wrap(200, "OK", registro_kit(cl, cd))

    def al_operadores(self):
        if self.al_falta("CuitLogin"): return
        u = self.al_usuario(self.q["cuitlogin"], True)
        if u: self.wrap(200, "OK", {c: nombre(c) for c in u["empresas"]})

    # ---- kit login (port 4000) ----
    def kit_login(self):
        cl, cd = self.q.get("cuitlogin", ""), self.q.get("cuitdespa", "")
        with LOCK:
            if not cl or not cd or not self.q.get("userid"): return self.send(400, "Faltan CuitLogin, CuitDespa o UserId", "text/plain")
            if cl not in SESSIONS: return self.send(404, f"No hay sesión AFIP abierta para {cl}", "text/plain")
            if cd not in USERS[cl]["empresas"]: return self.send(403, f"{cl} no está habilitado para el despachante {cd}", "text/plain")
            loc = registro_kit(cl, cd)
        self.send(302, f'<a href="{loc}">Kit MARIA</a>', "text/html", [("Location", loc)])

    # ---- padron (port 30080) ----
    def padron(self):
        i, cert = self.q.get("idpersona", ""), self.q.get("cuitcertificado", "")
        if not re.fullmatch(r"\d{11}", i) or not re.fullmatch(r"\d{11}", cert):
            return self.send(400, json.dumps("Idpersona y CuitCertificado deben ser CUIT de 11 digitos"))
        p = PEOPLE.get(i)
        if not p: return self.send(404, json.dumps(f"No existe persona con Id {i}", ensure_ascii=False))
        L = ["personaReturn:", "  datosGenerales:"]
        L += [f"    apellido: {p['apellido']}", f"    nombre: {p['nombre']}"] if "apellido" in p else [f"    razonSocial: {p['razonSocial']}"]
        L += ["    domicilioFiscal:"] + [f"      {k}: {p.get(k, '')}" for k in ("codPostal", "datoAdicional", "descripcionProvincia", "direccion", "idProvincia", "localidad")]
        L += ["      tipoDomicilio: FISCAL", "    estadoClave: ACTIVO", f"    idPersona: {i}", "    tipoClave: CUIT", f"    tipoPersona: {p['tipoPersona']}"]
        if self.q.get("datoscompletos") == "1":
            L += ["  datosRegimenGeneral:"]
            for n, d in p["impuestos"]: L += ["    impuesto:", f"      descripcionImpuesto: {d}", f"      idImpuesto: {n}", "      periodo: 201801"]
        L += ["  metadata:", f"    fechaHora: {now()}", f"    certificado: {cert}"]
        self.send(200, json.dumps("\r\n".join(L), ensure_ascii=False))

    # ---- AFIP customs portal (serviciosadu.afip.gob.ar) ----
    def html(self, title, body, s=None, grupo=None, code=200, cookie=None):
        hidden = ""
        if grupo:
            vs = base64.b64encode(secrets.token_bytes(20) + grupo.encode()).decode()
            s["vs"][vs] = grupo
            hidden = "".join(f'<input type="hidden" name="{n}" id="{n}" value="{v}" />' for n, v in (
                ("__EVENTTARGET", ""), ("__EVENTARGUMENT", ""), ("__LASTFOCUS", ""), ("__VIEWSTATE", vs),
                ("__VIEWSTATEGENERATOR", "%08X" % zlib.crc32(grupo.encode())), ("__EVENTVALIDATION", base64.b64encode(secrets.token_bytes(16)).decode())))
        page = (f'<!DOCTYPE html><html><head><meta charset="utf-8"><title>{title}</title></head><body>'
                f'<form method="post" id="form1">{hidden}{body}</form></body></html>')
        self.send(code, page, "text/html; charset=utf-8", [("Set-Cookie", f"ASP.NET_SessionId={cookie}; path=/; secure; HttpOnly")] if cookie else ())

    def mensaje(self, m, code=200): self.html("AFIP", f'<div class="mw_detMensaje">{m}</div>', code=code)

    def portal(self, path, form):
        name = path.rsplit("/", 1)[-1]
        if not path.startswith("/diav2/") or not name.endswith(".aspx"): return self.mensaje("Página inexistente", 404)
        with LOCK:
            if "token" in form and "sign" in form: return self.entrada(form)
            m = re.search(r"ASP\.NET_SessionId=(\w+)", self.headers.get("Cookie", ""))
            s = PORTAL.get(m and m.group(1))
            if not s: return self.mensaje("Fuera de Sesión")
            raf = name in ("mgenmarcoppal.aspx", "mrafingreso.aspx")
            if raf and not s["adentro"]: return self.mensaje("Página inexistente")
            if self.command == "POST" and s["vs"].get(form.get("__VIEWSTATE")) != ("raf" if raf else "entrada"):
                return self.mensaje("Validation of viewstate MAC failed.", 500)
            if re.fullmatch(r"mgenentradausuarioexterno(v2)?\.aspx", name):
                if self.command == "GET": return self.empresas(s)
                return self.combo(s, form)
            if raf: return self.raf(s, form)
            if name in ("indexcompat.aspx", "ratificacionauth.aspx"): return self.portal_cf(s)
            self.mensaje("Página inexistente", 404)

    def entrada(self, form):
        lg = leer_token(form["token"], form["sign"], "gestion_raf")
        if lg is None: return self.mensaje("Token o firma inválidos")
        uid = lg.get("uid")
        emp = {r.get("key"): USERS.get(uid, {}).get("empresas", {}).get(r.get("key"), ["DESP"]) for r in lg.iter("relation")}
        sid = secrets.token_hex(12)
        s = PORTAL[sid] = {"uid": uid, "empresas": emp, "empresa": None, "agente": None, "adentro": False, "vs": {}, "pendiente": None}
        self.html("MALVINA", f'<div>Bienvenido {uid} {nombre(uid)}</div><a href="mgenEntradaUsuarioExterno.aspx">Continuar</a>', s, "entrada", cookie=sid)

    def empresas(self, s, error="", agentes=False):
        opt = "".join(f'<option value="{c}"{" selected" if c == s["empresa"] else ""}>{c} - {nombre(c)}</option>' for c in s["empresas"])
        body = (f'<input type="hidden" name="txtSubtitulo" value="SISTEMA INFORMATICO MALVINA" /><div>Usuario: {s["uid"]} {nombre(s["uid"])}</div>'
                f'<select name="cmbEmpresa" id="cmbEmpresa" onchange="__doPostBack(\'cmbEmpresa\',\'\')">{opt}</select>')
        if agentes:
            body += '<select name="cmbTipoAgente" id="cmbTipoAgente">' + "".join(
                f'<option value="{a}">{AGENTES.get(a, a)}</option>' for a in s["empresas"][s["empresa"]]) + "</select>"
        if error: body += f'<font color="Red">{error}</font>'
        self.html("MALVINA", body + '<input type="submit" name="cmdAceptar" value="Ingresar" id="cmdAceptar" />', s, "entrada")

    def combo(self, s, form):
        emp, ag = form.get("cmbEmpresa", ""), form.get("cmbTipoAgente", "")
        s["adentro"], s["agente"] = False, None
        if emp not in s["empresas"]:
            s["empresa"] = None
            return self.empresas(s, f"La empresa {emp} no está vinculada al usuario")
        s["empresa"], tipos = emp, s["empresas"][emp]
        if len(tipos) > 1 and (form.get("__EVENTTARGET") == "cmbEmpresa" or not ag):
            return self.empresas(s, "" if form.get("__EVENTTARGET") == "cmbEmpresa" else "Debe seleccionar el tipo de agente", True)
        if len(tipos) > 1 and ag not in tipos:
            return self.empresas(s, f"El tipo de agente {ag} no corresponde a la empresa {emp}", True)
        s["agente"], s["adentro"] = ag if len(tipos) > 1 else tipos[0], True
        self.html("MALVINA", f'<div>Ingresó como {AGENTES[s["agente"]]} de {emp}</div><a href="mgenMarcoPpal.aspx">Continuar</a>', s, "entrada")

    def raf(self, s, form):
        campos = ("txtAnio", "txtAduana", "txtTipoDeclaracion", "txtSecuencia", "txtDigitoVerificador")
        val = [form.get("oDeclaracion$" + c, "").strip().upper() for c in campos]
        did = "".join(val)
        aviso = lambda t: f'<table><tr><td class="MensajeAlertaTitulo">Atención</td></tr><tr><td class="MensajeAlertaContenido">{t}</td></tr></table>'
        def formulario(msg="", enviar=False):
            inputs = "".join(f'<input type="text" name="oDeclaracion${c}" value="{v if msg else ""}" />' for c, v in zip(campos, val))
            boton = '<input type="submit" name="' + ('btnEnviar" value="Aceptar" id="btnEnviar" />' if enviar else 'btnIngresar" value="Ingresar" />')
            self.html("MALVINA", f'<div>Empresa: {s["empresa"]} - Agente: {s["agente"]}</div>{msg}{inputs}{boton}', s, "raf")
        if "btnIngresar" not in form and "btnEnviar" not in form: return formulario()
        if not all(val): return formulario(aviso("Debe completar todos los datos de la declaración"))
        if s["agente"] != "DESP":
            return formulario(f'<font color="Red">No existe {s["uid"]} como Declarante/Despachante Aduanero y Agente de Transporte de la Empresa {s["empresa"]}</font>')
        d = DECLS.get(did)
        if not d: return formulario(f'<font color="Red">No existe la declaración {did}</font>')
        if d["despa"] != s["empresa"]: return formulario(aviso(f'La declaración detallada no pertenece al Despachante {s["empresa"]}'))
        if d["ratificada"]: return formulario(aviso("La declaracion ingresada ya fue ratificada"))
        if "btnIngresar" in form:
            s["pendiente"] = did
            return formulario(f'<div>Declaración {did} del despachante {d["despa"]}: confirme la ratificación</div>', True)
        if s["pendiente"] != did: return formulario(aviso("Debe ingresar la declaración antes de aceptarla"))
        d.update(ratificada=True, fecha=now(), usuario=s["uid"])
        s["pendiente"] = None
        self.html("MALVINA", f'<div>La Declaración {did} ha sido revalidada correctamente.</div><table class="MensajeInformacionContenido">'
                  f'<tr><td>Declaración</td><td>{did}</td></tr><tr><td>Fecha</td><td>{d["fecha"]}</td></tr>'
                  f'<tr><td>Canal Asignado : {d["canal"]}</td></tr></table>', s, "raf")

    def portal_cf(self, s):
        ref = dict(parse_qsl(urlsplit(self.headers.get("Referer", "")).query))
        cuit = self.q.get("cuit") or ref.get("cuit") or s["empresa"] or s["uid"]
        if cuit not in s["empresas"] or s["uid"] not in USERS: return self.mensaje(f"El CUIT {cuit} no está autorizado")
        tok, sign = emitir(s["uid"], "gestion_raf")
        self.html("Portal", f'<script>var tokenSign = {json.dumps({"token": tok, "sign": sign, "cuit": cuit})};</script>'
                            f'<input type="hidden" name="token" value="{tok}" /><input type="hidden" name="sign" value="{sign}" />', s, "entrada")


class Licencia(socketserver.BaseRequestHandler):
    def handle(self):
        p = self.request.recv(1024).decode("ascii", "replace").strip("\0\r\n ").split("!")
        if p == [""]: return
        r = (f"ERR!{p[1]}!La licencia {p[3]} no habilita al despachante {p[1]} en la aduana {p[2]}" if len(p) == 4 and p[0] == "CONN"
             else "ERR!!Solicitud invalida")
        print(f"{datetime.now():%H:%M:%S} [licencia:9275] {'!'.join(p)} -> {r}")
        self.request.sendall(r.encode("ascii", "replace"))


def main():
    ThreadingHTTPServer.request_queue_size = socketserver.ThreadingTCPServer.request_queue_size = 64
    tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    tls.load_cert_chain(f"{STATE}/server.crt", f"{STATE}/server.key")
    for port, kind in ((5080, "api"), (5000, "api"), (443, "tls"), (4000, "kit"), (30080, "padron")):
        srv = ThreadingHTTPServer(("127.0.0.1", port), H)
        srv.kind = kind
        if kind == "tls": srv.socket = tls.wrap_socket(srv.socket, server_side=True, do_handshake_on_connect=False)
        threading.Thread(target=srv.serve_forever, daemon=True).start()
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    lic = socketserver.ThreadingTCPServer(("127.0.0.1", 9275), Licencia)
    print("stand-in listening on 5080 5000 443 4000 30080 9275")
    lic.serve_forever()


if __name__ == "__main__":
    main()
