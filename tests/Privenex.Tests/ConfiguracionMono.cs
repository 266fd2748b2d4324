using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Privenex.Tests
{
    /// <summary>
    /// Mono: el primer uso de System.Web.HttpUtility en el proceso (RatificacionRequestBuilder lo usa) inicia, una sola vez,
    /// la configuración de ASP.NET y cambia la del proceso por ella; fuera de un sitio web no ve el app.config y
    /// AppSettings queda vacío. Al cargar el ensamblado de pruebas se deja hecha esa iniciación y se vuelve a poner la
    /// configuración del app.config.
    /// </summary>
    static class ConfiguracionMono
    {
        static readonly object Candado = new object();
        static bool Hecho;

        [ModuleInitializer]
        internal static void Restaurar()
        {
            lock (Candado)
            {
                if (Hecho) return;
                Type.GetType("System.Web.HttpUtility, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")
                    ?.GetMethod("UrlEncode", new[] { typeof(string) })?.Invoke(null, new object[] { "a b" });
                var Campo = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
                var Tipo = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
                if (Campo != null && Tipo != null && Campo.GetValue(null)?.GetType() != Tipo)
                    Campo.SetValue(null, Activator.CreateInstance(Tipo, true));
                Hecho = true;
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
