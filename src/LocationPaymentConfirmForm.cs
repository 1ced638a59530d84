/// <summary>
/// A payment confirmation form that passes every dependency to its base form and reports Location
/// as its scene.
/// </summary>
internal class LocationPaymentConfirmForm : PaymentConfirmForm
{
    public LocationPaymentConfirmForm(FormManager lobbyManager, NetworkManager networkManager, EntityManager entityManager, PlayerPersistentData playerData, IInAppPurchaseManager inAppPurchasing) : base(lobbyManager, networkManager, entityManager, playerData, inAppPurchasing)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Location; }
    }
}
