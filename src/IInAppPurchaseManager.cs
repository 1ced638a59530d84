/*
 * Abstract purchase manager with one shared instance. Instance creates an InAppPurchaseManagerStub
 * on first read unless SetInstance has already installed another implementation. Subclasses
 * implement the two purchase entry points and the currency form, while Start and GetPriceFormatted
 * have empty defaults.
 */
using UnityEngine;

abstract class IInAppPurchaseManager
{
  private static IInAppPurchaseManager instance = null;

  public static IInAppPurchaseManager Instance
  {
    get
    {
      if (instance == null)
      {
        instance = new InAppPurchaseManagerStub();
      }
      return instance;
    }
  }
  /// <summary>
  /// Replaces the shared instance; passing null makes the next Instance read create a new stub.
  /// </summary>
  public static void SetInstance(IInAppPurchaseManager theInstance)
  {
    instance = theInstance;
  }

  public virtual void Start()
  {
  }
  public abstract bool BuyFromLobby(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint);
  public virtual string GetPriceFormatted(int pointId, string pointType, string pointCurrency)
  {
    // Returns an empty string unless a subclass overrides it.
    return string.Empty;
  }

  public abstract void BuyFromLocation(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint);
  public abstract void ShowCurrencyForm(string pointType);
}
/// <summary>
/// Fallback used when no other manager is installed: each call only logs that it is not
/// implemented, and BuyFromLobby returns false so callers see no purchase made.
/// </summary>
class InAppPurchaseManagerStub : IInAppPurchaseManager
{
  public override bool BuyFromLobby(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint)
  {
    ILogger.Instance.Send("InAppPurchaseManagerStub: BuyFromLobby(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint) not implemented");
    return false;
  }

  public override void BuyFromLocation(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint)
  {
    ILogger.Instance.Send("InAppPurchaseManagerStub: BuyFromLocation(int pointId, int pointPrice, int pointBase, int pointSumm, string pointBonus, string pointMaker, string pointCurrency, string pointName, string pointImage, string pointType, string externPoint) not implemented");
  }

  public override void ShowCurrencyForm(string pointType)
  {
    ILogger.Instance.Send("InAppPurchaseManagerStub: ShowCurrencyForm(string pointType) not implemented");
  }
}
