/*
 * Plain row type with an integer key and razonsocial and immex text fields.
 */
namespace GalnoBex.Models
{
    using System;
    
    public partial class dic_immex_jalrero
    {
        public int iddic { get; set; }
        public string razonsocial { get; set; }
        public string immex { get; set; }
    }
}
