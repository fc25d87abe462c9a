/*
 * One row of an attraction-type filter: a checkbox image, type name and ID.
 */
using System;
using Xamarin.Forms;

namespace GroupDiscount.DataObjects
{
    class FilterSumary
    {
        public ImageSource checkbox { get; set; }
        public String attractionType { get; set; }
        public int id { get; set; }
    }
}
