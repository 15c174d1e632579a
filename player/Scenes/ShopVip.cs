// The map's VIP: the VIP bar (not VIP / VIP with its time left), the VIP panel (cost, buy
// through the purchase panels, back), and the gacha manager that offers the free bag to others and
// the VIP's free bag (its button opens it, its timer counts down to the next) to VIPs.
using UnityEngine;
using UnityEngine.UI;

public static class ShopVip
{
	public static void Add(GameObject package, GameObject panels)
	{
		GameObject vip = Placeholders.Child(package, "VIP");
		VIPBar bar = Placeholders.Child<VIPBar>(vip, "VIPBar");
		GameObject notVip = Placeholders.Child(bar.gameObject, "NotVIP");
		Placeholders.Set(bar, "m_notVIP", notVip);
		GameObject isVip = Placeholders.Child(bar.gameObject, "IsVIP");
		Placeholders.Set(bar, "m_VIP", isVip);
		TimerI2Renderer timer = Placeholders.Child<TimerI2Renderer>(isVip, "TimeLeft");
		timer.gameObject.AddComponent<I2Tags>();
		timer.m_text = timer.gameObject.AddComponent<Text>();
		timer.m_whichTimer = TimerI2Renderer.WhichTimer.VIPStatus;

		GameObject panel = Placeholders.Child(vip, "VIPPanel");
		panel.SetActive(false);
		Placeholders.Wire(notVip.AddComponent<Button>().onClick, panel, "SetActive", true);
		Placeholders.Wire(isVip.AddComponent<Button>().onClick, panel, "SetActive", true);
		VIPInfo info = panel.AddComponent<VIPInfo>();
		Placeholders.Set(info, "m_costText", Placeholders.Child<Text>(panel, "Cost"));
		Button back = Placeholders.Child<Button>(panel, "BackButton");
		Placeholders.Wire(back.onClick, panel, "SetActive", false);
		Placeholders.Set(info, "m_backButton", back);
		Placeholders.Set(info, "m_vipBar", bar);
		Placeholders.Set(info, "m_panelDataObject", panels);
		Placeholders.Wire(Placeholders.Child<Button>(panel, "BuyButton").onClick, info, "TriggerPurchaseVIP");

		// The bags the gacha manager shows or hides: the free bag for others, the VIP's free bag for VIPs.
		Transform pick = package.transform.Find("Gacha/GachaPick");
		GachaTrigger vipBag = Placeholders.Child<GachaTrigger>(pick.gameObject, "VIPBag");
		vipBag.m_gachaType = GachaType.VIPFree;
		MapSceneBuilder.FreeBag(vipBag);
		vipBag.gameObject.SetActive(false);
		GachaManager manager = Placeholders.Child<GachaManager>(pick.parent.gameObject, "GachaManager");
		Placeholders.Set(manager, "m_managedGachas", new[]
		{
			new GachaManager.ManagedGachaUI { m_gachaType = GachaType.Free, m_selectionObject = pick.Find("FreeBag").gameObject },
			new GachaManager.ManagedGachaUI { m_gachaType = GachaType.VIPFree, m_selectionObject = vipBag.gameObject },
		});
	}
}
