/*
 * Builds an XML fragment of extra data by joining strings: global name–value pairs go into a
 * Generales section, and per-item pairs go into numbered Concepto elements inside Conceptos. The
 * expected order is CreaXML to reset state, then any mix of global values and AbreConcepto,
 * AgregaDatoAdicionalConcepto and CierraConcepto groups, then FinalizaXML to wrap both sections in
 * a DatosExtra root. Values are escaped by limpia, but element names are inserted as given.
 */
using System;

namespace GalnoBex.Utilities
{
    public class DatosAdicionales
    {
        String XMLDatosAdicionales = "";
        String XMLGenerales = "";
        String XMLConceptos = "";

        /// <summary>
        /// ConceptoAbierto controls whether concept values and the closing tag are written.
        /// ContadorConcepto numbers each Concepto from 1 and is reset only by CreaXML.
        /// </summary>
        Boolean ConceptoAbierto;
        int ContadorConcepto;

        public void CreaXML()
        {
            XMLDatosAdicionales = "";
            XMLGenerales = "";
            XMLConceptos = "";
            ConceptoAbierto = false;
            ContadorConcepto = 0;
        }

        public void AgregaDatoAdicionalGlobal(string nombre, string valor)
        {
            // A null or empty global value writes no element, whereas a concept value is written
            // as an empty element.
            if (!string.IsNullOrEmpty(valor))
            {
                XMLGenerales += "\n\t\t<" + nombre + ">" + limpia(valor) + "</" + nombre + ">";
            }
        }
        
        public void AbreConcepto()
        {
            ConceptoAbierto = true;
            ContadorConcepto++;
            // Calling AbreConcepto again while a Concepto is open starts the next number without
            // closing the previous one.
            XMLConceptos += "\n\t\t<Concepto Numero=\"" + ContadorConcepto + "\">";
        }

        public void AgregaDatoAdicionalConcepto(string nombre, string valor)
        {
            if (ConceptoAbierto)
            {
                XMLConceptos += "\n\t\t\t<" + nombre + ">" + limpia(valor) + "</" + nombre + ">";
            }
        }

        public void CierraConcepto()
        {
            if (ConceptoAbierto)
            {
                ConceptoAbierto = false;
                XMLConceptos += "\n\t\t</Concepto>";
            }
        }

        public string limpia(string valor)
        {
            if (!string.IsNullOrEmpty(valor))
            {
                // The & is replaced first so that the entities added by later replacements are not
                // escaped twice; for example, a<b&c becomes a&lt;b&amp;c.
                valor = valor.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;");
            }
            return valor;
        }

        public String FinalizaXML()
        {
            // The output is rebuilt from the pieces on each call, so calling FinalizaXML twice
            // gives the same text. A Concepto that is still open is not closed here.
            XMLDatosAdicionales = "<DatosExtra>\n\t<Generales>";
            XMLDatosAdicionales += XMLGenerales;
            XMLDatosAdicionales += "\n\t</Generales>";
            XMLDatosAdicionales += "\n\t<Conceptos>";
            XMLDatosAdicionales += XMLConceptos;
            XMLDatosAdicionales += "\n\t</Conceptos>";
            XMLDatosAdicionales += "\n</DatosExtra>";
            return XMLDatosAdicionales;
        }
    }
}
