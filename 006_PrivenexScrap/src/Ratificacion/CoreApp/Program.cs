/*
 * Console entry point that waits for a key, prints a marker line, creates the ratification service
 * and fills a model with fixed declaration and login values. It then waits for another key before
 * exiting.
 */
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.Scrap.AfipShared.CoreLib.Models;
using HtmlAgilityPack;
using System;

namespace Privenex.Scrap.Ratificacion.CoreApp
{
    class Program
    {
        static void Main(string[] args)
        {

            Console.ReadKey();
            Console.WriteLine("wwwwww");
            AfipRatificacion afipRatificacion = new AfipRatificacion();
            RatificacionModel ratificacionModel = new RatificacionModel();
            // These five declaration fields are the ones RafPostIngresar and RafPostAceptar send
            // to the form.
            ratificacionModel.Anio = "23";
            ratificacionModel.Aduana = "073";
            ratificacionModel.TipoDeclaracion = "TRM";
            ratificacionModel.Secuencia = "4002796";
            ratificacionModel.DigitoVerificador = "L";
            ratificacionModel.CuitLogin = "20000000001";
            ratificacionModel.PassLogin = null;
            ratificacionModel.CuitDespa = "20000000001";


            Console.ReadKey();

        }
    }
}
