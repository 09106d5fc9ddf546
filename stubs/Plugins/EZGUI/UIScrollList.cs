// Stand-in for the EZ GUI plug-in: UIScrollList, a list of items scrolled from 0 (top) to 1
// (bottom). CreateItem makes an item from a prefab under the list; the list keeps the items in
// order. Input reaching the list (OnInput, the UI manager's part) goes to its input delegates; a
// drag holds IsDragging until the pointer is released. A tap on an item makes it the selected item
// and calls the list's value changed delegates.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour, IUIObject
{
	[SerializeField]
	protected bool m_controlIsEnabled = true;

	protected List<IUIListObject> items = new List<IUIListObject>();
	protected float scrollPos;
	protected bool isDragging;
	protected EZInputDelegate inputDelegate;
	protected EZValueChangedDelegate changeDelegate;

	public int Count
	{
		get { return items.Count; }
	}

	public float ScrollPosition
	{
		get { return scrollPos; }
		set { ScrollListTo(value); }
	}

	public bool IsDragging
	{
		get { return isDragging; }
	}

	public IUIListObject SelectedItem { get; protected set; }

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public IUIListObject CreateItem(GameObject prefab)
	{
		return CreateItem(prefab, items.Count, null);
	}

	public IUIListObject CreateItem(GameObject prefab, int position, string text)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		IUIListObject item = go.GetComponent(typeof(IUIListObject)) as IUIListObject;
		if (item == null)
		{
			Debug.LogError("UIScrollList " + name + ": prefab " + prefab.name + " holds no list item");
			Destroy(go);
			return null;
		}
		if (text != null)
		{
			item.Text = text;
		}
		InsertItem(item, position);
		return item;
	}

	public void AddItem(IUIListObject item)
	{
		InsertItem(item, items.Count);
	}

	public void InsertItem(IUIListObject item, int position)
	{
		item.gameObject.transform.parent = transform;
		item.AddValueChangedDelegate(ItemTapped);
		items.Insert(Mathf.Clamp(position, 0, items.Count), item);
	}

	public IUIListObject GetItem(int index)
	{
		return index >= 0 && index < items.Count ? items[index] : null;
	}

	public void RemoveItem(int index, bool destroy)
	{
		if (index < 0 || index >= items.Count)
		{
			return;
		}
		IUIListObject item = items[index];
		items.RemoveAt(index);
		item.RemoveValueChangedDelegate(ItemTapped);
		if (SelectedItem == item)
		{
			SelectedItem = null;
		}
		if (destroy)
		{
			Destroy(item.gameObject);
		}
		else
		{
			item.gameObject.transform.parent = null;
		}
	}

	public void RemoveItem(IUIListObject item, bool destroy)
	{
		RemoveItem(items.IndexOf(item), destroy);
	}

	public void ClearList(bool destroy)
	{
		while (items.Count > 0)
		{
			RemoveItem(items.Count - 1, destroy);
		}
	}

	protected void ItemTapped(IUIObject obj)
	{
		SelectedItem = obj as IUIListObject;
		if (changeDelegate != null)
		{
			changeDelegate(this);
		}
	}

	public void ScrollListTo(float pos)
	{
		scrollPos = Mathf.Clamp01(pos);
	}

	/// <summary>
	/// Scrolls so that the item at index is in view; the scroll ends at once whatever the time.
	/// </summary>
	public void ScrollToItem(int index, float scrollTime)
	{
		ScrollListTo(items.Count > 1 ? (float)index / (items.Count - 1) : 0f);
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled)
		{
			return;
		}
		ptr.targetObj = this;
		isDragging = ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG || (isDragging && ptr.active);
		if (inputDelegate != null)
		{
			inputDelegate(ref ptr);
		}
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void RemoveInputDelegate(EZInputDelegate del)
	{
		inputDelegate -= del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate += del;
	}

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate -= del;
	}
}
