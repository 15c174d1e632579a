// The global objects of the characters, in the global objects prefab: CharacterCustomisationGlobal with
// the female and male CharacterCustomisationData assets (a few items of each kind, the amulets the
// gacha bags hold; meshes, materials and thumbnails are blank asset names), the pro dancers (the two
// partners, a pro to buy, and the pro whose dilemmas are owner 0, "PRO1"), the dress levels and the
// rarities' colours.
using System.Collections.Generic;
using UnityEngine;

public static class CharacterObjects
{
	/// <summary>
	/// Builds three separate groups under globalObjects: the customisation global with its two
	/// linked data assets, the pro dancers with one abilities child each, and the dress level and
	/// rarity tables. The look ids that Pro gives each pro must name entries that FemaleData or
	/// MaleData create.
	/// </summary>
	public static void AddGlobalObjects(GameObject globalObjects)
	{
		// The Female and Male links become children of the CharacterCustomisationGlobal object
		// itself, not of globalObjects, and each carries a data asset made by
		// ScriptableObject.CreateInstance.
		CharacterCustomisationGlobal global = Placeholders.Child<CharacterCustomisationGlobal>(globalObjects, "CharacterCustomisationGlobal");
		Placeholders.Set(global, "m_femaleCharCustomisation", Link(global.gameObject, "Female", FemaleData()));
		Placeholders.Set(global, "m_maleCharCustomisation", Link(global.gameObject, "Male", MaleData()));

		// Each Pro call adds a ProDancerAbilities child to this object, named by the pro's id, so
		// the four ids must stay distinct to keep those children apart.
		ProDancers pros = Placeholders.Child<ProDancers>(globalObjects, "ProDancers");
		// The array order is the order the pros are stored in: ALONZO, MARCO, ALIANA, then PRO1.
		Placeholders.Set(pros, "m_proDancersArray", new[]
		{
			Pro(pros, "ALONZO", "Alonzo", ProDancers.ProDancerType.alonzo, "PRODANCER_ALONZO", "HAIRM1", "HEADM1"),
			Pro(pros, "MARCO", "Marco", ProDancers.ProDancerType.malePro, "PRODANCER_MARCO", "HAIRM2", "HEADM2"),
			Pro(pros, "ALIANA", "Aliana", ProDancers.ProDancerType.aliana, "PRODANCER_ALIANA", "HAIR1", "HEAD1"),
			Pro(pros, "PRO1", "Marisol", ProDancers.ProDancerType.femalePro, "PRODANCER_PRO1", "HAIR2", "HEAD2"),
		});
		// An empty array, not null.
		Placeholders.Set(pros, "m_fakeProDancersArray", new ProDancers.ProDancer[0]);

		// The dress levels by copies owned: one gradient of three levels for every rarity.
		DressLevelParameters levels = Placeholders.Child<DressLevelParameters>(globalObjects, "DressLevelParameters");
		// The chained assignment gives all three rarities one and the same StatGradientsBehaviour,
		// so the list set next, and any later change to it, applies to every rarity alike.
		levels.m_dressLevelGradients = levels.m_dressLevelGradientsRare = levels.m_dressLevelGradientsLegendary = levels.gameObject.AddComponent<StatGradientsBehaviour>();
		levels.m_dressLevelGradients.m_gradients = new List<StatGradients.GradientElement> { new StatGradients.GradientElement { m_c = 1 }, new StatGradients.GradientElement { m_c = 2 }, new StatGradients.GradientElement { m_c = 3 } };
		// Called only once the three elements are in the list, because it is handed the list and
		// works on what it holds at that moment.
		StatGradients.CalculatePoints(levels.m_dressLevelGradients.m_gradients);
		RarityDataContainer rarities = Placeholders.Child<RarityDataContainer>(globalObjects, "RarityData");
		// A new dictionary each build, so no entry from an earlier build remains.
		rarities.m_rarityData = new BRIBERO.XDictionary<ItemRarity, RarityDataContainer.RarityData>();
		// Looping over every ItemRarity value gives each rarity an entry, so a lookup by any value
		// of the enum finds a white colour.
		foreach (ItemRarity rarity in System.Enum.GetValues(typeof(ItemRarity)))
			rarities.m_rarityData[rarity] = new RarityDataContainer.RarityData { m_color = Color.white };
	}

	/// <summary>
	/// Puts a CharacterCustomisationLink on a child named name under parent and stores data in its
	/// m_data field.
	/// </summary>
	static CharacterCustomisationLink Link(GameObject parent, string name, CharacterCustomisationData data)
	{
		CharacterCustomisationLink link = Placeholders.Child<CharacterCustomisationLink>(parent, name);
		Placeholders.Set(link, "m_data", data);
		return link;
	}

