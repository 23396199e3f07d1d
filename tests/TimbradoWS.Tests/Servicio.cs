using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace TimbradoWS.Tests
{
    /// <summary>
    /// Opens the service once, through the start's own host, with the stand-ins of the provider
    /// and the ERP it calls, for every test that calls it.
    /// </summary>
    public class Servicio : IDisposable
    {
        public static readonly XNamespace Ns = "https://timbrador.facturacion.example";
        public static readonly XNamespace Modelos = "http://schemas.datacontract.org/2004/07/GalnoBex.Models";
        public readonly string Url = GalnoBex.Properties.Settings.Default.urlServicio;
        public const string Usuario = "demo", Password = "demo123";
        public readonly Sustitutos.Erp Erp;
        readonly ServiceHost host;

        public Servicio()
        {
            var settings = GalnoBex.Properties.Settings.Default;
            string datos = Path.Combine(Path.GetTempPath(), "sustitutos-" + Guid.NewGuid().ToString("N"));
            new Sustitutos.Proveedor(settings.urlTimbrador + "/", Usuario, Password, datos).Inicia();
            Erp = new Sustitutos.Erp(new Uri(new Uri(settings.urlWS), "./").ToString(), settings.usuarioWS, settings.pswWS, datos);
            Erp.Inicia();
            host = GalnoBex.Program.AbreServicio(Url);
        }

        /// <summary>Posts one SOAP call and gives back the operation's Result element.</summary>
        public XElement Llama(string operacion, params (string nombre, string valor)[] parametros)
        {
            XElement cuerpo = new XElement(Ns + operacion);
            foreach (var p in parametros) cuerpo.Add(new XElement(Ns + p.nombre, p.valor));
            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
            string sobre = new XElement(s + "Envelope", new XElement(s + "Body", cuerpo)).ToString();
            using (WebClient cliente = new WebClient())
            {
                cliente.Headers["Content-Type"] = "text/xml; charset=utf-8";
                cliente.Headers["SOAPAction"] = "\"" + Ns.NamespaceName + "/TimbradoWS/" + operacion + "\"";
                string respuesta = Encoding.UTF8.GetString(cliente.UploadData(Url, Encoding.UTF8.GetBytes(sobre))).TrimStart('\uFEFF');
                return XDocument.Parse(respuesta).Root.Element(s + "Body").Element(Ns + operacion + "Response").Element(Ns + operacion + "Result");
            }
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    [CollectionDefinition("Servicio")]
    public class ColeccionServicio : ICollectionFixture<Servicio> { }
}
