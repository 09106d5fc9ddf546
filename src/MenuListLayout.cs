/*
 * Arranges child menu elements in a line along one axis and runs their bring-in and dismiss
 * transitions as a staggered cascade. Children register themselves, and the list is re-sorted by
 * position on each registration, so iteration follows layout order along the chosen axis.
 * RepositionElements spaces the children at a fixed separation and can step past the extent of
 * nested layouts. BringIn and Dismiss run coroutines when the object is active in the hierarchy
 * and fall back to the immediate versions otherwise. The lookup methods walk the same ordered
 * list, recursing into nested layouts, to find the first, last, next and previous elements.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MenuListLayout : MenuElementBase
{
    /// <summary>
    /// Static switch for the verbose dismiss logging; while it is false those log calls are
    /// skipped.
    /// </summary>
    private static bool displayDismissDebugOutput = false;
    
    private enum Anchor
    {
        Top_Left,
        Center,
        Bottom_Right
    }

    public enum TransistionOrder
    {
        ChildrenThenThis,
        ThisThenChildren,
        Simultanious
    }

    public enum Orientation
    {
        X,
        Y,
        Z
    }

	[SerializeField]
	private float separation;

    [SerializeField]
    private bool separateChildContainers;
    [SerializeField]
    public Orientation _orientaiton = Orientation.Y;
    [SerializeField]
	private float _transitionInGap;
    [SerializeField]
    private float _transitionOutGap;
    [SerializeField]
    private bool reverseOutOrder;
    [SerializeField]
    private TransistionOrder dismissTransistionOrder = TransistionOrder.ChildrenThenThis;

	[SerializeField]
	private MenuElement _defaultSelectedElement;
    /// <summary>
    /// Children in layout order, re-sorted by RegisterChild and UnregisterChild and handed out
    /// directly by SortedMenuElementBases.
    /// </summary>
    protected List<MenuElementBase> _orderedMenuElements = new List<MenuElementBase>();

    protected List<MenuElementBase> orderedMenuElements
    {
        get
        {
            return _orderedMenuElements;
        }
    }

    /// <summary>
    /// Counts only MenuElement entries and descends into nested layouts. Other MenuElementBase
    /// children add nothing.
    /// </summary>
    public int numElementsRecursive
    {
        get
        {
            int numElements = 0;
            foreach(MenuElementBase el in _orderedMenuElements)
            {
                if (el is MenuElement)
                    numElements++;
                if (el is MenuListLayout)
                    numElements += (el as MenuListLayout).numElementsRecursive;
            }

            return numElements;
        }
    }

    /// <summary>
    /// Scans backwards, and the first MenuElement or nested layout found decides the result, even
    /// when the nested call returns null. A nested layout on the same axis gives its last element;
    /// one on a different axis gives its first.
    /// </summary>
    public MenuElement GetLastMenuElement()
    {
        for (int i = _orderedMenuElements.Count - 1; i >= 0; i--)
        {
            MenuElementBase el = _orderedMenuElements[i];
            if (el is MenuElement)
                return el as MenuElement;
            if (el is MenuListLayout)
            {
                MenuListLayout lay = el as MenuListLayout;
                if (_orientaiton == lay._orientaiton)
                    return lay.GetLastMenuElement();
                else
                    return lay.GetFirstMenuElement();
            }
        }

        return null;
    }

    public MenuElement GetDefaultSelectedElement()
    {
        // The configured default is used only when it is selectable and enabled. Otherwise the
        // first selectable element in layout order is returned, which may be null.
        if (_defaultSelectedElement != null && _defaultSelectedElement.IsSelectable && _defaultSelectedElement.elementEnabled)
            return _defaultSelectedElement;
            
        return GetFirstMenuElement(true); ;
    }

    /// <summary>
    /// Nested layouts are searched with the same filter and skipped when they yield nothing, so the
    /// search moves on to later siblings.
    /// </summary>
    public MenuElement GetFirstMenuElement(bool onlySelectableElements=false)
    {
        foreach(MenuElementBase el in _orderedMenuElements)
        {
            if (el is MenuElement && (!onlySelectableElements || (el as MenuElement).IsSelectable))
                return el as MenuElement;
            if (el is MenuListLayout)
            {
                MenuElement firstMenuEl = (el as MenuListLayout).GetFirstMenuElement(onlySelectableElements);
                if (firstMenuEl != null)
                {
                    if (onlySelectableElements)
                    {
                        if (firstMenuEl.IsSelectable == true)
                            return firstMenuEl;
                    }
                    else
                    {
                        return firstMenuEl;
                    }
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Only direct siblings are considered. Returns null when the element is not in this list or is
    /// at the end, with no wrap-around and no descent into nested layouts.
    /// </summary>
    public MenuElementBase GetNextElementBase (MenuElementBase element)
    {
        int curElementIndex = _orderedMenuElements.FindIndex(i => i == element);
        if (curElementIndex == -1)
            return null;

        curElementIndex++;
        if (curElementIndex < _orderedMenuElements.Count)
            return _orderedMenuElements[curElementIndex];

        return null;
    }

    public MenuElementBase GetPreviousElementBase(MenuElementBase element)
    {
        int curElementIndex = _orderedMenuElements.FindIndex(i=> i == element);
        if (curElementIndex == -1)
            return null;

        curElementIndex--;
        if (curElementIndex >= 0)
            return _orderedMenuElements[curElementIndex];

        return null;    
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public void RegisterChild(MenuElementBase childElement)
    {
        // Duplicates are ignored. Sorting also happens in the editor, but repositioning happens
        // only while playing.
        if(!_orderedMenuElements.Contains(childElement))
        {
            _orderedMenuElements.Add(childElement);
            SortMenuElementsList();

            if (Application.isPlaying)
                RepositionElements();
        }
    }

    public void UnregisterChild(MenuElementBase childElement)
    {
        if(_orderedMenuElements.Contains(childElement))
        {
            _orderedMenuElements.Remove(childElement);
            SortMenuElementsList();
            // Unlike RegisterChild, repositioning here is not limited to play mode.
            RepositionElements();
        }
    }

    public override void BringIn(System.Action onFinish = null)
    {
        if (MenuManager.logMenuTransitionsForDebug)
            DebugUtils.LogWarning("MenuListLayout::BringIn ", name);

        // Positions are refreshed before either branch, so both the immediate and the animated
        // bring-in use the current layout.
        RepositionElements();

        // Coroutines cannot run on an inactive object, so an inactive layout snaps every child in
        // and invokes onFinish synchronously.
        if (gameObject.activeInHierarchy)
        {
            base.BringIn(() =>
                {
                    if (MenuManager.logMenuTransitionsForDebug)
                        DebugUtils.LogWarning("MenuListLayout::Bringing In Children");
                    // Stopping running coroutines keeps an earlier bring-in or dismiss cascade
                    // from continuing alongside this one.
                    StopAllCoroutines();
                    StartCoroutine(BringInElementsRoutine(onFinish));    
                });
        }
        else
        {
            BringInImmediate();

            if (onFinish != null)
                onFinish();
        }
    }

    public override void BringInImmediate()
    {
        base.BringInImmediate();

        foreach(MenuElementBase el in SortedMenuElementBases())
        {
            el.BringInImmediate();
        }
    }

    public override void Dismiss(System.Action onFinish = null)
    {
        if (gameObject.activeInHierarchy)
        {
            if (MenuManager.logMenuTransitionsForDebug)
                DebugUtils.LogWarning("MenuListLayout::Dismiss ", name);
            StopAllCoroutines();
            StartCoroutine(DismissElementsRoutine(onFinish));
        }
        else
        {
            DismissImmediate();
            if (onFinish != null)
                onFinish();
        }
    }

    public override void DismissImmediate()
    {
        base.DismissImmediate();

        foreach (MenuElementBase el in SortedMenuElementBases())
        {
            el.DismissImmediate();
        }
    }

    private IEnumerator BringInElementsRoutine(Action onFinish)
    {
        if (MenuManager.logMenuTransitionsForDebug)
            DebugUtils.LogWarning("MenuListLayout::BringInElementsRoutine ", name);
        // Works on a copy of the list, so children registering or leaving during the waits do not
        // change this pass.
        var elements = new List<MenuElementBase>(SortedMenuElementBases());
        // With no children, onFinish runs at once because there is no last element to carry it.
        if (elements.Count == 0 && onFinish != null)
            onFinish();
        for(int i = 0; i < elements.Count; ++i)
        {
            if (i > 0 && _transitionInGap > 0.0f)
            {
                yield return CoroutineUtils.WaitForRealSeconds(_transitionInGap);
            }

            MenuElementBase el = elements[i];
            // Children are started but not awaited. Each begins _transitionInGap real seconds
            // after the previous one, and only the last child gets onFinish. Example: three
            // children with a 0.1 gap start at 0, 0.1 and 0.2 seconds, and onFinish fires when the
            // third finishes.
            if (i < elements.Count-1)
            { 
                el.BringIn();
            }
            else
            {
                if (MenuManager.logMenuTransitionsForDebug)
                    DebugUtils.LogWarning("MenuListLayout::BringIn (last element)  ", name);
                el.BringIn(onFinish);
            }                        
        }
    }

    private IEnumerator DismissElementsRoutine(System.Action onFinish)
    {
        var elements = new List<MenuElementBase>(SortedMenuElementBases());

        // elementsFinished counts completions starting from -1. The layout's own dismiss adds one
        // step when it runs before or alongside the children, so the count reaches elements.Count
        // only once every expected callback has arrived. Example: Simultanious with three children
        // needs four callbacks to go from -1 to 3, while ChildrenThenThis starts at 0 and needs
        // three.
        int elementsFinished = -1;
        if (displayDismissDebugOutput)
            DebugUtils.Log(name + " Starting Dismiss ", Time.frameCount);
        if (dismissTransistionOrder != TransistionOrder.ChildrenThenThis)
        {
            if(displayDismissDebugOutput)
                DebugUtils.LogError(name + " Dismissing this ", Time.frameCount);
            BaseDismiss(
                () =>
                {
                    elementsFinished++;
                    if (displayDismissDebugOutput)
                        DebugUtils.LogError(name + " This dismissed ", Time.frameCount);
                });
            // ThisThenChildren waits frame by frame for the layout's own dismiss to finish;
            // Simultanious carries on at once.
            if(dismissTransistionOrder == TransistionOrder.ThisThenChildren)
            {
                while(elementsFinished == -1)
                    yield return null;
            }
        }
        else
        {
            elementsFinished = 0;
        }

        if (displayDismissDebugOutput)
            DebugUtils.LogError(name + "Dismissing children ", Time.timeSinceLevelLoad);

        for (int i = 0; i < elements.Count; ++i)
        {
            if (i > 0 && _transitionOutGap > 0.0f)
            {
                yield return CoroutineUtils.WaitForRealSeconds(_transitionOutGap);
            }
            // reverseOutOrder dismisses from the end of the layout order backwards, still spacing
            // the starts by _transitionOutGap.
            MenuElementBase el = reverseOutOrder ? elements[elements.Count - 1 - i] : elements[i];
            if(displayDismissDebugOutput)
                DebugUtils.LogError(name + " Dismissing child (" + el.name + ") " + i + "/" + elements.Count + " - " + Time.frameCount);
            el.Dismiss(
                () =>
                {
                    elementsFinished++;
                    if (displayDismissDebugOutput)
                        DebugUtils.LogError(name + " Child dismissed " + elementsFinished + "/" + elements.Count + " - " + Time.frameCount);
                });
        }

		// Every child's Dismiss must invoke its callback, otherwise this loop keeps waiting.
		while(elementsFinished < elements.Count)
			yield return null;

        if(displayDismissDebugOutput)
            DebugUtils.LogError(name + "All children dismissed " + Time.timeSinceLevelLoad);

        // With ChildrenThenThis the layout itself goes out last and passes onFinish on. In the
        // other orders it has already finished.
        if (dismissTransistionOrder == TransistionOrder.ChildrenThenThis)
        {
            if(displayDismissDebugOutput)
                DebugUtils.LogError(name + "Dismissing this " + Time.timeSinceLevelLoad);
            BaseDismiss(onFinish); 
        }
        else
        {
            if(displayDismissDebugOutput)
                DebugUtils.LogError(name + "Finishing Dismiss " + Time.timeSinceLevelLoad);
            if(onFinish!=null)
                onFinish();
        }
    }

	private void RepositionElements()
	{
		// A separation of zero leaves all positions as they are.
		if (separation != 0.0f)
		{
			// Only the magnitude is used, and each child is placed further along the negative
			// axis. Example: separation 2 on Y gives local y values of 0, -2 and -4 for three
			// plain children.
			float sep = Mathf.Abs (separation);

            Vector3 currentPos = Vector3.zero;
            
            foreach(MenuElementBase m in orderedMenuElements)
            {
                if(!Application.isPlaying)
                    DebugUtils.LogWarning(m.name + " " + m.transform.position + " : " + m.originalPosition);
                
                m.transform.localPosition = currentPos;
                // With separateChildContainers, a nested layout is laid out first. The cursor then
                // jumps to its far element along this axis, so the next sibling starts one
                // separation past the nested content.
                if (separateChildContainers && m is MenuListLayout)
                {
                    MenuListLayout childLayout = m as MenuListLayout;
                    if(Application.isPlaying)
                        childLayout.RepositionElements();
                    
                    Vector3 corner;
                    // The far element is the nested list's last entry on the same axis, or its
                    // first on a different axis, or the nested layout itself when it is empty. Its
                    // world position is taken relative to this transform's world position.
                    if(childLayout.orderedMenuElements.Count > 0)
					{
						if(this._orientaiton == childLayout._orientaiton)
						{
							corner = childLayout.orderedMenuElements.FindLast(obj=>true).transform.position;
						}
						else
						{
							corner = childLayout.orderedMenuElements.Find(obj=>true).transform.position;
						}
					}
                    else
                        corner = childLayout.transform.position;
                    corner = corner - transform.position;

                    if (_orientaiton == Orientation.X)
                        currentPos.x = corner.x;
                    if (_orientaiton == Orientation.Y)
                        currentPos.y = corner.y;
                    if (_orientaiton == Orientation.Z)
                        currentPos.z = corner.z;
                }
                
				if (_orientaiton == Orientation.X)
					currentPos.x -= sep;
				if (_orientaiton == Orientation.Y)
					currentPos.y -= sep;
				if (_orientaiton == Orientation.Z)
					currentPos.z -= sep;
			}
		}
    }

    protected void SortMenuElementsList()
    {
        // While playing, children sort by originalPosition; in the editor they sort by current
        // transform position. X and Z sort ascending and Y sorts descending, so on Y the highest
        // child comes first.
        if (Application.isPlaying)
        {
			if (_orientaiton == Orientation.X)
			{
				orderedMenuElements.Sort((b, a) => (b.originalPosition.x.CompareTo(a.originalPosition.x)));
			}
			if (_orientaiton == Orientation.Y)
            {
                orderedMenuElements.Sort((a, b) => (b.originalPosition.y.CompareTo(a.originalPosition.y)));
            }
            if (_orientaiton == Orientation.Z)
            {
                orderedMenuElements.Sort((b, a) => (b.originalPosition.z.CompareTo(a.originalPosition.z)));
            }
        }
        else
        {
            if (_orientaiton == Orientation.X)
            {
                DebugUtils.LogWarning("Sorting by X in editor");
                orderedMenuElements.Sort((b, a) => (b.transform.position.x.CompareTo(a.transform.position.x)));
            }
            if (_orientaiton == Orientation.Y)
            {
                DebugUtils.LogWarning("Sorting by Y in editor");
                orderedMenuElements.Sort((a, b) => (b.transform.position.y.CompareTo(a.transform.position.y)));
            }
            if (_orientaiton == Orientation.Z)
            {
                DebugUtils.LogWarning("Sorting by Z in editor");
                orderedMenuElements.Sort((b, a) => (b.transform.position.z.CompareTo(a.transform.position.z)));
            }
        }
    }

    /// <summary>
    /// Flattens nested layouts depth-first into a sequence of MenuElements in layout order.
    /// </summary>
    protected IEnumerable<MenuElement> SortedMenuElements()
    {  
        foreach (MenuElementBase menuElement in _orderedMenuElements)
        {
            if (menuElement is MenuElement)
                yield return menuElement as MenuElement;
            if (menuElement is MenuListLayout)
            {
                foreach (MenuElement element in (menuElement as MenuListLayout).SortedMenuElements())
                    yield return element;
            }
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, which is why the coroutines copy it before waiting
    /// between steps.
    /// </summary>
    protected IEnumerable<MenuElementBase> SortedMenuElementBases()
    {
        return _orderedMenuElements;
    }
}