	// Each pro's abilities by chemistry level: more energy, then extra rehearsal moves.
	static ProDancers.ProDancer Pro(ProDancers pros, string id, string name, ProDancers.ProDancerType type, string inventoryId, string hair, string head)
	{
		// Only alonzo and malePro count as male; every other type takes the female ids. MARCO
		// (malePro) gets EYESM1 and SKINCLRM4, while ALIANA (aliana) gets EYES1 and SKINCLR3.
		bool male = type == ProDancers.ProDancerType.alonzo || type == ProDancers.ProDancerType.malePro;
		ProDancerAbilities abilities = Placeholders.Child<ProDancerAbilities>(pros.gameObject, id);
		// All four pros get the same two abilities, with amounts 1 and 2, each pro on its own
		// component.
		abilities.m_abilities = new[]
		{
			new ProDancerAbility { m_ability = ProDancerAbilityType.HigherEnergyCap, m_amount = 1 },
			new ProDancerAbility { m_ability = ProDancerAbilityType.RehearsalExtraMoves, m_amount = 2 },
		};
		// The thumbnail comes from the id, so ALONZO gives "thumbs/ALONZO". Hair and head come
		// from the caller. The other look ids are the first entries of the matching tables, as
		// SKINCLR3 and EYECLR1 head the female head tables.
		return new ProDancers.ProDancer
		{
			m_id = id, m_name = name, m_proType = type, m_inventoryId = inventoryId, m_thumbnail = "thumbs/" + id,
			m_abilities = abilities,
			m_characterData = new CharacterData { hairId = hair, headId = head, eyesId = male ? "EYESM1" : "EYES1", hairClrId = male ? "HAIRCLRM1" : "HAIRCLR1",
				skinClrId = male ? "SKINCLRM4" : "SKINCLR3", eyesClrId = male ? "EYECLRM1" : "EYECLR1", makeupId = male ? "MAKEUPM1" : "MAKEUP1" },
		};
	}

	/// <summary>
	/// Sets the defaults every recipe shares: the given dance, Common unless a rarity is passed,
	/// the GLOBAL SKU and one thumbnail path. Callers then set only the fields that differ by kind.
	/// </summary>
	static T Item<T>(DanceScript.DanceType dance, ItemRarity rarity = ItemRarity.Common) where T : CustomDataBase, new()
	{
		return new T { m_dance = dance, m_rarity = rarity, m_sku = SKUMode.GLOBAL, m_thumbnail = "thumbnails/blank" };
	}

	static ClothingDataOp.Item Clothes(string id, DanceScript.DanceType dance, ItemRarity rarity, string tags = "", bool unlockedByDefault = false)
	{
		// Clothes is the only helper that passes a rarity through. Every other kind of item stays
		// Common through Item's default.
		ClothingRecipe r = Item<ClothingRecipe>(dance, rarity);
		r.m_outfitTags = tags;
		r.m_unlockedByDefault = unlockedByDefault;
		// The paths come from the id: CLOTHES2 gives "clothes/CLOTHES2_top" and
		// "clothes/CLOTHES2_mat". Every outfit shares the body mesh "clothes/body".
		r.m_name = id; r.m_topMesh = "clothes/" + id + "_top"; r.m_topMaterial = "clothes/" + id + "_mat"; r.m_bodyMesh = "clothes/body";
		return new ClothingDataOp.Item { m_id = id, m_data = r };
	}

	static AccessoryRecipe Accessory(AccessoryPlacement placement, params string[] excludedHairMeshes)
	{
		// The dance is fixed to Quickstep here rather than passed in, so every accessory is a
		// Quickstep Common recipe.
		AccessoryRecipe r = Item<AccessoryRecipe>(DanceScript.DanceType.Quickstep);
		// The paths come from the enum name, so LeftEar gives "accessories/LeftEar" and
		// "accessories/LeftEar_mat". ACCESSORY45 and ACCESSORY2 therefore share both paths.
		r.m_placement = placement; r.m_mesh = "accessories/" + placement; r.m_material = "accessories/" + placement + "_mat";
		// With no hair meshes passed, params gives an empty array, so m_exclusionsArray is empty
		// and never null. The strings must equal a hair recipe's m_mesh: "hair/bun" is the mesh
		// Hair gives HAIR2.
		r.m_exclusionsArray = System.Array.ConvertAll(excludedHairMeshes, m => new AccessoryExclusion(m));
		return r;
	}

