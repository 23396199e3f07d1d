// Stand-in for the ERP's endpoint: receives the envelopes the service posts (SendPost,
// SendPostCancelacion, SendPostValidacion), checks their Basic credentials, keeps each one as a
// file under <datos>/erp and answers 200, or 401 for wrong credentials.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Sustitutos
{
    public class Erp
    {
        readonly HttpListener listener = new HttpListener();
        readonly string autorizacion;
        public readonly string Carpeta;

        public Erp(string url, string usuario, string password, string datos)
        {
            listener.Prefixes.Add(url);
            autorizacion = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(usuario + ":" + password));
            Carpeta = Path.Combine(datos, "erp");
        }

        public void Inicia()
        {
            Directory.CreateDirectory(Carpeta);
            listener.Start();
            new Thread(() => { while (listener.IsListening) { var c = listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Atiende(c)); } }) { IsBackground = true }.Start();
        }

        void Atiende(HttpListenerContext c)
        {
            if (c.Request.Headers["Authorization"] != autorizacion)
            {
                c.Response.StatusCode = 401;
            }
            else
            {
                string sobre = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string nombre = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + c.Request.Url.Segments[c.Request.Url.Segments.Length - 1].Trim('/') + "_" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".xml";
                File.WriteAllText(Path.Combine(Carpeta, nombre), sobre);
                c.Response.StatusCode = 200;
            }
            c.Response.Close();
        }
    }
}
