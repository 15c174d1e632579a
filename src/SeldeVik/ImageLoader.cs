using UnityEngine;
using UnityEngine.UI;

namespace SeldeVik
{
	/// <summary>
	/// Shows the image at imageURL in uiImage once it has loaded (the placeholder sprite until
	/// then). imageURL may be any FileLoader URL or an image name of the Database. square crops the
	/// picture to its centre square; a targetHeight above 0 sizes the image to that height at the
	/// picture's aspect ratio.
	/// </summary>
	public class ImageLoader : MonoBehaviour
	{
		public Image uiImage;
		public string imageURL;
		public float targetHeight = 0f;
		public bool square = true;
		public PopupResources popupResources;

		void Start()
		{
			load();
		}

		public void load()
		{
			if (uiImage == null || string.IsNullOrEmpty(imageURL)) {
				return;
			}
			if (uiImage.sprite == null && popupResources != null) {
				uiImage.sprite = popupResources.m_placeholderImage;
			}
			FileLoader loader = new FileLoader();
			Database db = BratazoEngine.instance.database;
			loader.fileUrl = db != null ? db.getImage(imageURL) : imageURL;
			loader.run(FileLoader.CbType.TEXTURE, delegate (object o) {
				show((Texture2D) o);
				return null;
			});
		}

		private void show(Texture2D t)
		{
			// The popup may have closed while the image loaded.
			if (uiImage == null || t == null || t.width <= 0 || t.height <= 0) {
				return;
			}
			Rect r = new Rect(0f, 0f, t.width, t.height);
			if (square) {
				float side = Mathf.Min(t.width, t.height);
				r = new Rect((t.width - side) / 2f, (t.height - side) / 2f, side, side);
			}
			uiImage.sprite = Sprite.Create(t, r, new Vector2(0.5f, 0.5f));
			if (targetHeight > 0f) {
				uiImage.rectTransform.sizeDelta = new Vector2(targetHeight * r.width / r.height, targetHeight);
			}
		}
	}
}
