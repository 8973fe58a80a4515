namespace Syrevia
{
    // The bonus a screen shows once on opening (ApplicationModel.messageBonusCoin), then resets.
    public static class ApplicationModel
    {
        public static double bonusCoin;
        /// <summary>
        /// It starts empty, so nothing is shown until a message is set.
        /// </summary>
        public static string messageBonusCoin = string.Empty;
    }
}
