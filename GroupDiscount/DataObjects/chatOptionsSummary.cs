/*
 * One entry in a list of chat options: icon, label, color, enabled flag and its position index.
 */
using System;
using Xamarin.Forms;

namespace GroupDiscount.DataObjects
{
    public class chatOptionsSummary
    {
        public ImageSource optionIcon { get; set; }
        public String optionText { get; set; }
        public Color color { get; set; }
        public Boolean enabled { get; set; }
        public int Index { get; set; }
    }
}
