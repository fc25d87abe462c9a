/*
 * Pairs an attraction's ID with its image held as raw bytes.
 */
namespace GroupDiscount.DataObjects
{
	public class AttractionImages
	{
        public int attractionID { get; set; }
        public byte[] image { get; set; }
	}
}
