using Privenex.Afip.LoginV2;
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.Scrap.AfipShared.CoreLib.Models;
using Privenex.Scrap.SessionManager.Client;
using Privenex.Utilidades.General;
using Privenex.Utilidades.General.Entidades.WebService.Enums;
using Privenex.JaldeMex.CoreLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using System.Runtime.CompilerServices;

namespace Privenex.Scrap.Ratificacion.CoreApp
{
    public class AfipRatificacion
    {
        /// <summary>
        /// The container is replaced after most requests, so each instance holds a single portal
        /// session and must not be shared across concurrent calls.
        /// </summary>
        protected CookieContainer Cookies = new CookieContainer(20);
        protected Dictionary<string, string> CapturedValues = new Dictionary<string, string>();
        private string Controller = "Raf.Web";

        public AfipRatificacion()
        {

        }

		/// <summary>
		/// Returns false and sets ResultMessage on any failure. The steps must run in order,
		/// because each post depends on the hidden form values and cookies left by the step before
		/// it.
		/// </summary>
		public bool TryRatificarDespacho(RatificacionModel Ratificacion)
		{
			try
			{
				LogsUtils.Loguear($"Ratif begin, model: {ToLogJson(Ratificacion)}", TipoLogEnum.INFO);
				AfipSessionApi afipSessionApi = new AfipSessionApi();

				// retrieve session info to resync cookies from session manager for cuit
				var sessionInfo = afipSessionApi.GetSessionInfo(Ratificacion.CuitLogin);
				if (sessionInfo.ParsedResponse.StatusCode != System.Net.HttpStatusCode.OK)
				{
					Ratificacion.ResultMessage = $"Failed to retrieve session info for {Ratificacion.CuitLogin}";
					LogsUtils.Loguear(Ratificacion.ResultMessage, TipoLogEnum.ERROR);
					return false;
				}

				var app = afipSessionApi.GetApp(Ratificacion.CuitLogin, "gestion_raf", Password: Ratificacion.PassLogin);
				if (app.ParsedResponse.StatusCode != System.Net.HttpStatusCode.OK)
				{
					Ratificacion.ResultMessage = $"Failed to retrieve app gestion_raf for {Ratificacion.CuitLogin}";
					LogsUtils.Loguear(Ratificacion.ResultMessage, TipoLogEnum.ERROR);
					return false;
				}
				// mgen entrada builds these internal VIEWSTATE kind of values for later use
				ServiceCredentialAfip cred = app?.ParsedResponse?.ResponseObject?.ServiceCredential;
				PostmgenEntrada(cred.token, cred.sign);
				var html = GetMgenEntradaUsuarioExternoV2();

				// validate CUIT combo item exists prior to post
				var comboValues = html.DocumentNode.Descendants("option").Select((HtmlNode x) => x.GetAttributeValue("value", null));
				// The check is skipped when the page has no options at all, so an empty page lets
				// the flow go on to the company post. Every option on the page is compared, not
				// only those of cmbEmpresa.
				if (comboValues != null && comboValues.Any() && !comboValues.Any(x => x == Ratificacion.CuitDespa))
				{
					Ratificacion.ScrapResult = AfipScrapResultType.Wrong_Data;
					var errMsg = $"No se encontró el CUIT {Ratificacion.CuitDespa} en el combo";
					Ratificacion.ResultMessage = errMsg;
					throw new Exception(errMsg);
				}

				// retrieves the required viewstate and other 'hidden' server-side js values
				var objCapturedValues = html.GetNodesByAttribute("input", "name", true, "__EVENTTARGET", "__EVENTARGUMENT", "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION");
				// AddRangeOverride keeps one set of hidden fields, and each step overwrites it.
				// Every post therefore relies on the page fetched just before it.
				CapturedValues.AddRangeOverride(objCapturedValues);

				LogsUtils.Loguear($"Post combo empresa, target: {Ratificacion.EmpresaCombo}", TipoLogEnum.INFO);
				PostComboEmpresa(Ratificacion.EmpresaCombo, out var wasComboAgenteAdded);

				// if a TipoAgente combobox was added in the response for the post above, we must post on that respective combobox for Despa to proceed
				if (wasComboAgenteAdded)
				{
					// The agent-type combo only appears after the company post, so a missing
					// TipoAgente is found at this point and not up front.
					if (string.IsNullOrWhiteSpace(Ratificacion.TipoAgente))
					{
						// crash, caption is required to be specified
						throw new ArgumentException("Esta solicitud requiere tipo agente, pero no se recibió un valor para ese combo.");
					}
					PostComboAgente(Ratificacion.EmpresaCombo, Ratificacion.TipoAgente);
				}

				// this performs an 'acceso' to despacho using existing viewstate kind of values, but must be done otherwise AFIP will deny access to the URL
				GetMrafIngreso();

				PostRatificacion(Ratificacion);
				return true;
			}
			catch (ScrapLoginException scrapLoginException)
			{
				Ratificacion.ResultMessage = scrapLoginException.Message;
				LogsUtils.Loguear($"Login error intentando ratificar: {ToLogJson(Ratificacion)}", TipoLogEnum.ERROR);
				return false;
			}
			catch (Exception ex)
			{
				Ratificacion.ResultMessage = ex.Message;
				LogsUtils.Loguear(ex.Message, TipoLogEnum.ERROR);
				return false;
			}
		}

