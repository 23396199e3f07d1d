/*
 * Maps a CFDI to XML through XmlSerializer: Comprobante is the root element in the CFDI namespace,
 * its nested classes become child elements in the sequence their Order values give, and scalar
 * properties become attributes. Tax data appears twice: per Concepto, and as totals in
 * ComprobanteImpuestos, with Retenciones and Traslados in opposite order at the two levels.
 * Complements are not typed here; they enter as ready XmlElement nodes through
 * ComprobanteComplemento.
 */
using System;
using System.Xml.Serialization;

namespace GalnoBex.Models
{
    // CFDI 3.3 (http://www.sat.gob.mx/cfd/3), in the form xsd.exe gives cfdv33.xsd. The SAT
    // catalogue values are plain strings because the callers assign strings.
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.sat.gob.mx/cfd/3", IsNullable = false)]
    public partial class Comprobante
    {
        /// <summary>
        /// Every element here has an Order, which XmlSerializer demands of all members once one has
        /// it. The numbers fix the child sequence CfdiRelacionados, Emisor, Receptor, Conceptos,
        /// Impuestos, Complemento, and null members are skipped.
        /// </summary>
        [XmlElement(Order = 0)] public ComprobanteCfdiRelacionados CfdiRelacionados { get; set; }
        [XmlElement(Order = 1)] public ComprobanteEmisor Emisor { get; set; }
        [XmlElement(Order = 2)] public ComprobanteReceptor Receptor { get; set; }
        /// <summary>
        /// Writes a Conceptos wrapper with one Concepto per item; a null array drops the wrapper,
        /// and an empty array writes it empty.
        /// </summary>
        [XmlArray(Order = 3)]
        [XmlArrayItem("Concepto", IsNullable = false)]
        public ComprobanteConcepto[] Conceptos { get; set; }
        [XmlElement(Order = 4)] public ComprobanteImpuestos Impuestos { get; set; }
        [XmlElement(Order = 5)] public ComprobanteComplemento Complemento { get; set; }

