/*
 * Calls four operations of a remote SOAP service over HTTP and maps each XML reply onto a plain
 * class. Each public method packs its arguments into an object array in parameter order and passes
 * it, with its own name, to the inherited Invoke. Invoke uses the method's attributes to write a
 * document/literal request, posts it to Url, and reads the element named return back into the
 * declared result class. The classes below the client only carry data for XmlSerializer: request
 * extras go out as child elements of the operation, and each reply class has one property per
 * child of return.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GalnoBex.WS
{
    // Client proxy of the certification provider's SOAP web service, in the form wsdl.exe gives
    // (document/literal, wrapped). Every caller sets Url before it calls.
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name = "WSPortBinding", Namespace = WS.Namespace)]
    public partial class WS : SoapHttpClientProtocol
    {
        /// <summary>
        /// Serves as the binding namespace, the namespace of each operation's request and response
        /// wrapper, and the type namespace of every data class, so changing it changes all of them
        /// on the wire at once; parameter and property elements stay unqualified whatever it holds.
        /// </summary>
        public const string Namespace = "http://ws.timbrador.example/";

        /// <summary>
        /// Sends an empty SOAPAction header. Because no RequestElementName is given, the wrapper
        /// element takes the C# method name and the reply is expected in TimbraXMLResponse, so
        /// renaming the method changes the message.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return", Form = XmlSchemaForm.Unqualified)]
        public respuestaTimbrado TimbraXML([XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string usuario, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string password, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string xml, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] datosExtra datosExtra)
        {
            // The name string must equal this method's name, because Invoke looks the method up by
            // it to read its attributes, and the array must follow the parameter order. A SOAP
            // fault comes out as a SoapException and an HTTP or network failure as a WebException,
            // not as a result object.
            object[] results = this.Invoke("TimbraXML", new object[] { usuario, password, xml, datosExtra });
            // Slot 0 holds the deserialized return element; with no ref or out parameters there
            // are no further slots.
            return ((respuestaTimbrado)(results[0]));
        }

        [SoapDocumentMethodAttribute("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return", Form = XmlSchemaForm.Unqualified)]
        public respuestaPDF ObtenerPDF([XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string usuario, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string password, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string uuid)
        {
            object[] results = this.Invoke("ObtenerPDF", new object[] { usuario, password, uuid });
            return ((respuestaPDF)(results[0]));
        }

        /// <summary>
        /// certificado has no members, so a non-null instance goes out as an empty certificado
        /// element and null leaves the element out.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return", Form = XmlSchemaForm.Unqualified)]
        public respuestaCancelacion CancelaCFDI([XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string usuario, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string password, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string rfcEmisor, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string uuid, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] certificado certificado)
        {
            object[] results = this.Invoke("CancelaCFDI", new object[] { usuario, password, rfcEmisor, uuid, certificado });
            return ((respuestaCancelacion)(results[0]));
        }

        /// <summary>
        /// The element is named datosExtra after the parameter, not after its type; like
        /// certificado, it carries no content.
        /// </summary>
        [SoapDocumentMethodAttribute("", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return", Form = XmlSchemaForm.Unqualified)]
        public respuestaValidacion ValidaComprobante([XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string usuario, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string password, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] string xml, [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] datosExtraValidacion datosExtra)
        {
            object[] results = this.Invoke("ValidaComprobante", new object[] { usuario, password, xml, datosExtra });
            return ((respuestaValidacion)(results[0]));
        }
    }

    [XmlTypeAttribute(Namespace = WS.Namespace)]
    public partial class respuestaTimbrado
    {
        /// <summary>
        /// When a reply omits an int or bool element, the property keeps 0 or false; a reply
        /// without Exitoso therefore reads as not successful.
        /// </summary>
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public int CodigoError { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public bool Exitoso { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string MensajeError { get; set; }
        /// <summary>
        /// TFD and XMLTimbrado are read as element text, so the stamped XML arrives as one string
        /// that callers must parse themselves.
        /// </summary>
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string TFD { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string UUID { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string XMLTimbrado { get; set; }
    }

    [XmlTypeAttribute(Namespace = WS.Namespace)]
    public partial class datosExtra
    {
        /// <summary>
        /// Addenda and DatosAdicionales are sent as text, so any XML in them is escaped rather than
        /// embedded; a null string leaves its element out.
        /// </summary>
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string Addenda { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string DatosAdicionales { get; set; }
        /// <summary>
        /// Sello is always written, as true or false, since a bool has no null.
        /// </summary>
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public bool Sello { get; set; }
    }

    [XmlTypeAttribute(Namespace = WS.Namespace)]
    public partial class respuestaPDF
    {
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public bool Exitoso { get; set; }
        /// <summary>
        /// The base64 text is decoded into bytes during deserialization; a missing element leaves
        /// PDF null.
        /// </summary>
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified, DataType = "base64Binary")] public byte[] PDF { get; set; }
    }

    [XmlTypeAttribute(Namespace = WS.Namespace)]
    public partial class certificado
    {
    }

    [XmlTypeAttribute(Namespace = WS.Namespace)]
    public partial class respuestaCancelacion
    {
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string AcuseCancelacion { get; set; }
        /// <summary>
        /// CancelacionExitosa reads as false when the reply leaves it out, as do the other bools
        /// here.
        /// </summary>
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public bool CancelacionExitosa { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public int CodigoError { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string MensajeError { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string UUID { get; set; }
    }

    [XmlTypeAttribute(Namespace = WS.Namespace)]
    public partial class datosExtraValidacion
    {
    }

    [XmlTypeAttribute(Namespace = WS.Namespace)]
    public partial class respuestaValidacion
    {
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public bool EnListasNegras { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public bool EstructuraValida { get; set; }
        /// <summary>
        /// Kept as text; it is never parsed as a date.
        /// </summary>
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string FechaPublicacionListasNegras { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string MensajeError { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string MensajeValidacion { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string RFCEmisor { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string RFCReceptor { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public bool SelloValido { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string StatusSAT { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string TipoListasNegras { get; set; }
        /// <summary>
        /// Read as xs:decimal, which ignores the machine's culture: 1234.50 parses as such even
        /// where the comma is the decimal separator, and text that is not a number makes Invoke
        /// throw.
        /// </summary>
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public decimal Total { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public string UUID { get; set; }
        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)] public bool ValidacionRealizada { get; set; }
    }
}