	static CharacterCustomisationData FemaleData()
	{
		var quickstep = DanceScript.DanceType.Quickstep;
		CharacterCustomisationData data = ScriptableObject.CreateInstance<CharacterCustomisationData>();
		// The dresses unlocked by default, which a new player owns (the server's starting inventory), and
		// the tutorial's bag shows but for CLOTHES1 and CLOTHES9: CLOTHES1, CLOTHES3 and CLOTHES9.
		data.m_clothes = new ClothingDataOp { m_items = new[] { Clothes("CLOTHES1", quickstep, ItemRarity.Common, "red", true), Clothes("CLOTHES2", DanceScript.DanceType.Jive, ItemRarity.Rare),
			Clothes("CLOTHES3", DanceScript.DanceType.Jive, ItemRarity.Common, "", true), Clothes("CLOTHES9", quickstep, ItemRarity.Common, "", true) } };
		data.m_shoes = new ShoesDataOp { m_items = new[] { Shoes("SHOES1", quickstep), Shoes("SHOES2", DanceScript.DanceType.Jive) } };
		data.m_hair = new HairDataOp
		{
			m_items = new[] { Hair("HAIR1", "hair/long"), Hair("HAIR2", "hair/bun") },
			m_hairColors = new[] { new HairDataOp.HairColor { m_id = "HAIRCLR1", m_data = Item<HairColorRecipe>(quickstep) }, new HairDataOp.HairColor { m_id = "HAIRCLR2", m_data = Item<HairColorRecipe>(quickstep) } },
		};
		// The arguments are the two heads first, then the two skin colours, then the two eye
		// colours. The first skin and eye ids are the ones Pro gives the female pros.
		data.m_head = Head("HEAD1", "HEAD2", "SKINCLR3", "SKINCLR1", "EYECLR1", "EYECLR2");
		data.m_eyes = new EyesDataOp { m_items = new[] { new EyesDataOp.Item { m_id = "EYES1", m_data = Item<EyesRecipe>(quickstep) } } };
		data.m_makeup = Makeup("MAKEUP1", "MAKEUP2");
		// Six amulets, all made by Amulet, kept in this order in the array.
		data.m_amulets = new AmuletDataOp { m_items = new[] { Amulet("AMULET10"), Amulet("AMULET1"), Amulet("AMULET3"), Amulet("AMULET4"), Amulet("AMULET7"), Amulet("AMULET9") } };
		// ACCESSORY1, a tiara, does not go with the bun.
		data.m_accessories = new AccessoryDataOp
		{
			m_jointLookUpTable = new[] { Joint(AccessoryPlacement.LeftEar), Joint(AccessoryPlacement.RightWrist), Joint(AccessoryPlacement.Head) },
			m_items = new[]
			{
				new AccessoryDataOp.Item { m_id = "ACCESSORY45", m_data = Accessory(AccessoryPlacement.LeftEar) },
				new AccessoryDataOp.Item { m_id = "ACCESSORY46", m_data = Accessory(AccessoryPlacement.RightWrist) },
				new AccessoryDataOp.Item { m_id = "ACCESSORY2", m_data = Accessory(AccessoryPlacement.LeftEar) },
				new AccessoryDataOp.Item { m_id = "ACCESSORY1", m_data = Accessory(AccessoryPlacement.Head, "hair/bun") },
			},
		};
		return data;
	}

	static CharacterCustomisationData MaleData()
	{
		var quickstep = DanceScript.DanceType.Quickstep;
		CharacterCustomisationData data = ScriptableObject.CreateInstance<CharacterCustomisationData>();
		// Neither male outfit has tags or is unlocked by default, unlike the female starting
		// dresses.
		data.m_clothes = new ClothingDataOp { m_items = new[] { Clothes("CLOTHESM1", quickstep, ItemRarity.Common), Clothes("CLOTHESM2", quickstep, ItemRarity.Common) } };
		data.m_shoes = new ShoesDataOp { m_items = new[] { Shoes("SHOESM1", quickstep), Shoes("SHOESM3", quickstep) } };
		data.m_hair = new HairDataOp
		{
			m_items = new[] { Hair("HAIRM1", "hair/short"), Hair("HAIRM2", "hair/quiff") },
			m_hairColors = new[] { new HairDataOp.HairColor { m_id = "HAIRCLRM1", m_data = Item<HairColorRecipe>(quickstep) } },
		};
		// SKINCLRM4 and EYECLRM1 come first, matching the ids Pro gives the male pros.
		data.m_head = Head("HEADM1", "HEADM2", "SKINCLRM4", "SKINCLRM3", "EYECLRM1", "EYECLRM2");
		data.m_eyes = new EyesDataOp { m_items = new[] { new EyesDataOp.Item { m_id = "EYESM1", m_data = Item<EyesRecipe>(quickstep) } } };
		data.m_makeup = Makeup("MAKEUPM1", "MAKEUPM2");
		// Empty arrays rather than null give the male data the same shape as the female data, with
		// nothing in it.
		data.m_amulets = new AmuletDataOp { m_items = new AmuletDataOp.Item[0] };
		data.m_accessories = new AccessoryDataOp { m_jointLookUpTable = new AccessoryDataOp.Joint[0], m_items = new AccessoryDataOp.Item[0] };
		return data;
	}

