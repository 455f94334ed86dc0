/// <summary>
/// The fairies. Each indexes the seven slots of GameState.FairiesBought and
/// FairyPurchase.FairyPriceList; None is no slot. Aisha (1) is owned and chosen by default, and
/// the five fairies sold for cash all have a slot. Left out: Tecna sits in slot 0, below Bloom,
/// so the fairy pack (ShopPanel, Bloom .. Roxy) and CheckFairyPack (Bloom .. 6) pass her by.
/// </summary>
public enum WinxFairy
{
	None = -1,
	Tecna = 0,
	Aisha = 1,
	Bloom = 2,
	Stella = 3,
	Flora = 4,
	Musa = 5,
	Roxy = 6
}
