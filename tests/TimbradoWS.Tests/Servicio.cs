using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace TimbradoWS.Tests
{
    /// <summary>
    /// Starts the service as the start command does (mono TimbradoWS.exe in its own folder), with
    /// the stand-ins of the provider and the ERP it calls, for every test that calls it.
    /// </summary>
    public class Servicio : IDisposable
    {
        public static readonly XNamespace Ns = "https://timbrador.facturacion.example";
        public static readonly XNamespace Modelos = "http://schemas.datacontract.org/2004/07/GalnoBex.Models";
        public const string Usuario = "demo", Password = "demo123";
        public readonly string Url = GalnoBex.Properties.Settings.Default.urlServicio;
        /// <summary>The service's folder, where its relative settings (rutaZip) resolve.</summary>
        public readonly string Carpeta;
        /// <summary>Where the ERP stand-in keeps the envelopes it gets.</summary>
        public readonly string CarpetaErp;
        /// <summary>Where the mail server stand-in (started by the test command) keeps each message.</summary>
        public readonly string Buzon;
        readonly string datos = Path.Combine(Path.GetTempPath(), "sustitutos-" + Guid.NewGuid().ToString("N"));
        readonly string programaSustitutos;
        Process sustitutos, servicio;

        public Servicio()
        {
            string salida = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            string configuracion = Path.Combine(Path.GetFileName(Path.GetDirectoryName(salida)), Path.GetFileName(salida));
            string raiz = Path.GetFullPath(Path.Combine(salida, "..", "..", "..", "..", ".."));
            Carpeta = Path.Combine(raiz, "src", "bin", configuracion);
            Buzon = Path.Combine(raiz, "stubs", "correo", "buzon");
            programaSustitutos = Path.Combine(raiz, "stubs", "Sustitutos", "bin", configuracion, "Sustitutos.exe");
            Directory.CreateDirectory(datos);
            CarpetaErp = Path.Combine(datos, "datos", "erp");
            IniciaSustitutos();
            servicio = Inicia(Path.Combine(Carpeta, "TimbradoWS.exe"), Carpeta);
        }

        public void IniciaSustitutos()
        {
            sustitutos = Inicia(programaSustitutos, datos);
        }

        public void DetieneSustitutos()
        {
            sustitutos.Kill();
            sustitutos.WaitForExit();
        }

        /// <summary>Runs a program under Mono and waits for the line it prints once it listens.</summary>
        static Process Inicia(string programa, string carpeta)
        {
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.GetFullPath(programa) + "\"") { WorkingDirectory = carpeta, UseShellExecute = false, RedirectStandardOutput = true });
            string linea = p.StandardOutput.ReadLine();
            if (linea == null) throw new Exception(programa + " no inicio");
            return p;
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

        /// <summary>TimbraDocumento with a plain TXT.</summary>
        public XElement Timbra(string txt, string usuario = Usuario)
        {
            return Llama("TimbraDocumento", ("Usuario", usuario), ("Password", Password), ("TXT", Convert.ToBase64String(Encoding.UTF8.GetBytes(txt))));
        }

        /// <summary>A field of an answer.</summary>
        public static string Campo(XElement res, string nombre) { return (string)res.Element(Modelos + nombre); }

        public void Dispose()
        {
            servicio.Kill();
            DetieneSustitutos();
            Directory.Delete(datos, true);
        }
    }

    [CollectionDefinition("Servicio")]
    public class ColeccionServicio : ICollectionFixture<Servicio> { }
}
