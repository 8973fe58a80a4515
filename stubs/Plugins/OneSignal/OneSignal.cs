// Stand-in for the OneSignal push service plugin: no push service here, GetIdsAvailable calls back at once with fixed local "stand-in" ids.
public class OneSignal
{
    const string StandInUserId = "stand-in-onesignal-user-id";
    const string StandInPushToken = "stand-in-push-token";

    public delegate void IdsAvailable(string userID, string pushToken);

    public static void GetIdsAvailable(IdsAvailable inIdsAvailable)
    {
        if (inIdsAvailable != null)
            inIdsAvailable(StandInUserId, StandInPushToken);
    }
}
