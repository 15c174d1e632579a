// The developer options scene, loaded with the dev build's scenes: the dev menu that opens on the
// debug key, its menus and their entries, wired to the dev functions as the scene's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class DevOptionsSceneBuilder
{
	public static void Build(Scene scene)
	{
		// Every menu and the two function objects are placed under the package's object. Finish is
		// called last, once all items are wired.
		ScenePackage package = Placeholders.Package(scene);
		DevOptionsMenu menu = Placeholders.Child<DevOptionsMenu>(package.gameObject, "DevOptionsMenu");
		DevDebugFunctions functions = Placeholders.Child<DevDebugFunctions>(package.gameObject, "DevDebugFunctions");

		// Both sub-menus are built before the root, so the root's entries can pass them to
		// PushDevMenu as arguments.
		ScrollListPopulator days = Menu(package.gameObject, "DaysMenu", "Skip Days");
		// The days are listed Monday to Sunday by hand, because DayOfWeek itself starts at Sunday.
		// Each label and method name is built from the day: Friday gives "Skip To Friday", which
		// calls SkipToFriday.
		foreach (DayOfWeek day in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday })
			Item(days, "Skip To " + day, functions, "SkipTo" + day);
		// Every sub-menu ends with Back, which calls PopDevMenu on the menu object instead of a
		// dev function.
		Item(days, "Back", menu, "PopDevMenu");

		ScrollListPopulator scenes = Menu(package.gameObject, "ScenesMenu", "Scenes");
		Item(scenes, "Map", functions, "LoadMapScene");
		Item(scenes, "Training", functions, "LoadTrainingScene");
		Item(scenes, "Live Show", functions, "LoadLiveShow");
		Item(scenes, "Back", menu, "PopDevMenu");

		ScrollListPopulator root = Menu(package.gameObject, "RootMenu", "Dev Options");
		Item(root, "Skip Tutorial", functions, "callFtueStoreStateDisable");
		Item(root, "Restart Tutorial", functions, "callFtueStoreStateEnable");
		Item(root, "Add 10 Energy", functions, "AddEnergy", 10);
		Item(root, "Add 1000 Fans", functions, "AddFans", 1000);
		// The populator itself is the argument, so PushDevMenu receives the days menu built above.
		Item(root, "Skip Days", menu, "PushDevMenu", days);
		Item(root, "Scenes", menu, "PushDevMenu", scenes);
		Item(root, "Close", menu, "CloseDevMenu");
		// Only this menu is stored as the root. The sub-menus are reached only through the two
		// push entries.
		menu.m_rootMenu = root;

		Placeholders.Finish(scene);
	}

	/// <summary>A menu: its canvas with the heading, the content panel and the inactive button template.</summary>
	static ScrollListPopulator Menu(GameObject parent, string name, string heading)
	{
		// Each menu gets its own new item list, which Item fills afterwards.
		ScrollListPopulator menu = Placeholders.Child<ScrollListPopulator>(parent, name);
		menu.m_heading = heading;
		menu.m_itemList = new List<ScrollListItem>();
		menu.m_canvas = Placeholders.Child<Canvas>(menu.gameObject, "Canvas");
		menu.m_headingText = Placeholders.Child<Text>(menu.m_canvas.gameObject, "Heading");
		menu.m_contentPanel = Placeholders.Child(menu.m_canvas.gameObject, "Content").transform;
		menu.m_referenceButton = Button(menu.m_canvas.gameObject);
		return menu;
	}

	static GameObject Button(GameObject parent)
	{
		ScrollListButton button = Placeholders.Child<ScrollListButton>(parent, "ReferenceButton");
		// Left inactive, so the template never shows on its own.
		button.gameObject.SetActive(false);
		button.m_button = button.gameObject.AddComponent<Button>();
		// The click goes to the button's own OnClickWrapper, not straight to a dev function.
		Placeholders.Wire(button.m_button.onClick, button, "OnClickWrapper");
		button.m_text = Placeholders.Child<Text>(button.gameObject, "Text");
		button.m_imageBoolOn = Placeholders.Child<Image>(button.gameObject, "BoolOn");
		button.m_imageBoolOff = Placeholders.Child<Image>(button.gameObject, "BoolOff");
		return button.gameObject;
	}

	static void Item(ScrollListPopulator menu, string text, UnityEngine.Object target, string method, object argument = null)
	{
		// Every entry is an Action button with its own new click event, so wiring one entry never
		// adds a listener to another. The argument stays null for entries that take none, such as
		// Back and Close.
		var item = new ScrollListItem { m_text = text, m_type = ScrollListButton.ButtonType.Action, m_thingToDo = new Button.ButtonClickedEvent() };
		Placeholders.Wire(item.m_thingToDo, target, method, argument);
		menu.m_itemList.Add(item);
	}
}
