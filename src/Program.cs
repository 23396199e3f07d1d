/*
 * Hosts the Timbrador service over SOAP 1.1 on HTTP with UTF-8 text and size limits raised to
 * their maximum, wrapping the standard text encoder so each incoming message keeps a copy of its
 * raw text. Main configures log4net, opens the host and parks the main thread forever. When the
 * listener is built, CodificadorConCopia supplies Fabrica, whose single Codificador handles each
 * request: it captures the bytes as a string, lets the inner encoder parse them, and wraps the
 * result in MensajeConCopia. That wrapper forwards everything except ToString, which returns the
 * saved text. Replies pass through the inner encoder untouched.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Xml;

namespace GalnoBex
{
    /// <summary>
    /// Starts the service: a ServiceHost for Timbrador at the address the setting urlServicio
    /// names, running until the process is stopped.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Configured before the host opens, so log4net settings are in place before any
            // request is served.
            log4net.Config.XmlConfigurator.Configure();
            ServiceHost host = AbreServicio(Properties.Settings.Default.urlServicio);
            Console.WriteLine("TimbradoWS escuchando en " + Properties.Settings.Default.urlServicio);
            // The host serves requests on other threads; sleeping forever keeps Main from
            // returning and ending the process.
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost AbreServicio(string url)
        {
            // Creates the rutaZip folder and any missing parents before the host opens; an
            // existing folder is left as it is.
            Directory.CreateDirectory(Properties.Settings.Default.rutaZip);
            ServiceHost host = new ServiceHost(typeof(Timbrador), new Uri(url));
            // In buffered mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize, so both
            // are raised together to int.MaxValue.
            HttpTransportBindingElement http = new HttpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            TextMessageEncodingBindingElement texto = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8);
            // Max reader quotas lift the limits on string length, depth and array size that large
            // request bodies would otherwise hit.
            texto.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            // The encoding element comes before the transport, which must be last in a
            // CustomBinding; the empty relative address puts the endpoint at the base url itself.
            host.AddServiceEndpoint(typeof(ITimbrador), new CustomBinding(new CodificadorConCopia(texto), http), "");
            host.Open();
            return host;
        }
    }

    /// <summary>
    /// SOAP 1.1 text encoding that keeps the text of each request, so that
    /// RequestMessage.ToString() gives it back after the dispatcher has read the body (Mono's
    /// own message can no longer be written by then).
    /// </summary>
    class CodificadorConCopia : MessageEncodingBindingElement
    {
        readonly MessageEncodingBindingElement interno;

        public CodificadorConCopia(MessageEncodingBindingElement interno) { this.interno = interno; }

        /// <summary>
        /// The version is read from and written to the inner element, so the two stay in step.
        /// </summary>
        public override MessageVersion MessageVersion { get { return interno.MessageVersion; } set { interno.MessageVersion = value; } }

        /// <summary>
        /// Cloning wraps a clone of the inner element, so binding copies keep the wrapper and never
        /// share one inner element.
        /// </summary>
        public override BindingElement Clone() { return new CodificadorConCopia((MessageEncodingBindingElement)interno.Clone()); }

        public override MessageEncoderFactory CreateMessageEncoderFactory() { return new Fabrica(interno.CreateMessageEncoderFactory()); }

        /// <summary>
        /// Properties such as reader quotas come from the inner element, so the transport sees the
        /// settings made in AbreServicio.
        /// </summary>
        public override T GetProperty<T>(BindingContext context) { return interno.GetProperty<T>(context); }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context) { return context.CanBuildInnerChannelListener<TChannel>(); }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            // Adding itself to the binding parameters lets the HTTP transport find an encoding
            // element; the transport then calls CreateMessageEncoderFactory here and gets Fabrica
            // instead of the plain factory.
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        class Fabrica : MessageEncoderFactory
        {
            readonly MessageEncoderFactory interna;
            readonly Codificador codificador;
            /// <summary>
            /// A single Codificador is built here and returned for every message, so it must keep
            /// no per-message state.
            /// </summary>
            public Fabrica(MessageEncoderFactory interna) { this.interna = interna; codificador = new Codificador(interna.Encoder); }
            public override MessageEncoder Encoder { get { return codificador; } }
            public override MessageVersion MessageVersion { get { return interna.MessageVersion; } }
        }

        class Codificador : MessageEncoder
        {
            readonly MessageEncoder interno;
            public Codificador(MessageEncoder interno) { this.interno = interno; }
            public override string ContentType { get { return interno.ContentType; } }
            public override string MediaType { get { return interno.MediaType; } }
            public override MessageVersion MessageVersion { get { return interno.MessageVersion; } }
            public override bool IsContentTypeSupported(string contentType) { return interno.IsContentTypeSupported(contentType); }

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
            {
                // The text is taken before the inner read, because that read may return the buffer
                // to bufferManager for reuse. It is decoded as UTF-8 to match the encoder set up
                // in AbreServicio.
                string texto = Encoding.UTF8.GetString(buffer.Array, buffer.Offset, buffer.Count);
                return new MensajeConCopia(interno.ReadMessage(buffer, bufferManager, contentType), texto);
            }

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                // A request stream can be read only once, so all of it is copied to memory. The
                // same bytes then feed the inner encoder through a new stream and also become the
                // saved text, so the whole request is held twice.
                MemoryStream copia = new MemoryStream();
                stream.CopyTo(copia);
                byte[] datos = copia.ToArray();
                return new MensajeConCopia(interno.ReadMessage(new MemoryStream(datos), maxSizeOfHeaders, contentType), Encoding.UTF8.GetString(datos));
            }

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
            {
                // Replies are written by the inner encoder with no copy taken.
                return interno.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
            }

            public override void WriteMessage(Message message, Stream stream) { interno.WriteMessage(message, stream); }
        }

        class MensajeConCopia : Message
        {
            readonly Message interno;
            readonly string texto;
            public MensajeConCopia(Message interno, string texto) { this.interno = interno; this.texto = texto; }
            public override MessageHeaders Headers { get { return interno.Headers; } }
            public override MessageProperties Properties { get { return interno.Properties; } }
            public override MessageVersion Version { get { return interno.Version; } }
            public override bool IsEmpty { get { return interno.IsEmpty; } }
            /// <summary>
            /// Body access and closing go to the inner message; only ToString differs, returning
            /// the full request envelope as received rather than a rendering of the message.
            /// </summary>
            protected override void OnWriteBodyContents(XmlDictionaryWriter writer) { interno.WriteBodyContents(writer); }
            protected override XmlDictionaryReader OnGetReaderAtBodyContents() { return interno.GetReaderAtBodyContents(); }
            protected override void OnClose() { interno.Close(); }
            public override string ToString() { return texto; }
        }
    }
}