		/// <summary>
		/// This is the dry run. It reaches the company-combo post but never ratifies, and errors
		/// are reported through Remarks instead of being thrown.
		/// </summary>
		public CanRatificarResult CanRatificar(RatificacionModel Ratificacion)
		{
			var rs = new CanRatificarResult();
			try
			{
				LogsUtils.Loguear($"CanRatificar begin, model: {ToLogJson(Ratificacion)}", TipoLogEnum.INFO);
				AfipSessionApi afipSessionApi = new AfipSessionApi();

				// retrieve session info to resync cookies from session manager for cuit
				var sessionInfo = afipSessionApi.GetSessionInfo(Ratificacion.CuitLogin);
				// Unlike TryRatificarDespacho, this dry run logs the failure and keeps going.
				// FoundSession and WasAbleToRetrieveApp tell whether each status code was OK.
				if (sessionInfo.ParsedResponse.StatusCode != System.Net.HttpStatusCode.OK)
				{
					Ratificacion.ResultMessage = $"Failed to retrieve session info for {Ratificacion.CuitLogin}";
					LogsUtils.Loguear(Ratificacion.ResultMessage, TipoLogEnum.ERROR);
				}
				rs.FoundSession = sessionInfo.ParsedResponse.StatusCode == System.Net.HttpStatusCode.OK;

				var app = afipSessionApi.GetApp(Ratificacion.CuitLogin, "gestion_raf", Password: Ratificacion.PassLogin);
				if (app.ParsedResponse.StatusCode != System.Net.HttpStatusCode.OK)
				{
					Ratificacion.ResultMessage = $"Failed to retrieve app gestion_raf for {Ratificacion.CuitLogin}";
					LogsUtils.Loguear(Ratificacion.ResultMessage, TipoLogEnum.ERROR);
				}
				rs.WasAbleToRetrieveApp = app.ParsedResponse.StatusCode == System.Net.HttpStatusCode.OK;

				// mgen entrada builds these internal VIEWSTATE kind of values for later use
				ServiceCredentialAfip cred = app?.ParsedResponse?.ResponseObject?.ServiceCredential;
				PostmgenEntrada(cred.token, cred.sign);
				var html = GetMgenEntradaUsuarioExternoV2();

				// validate CUIT combo item exists prior to post
				var comboEmpresa = html.DocumentNode.Descendants("select")
					.FirstOrDefault((HtmlNode x) => x.GetAttributeValue("name", null) == "cmbEmpresa")
					?.Descendants("option")
					?.ToDictionary((HtmlNode x) => x.GetDirectInnerText(), (HtmlNode x) => x.GetAttributeValue("value", null));
				if (comboEmpresa != null && comboEmpresa.Any())
				{
					rs.WasAbleToPostComboEmpresa = true;
					rs.ComboEmpresaValues = comboEmpresa;
					// A CUIT that does not match is only a warning here. The dry run still posts
					// the company combo.
					if (!string.IsNullOrWhiteSpace(Ratificacion.CuitDespa) && !comboEmpresa.Any(x => x.Value == Ratificacion.CuitDespa))
					{
						var warnMsg = $"No se encontró el CUIT {Ratificacion.CuitDespa} en el combo de empresas";
						rs.Remarks = warnMsg;
						LogsUtils.Loguear(warnMsg, TipoLogEnum.WARNING);
					}
				}

				// retrieves the required viewstate and other 'hidden' server-side js values
				var objCapturedValues = html.GetNodesByAttribute("input", "name", true, "__EVENTTARGET", "__EVENTARGUMENT", "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION");
				CapturedValues.AddRangeOverride(objCapturedValues);

				LogsUtils.Loguear($"Post combo empresa, target: {Ratificacion.EmpresaCombo}", TipoLogEnum.INFO);
				var docComboEmpresa = PostComboEmpresa(Ratificacion.EmpresaCombo, out var wasComboAgenteAdded);

				// if a TipoAgente combobox was added in the response for the post above, we must post on that respective combobox for Despa to proceed
				if (wasComboAgenteAdded)
				{
					// The agent combo is listed, but it is never posted in the dry run.
					rs.RequiresPostComboAgente = true;

					// validate TipoAgente combo item exists
					var comboTipoAgente = docComboEmpresa.DocumentNode.Descendants("select")
						.FirstOrDefault((HtmlNode x) => x.GetAttributeValue("name", null) == "cmbTipoAgente")
						?.Descendants("option")
						?.ToDictionary((HtmlNode x) => x.GetDirectInnerText(), (HtmlNode x) => x.GetAttributeValue("value", null));
					if (comboTipoAgente != null && comboTipoAgente.Any())
					{
						rs.WasAbleToPostComboAgente = true;
						rs.ComboAgenteValues = comboTipoAgente;
						if (!string.IsNullOrWhiteSpace(Ratificacion.TipoAgente) && !comboTipoAgente.Any(x => x.Value == Ratificacion.TipoAgente))
						{
							var warnMsg = $"No se encontró el tipo agente {Ratificacion.TipoAgente} en el combo";
							rs.Remarks = warnMsg;
							LogsUtils.Loguear(warnMsg, TipoLogEnum.WARNING);
						}
					}
				}
				return rs;
			}
			catch (ScrapLoginException scrapLoginException)
			{
				var msg = $"Login error intentando ratificar: {ToLogJson(Ratificacion)}, ex: {scrapLoginException}";
				Ratificacion.ResultMessage = msg;
				rs.Remarks = msg;
				LogsUtils.Loguear(msg, TipoLogEnum.ERROR);
				return rs;
			}
			catch (Exception ex)
			{
				var msg = $"Error intentando ratificar: {ToLogJson(Ratificacion)}, ex: {ex}";
				Ratificacion.ResultMessage = msg;
				rs.Remarks = msg;
				LogsUtils.Loguear(msg, TipoLogEnum.ERROR);
				return rs;
			}
		}

