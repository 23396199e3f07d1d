// Stand-in start: runs the certification provider's web service and the ERP endpoint on this
// machine, at the addresses App.config names, until the process is stopped.
using System;
using System.Configuration;
using System.Threading;

namespace Sustitutos
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var cfg = ConfigurationManager.AppSettings;
            new Proveedor(cfg["UrlProveedor"], cfg["UsuarioProveedor"], cfg["PasswordProveedor"], cfg["Datos"]).Inicia();
            new Erp(cfg["UrlErp"], cfg["UsuarioErp"], cfg["PasswordErp"], cfg["Datos"]).Inicia();
            Console.WriteLine("Proveedor en " + cfg["UrlProveedor"] + ", ERP en " + cfg["UrlErp"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
