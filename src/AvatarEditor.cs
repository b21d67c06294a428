/*
 * Crops a square region out of a texture: Edit fits the texture into a preview image, the user
 * drags and resizes a square viewport over it, and Save maps the viewport back to texture pixels
 * and sends the copied region through TextureScale.Bilinear at 128x128 to the caller's callback.
 * Cancel reports null instead. Show goes through the instance stored by OnAwake, so OnAwake must
 * run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class AvatarEditor : MonoBehaviour, IAwakeable, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	public RectTransform viewport;
	public RawImage image;
	public Vector2 imageMaxSize;
	public Slider slider;
	public float minSize;
	public Texture2D texture;
	private Action<Texture2D> callback;
	/// <summary>
	/// Preview size over texture size; 1 when the texture already fits.
	/// </summary>
	private float ratio;
	private bool dragging;
	private static AvatarEditor self;

	public void OnAwake()
	{
		self = this;
	}

	public void OnStart()
	{ }

	public static void Show(Texture2D texture, float minSize, Action<Texture2D> callback)
	{
		self.Edit(texture, minSize, callback);
	}

	public void Edit(Texture2D texture, float minSize, Action<Texture2D> callback)
	{
		if(texture)
		{
			gameObject.SetActive(true);
			this.texture = texture;
			this.minSize = minSize;
			this.callback = callback;
			image.texture = texture;
			if(texture.width <= imageMaxSize.x && texture.height <= imageMaxSize.y)
			{
				ratio = 1f;
				image.rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
			}
			else
			{
				// The tighter axis decides: a 400x300 limit and an 800x400 texture give min(0.5,
				// 0.75) = 0.5, a 400x200 preview.
				ratio = Mathf.Min(imageMaxSize.x / texture.width, imageMaxSize.y / texture.height);
				image.rectTransform.sizeDelta = new Vector2(texture.width * ratio, texture.height * ratio);
			}
						
			viewport.localPosition = Vector2.zero;
			// Going through 0 forces a value change even if the slider already sat at 1, so its
			// change event still fires.
			slider.value = 0f;
			slider.value = 1f;
		}
	}

	public void Save()
	{
		// Positions are centred on the preview, so adding half the preview size and dividing by it
		// gives a 0..1 fraction: a 100-wide viewport at x 0 on a 400-wide preview gives 0.375 to
		// 0.625, which is x 300 and width 200 on an 800-wide texture.
		var min = new Vector2((viewport.localPosition.x - ((viewport.sizeDelta.x / 2f)) + image.rectTransform.sizeDelta.x / 2f)
												  / image.rectTransform.sizeDelta.x,
				                                  (viewport.localPosition.y - ((viewport.sizeDelta.x / 2f)) + image.rectTransform.sizeDelta.y / 2f)
			                                      / image.rectTransform.sizeDelta.y);
		var max = new Vector2((viewport.localPosition.x + ((viewport.sizeDelta.x / 2f)) + image.rectTransform.sizeDelta.x / 2f)
		                                      / image.rectTransform.sizeDelta.x,
				                                  (viewport.localPosition.y + ((viewport.sizeDelta.x / 2f)) + image.rectTransform.sizeDelta.y / 2f)
                                              / image.rectTransform.sizeDelta.y);
		var x = (int)(min.x * texture.width);
		var y = (int)(min.y * texture.height);
		var width = (int)((max.x - min.x) * texture.width);
		var height = (int)((max.y - min.y) * texture.height);

		var pixels = texture.GetPixels(x, y, width, height);
		var newTexture = new Texture2D(width, height);
		newTexture.SetPixels(pixels);

		TextureScale.Bilinear(newTexture, 128, 128, OnScale);
	}

	/// <summary>
	/// Calls back before hiding and clearing, whereas Cancel hides first.
	/// </summary>
	private void OnScale(Texture2D newTexture)
	{
		if(callback != null)
		{
			callback(newTexture);
		}

		gameObject.SetActive(false);
		texture = null;
		image.texture = texture;
		callback = null;
	}

	public void Cancel()
	{
		gameObject.SetActive(false);
		texture = null;
		image.texture = texture;
		if(callback != null)
		{
			callback(null);
		}
		callback = null;
	}

	public void Scale(float scale)
	{
		if(texture)
		{
			// The side runs from minSize in preview units at 0 to the preview's shorter side at 1:
			// minSize 64, ratio 0.5 and a 400x200 preview give 32 to 200.
			viewport.sizeDelta = new Vector2(Mathf.Lerp(minSize * ratio, Mathf.Min(image.rectTransform.sizeDelta.x, image.rectTransform.sizeDelta.y), scale),
			                                 Mathf.Lerp(minSize * ratio, Mathf.Min(image.rectTransform.sizeDelta.x, image.rectTransform.sizeDelta.y), scale));
			SetViewportPosition(viewport.localPosition);
		}
	}

	private void SetViewportPosition(Vector2 newPosition)
	{
		// The centre may move half the size difference each way, keeping the viewport inside the
		// image; a 400-wide image and 200-wide viewport allow -100 to 100.
		Vector2 limits = new Vector2(image.rectTransform.sizeDelta.x / 2f - viewport.sizeDelta.x / 2f, image.rectTransform.sizeDelta.y / 2f - viewport.sizeDelta.y / 2f);
		viewport.localPosition = new Vector2(newPosition.x > limits.x ? limits.x : (newPosition.x < -limits.x ? -limits.x : newPosition.x),
		                                     newPosition.y > limits.y ? limits.y : (newPosition.y < -limits.y ? -limits.y : newPosition.y));
	}

	public void OnDrag(PointerEventData eventData)
	{
		if(dragging)
			SetViewportPosition(viewport.localPosition + (Vector3)eventData.delta);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// Only drags that start on the viewport itself move it.
		if(eventData.pointerCurrentRaycast.gameObject == viewport.gameObject)
		{
			dragging = true;
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		dragging = false;
	}
}
