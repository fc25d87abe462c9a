/*
 * Contract to load interstitials with keywords and display one by type.
 */
namespace GroupDiscount.Dependency_Interfaces
{
    public interface Interstitials
    {
        void DisplayInterstitial(int type);
        void LoadInterstitialWithKeyword(int type, string[] keywords);
    }
}
