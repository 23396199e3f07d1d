using System;
using System.Text;
using Xunit;

namespace TimbradoWS.Tests
{
    [Collection("Servicio")]
    public class TimbrarTests
    {
        readonly Servicio servicio;
        public TimbrarTests(Servicio servicio) { this.servicio = servicio; }

        [Fact]
        public void TimbraDocumentoSinTxtAnswersCode100()
        {
            var res = servicio.Llama("TimbraDocumento", ("Usuario", "u"), ("Password", "p"), ("TXT", ""));
            Assert.Equal("false", (string)res.Element(Servicio.Modelos + "Exitoso"));
            Assert.Equal("100", (string)res.Element(Servicio.Modelos + "CodigoError"));
            Assert.Equal("Error al procesar documento: El parametro TXT no tiene un valor valido.", (string)res.Element(Servicio.Modelos + "MensajeError"));
        }

        [Fact]
        public void TimbraDocumentoWithoutRecordsAnswersCode100()
        {
            string txt = Convert.ToBase64String(Encoding.UTF8.GetBytes("texto sin registros"));
            var res = servicio.Llama("TimbraDocumento", ("Usuario", "u"), ("Password", "p"), ("TXT", txt));
            Assert.Equal("100", (string)res.Element(Servicio.Modelos + "CodigoError"));
            Assert.Equal("Error al procesar documento: El documento no contiene una estructura valida", (string)res.Element(Servicio.Modelos + "MensajeError"));
        }
    }
}
