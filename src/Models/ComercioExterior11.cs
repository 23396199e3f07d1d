/*
 * Maps the foreign-trade complement to XML through XmlSerializer: ComercioExterior11 is the root
 * element, each nested class becomes a child element in the same namespace, and scalar properties
 * become attributes. Each XmlIgnore bool named after a property plus Specified decides whether
 * that attribute is written. Its serialized element is the kind of node ComprobanteComplemento.Any
 * carries.
 */
using System;
using System.Xml.Serialization;

namespace ComercioGalnoBex.Models
{
    // Complemento de comercio exterior 1.1 (http://www.sat.gob.mx/ComercioExterior11), in the form
    // xsd.exe gives ComercioExterior11.xsd.
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    [System.Xml.Serialization.XmlRootAttribute("ComercioExterior", Namespace = "http://www.sat.gob.mx/ComercioExterior11", IsNullable = false)]
    public partial class ComercioExterior11
    {
        /// <summary>
        /// Written as xsi:schemaLocation on the root element. The field initializer sets it on
        /// every new instance, so each serialized complement carries it unless code sets the field
        /// to null.
        /// </summary>
        [XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string xsiSchemaLocation = "http://www.sat.gob.mx/ComercioExterior11 http://www.sat.gob.mx/sitio_internet/cfd/ComercioExterior11/ComercioExterior11.xsd";

        /// <summary>
        /// Every element member of this class has an Order, and once any member has one
        /// XmlSerializer requires all of them to have one. A new element here therefore needs its
        /// own Order or creating the serializer fails. The numbers also fix the element sequence in
        /// the output.
        /// </summary>
        [XmlElement(Order = 0)] public ComercioExteriorEmisor11 Emisor { get; set; }
        /// <summary>
        /// XmlElement on an array writes one Propietario element per item directly under the root,
        /// with no wrapper; a null array writes none.
        /// </summary>
        [XmlElement("Propietario", Order = 1)] public ComercioExteriorPropietario[] Propietario { get; set; }
        [XmlElement(Order = 2)] public ComercioExteriorReceptor11 Receptor { get; set; }
        [XmlElement("Destinatario", Order = 3)] public ComercioExteriorDestinatario11[] Destinatario { get; set; }
        /// <summary>
        /// Unlike the arrays above, XmlArray writes a Mercancias wrapper holding one Mercancia per
        /// item. A null array leaves the wrapper out, while an empty array writes it empty.
        /// </summary>
        [XmlArray(Order = 4)]
        [XmlArrayItem("Mercancia", IsNullable = false)]
        public ComercioExteriorMercancia[] Mercancias { get; set; }

        /// <summary>
        /// The initializer gives new objects version 1.1; when reading, the attribute in the XML
        /// replaces it.
        /// </summary>
        [XmlAttribute] public string Version { get; set; } = "1.1";
        [XmlAttribute] public string MotivoTraslado { get; set; }
        /// <summary>
        /// While false, XmlSerializer leaves MotivoTraslado out even if it holds text; when
        /// reading, the flag is set true if the attribute is present. The other Specified flags
        /// work the same way for the property just above each.
        /// </summary>
        [XmlIgnore] public bool MotivoTrasladoSpecified { get; set; }
        [XmlAttribute] public string TipoOperacion { get; set; }
        [XmlAttribute] public string ClaveDePedimento { get; set; }
        [XmlIgnore] public bool ClaveDePedimentoSpecified { get; set; }
        /// <summary>
        /// Being an int, CertificadoOrigen has no null to mark it absent, so with its flag true an
        /// unset value is written as 0.
        /// </summary>
        [XmlAttribute] public int CertificadoOrigen { get; set; }
        [XmlIgnore] public bool CertificadoOrigenSpecified { get; set; }
        /// <summary>
        /// Strings with no Specified flag, such as NumCertificadoOrigen and Observaciones, are left
        /// out only when null.
        /// </summary>
        [XmlAttribute] public string NumCertificadoOrigen { get; set; }
        [XmlAttribute] public string NumeroExportadorConfiable { get; set; }
        [XmlAttribute] public string Incoterm { get; set; }
        [XmlIgnore] public bool IncotermSpecified { get; set; }
        [XmlAttribute] public int Subdivision { get; set; }
        [XmlIgnore] public bool SubdivisionSpecified { get; set; }
        [XmlAttribute] public string Observaciones { get; set; }
        /// <summary>
        /// Decimals are written with invariant formatting and keep their scale, so 17.5m gives 17.5
        /// and 17.500000m gives 17.500000; round to the wanted digits before assigning.
        /// </summary>
        [XmlAttribute] public decimal TipoCambioUSD { get; set; }
        [XmlIgnore] public bool TipoCambioUSDSpecified { get; set; }
        /// <summary>
        /// TotalUSD is text, so the attribute carries exactly the string the caller formats, unlike
        /// TipoCambioUSD, whose digits come from the decimal's scale.
        /// </summary>
        [XmlAttribute] public string TotalUSD { get; set; }
        [XmlIgnore] public bool TotalUSDSpecified { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorEmisor11
    {
        /// <summary>
        /// This class has a single element, so Domicilio needs no Order; adding a second element
        /// with an Order would require one here too.
        /// </summary>
        [XmlElement] public ComercioExteriorEmisorDomicilio Domicilio { get; set; }
        [XmlAttribute] public string Curp { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorEmisorDomicilio
    {
        [XmlAttribute] public string Calle { get; set; }
        [XmlAttribute] public string NumeroExterior { get; set; }
        [XmlAttribute] public string NumeroInterior { get; set; }
        [XmlAttribute] public string Colonia { get; set; }
        /// <summary>
        /// ColoniaSpecified governs a string: while it is false, Colonia is not written even when
        /// set, so code filling the address must set both. The same holds for Localidad and
        /// Municipio.
        /// </summary>
        [XmlIgnore] public bool ColoniaSpecified { get; set; }
        [XmlAttribute] public string Localidad { get; set; }
        [XmlIgnore] public bool LocalidadSpecified { get; set; }
        [XmlAttribute] public string Referencia { get; set; }
        [XmlAttribute] public string Municipio { get; set; }
        [XmlIgnore] public bool MunicipioSpecified { get; set; }
        [XmlAttribute] public string Estado { get; set; }
        [XmlAttribute] public string Pais { get; set; }
        [XmlAttribute] public string CodigoPostal { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorReceptor11
    {
        /// <summary>
        /// The receptor holds only an address, whose attributes have no Specified flags, so each is
        /// written whenever it is non-null.
        /// </summary>
        [XmlElement] public ComercioExteriorReceptorDomicilio Domicilio { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorReceptorDomicilio
    {
        [XmlAttribute] public string Calle { get; set; }
        [XmlAttribute] public string NumeroExterior { get; set; }
        [XmlAttribute] public string NumeroInterior { get; set; }
        [XmlAttribute] public string Colonia { get; set; }
        [XmlAttribute] public string Localidad { get; set; }
        [XmlAttribute] public string Referencia { get; set; }
        [XmlAttribute] public string Municipio { get; set; }
        [XmlAttribute] public string Estado { get; set; }
        [XmlAttribute] public string Pais { get; set; }
        [XmlAttribute] public string CodigoPostal { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorDestinatario11
    {
        /// <summary>
        /// A destinatario address uses its own class, with fewer attributes than the emisor and
        /// receptor addresses.
        /// </summary>
        [XmlElement] public ComercioExteriorDestinatarioDomicilio11 Domicilio { get; set; }
        [XmlAttribute] public string NumRegIdTrib { get; set; }
        [XmlAttribute] public string Nombre { get; set; }
        // Curp and Rfc were attributes of the destinatario in version 1.0; 1.1 has neither.
        [XmlIgnore] public string Curp { get; set; }
        /// <summary>
        /// Because both carry XmlIgnore, values placed here never reach the XML and are never
        /// filled when reading.
        /// </summary>
        [XmlIgnore] public string Rfc { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorDestinatarioDomicilio11
    {
        [XmlAttribute] public string Calle { get; set; }
        [XmlAttribute] public string Colonia { get; set; }
        [XmlAttribute] public string Localidad { get; set; }
        [XmlAttribute] public string Municipio { get; set; }
        [XmlAttribute] public string Estado { get; set; }
        [XmlAttribute] public string Pais { get; set; }
        [XmlAttribute] public string CodigoPostal { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorPropietario
    {
        [XmlAttribute] public string NumRegIdTrib { get; set; }
        [XmlAttribute] public string ResidenciaFiscal { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorMercancia
    {
        /// <summary>
        /// Each item becomes a DescripcionesEspecificas element directly inside Mercancia; as the
        /// class's only element it needs no Order.
        /// </summary>
        [XmlElement("DescripcionesEspecificas")] public ComercioExteriorMercanciaDescripcionesEspecificas[] DescripcionesEspecificas { get; set; }
        [XmlAttribute] public string NoIdentificacion { get; set; }
        [XmlAttribute] public string FraccionArancelaria { get; set; }
        /// <summary>
        /// FraccionArancelaria, CantidadAduana, UnidadAduana and ValorUnitarioAduana each depend on
        /// their own flag; a decimal whose flag is true but was never set is written as 0.
        /// </summary>
        [XmlIgnore] public bool FraccionArancelariaSpecified { get; set; }
        [XmlAttribute] public decimal CantidadAduana { get; set; }
        [XmlIgnore] public bool CantidadAduanaSpecified { get; set; }
        [XmlAttribute] public string UnidadAduana { get; set; }
        [XmlIgnore] public bool UnidadAduanaSpecified { get; set; }
        [XmlAttribute] public decimal ValorUnitarioAduana { get; set; }
        [XmlIgnore] public bool ValorUnitarioAduanaSpecified { get; set; }
        /// <summary>
        /// ValorDolares has no Specified flag, so it is always written, as 0 when never set.
        /// </summary>
        [XmlAttribute] public decimal ValorDolares { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public partial class ComercioExteriorMercanciaDescripcionesEspecificas
    {
        /// <summary>
        /// All four are optional strings, written only when non-null.
        /// </summary>
        [XmlAttribute] public string Marca { get; set; }
        [XmlAttribute] public string Modelo { get; set; }
        [XmlAttribute] public string SubModelo { get; set; }
        [XmlAttribute] public string NumeroSerie { get; set; }
    }
}