	static ShoesDataOp.Item Shoes(string id, DanceScript.DanceType dance)
	{
		ShoesRecipe r = Item<ShoesRecipe>(dance);
		// The paths come from the id: SHOES1 gives "shoes/SHOES1" and "shoes/SHOES1_mat".
		r.m_mesh = "shoes/" + id; r.m_material = "shoes/" + id + "_mat";
		return new ShoesDataOp.Item { m_id = id, m_data = r };
	}

	static HairDataOp.Item Hair(string id, string mesh)
	{
		HairRecipe r = Item<HairRecipe>(DanceScript.DanceType.Quickstep);
		// The material adds "_mat" to the mesh, so "hair/long" gives "hair/long_mat". Accessory
		// exclusions compare against the mesh string.
		r.m_mesh = mesh; r.m_material = mesh + "_mat";
		return new HairDataOp.Item { m_id = id, m_data = r };
	}

	static HeadDataOp Head(string head1, string head2, string skin1, string skin2, string eye1, string eye2)
	{
		var quickstep = DanceScript.DanceType.Quickstep;
		// Two separate recipes, so each head keeps its own mesh, such as "heads/HEADM1". The mesh
		// is the only field that differs between them.
		HeadRecipe h1 = Item<HeadRecipe>(quickstep), h2 = Item<HeadRecipe>(quickstep);
		h1.m_mesh = "heads/" + head1; h2.m_mesh = "heads/" + head2;
		return new HeadDataOp
		{
			m_items = new[] { new HeadDataOp.Item { m_id = head1, m_data = h1 }, new HeadDataOp.Item { m_id = head2, m_data = h2 } },
			m_skinColorTable = new[] { new HeadDataOp.SkinColor { m_id = skin1, m_data = Item<SkinColorRecipe>(quickstep) }, new HeadDataOp.SkinColor { m_id = skin2, m_data = Item<SkinColorRecipe>(quickstep) } },
			m_eyeColorTable = new[] { new HeadDataOp.EyeColor { m_id = eye1, m_data = Item<EyeColorRecipe>(quickstep) }, new HeadDataOp.EyeColor { m_id = eye2, m_data = Item<EyeColorRecipe>(quickstep) } },
		};
	}

	static MakeupDataOp Makeup(string id1, string id2)
	{
		MakeupRecipe m1 = Item<MakeupRecipe>(DanceScript.DanceType.Quickstep), m2 = Item<MakeupRecipe>(DanceScript.DanceType.Quickstep);
		// Only the materials are set, "makeup/" plus each id; makeup recipes get no mesh.
		m1.m_material = "makeup/" + id1; m2.m_material = "makeup/" + id2;
		return new MakeupDataOp { m_items = new[] { new MakeupDataOp.Item { m_id = id1, m_data = m1 }, new MakeupDataOp.Item { m_id = id2, m_data = m2 } } };
	}

	static AmuletDataOp.Item Amulet(string id)
	{
		AccessoryRecipe r = Item<AccessoryRecipe>(DanceScript.DanceType.Quickstep);
		// Amulets reuse AccessoryRecipe with paths from the id, such as "amulets/AMULET7" and
		// "amulets/AMULET7_mat". No placement or exclusion is set.
		r.m_mesh = "amulets/" + id; r.m_material = "amulets/" + id + "_mat";
		return new AmuletDataOp.Item { m_id = id, m_data = r };
	}

	static AccessoryDataOp.Joint Joint(AccessoryPlacement placement)
	{
		// m_data is the placement name plus "_Joint", such as "Head_Joint". Joints uses the same
		// string to name the child it makes for that placement.
		return new AccessoryDataOp.Joint { m_id = placement, m_data = placement + "_Joint" };
	}

	/// <summary>Where the character's accessories go: the joints the accessory data names, under the character.</summary>
	public static void Joints(GameObject character)
	{
		// Every AccessoryPlacement value gets a child, not only the three in the female joint
		// table. That way every joint name an item can refer to has an object under the character.
		foreach (AccessoryPlacement placement in System.Enum.GetValues(typeof(AccessoryPlacement)))
			Placeholders.Child(character, placement + "_Joint");
	}
}
