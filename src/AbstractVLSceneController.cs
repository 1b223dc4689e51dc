/*
 * Base for scene MonoBehaviours: Unity's Awake, Start and Update run shared setup (frame rate,
 * menu music) and then call the subclass hooks. MoveScene and GetDto share a static table keyed by
 * scene name, so a DTO fetched before a scene loads is read by that scene's controller. A scene
 * opened directly fetches its own DTO.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * 
 * 画面の基底クラス
 * Awake/Start/UpdateでOnAwake/OnStart/OnUpdateを呼ぶ
 * 
 */
public abstract class AbstractVLSceneController : MonoBehaviour
{
	private const int FRAME_RATE = 30;
	private const string WEB_VIEW_TYPE_DEFAULT_NAME = "WebViewTypeDefault";

	//遷移先の画面のDTO(画面名ごと)
	private static Dictionary<string, object> _DtoTable = new Dictionary<string, object>();

	//共通処理を飛ばすか
	protected virtual bool IsCommonAwakeSkip { get { return false; } }
	protected virtual bool IsCommonStartSkip { get { return false; } }
	protected virtual bool IsCommonUpdateSkip { get { return false; } }
	//共通のStartでメニューBGMを鳴らすか
	protected virtual bool EnableBgm { get { return true; } }

	protected void Awake()
	{
		if (!IsCommonAwakeSkip) {
			Application.targetFrameRate = FRAME_RATE;
		}
		OnAwake();
	}

	protected void Start()
	{
		// Music plays only when the common start is not skipped and EnableBgm is true.
		if (!IsCommonStartSkip && EnableBgm) {
			TinySoundPlayer.Singleton().Play();
		}
		OnStart();
	}

	// 共通の毎フレーム処理は今はない
	protected void Update()
	{
		OnUpdate();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnUpdate()
	{
	}

	//Daoがあれば先に呼んでDTOを取っておき、画面を読み込む
	protected void MoveScene(IVLScene scene)
	{
		if (scene.Dao != null) {
			// Stored even when Call returns null, so GetDto later finds the entry and does not
			// call again.
			_DtoTable[scene.Name] = scene.Dao.Call();
		}
		Application.LoadLevel(scene.Name);
	}

	//取っておいたDTO、無ければ(直接開いた画面)Daoを呼ぶ
	protected T GetDto<T>(IVLScene scene)
	{
		object dto;
		// With no stored entry and no Dao, dto stays null before the cast.
		if (!_DtoTable.TryGetValue(scene.Name, out dto) && scene.Dao != null) {
			dto = scene.Dao.Call();
			_DtoTable[scene.Name] = dto;
		}
		return (T)dto;
	}

	//Daoを呼んで結果を渡す
	protected void CallDao<T>(AbstractVLCgiDao dao, Action<T> callback)
	{
		// A failed call passes null to the callback.
		callback((T)dao.Call());
	}

	//画面のWebViewTypeDefaultでURLを開く
	protected void OpenWebViewTypeDefault(string url)
	{
		GameObject webView = GameObject.Find(WEB_VIEW_TYPE_DEFAULT_NAME);
		webView.SendMessage("SendCreateWebView");
		webView.SendMessage("SendSetWebViewUrl", url);
		webView.SendMessage("SendSetWebViewVisible", true);
	}
}
