using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One pickable number or sign of the pick screen. Its button calls OnClick; the screen decides
/// whether the click selects or unselects it.
/// </summary>
public class PickElement : MonoBehaviour
{
	public enum Type
	{
		Number,
		Sign
	}

	public delegate void ElementClickedAction(PickElement element, bool forced);

	public event ElementClickedAction OnElementClicked;

	public int id;

	public Type type = Type.Number;

	public Image background;

	public Text label;

	public Color normalColor = Color.white;

	public Color selectedColor = new Color(1f, 0.8f, 0.2f);

	public bool Selected { get; private set; }

	public void Start()
	{
		if (label != null && type == Type.Number)
		{
			label.text = id.ToString();
		}
		UpdateLook();
	}

	public void OnClick()
	{
		if (OnElementClicked != null)
		{
			OnElementClicked(this, false);
		}
	}

	public void Select()
	{
		Selected = true;
		UpdateLook();
	}

	public void Unselect()
	{
		Selected = false;
		UpdateLook();
	}

	private void UpdateLook()
	{
		if (background == null)
		{
			background = GetComponent<Image>();
		}
		if (background != null)
		{
			background.color = Selected ? selectedColor : normalColor;
		}
	}
}
