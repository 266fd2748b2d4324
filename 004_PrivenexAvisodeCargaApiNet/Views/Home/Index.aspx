<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>Privenex Aviso de Carga API</title></head>
<body>
  <h1>Privenex Aviso de Carga API</h1>
  <p>El servicio atiende en <code>api/{controller}/{action}/{id}</code>.</p>
  <p><a href="/Home/Index2">Probar el login (Home/Index2)</a> · <a href="/HerramientasEmail/Index">Herramientas de email</a></p>
</body>
</html>
