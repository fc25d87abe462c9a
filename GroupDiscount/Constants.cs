namespace GroupDiscount
{
    /// <summary>
    /// Base address shared by every MobileServiceClient the managers create.
    /// </summary>
    public static class Constants
    {
        // URL of REST service
        public static string ApplicationURL = @"https://backend.example";
    }
}
