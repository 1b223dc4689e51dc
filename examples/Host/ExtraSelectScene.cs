// The ExtraSelect scene (bonus-story select screen) as the Unity scene holds it for ExtraStoryController.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class ExtraSelectScene
{
	/// <summary>
	/// The scene's objects under one inactive root, woken together at the end. The atlases the
	/// screen reads from persistentDataPath (downloaded by the home screen, not in this project) are
	/// blank placeholder bundles written here, named from the server's story list (one more request).
	/// </summary>
	public static void Build()
	{
		WriteBlankBundles();
		Prefab("LoadingAnimation").AddComponent<UISprite>();
		CharaPanelPrefab();

		GameObject root = new GameObject("UI Root");
		root.SetActive(false);
		Child(root, "Camera").AddComponent<Camera>();
		ExtraStoryController controller = Child(root, "ExtraStoryController").AddComponent<ExtraStoryController>();
		Child(root, "Atlas").AddComponent<UIAtlas>();
		for (int i = 0; i < 7; i++) {
			GameObject tab = Child(root, "ButtonMenu" + i);
			tab.AddComponent<UISprite>();
			Button(tab, () => controller.OnPressMenuButton(tab));
		}
		Button(Sprite(root, "ButtonHome"), controller.OnPressHomeButton);

		GameObject scrollView = Child(root, "ScrollView");
		scrollView.AddComponent<UIPanel>();
		scrollView.AddComponent<BoxCollider>();
		Child(scrollView, "PanelMoveList").AddComponent<UIGrid>();

		GameObject detail = Child(root, "PanelCharaDetail");
		detail.AddComponent<UIPanel>();
		Sprite(detail, "ImageDetailBg");
		for (int i = 0; i < 3; i++) {
			Button(Sprite(detail, "ButtonCharaPrice" + i), controller.OnPressCharaDetailPrice);
		}
		Button(Sprite(detail, "ButtonReturn"), controller.OnPressReturnButton);

		Button(Sprite(root, "ImageTuto"), controller.OnPressTuto);
		Sprite(root, "LoadingBg");
		Child(root, "WebViewTypeDefault").AddComponent<VLWebViewController>();
		root.SetActive(true);
	}

	/// <summary>The tabs (the selected one's sprite ends "_on"), each shown panel, the detail view, tutorial, loading overlay and last purchase (the web view is in the common part).</summary>
	public static IEnumerable<string> Describe()
	{
		List<string> lines = new List<string>();
		lines.Add("tabs: " + string.Join(" ", Enumerable.Range(0, 7).Select(i => Describe(Find("ButtonMenu" + i)))));
		foreach (GameObject panel in EngineHost.Objects.Where(o => o.name.StartsWith("CharaPanel") && o.activeInHierarchy)) {
			lines.Add(panel.name + ": " + string.Join(" ", panel.transform.Cast<Transform>().Select(t => Describe(t.gameObject))));
		}
		GameObject detail = Find("PanelCharaDetail");
		if (detail != null && detail.activeInHierarchy) {
			lines.Add("detail: " + string.Join(" ", detail.transform.Cast<Transform>().Select(t => Describe(t.gameObject))));
		}
		lines.Add("tutorial: " + Shown(Find("ImageTuto")) + ", loading: " + Shown(Find("LoadingBg")));
		if (VLPurchasePrefs.ProductNumber != "") {
			lines.Add("purchase: " + VLPurchasePrefs.ProductNumber + " item " + VLPurchasePrefs.ItemId
				+ ", billing answers " + VLPurchasePrefs.ReturnObjectName + "." + VLPurchasePrefs.ReturnMethodName);
		}
		return lines;
	}

	static void WriteBlankBundles()
	{
		string ext = "." + VLSiteData.Site.AssetExtension;
		List<string> names = new List<string> { "DlExtraStory" };
		VLExtraSelectDto dto = VLScene.ExtraSelect.Dao.Call() as VLExtraSelectDto;
		if (dto != null) {
			names.AddRange(dto.GetStoryList(VLExtraGenre.All).Select(story => story.Atlas));
		}
		foreach (string name in names) {
			string path = Path.Combine(Application.persistentDataPath, name + ext);
			if (!File.Exists(path)) {
				File.WriteAllBytes(path, new byte[0]);
			}
		}
	}

	/// <summary>One story's panel: the story image, album, price, order, intro and bought-mark sprites.</summary>
	static void CharaPanelPrefab()
	{
		GameObject panel = Prefab("ExtraStoryPanelChara");
		panel.AddComponent<UIPanel>();
		foreach (string name in new[] { "ButtonChara", "ButtonAlbum", "ButtonPrice", "ButtonCharaIntro" }) {
			Sprite(panel, name).AddComponent<UIButton>();
		}
		Sprite(panel, "ImageOrder");
		Sprite(panel, "ImageBuyOk");
		panel.transform.Find("ButtonAlbum").localPosition = new Vector3(0, -190, 0);
	}

	/// <summary>A prefab that Resources.Load("Prefabs/" + name) returns (the loading animation is shared with FullWebView).</summary>
	internal static GameObject Prefab(string name)
	{
		GameObject prefab = new GameObject(name);
		EngineHost.RegisterResource("Prefabs/" + name, prefab);
		return prefab;
	}

	internal static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static GameObject Sprite(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<UISprite>();
		return go;
	}

	/// <summary>The button's inspector onClick: the controller's handler.</summary>
	static void Button(GameObject go, EventDelegate.Callback onClick)
	{
		EventDelegate.Add(go.AddComponent<UIButton>().onClick, onClick);
	}

	internal static GameObject Find(string name)
	{
		return EngineHost.Objects.FirstOrDefault(o => o.name == name);
	}

	static string Shown(GameObject go)
	{
		return go != null && go.activeInHierarchy ? "shown" : "hidden";
	}

	/// <summary>name=sprite@atlas, and whether its button is off or it is moved out of view.</summary>
	static string Describe(GameObject go)
	{
		if (go == null) {
			return "?";
		}
		UISprite sprite = go.GetComponent<UISprite>();
		string text = go.name + "=" + (sprite == null ? "" : sprite.spriteName + "@" + (sprite.atlas == null ? "none" : sprite.atlas.name));
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.enabled) {
			text += "(disabled)";
		}
		if (Mathf.Abs(go.transform.localPosition.y) >= 500) {
			text += "(out of view)";
		}
		return text;
	}
}
