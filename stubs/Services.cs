// Stand-ins for the game's outside services: the ad network (AdNetworkManager), the ad SDK
// (SDK, ADType), the billing bridge (MGPurchaser) and the sound player (MGSound). Each prints
// a short line of what it would have done.
using System.Globalization;

public enum ADType { AD_Screen_Lose }

public class AdNetworkManager
{
    static AdNetworkManager _instance;
    public static AdNetworkManager instance => _instance ?? (_instance = new AdNetworkManager());

    // The reward ad "plays" at once and always grants the reward.
    public void ShowRewardAd(System.Action onReward)
    {
        System.Console.WriteLine("[ad] reward ad shown");
        onReward?.Invoke();
    }
}

public static class SDK
{
    public static void ShowAD(ADType type) => System.Console.WriteLine("[ad] " + type);
}

public class MGPurchaser
{
    static MGPurchaser _instance;
    public static MGPurchaser instance => _instance ?? (_instance = new MGPurchaser());

    // Billing answers unpaid, so onPaid does not run. Only a test's own call may set this to
    // make it answer paid.
    public bool _answerPaid;

    public void BuyProduct(string productId, System.Action onPaid)
    {
        System.Console.WriteLine("[billing] " + productId + (_answerPaid ? ": paid" : ": unpaid"));
        if (_answerPaid) onPaid?.Invoke();
    }
}

public class MGSound
{
    static MGSound _instance;
    public static MGSound instance => _instance ?? (_instance = new MGSound());

    public void PlaySingleEff(string name, float volume = 1f) => Print(name, volume);
    public void playEff(string name, float volume) => Print(name, volume);

    static void Print(string name, float volume)
        => System.Console.WriteLine("[sound] " + name + " " + volume.ToString(CultureInfo.InvariantCulture));
}
