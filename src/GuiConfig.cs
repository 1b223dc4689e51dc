/*
 * Scene component that sizes the GUI to the screen. Start derives button sizes and spacing from
 * the screen width, caps the frame rate and finds the camera_ngui camera. FitDisplay then fits the
 * splash image's aspect ratio to the screen according to the game config, points every listed
 * camera at that area, and derives the text area, mask strip and font sizes from its height. Other
 * code reaches the component through Singleton.
 */
using UnityEngine;

/**
 * ゲーム設定に応じて画面レイアウト(背景・カメラ・テキスト領域・フォントサイズ)を決める設定クラス。
 * レイアウトの調整の際はシーンにあるのをいじることを推奨。
 */
public class GuiConfig : MonoBehaviour
{
	private static GuiConfig _Instance;

	public Camera[] Cameras;	// cameras for background and main text

	public Texture2D SplashImage;	// background - アスペクト比の基準
	public Texture2D MaskImage;	// default nothing

	// font object
	public Font DefaultFont;

	public static GuiConfig Singleton() {
		if (_Instance == null) {
			// Found on first call and cached; null when no GuiConfig is in the scene.
			_Instance = (GuiConfig)GameObject.FindObjectOfType(typeof(GuiConfig));
		}
		return _Instance;
	}

	public int BigFontSize { get; private set; }

	public int FontSize { get; private set; }

	public int MiniFontSize { get; private set; }

	public int ButtonHeight { get; private set; }

	public int ButtonWidth { get; private set; }

	public int CloseButtonSize { get; private set; }

	public int Space { get; private set; }

	public int Padding { get; private set; }	// 外周

	// 表示テキスト領域を指定する
	public Rect TextAreaRect { get; set; }

	// ぼかし領域
	public Rect TextMaskRect { get; set; }

	// FitDisplay()用の背景矩形を保持する共通パラメータ
	public Rect BackgroundRect { get; private set; }

	// カメラ用のビューポート矩形(画面に対する割合)
	public Rect CameraRect { get; private set; }

	public Camera NguiCamera { get; private set; }

	// Use this for initialization
	void Start()
	{
		// configurations
		ButtonWidth = (int)(Screen.width * 0.10);
		// Everything here scales with screen width; a 1280-pixel screen gives ButtonWidth 128,
		// ButtonHeight 64, CloseButtonSize 76, Space 25 and Padding 38.
		ButtonHeight = (int)(Screen.width * 0.05);
		CloseButtonSize = (int)(Screen.width * 0.06);
		Space = (int)(Screen.width * 0.02);
		Padding = (int)(Screen.width * 0.03);

		// frames per second
		Application.targetFrameRate = 30;

		// Needs a GameObject named camera_ngui with a Camera component in the scene.
		NguiCamera = GameObject.Find("camera_ngui").GetComponent<Camera>();
	}

	/**
	 * 1.0r475-
	 * ゲーム設定に応じた画面表示
	 * 背景・カメラ・テキスト領域・フォントサイズを画面に合わせる
	 */
	public void FitDisplay(Melvemex.GameConfig config)
	{
		Vector2 ratio = new Vector2(SplashImage.width, SplashImage.height);	// スプラッシュ画像のwidthとheightサイズ
		// A 1280x720 splash on a 1440x720 screen with HEIGHT gives a rect 1280 wide starting at x
		// 80, centred with equal bars on both sides.
		if (config.DisplayFit == Melvemex.GameConfig.DisplayFitCode.HEIGHT) {
			// 高さを合わせる
			float per_width = Screen.height * ratio.x / ratio.y;
			BackgroundRect = new Rect((Screen.width - per_width)/2f, 0f, per_width, Screen.height);
		}
		else if (config.DisplayFit == Melvemex.GameConfig.DisplayFitCode.WIDTH) {
			// 幅を合わせる
			float per_height = Screen.width * ratio.y / ratio.x;
			BackgroundRect = new Rect(0f, (Screen.height - per_height)/2f, Screen.width, per_height);
		}
		else if (config.DisplayFit == Melvemex.GameConfig.DisplayFitCode.NONE || config.DisplayFit == Melvemex.GameConfig.DisplayFitCode.WIDTH_HEIGHT) {
			// else DEFAULT
			BackgroundRect = new Rect(0f, 0f, Screen.width, Screen.height);
		}
		// CameraRect is the background as screen fractions; the example above gives about 0.056,
		// 0, 0.889, 1. A fit code not handled above keeps the previous BackgroundRect.
		CameraRect = new Rect(BackgroundRect.xMin/Screen.width, BackgroundRect.yMin/Screen.height
			, BackgroundRect.width/Screen.width, BackgroundRect.height/Screen.height);
		for (int i = 0; i < Cameras.Length; i++) {
			Cameras[i].rect = CameraRect;
		}

		// set layout to default
		int w = (int) (BackgroundRect.height * 1.1f);
		int h = (int) (BackgroundRect.height * 0.25f);
		// The text area is 1.1 times the background height wide and a quarter of it tall, centred
		// on the screen and resting on the background's bottom edge; a 720-high background at y 0
		// gives 792 by 180 at y 540.
		TextAreaRect = new Rect((Screen.width - w) / 2, BackgroundRect.yMax - h, w, h);
		// The mask spans the full screen width at the text area's height.
		TextMaskRect = new Rect(0, TextAreaRect.y, Screen.width, TextAreaRect.height);

		// font sizes
		BigFontSize = (int) (BackgroundRect.height * 0.07f);
		// Font sizes follow the background height, e.g. 720 gives 50, 36 and 28.
		FontSize = (int) (BackgroundRect.height * 0.05f);
		MiniFontSize = (int) (BackgroundRect.height * 0.04f);

		Melvemex.Log.Singleton().Info = "FontSize=" + FontSize + ", MiniFontSize=" + MiniFontSize;
	}

	/**
	 * GetAdjustScale()
	 * カメラ矩形に応じたスケールを返す(各軸とも最低1)
	 */
	public Vector3 GetAdjustScale()
	{
		// Camera fractions are at most 1 when the background fits the screen, giving 1 on that
		// axis; only an overflowing axis grows, e.g. a width fraction of 1.2 gives 1.2.
		return new Vector3(Mathf.Max(1f, CameraRect.width), Mathf.Max(1f, CameraRect.height), 0f);
	}
}
