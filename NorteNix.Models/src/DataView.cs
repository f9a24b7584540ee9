/*
 * Describes one page of query results together with the requested select, filter and order fields.
 * Each field type extends Field, which holds only a name.
 */
using System.Collections.Generic;
namespace NorteNix.Models
{
    public class DataView
    {
        public int itemsCount { get; set; }
        public int totalItemsCount { get; set; }
        public int startIndex { get; set; }
        public int topValue { get; set; }
        /// <summary>
        /// data is not set by the constructor and stays null until filled, unlike the three field
        /// lists.
        /// </summary>
        public IList<object> data { get; set; }
        public List<SelectField> SelectFields { get; set; }
        public List<FilterField> FilterFields { get; set; }
        public List<OrderField> OrderFields { get; set; }

        public DataView()
        {
            SelectFields = new List<SelectField>();
            FilterFields = new List<FilterField>();
            OrderFields = new List<OrderField>();
        }
    };
    public class Field
    {
        public string name { get; set; }
    }
    public class SelectField : Field
    {
        public string type { get; set; }
    }
    public class OrderField : Field
    {
        public bool isAsc { get; set; }
    }
    public class FilterField : Field
    {
        /// <summary>
        /// value is typed object, so it can hold a filter operand of any type.
        /// </summary>
        public object value { get; set; }
        public string operation { get; set; }
    }
}
