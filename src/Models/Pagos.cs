/*
 * Maps the payments complement to XML through XmlSerializer, rooted at Pagos with one Pago element
 * per payment, each holding its related documents and optional taxes. Scalars become attributes,
 * with optional ones governed by Specified flags as in the other models, and the root also writes
 * xsi:schemaLocation from an initialized field.
 */
using System;
using System.Xml.Serialization;

namespace ComercioGalnoBex.Models
{
    // Complemento para recepción de pagos 1.0 (http://www.sat.gob.mx/Pagos), in the form xsd.exe
    // gives Pagos10.xsd.
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.sat.gob.mx/Pagos", IsNullable = false)]
    public partial class Pagos
    {
        /// <summary>
        /// Every new instance starts with this value, so the serialized root carries
        /// xsi:schemaLocation unless the field is set to null.
        /// </summary>
        [XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string xsiSchemaLocation = "http://www.sat.gob.mx/Pagos http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos10.xsd";

        /// <summary>
        /// Pago elements follow one another directly under the root, with no wrapper; no Order is
        /// needed because no other member of this class has one.
        /// </summary>
        [XmlElement("Pago")] public PagosPago[] Pago { get; set; }
        [XmlAttribute] public string Version { get; set; } = "1.0";
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    public partial class PagosPago
    {
        /// <summary>
        /// Order places every DoctoRelacionado before any Impuestos element inside a Pago; both
        /// arrays are written as repeated elements without a wrapper.
        /// </summary>
        [XmlElement("DoctoRelacionado", Order = 0)] public PagosPagoDoctoRelacionado[] DoctoRelacionado { get; set; }
        [XmlElement("Impuestos", Order = 1)] public PagosPagoImpuestos[] Impuestos { get; set; }

        /// <summary>
        /// Written as xs:dateTime, so the DateTime's Kind decides whether an offset, Z or nothing
        /// follows the time.
        /// </summary>
        [XmlAttribute] public DateTime FechaPago { get; set; }
        [XmlAttribute] public string FormaDePagoP { get; set; }
        [XmlAttribute] public string MonedaP { get; set; }
        [XmlAttribute] public decimal TipoCambioP { get; set; }
        /// <summary>
        /// TipoCambioP is written only while this flag is true; Monto has no flag and is always
        /// written.
        /// </summary>
        [XmlIgnore] public bool TipoCambioPSpecified { get; set; }
        [XmlAttribute] public decimal Monto { get; set; }
        [XmlAttribute] public string NumOperacion { get; set; }
        [XmlAttribute] public string RfcEmisorCtaOrd { get; set; }
        [XmlAttribute] public string NomBancoOrdExt { get; set; }
        [XmlAttribute] public string CtaOrdenante { get; set; }
        [XmlAttribute] public string RfcEmisorCtaBen { get; set; }
        [XmlAttribute] public string CtaBeneficiario { get; set; }
        [XmlAttribute] public string TipoCadPago { get; set; }
        [XmlIgnore] public bool TipoCadPagoSpecified { get; set; }
        /// <summary>
        /// CertPago and SelloPago are written as Base64 text of their bytes and decoded back to
        /// bytes when reading; null leaves the attribute out.
        /// </summary>
        [XmlAttribute(DataType = "base64Binary")] public byte[] CertPago { get; set; }
        [XmlAttribute] public string CadPago { get; set; }
        [XmlAttribute(DataType = "base64Binary")] public byte[] SelloPago { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    public partial class PagosPagoDoctoRelacionado
    {
        [XmlAttribute] public string IdDocumento { get; set; }
        [XmlAttribute] public string Serie { get; set; }
        [XmlAttribute] public string Folio { get; set; }
        [XmlAttribute] public string MonedaDR { get; set; }
        [XmlAttribute] public decimal TipoCambioDR { get; set; }
        [XmlIgnore] public bool TipoCambioDRSpecified { get; set; }
        [XmlAttribute] public string MetodoDePagoDR { get; set; }
        /// <summary>
        /// NumParcialidad is held as a string even though the attribute type is integer, so a first
        /// installment is assigned as "1".
        /// </summary>
        [XmlAttribute(DataType = "integer")] public string NumParcialidad { get; set; }
        [XmlAttribute] public decimal ImpSaldoAnt { get; set; }
        /// <summary>
        /// ImpSaldoAnt, ImpPagado and ImpSaldoInsoluto each appear only while their own flag is
        /// true.
        /// </summary>
        [XmlIgnore] public bool ImpSaldoAntSpecified { get; set; }
        [XmlAttribute] public decimal ImpPagado { get; set; }
        [XmlIgnore] public bool ImpPagadoSpecified { get; set; }
        [XmlAttribute] public decimal ImpSaldoInsoluto { get; set; }
        [XmlIgnore] public bool ImpSaldoInsolutoSpecified { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    public partial class PagosPagoImpuestos
    {
        /// <summary>
        /// Within each Impuestos element Retenciones precede Traslados, and a null array drops its
        /// wrapper.
        /// </summary>
        [XmlArray(Order = 0)]
        [XmlArrayItem("Retencion", IsNullable = false)]
        public PagosPagoImpuestosRetencion[] Retenciones { get; set; }
        [XmlArray(Order = 1)]
        [XmlArrayItem("Traslado", IsNullable = false)]
        public PagosPagoImpuestosTraslado[] Traslados { get; set; }
        [XmlAttribute] public decimal TotalImpuestosRetenidos { get; set; }
        [XmlIgnore] public bool TotalImpuestosRetenidosSpecified { get; set; }
        [XmlAttribute] public decimal TotalImpuestosTrasladados { get; set; }
        [XmlIgnore] public bool TotalImpuestosTrasladadosSpecified { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    public partial class PagosPagoImpuestosRetencion
    {
        [XmlAttribute] public string Impuesto { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    public partial class PagosPagoImpuestosTraslado
    {
        [XmlAttribute] public string Impuesto { get; set; }
        [XmlAttribute] public string TipoFactor { get; set; }
        /// <summary>
        /// TasaOCuota is a decimal here, unlike the string in Comprobante, so its scale sets the
        /// text: 0.160000m writes 0.160000 and 0.16m writes 0.16.
        /// </summary>
        [XmlAttribute] public decimal TasaOCuota { get; set; }
        [XmlAttribute] public decimal Importe { get; set; }
    }
}
