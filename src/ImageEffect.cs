using UnityEngine;
using Cyvanor;

/// <summary>
/// One image layer: shows an image's texture on the layer's GUITexture, placed by its ActFix in
/// GuiConfig.BackgroundRect, and runs its move, shake or swap.
/// </summary>
/// <remarks>pixelInset is in screen pixels from the bottom left, so the layer object sits at
/// position 0 with scale 0.</remarks>
class ImageEffect : MonoBehaviour
{
	/// <summary>
	/// Seconds a move takes.
	/// </summary>
	private const float MOVE_TIME = 2.0f;

	/// <summary>
	/// Seconds a shake takes, its swings and its width as a part of the background.
	/// </summary>
	private const float SHAKE_TIME = 0.8f;
	private const int SHAKE_COUNT = 4;
	private const float SHAKE_RATE = 0.02f;

	private ArticleImage _Image;

	private ActFix _Fix;

	private Texture2D _MainTexture;

	private Texture2D _SubTexture;

	/// <summary>
	/// Seconds since the image was set, for move and shake.
	/// </summary>
	private float _Time;

	/// <summary>
	/// Frames since the image was set, for swap (its frames are counted in updates).
	/// </summary>
	private int _Frame;

	/// <summary>
	/// Null hides the layer. The same image again, as a block's image on its next piece, keeps
	/// its motion.
	/// </summary>
	public void Setup(ArticleImage image)
	{
		if (image == null) {
			_Image = null;
			guiTexture.enabled = false;
			return;
		}

		if (image != _Image) {
			_Time = 0.0f;
			_Frame = 0;
		}

		_Image = image;
		_Fix = image.Search<ActFix>() as ActFix;

		// Taken again each time: a cleared texture manager makes new ones.
		TextureManager manager = TextureManager.Singleton();
		_MainTexture = manager.Get(image.Name);
		ActSwap swap = _Fix as ActSwap;
		_SubTexture = (swap != null) ? manager.Get(swap.SubName) : null;

		guiTexture.texture = _MainTexture;
		guiTexture.enabled = (_MainTexture != null);
		Place();
	}

	/// <summary>
	/// True while a move or shake runs; a swap runs on without end.
	/// </summary>
	public bool IsActive()
	{
		if (_Image == null) {
			return false;
		}

		if (_Fix is ActMove) {
			return _Time < MOVE_TIME;
		}
		if (_Fix is ActShake) {
			return _Time < SHAKE_TIME;
		}
		return false;
	}

	private void Update()
	{
		if (_Image == null) {
			return;
		}

		_Time += Time.deltaTime;
		_Frame++;
		// Placed every frame, so the layer follows a later GuiConfig.FitDisplay.
		Place();
	}

	private void Place()
	{
		Rect back = GuiConfig.Singleton().BackgroundRect;
		Vector2 size = GetSize(back);
		Vector2 position = GetPosition(back, size, _Fix.Origin);

		ActMove move = _Fix as ActMove;
		if (move != null) {
			float rate = Mathf.Clamp01(_Time / MOVE_TIME);
			Vector2 destination = GetPosition(back, size, move.Destination);
			position = new Vector2(Mathf.Lerp(position.x, destination.x, rate), Mathf.Lerp(position.y, destination.y, rate));
		}

		ActShake shake = _Fix as ActShake;
		if (shake != null && _Time < SHAKE_TIME) {
			// Swings shrinking by 1 - t² to zero at the end.
			float t = _Time / SHAKE_TIME;
			float delta = back.width * SHAKE_RATE * Mathf.Sin(t * Mathf.PI * 2 * SHAKE_COUNT) * (1.0f - (t * t));
			if (shake.Direction == DirectionType.VERTICAL) {
				position.y += delta;
			} else {
				position.x += delta;
			}
		}

		ActSwap swap = _Fix as ActSwap;
		if (swap != null && _SubTexture != null) {
			// MainFrame frames of the main image, then SubFrame frames of the sub image.
			int cycle = swap.MainFrame + swap.SubFrame;
			bool isSub = cycle > 0 && (_Frame % cycle) >= swap.MainFrame;
			guiTexture.texture = isSub ? _SubTexture : _MainTexture;
		}

		guiTexture.pixelInset = new Rect(position.x, position.y, size.x, size.y);
	}

	/// <summary>
	/// Scales of the background; a scale of 0 follows the texture's aspect (e.g. characters give
	/// only the height).
	/// </summary>
	private Vector2 GetSize(Rect back)
	{
		float width = back.width * _Fix.WidthScale;
		float height = back.height * _Fix.HeightScale;
		if (_MainTexture != null) {
			if (width == 0.0f) {
				width = height * _MainTexture.width / _MainTexture.height;
			}
			if (height == 0.0f) {
				height = width * _MainTexture.height / _MainTexture.width;
			}
		}
		return new Vector2(width, height);
	}

	/// <summary>
	/// Bottom left of the image for an anchor: MORE_* puts that edge on the background's edge,
	/// LEFT/RIGHT/TOP/BOTTOM centre it a quarter in from that side, anything else centres it.
	/// </summary>
	private Vector2 GetPosition(Rect back, Vector2 size, AnchorType anchor)
	{
		float x = back.x + (back.width - size.x) / 2.0f;
		float y = back.y + (back.height - size.y) / 2.0f;
		switch (anchor) {
		case AnchorType.MORE_LEFT: x = back.xMin; break;
		case AnchorType.LEFT: x = back.xMin + back.width / 4.0f - size.x / 2.0f; break;
		case AnchorType.RIGHT: x = back.xMin + back.width * 3.0f / 4.0f - size.x / 2.0f; break;
		case AnchorType.MORE_RIGHT: x = back.xMax - size.x; break;
		case AnchorType.MORE_TOP: y = back.yMax - size.y; break;
		case AnchorType.TOP: y = back.yMin + back.height * 3.0f / 4.0f - size.y / 2.0f; break;
		case AnchorType.BOTTOM: y = back.yMin + back.height / 4.0f - size.y / 2.0f; break;
		case AnchorType.MORE_BOTTOM: y = back.yMin; break;
		}
		return new Vector2(x, y);
	}
}
