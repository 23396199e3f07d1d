/*
 * Data row for a record holding a client id, issuer and receiver RFCs, a UUID, a total kept as
 * text, a status, a change date and an attempt counter; nullable columns may come back null.
 */
namespace GalnoBex.Models
{
    using System;
    
    public partial class cancelacionregistros
    {
        public int idregistro { get; set; }
        public Nullable<int> idcliente { get; set; }
        public Nullable<System.DateTime> fecharegistro { get; set; }
        public string rfcemisor { get; set; }
        public string rfcreceptor { get; set; }
        public string uuid { get; set; }
        public string total { get; set; }
        public Nullable<sbyte> status { get; set; }
        public Nullable<System.DateTime> fechacambio { get; set; }
        public Nullable<sbyte> intentos { get; set; }
        public string identificador { get; set; }
    }
}
