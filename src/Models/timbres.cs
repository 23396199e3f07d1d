/*
 * Plain row type with an integer key, uuid, serie, rfcemisor, rfcreceptor and a total that may be
 * null.
 */
namespace GalnoBex.Models
{
    using System;
    
    public partial class timbres
    {
        public int idtimbre { get; set; }
        public string uuid { get; set; }
        public string serie { get; set; }
        public string rfcemisor { get; set; }
        public string rfcreceptor { get; set; }
        public Nullable<decimal> total { get; set; }
    }
}
