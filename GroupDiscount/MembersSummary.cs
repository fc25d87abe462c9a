/*
 * Holds one member's display values: image, name, number, dates, user id and a visibility flag.
 */
using Xamarin.Forms;

namespace GroupDiscount
{
    public class MembersSummary
    {
        public ImageSource memberImage { get; set; }
        public string memberName { get; set; }
        public string memberNumber { get; set; }
        public string memberDates { get; set; }
        public string userid { get; set; }
        public bool visible { get; set; }
    }
}