		private static string ToLogJson(RatificacionModel Ratificacion)
		{
			// The password is nulled only while the model is serialized and is restored in
			// finally, even when ToJson throws. A null model also lands in this branch.
			if (Ratificacion?.PassLogin == null)
			{
				return Ratificacion.ToJson();
			}
			var pass = Ratificacion.PassLogin;
			try
			{
				Ratificacion.PassLogin = null;
				return Ratificacion.ToJson();
			}
			finally
			{
				Ratificacion.PassLogin = pass;
			}
		}

		private void PostRatificacion(RatificacionModel Ratificacion)
		{
			// shoot the 'enviar' request thanks to captured values above
			CapturedValues.TryGetValue("__EVENTVALIDATION", out var val);
			// __VIEWSTATE and __VIEWSTATEGENERATOR are indexed directly, so they must have been
			// captured by an earlier step or a KeyNotFoundException is thrown. __EVENTVALIDATION
			// may be missing, and then null is passed.
			var htmlDoc = Privenex.Scrap.AfipShared.CoreLib.Shared.GetHtml(RatificacionRequestBuilder.BuildPostRatificacionIngresar(Cookies, CapturedValues["__VIEWSTATE"], CapturedValues["__VIEWSTATEGENERATOR"], val, Ratificacion), Cookies, nameof(PostRatificacion));
			var obCapturedValues = htmlDoc.GetNodesByAttribute("input", "name", true, "__EVENTTARGET", "__EVENTARGUMENT", "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION");
			// Hidden form values from this response replace the earlier ones, so the accept post
			// below sends the state of this page and not of the ingresar page.
			CapturedValues.AddRangeOverride(obCapturedValues);

			var html = htmlDoc.DocumentNode.InnerHtml.ToLower();
			LogsUtils.Loguear(html, TipoLogEnum.WARNING);

			// perform ratificacion itself, ratificar -> aceptar
			if (html.Contains("btnenviar"))
			{
				CapturedValues.TryGetValue("__EVENTVALIDATION", out var val2);
				htmlDoc = Privenex.Scrap.AfipShared.CoreLib.Shared.GetHtml(RatificacionRequestBuilder.BuildPostRatificacionAceptar(Cookies, CapturedValues["__VIEWSTATE"], CapturedValues["__VIEWSTATEGENERATOR"], val2, Ratificacion), Cookies, nameof(PostRatificacion));
				html = htmlDoc?.DocumentNode?.InnerHtml.ToLower();
				LogsUtils.Loguear(html, TipoLogEnum.WARNING);
				// Only this phrase counts as success. Without it, control falls through to the
				// error checks below, which run on the lower-cased html of the accept response.
				if (html.Contains("ha sido revalidada correctamente"))
				{
					Ratificacion.ScrapResult = AfipScrapResultType.Ok_Login;
					Ratificacion.ResultMessage = $"Ratificación exitosa, mensaje AFIP: {htmlDoc.DocumentNode.Descendants("table").FirstOrDefault((HtmlNode x) => x.Attributes.Any((HtmlAttribute y) => y.Value == "MensajeInformacionContenido"))?.Descendants("td").LastOrDefault((HtmlNode x) => true)?.InnerText ?? "NULL"}";

					// nullable ref warning (do not try to get FirstOrDefault index)
					Ratificacion.CanalAsignado = Ratificacion.ResultMessage.Split(new string[] { " : " }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
					if (String.IsNullOrWhiteSpace(Ratificacion.CanalAsignado))
					{
						LogsUtils.Loguear("Failed to get CANAL", TipoLogEnum.ERROR);
					}
					return;
				}
			}
			// other errors can then be checked here
			if (html.Contains("página inexistente"))
			{
				Ratificacion.ScrapResult = AfipScrapResultType.No_Authorized;
				throw new InvalidOperationException($"Mensaje AFIP: 'Página inexistente'. Puede ser una sesión vencida.");
			}
			else if (html.Contains("declaracion ingresada ya fue ratificada"))
			{
				Ratificacion.ResultMessage = $"Mensaje AFIP: La declaración ingresada ya fue ratificada.";
				Ratificacion.ScrapResult = AfipScrapResultType.Ok_Login;
				return;
			}
			else if (html.Contains("detallada no pertenece al"))
			{
				Ratificacion.ScrapResult = AfipScrapResultType.Warnning_to_be_Checked;
				throw new InvalidOperationException($"Mensaje AFIP: La declaración detallada NO pertenece al Despachante.");
			}
			else if (html.Contains("<font color=\"red\""))
			{
				// for example: No existe <CUIT DESPACHANTE> como Declarante/Despachante Aduanero y Agente de Transporte de la Empresa <CUIT EMPRESA>
				Ratificacion.ScrapResult = AfipScrapResultType.Warnning_to_be_Checked;
				throw new InvalidOperationException($"Mensaje(s) AFIP: {string.Join(",", htmlDoc.DocumentNode.Descendants().Where((HtmlNode x) => x.Attributes.Any((HtmlAttribute attr) => attr.Value == "Red")).Select((HtmlNode x) => x.InnerText))}.");
			}
			else if (html.Contains("mensajealertatitulo"))
			{
				Ratificacion.ScrapResult = AfipScrapResultType.Warnning_to_be_Checked;
				throw new InvalidOperationException("Mensaje AFIP: [NULL].");
			}

			// unknown error
			Ratificacion.ScrapResult = AfipScrapResultType.OtrasCuestiones;
			var ex = new ApplicationException("Missing success/error anchors: unknown error.");
			LogsUtils.Loguear(null, TipoLogEnum.INFO, exception: ex);
			throw ex;
		}

		/// <summary>
		/// Performs mgen entrada (otro servicio)
		/// </summary>
		private void PostmgenEntrada(string Token, string Sign)
		{
			// perform initial otrosservicios entrada request with valid token / sign for our account
			var reqSend = AfipRequestBuilder.BuildPostTokenSignRequest(Cookies, (Token, Sign), nextPage: null, servicio: null, uri: UrisAfip.MgenEntradaV2(Controller));

			using var response = (HttpWebResponse)reqSend.GetResponse();
			using var htmlStream = response.GetResponseStream();
			HtmlDocument docIngreso = new HtmlDocument();
			docIngreso.Load(htmlStream);

			// must catch some viewstate and other site values, later dependent requests (e.g. "ingresar", for some reason, will fail without these values)
			var htmlNodesIngreso = docIngreso.GetNodesByAttribute("input", "name", true, "__EVENTTARGET", "__EVENTARGUMENT", "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION");
			CapturedValues.AddRangeOverride(htmlNodesIngreso);

			// update cookies for next request
			Cookies = reqSend.CookieContainer;
		}

		private HtmlDocument PostComboEmpresa(string Cuit, out bool WasComboAgenteAdded)
		{
			// The out flag is true when the response mentions cmbtipoagente anywhere,
			// compared case-insensitively.
			WasComboAgenteAdded = false;
			// shoot js 'change' event to load / perform the actual post
			// sets cmbEmpresa as the combobox which dictates the 'change', required to be set for the post to work without js callback server-side errors
			// sets the sender (__EVENTTARGET) as "cmbEmpresa"
			// sets the "__EVENTARGUMENT" as empty (if you don't do this you get a few server-side errors)
			// includes viewstate values from current ratificacion ingresar page (required for this to work)

			var req = RatificacionRequestBuilder.BuildPostComboEmpresa(Cookies, CapturedValues["__VIEWSTATE"], CapturedValues["__VIEWSTATEGENERATOR"], CapturedValues.TryGetValue("__EVENTVALIDATION", out var val) ? val : null, Cuit);
			using var response = (HttpWebResponse)req.GetResponse();
			using var htmlStream = response.GetResponseStream();

			HtmlDocument htmlDoc = new HtmlDocument();
			htmlDoc.Load(htmlStream);
			var htmlNodes = htmlDoc.GetNodesByAttribute("input", "name", true, "__EVENTTARGET", "__EVENTARGUMENT", "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION");
			CapturedValues.AddRangeOverride(htmlNodes);
			Cookies = req.CookieContainer;

			// check combobox for TipoAgente
			if (htmlDoc.DocumentNode.InnerHtml.ToLower().Contains("cmbtipoagente"))
			{
				WasComboAgenteAdded = true;
			}
			return htmlDoc;
		}

		private void PostComboAgente(string Cuit, string TipoAgente)
		{
			// shoot js 'change' event to load / perform the actual post
			// sets cmbTipoAgente as the combobox which dictates the 'change', required to be set for the post to work without js callback server-side errors
			// sets the sender (__EVENTTARGET) as "cmbTipoAgente"
			// sets the "__EVENTARGUMENT" as empty (if you don't do this you get a few server-side errors)
			// includes viewstate values from current ratificacion ingresar page (required for this to work)

			var req = RatificacionRequestBuilder.BuildPostComboAgente(Cookies, CapturedValues["__VIEWSTATE"], CapturedValues["__VIEWSTATEGENERATOR"], CapturedValues.TryGetValue("__EVENTVALIDATION", out var val) ? val : null, Cuit, TipoAgente);
			using var response = (HttpWebResponse)req.GetResponse();
			using var htmlStream = response.GetResponseStream();

			HtmlDocument htmlDoc = new HtmlDocument();
			htmlDoc.Load(htmlStream);
			// Hidden values from this response are not captured, so the next step keeps using the
			// state from the company-combo response.
			Cookies = req.CookieContainer;
		}

		public HtmlDocument GetMgenEntradaUsuarioExternoV2()
		{
			var req = AfipRequestBuilder.BuildGetMgenEntradaUsuarioExternoV2(Cookies, Controller, true);
			using var response = (HttpWebResponse)req.GetResponse();
			using var htmlStream = response.GetResponseStream();

			HtmlDocument htmlDoc = new HtmlDocument();
			htmlDoc.Load(htmlStream);
			var n = htmlDoc.DocumentNode.Descendants(0).FirstOrDefault((HtmlNode x) => x.HasClass("mw_detMensaje"));
			// A session that has expired shows this message in place of the form. It is turned
			// into an exception so it does not pass as an empty combo.
			if (n?.InnerText == "Fuera de Sesión")
			{
				throw new InvalidOperationException("Fuera de sesión.");
			}
			Cookies = req.CookieContainer;
			return htmlDoc;
		}

		/// <summary>
		/// Perform mraf (otro servicio)
		/// </summary>
		public HtmlDocument GetMrafIngreso()
		{
			var req = RatificacionRequestBuilder.BuildGetMrafIngreso(Cookies);
			using var response = (HttpWebResponse)req.GetResponse();
			using var htmlStream = response.GetResponseStream();

			// import captured values from current mraf,
			HtmlDocument htmlDoc = new HtmlDocument();
			htmlDoc.Load(htmlStream);
			var htmlNodes = htmlDoc.GetNodesByAttribute("input", "name", true, "__EVENTTARGET", "__EVENTARGUMENT", "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION");
			CapturedValues.AddRangeOverride(htmlNodes);
			// Unlike the other steps, this adds the response cookies to the existing container
			// instead of replacing it.
			Cookies.Add(response.Cookies);
			return htmlDoc;
		}

		private void GetRatificacionAutorizacion(string Cuit)
		{
			var reqRatifAuth = AfipRequestBuilder.DefaultGetRequest(UrisAfip.PortalCfIndexCompat, UrisAfip.PortalCfRatificacionAuth(Cuit), Cookies);
			var htmlDoc = Privenex.Scrap.AfipShared.CoreLib.Shared.GetHtml(reqRatifAuth, Cookies, nameof(GetRatificacionAutorizacion));
			AfipParser.GetTokenSignJson(htmlDoc, CapturedValues);
		}
	}
}
