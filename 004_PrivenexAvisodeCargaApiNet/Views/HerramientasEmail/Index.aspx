<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>Herramientas de email</title><style><%= Privenex.AvisodeCargaApiNet.Controllers.HerramientasEmailController.GenerarStyle() %></style></head>
<body>
  <h1>Herramientas de email</h1>
  <p>Notificaciones de avisos de carga, cierres de ingreso a depósito y depósitos de subcuentas.</p>
</body>
</html>
