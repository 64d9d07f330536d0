/*
 * A purchasable church product with a configured id, price, prestige, kind and optional
 * prerequisite id, plus scene objects that Apply switches on ownership. ChurchDevelopment sells it
 * at ShopPrice and calls Apply both at startup and on purchase.
 */
using System; using UnityEngine; using _Project.Develop.Runtime.Gameplay.Interaction.Actions; using _Project.Develop.Runtime.Gameplay.PneumaticMail;
namespace _Project.Develop.Runtime.Gameplay.Development {
/// <summary>Purchasable church item that toggles its scene objects when bought.</summary>
public sealed class ChurchUnlock : MonoBehaviour {
    public string Id;
    public string Title;
    [Min(1)] public int Price = 100;
    [Min(0)] public int Prestige;
    public ChurchProductKind Kind;
    public string RequiresId;
    public GameObject[] Targets = Array.Empty<GameObject>();
    public GameObject[] Replaces = Array.Empty<GameObject>();
    public CandleTable UpgradedTable;
    public ToggleRotationInteractionAction Door;
    /// <summary>
    /// Takes 60% of the base price, rounded, with a floor of 1; for example, 100 gives 60 and 1
    /// gives 1.
    /// </summary>
    public static int DiscountedShopPrice(int basePrice) { return Mathf.Max(1, Mathf.RoundToInt(basePrice * .6f)); }
    /// <summary>
    /// The product with this one Id pays its full Price, and every other product gets the discount.
    /// </summary>
    public int ShopPrice => Id == "inner_door_3" ? Price : DiscountedShopPrice(Price);
    public bool IsGuestActivity => Kind == ChurchProductKind.Sermon || Kind == ChurchProductKind.Donation || Kind == ChurchProductKind.Offering;
    public void Apply(bool purchased) {
        foreach (var item in Targets) if (item != null) item.SetActive(purchased);
        foreach (var item in Replaces) if (item != null) item.SetActive(!purchased);
        // The linked candle table holds 8 when the product is owned and 4 otherwise.
        if (UpgradedTable != null) UpgradedTable.SetCapacity(purchased ? 8 : 4);
    }
}
}