        /// <summary>
        /// Set by the initializer on new objects and replaced by the attribute value when reading.
        /// </summary>
        [XmlAttribute] public string Version { get; set; } = "3.3";
        [XmlAttribute] public string Serie { get; set; }
        [XmlAttribute] public string Folio { get; set; }
        /// <summary>
        /// Written as xs:dateTime. A DateTime of kind Unspecified gets no offset, Local adds the
        /// machine's offset, and Utc adds Z; nonzero fractions of a second are also written. The
        /// value's Kind and precision therefore decide the attribute text.
        /// </summary>
        [XmlAttribute] public DateTime Fecha { get; set; }
        /// <summary>
        /// Sello, NoCertificado and Certificado are plain strings filled by the caller and written
        /// whenever non-null.
        /// </summary>
        [XmlAttribute] public string Sello { get; set; }
        [XmlAttribute] public string FormaPago { get; set; }
        /// <summary>
        /// FormaPago is a string but still obeys its Specified flag: while the flag is false, the
        /// attribute is left out even when set.
        /// </summary>
        [XmlIgnore] public bool FormaPagoSpecified { get; set; }
        [XmlAttribute] public string NoCertificado { get; set; }
        [XmlAttribute] public string Certificado { get; set; }
        [XmlAttribute] public string CondicionesDePago { get; set; }
        /// <summary>
        /// SubTotal and Total have no flag and are always written, as 0 when unset. Scale is kept,
        /// so 1160.00m is written 1160.00 and 1160m is written 1160.
        /// </summary>
        [XmlAttribute] public decimal SubTotal { get; set; }
        [XmlAttribute] public decimal Descuento { get; set; }
        /// <summary>
        /// While false, Descuento is omitted; while true, it is written even at 0.
        /// </summary>
        [XmlIgnore] public bool DescuentoSpecified { get; set; }
        [XmlAttribute] public string Moneda { get; set; }
        [XmlAttribute] public decimal TipoCambio { get; set; }
        [XmlIgnore] public bool TipoCambioSpecified { get; set; }
        [XmlAttribute] public decimal Total { get; set; }
        [XmlAttribute] public string TipoDeComprobante { get; set; }
        [XmlAttribute] public string MetodoPago { get; set; }
        /// <summary>
        /// MetodoPago, like FormaPago, is written only while its flag is true, whatever text it
        /// holds.
        /// </summary>
        [XmlIgnore] public bool MetodoPagoSpecified { get; set; }
        [XmlAttribute] public string LugarExpedicion { get; set; }
        /// <summary>
        /// LugarExpedicion and Confirmacion have no flag and are written whenever non-null.
        /// </summary>
        [XmlAttribute] public string Confirmacion { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteCfdiRelacionados
    {
        /// <summary>
        /// Writes one CfdiRelacionado element per item directly under CfdiRelacionados, with no
        /// extra wrapper.
        /// </summary>
        [XmlElement("CfdiRelacionado")] public ComprobanteCfdiRelacionadosCfdiRelacionado[] CfdiRelacionado { get; set; }
        [XmlAttribute] public string TipoRelacion { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteCfdiRelacionadosCfdiRelacionado
    {
        [XmlAttribute] public string UUID { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteEmisor
    {
        [XmlAttribute] public string Rfc { get; set; }
        [XmlAttribute] public string Nombre { get; set; }
        [XmlAttribute] public string RegimenFiscal { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteConcepto
    {
        /// <summary>
        /// Order puts Impuestos, InformacionAduanera and CuentaPredial in that sequence inside each
        /// Concepto; all three need an Order once one has it.
        /// </summary>
        [XmlElement(Order = 0)] public ComprobanteConceptoImpuestos Impuestos { get; set; }
        [XmlElement("InformacionAduanera", Order = 1)] public ComprobanteConceptoInformacionAduanera[] InformacionAduanera { get; set; }
        [XmlElement(Order = 2)] public ComprobanteConceptoCuentaPredial CuentaPredial { get; set; }

        [XmlAttribute] public string ClaveProdServ { get; set; }
        [XmlAttribute] public string NoIdentificacion { get; set; }
        /// <summary>
        /// Cantidad, ValorUnitario and Importe are always written and are not tied to each other
        /// here: 2 units at 50.00 need Importe set to 100.00 by the caller.
        /// </summary>
        [XmlAttribute] public decimal Cantidad { get; set; }
        [XmlAttribute] public string ClaveUnidad { get; set; }
        [XmlAttribute] public string Unidad { get; set; }
        [XmlAttribute] public string Descripcion { get; set; }
        [XmlAttribute] public decimal ValorUnitario { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
        [XmlAttribute] public decimal Descuento { get; set; }
        /// <summary>
        /// A concept's Descuento appears only while this flag is true.
        /// </summary>
        [XmlIgnore] public bool DescuentoSpecified { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteConceptoImpuestos
    {
        /// <summary>
        /// Per concept, Traslados come before Retenciones. Each array gets its own wrapper, left
        /// out when the array is null and written empty when it is empty.
        /// </summary>
        [XmlArray(Order = 0)]
        [XmlArrayItem("Traslado", IsNullable = false)]
        public ComprobanteConceptoImpuestosTraslado[] Traslados { get; set; }
        [XmlArray(Order = 1)]
        [XmlArrayItem("Retencion", IsNullable = false)]
        public ComprobanteConceptoImpuestosRetencion[] Retenciones { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteConceptoImpuestosTraslado
    {
        [XmlAttribute] public decimal Base { get; set; }
        [XmlAttribute] public string Impuesto { get; set; }
        [XmlAttribute] public string TipoFactor { get; set; }
        /// <summary>
        /// TasaOCuota (text) and Importe (decimal) can both be left out through their flags, while
        /// Base is always written and Impuesto and TipoFactor are written whenever non-null.
        /// </summary>
        [XmlAttribute] public string TasaOCuota { get; set; }
        [XmlIgnore] public bool TasaOCuotaSpecified { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
        [XmlIgnore] public bool ImporteSpecified { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteConceptoImpuestosRetencion
    {
        /// <summary>
        /// A Retencion has no flags: Base and Importe are always written, and the strings are
        /// written whenever non-null.
        /// </summary>
        [XmlAttribute] public decimal Base { get; set; }
        [XmlAttribute] public string Impuesto { get; set; }
        [XmlAttribute] public string TipoFactor { get; set; }
        [XmlAttribute] public string TasaOCuota { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteConceptoInformacionAduanera
    {
        [XmlAttribute] public string NumeroPedimento { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteConceptoCuentaPredial
    {
        [XmlAttribute] public string Numero { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteImpuestos
    {
        /// <summary>
        /// At document level Retenciones precede Traslados, the reverse of
        /// ComprobanteConceptoImpuestos, so the two classes cannot share one shape.
        /// </summary>
        [XmlArray(Order = 0)]
        [XmlArrayItem("Retencion", IsNullable = false)]
        public ComprobanteImpuestosRetencion[] Retenciones { get; set; }
        [XmlArray(Order = 1)]
        [XmlArrayItem("Traslado", IsNullable = false)]
        public ComprobanteImpuestosTraslado[] Traslados { get; set; }
        [XmlAttribute] public decimal TotalImpuestosRetenidos { get; set; }
        /// <summary>
        /// These totals appear only while their flags are true and are not derived from the arrays,
        /// so the caller sums them; for example, Traslados of 16.00 and 8.00 give
        /// TotalImpuestosTrasladados 24.00.
        /// </summary>
        [XmlIgnore] public bool TotalImpuestosRetenidosSpecified { get; set; }
        [XmlAttribute] public decimal TotalImpuestosTrasladados { get; set; }
        [XmlIgnore] public bool TotalImpuestosTrasladadosSpecified { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteImpuestosRetencion
    {
        [XmlAttribute] public string Impuesto { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteImpuestosTraslado
    {
        [XmlAttribute] public string Impuesto { get; set; }
        [XmlAttribute] public string TipoFactor { get; set; }
        /// <summary>
        /// TasaOCuota here is a string, so its digits are exactly the text assigned.
        /// </summary>
        [XmlAttribute] public string TasaOCuota { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    public partial class ComprobanteComplemento
    {
        /// <summary>
        /// XmlAnyElement writes each node as it stands. When reading, it collects every child
        /// element of Complemento whatever its namespace, so each complement is serialized
        /// separately and attached here as an element.
        /// </summary>
        [XmlAnyElement] public System.Xml.XmlElement[] Any { get; set; }
    }
}
