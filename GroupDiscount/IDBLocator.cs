/*
 * Contract that maps a file name to its local path on the device.
 */
namespace GroupDiscount
{
    public interface IDBLocator
    {
        string GetFileLocalPath(string filename);
    }
}
