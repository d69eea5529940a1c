/*
 * Implements a floating pie menu. Each sub node of the current navigation item becomes an equal
 * angular slice between innerRadius and outerRadius, with a divider line at the end of each slice.
 * A navigation item change rebuilds the slices. ShowMenu and HideMenu reveal or hide them one at a
 * time, delayTime apart, and keep Interactable false while they run. LeanTouch taps go to
 * SelectPie, which uses the tap's distance and angle to pick either the central main button or a
 * slice. _activeItems and _angleList are indexed in parallel, so slot i of each refers to the same
 * slice.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Lean.Touch;
using BraviLor.Scripts.Managers;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Views.Navigation;
using BraviLor.Scripts.Views.Navigation.Circular;
using Shapes;
using UnityEngine;

public class CircularFloatingNavigation : FloatingNavigationBase
{
    public CircularNavigationItem prefab;
    public RectTransform parent;
    public CircularNavigationMainButton mainButton;
    public Line linePrefab;
    public RectTransform lineParent;

    /// <summary>
    /// Main button radius is innerRadius minus innerGap. With innerRadius 100 and innerGap 10, the
    /// button radius is 90.
    /// </summary>
    public float innerRadius;
    public float outerRadius;
    public float innerGap = 10;
    public bool showIcons;
    public float iconDistance;

    [Header("Transition Settings")]
    [Space(10)]
    public float delayTime = 0.01f;
    public float transitionTime = 0.2f;
    public Ease transitionEase = Ease.OutExpo;
    readonly List<CircularNavigationItem> _activeItems = new();

    readonly List<Line> _lines = new();
    /// <summary>
    /// Holds each slice's end angle in degrees. With 4 sub nodes it holds 90, 180, 270 and 360.
    /// </summary>
    float[] _angleList;
    int _sliceCount;

    /// <summary>
    /// Closed, the size is innerRadius by innerRadius. Otherwise it is the full outer diameter in
    /// both directions.
    /// </summary>
    protected override Vector2 Size =>
        NavigationLevel switch
        {
            NavigationLevel.Closed => new Vector2(innerRadius, innerRadius),
            _ => new Vector2(outerRadius * 2, outerRadius * 2)
        };

    protected override Vector2 Position
    {
        get => _rectTransform.anchoredPosition;
        set => _rectTransform.anchoredPosition = value;
    }

    protected override void Awake()
    {
        // _rectTransform must be assigned before Position or SelectPie read it.
        _rectTransform = GetComponent<RectTransform>();
        mainButton.OnClick += OnNavigationMainButtonDown;
        LeanTouch.OnFingerTap += OnFingerTap;
        mainButton.SetRadius(innerRadius - innerGap);
        // The collider spans the whole outer ring, not just the main button.
        GetComponent<CircleCollider2D>().radius = outerRadius;
    }

    void OnDestroy()
    {
        // LeanTouch.OnFingerTap is static, so without this a destroyed menu would keep receiving
        // taps.
        LeanTouch.OnFingerTap -= OnFingerTap;
    }

    protected override void OnThemeChange(MenuTheme currentTheme)
    {
        Debug.Log("OnThemeChange");
        base.OnThemeChange(currentTheme);
        mainButton.SetTheme(currentTheme);
        foreach (CircularNavigationItem item in _activeItems)
        {
            item.SetTheme(currentTheme);
        }
    }

    protected override void OnLevelChange(NavigationLevel level)
    {
        mainButton.SetNavigationLevel(level);
    }

    protected override void OnNavigationItemChange(NavigationItem navigationItem)
    {
        Debug.Log("OnNavigationItemChange");
        _sliceCount = navigationItem.SubNodes.Count;
        // Old slices and lines are destroyed before new ones are built, so the lists hold only the
        // current level.
        if (_activeItems.Count > 0) ClearMenu();
        float startAngle = 0;
        _angleList = new float[_sliceCount];
        float fillAmount = 360f / _sliceCount;

        // With one sub node, 360 % 360 becomes 0, and the next line restores it to 360. With 3 sub
        // nodes, 120 stays 120.
        fillAmount = (fillAmount + 360) % 360;
        if (fillAmount == 0) fillAmount = 360; // prevent shape problem for 360 degree
        for (int i = 0; i < _sliceCount; i++)
        {
            CircularNavigationItem item = CreateItem();
            item.SetRadius(innerRadius, outerRadius, this);
            item.SetTheme(CurrentTheme);
            item.SetData(navigationItem.SubNodes[i]);
            item.SetAngles(startAngle, fillAmount);
            Line line = CreateLine();
            // Rotates the divider to the slice's end angle. For the second of 4 slices, which
            // starts at 90, the divider sits at 180.
            line.transform.rotation = Quaternion.Euler(0, 0, fillAmount + startAngle);
            startAngle += fillAmount;
            // Stored after startAngle is advanced, so each entry is the slice's end angle, which
            // SelectPie relies on.
            _angleList[i] = startAngle;
            item.ToggleIcon(showIcons);
            _activeItems.Add(item);
        }

        Interactable = true;
    }

    protected override void OnNavigationMainButtonDown()
    {
        // Main button presses are ignored while a show or hide sequence is running.
        if (Interactable)
        {
            base.OnNavigationMainButtonDown();
        }
    }

    void OnFingerTap(LeanFinger finger)
    {
        SelectPie(finger.ScreenPosition);
    }

    public override async UniTask ShowMenu()
    {
        // The base transition runs in parallel and is not awaited.
        base.ShowMenu().Forget();
        Interactable = false;
        for (int i = 0; i < _activeItems.Count; i++)
        {
            _activeItems[i].Show(transitionTime, transitionEase, CancellationTokenSource.Token).Forget();
            await UniTask.Delay(TimeSpan.FromSeconds(delayTime), false, PlayerLoopTiming.Update, CancellationTokenSource.Token);
            // If cancelled, the method ends without restoring Interactable.
            if (CancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }
        }

        Interactable = true;
    }

    public override async UniTask HideMenu()
    {
        base.HideMenu().Forget();
        Interactable = false;
        // Hides slices in reverse order. Inactive items are skipped without a delay.
        for (int i = _activeItems.Count - 1; i >= 0; i--)
        {
            CircularNavigationItem item = _activeItems[i];
            if (item.gameObject.activeSelf)
            {
                item.Hide(transitionTime, transitionEase, CancellationTokenSource.Token).Forget();
                await UniTask.Delay(TimeSpan.FromSeconds(delayTime), false, PlayerLoopTiming.Update, CancellationTokenSource.Token);
                if (CancellationTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }
            }
        }
        Interactable = true;
    }

    public void SelectPie(Vector2 inputScreenPosition)
    {
        if (!Interactable)
        {
            return;
        }

        Vector2 center = _rectTransform.anchoredPosition;
        float magnitudeBetweenCenter = Vector3.Distance(inputScreenPosition, center);
        // A tap inside the inner radius counts as a main-button press.
        if (magnitudeBetweenCenter < innerRadius)
        {
            mainButton.OnPointerDown(null);
            return;
        }

        Vector2 direction = inputScreenPosition - center;

        // The width of one slice, matching fillAmount whenever there is more than one slice.
        float sectionAngle = 360 / (float)_angleList.Length;
        if (magnitudeBetweenCenter >= innerRadius && magnitudeBetweenCenter < outerRadius)
        {
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            // Atan2 returns -180 to 180, and this maps it to 0 to 360, so -90 becomes 270.
            angle = (angle + 360) % 360;
            CircularNavigationItem selected = null;
            for (int i = 0; i < _angleList.Length; i++)
            {
                float diff = _angleList[i] - angle;
                // A slice matches when the tap angle lies within one slice width below its end
                // angle. With 4 slices, a tap at 100° gives a diff of 80 against 180, which
                // selects slice 1.
                if (diff >= 0 && diff <= sectionAngle)
                {
                    selected = _activeItems[i];
                }
                else
                {
                    _activeItems[i].Select(false);
                }
            }
            if (selected != null)
            {
                selected.Select(true);
            }
        }
        else
        {
            // A tap outside the outer ring clears every selection.
            foreach (CircularNavigationItem item in _activeItems)
            {
                item.Select(false);
            }
        }
    }

    void ClearMenu()
    {
        foreach (CircularNavigationItem clone in _activeItems)
        {
            // DestroyImmediate removes the objects at once, before the rebuild in the same call
            // creates replacements.
            DestroyImmediate(clone.gameObject);
        }

        foreach (Line line in _lines)
        {
            DestroyImmediate(line.gameObject);
        }

        _lines.Clear();
        _activeItems.Clear();
    }

    CircularNavigationItem CreateItem()
    {
        CircularNavigationItem item = Instantiate(prefab, parent);
        // Slice clicks are forwarded to the base navigation handler.
        item.OnSelected += OnNavigationItemDown;
        return item;
    }

    Line CreateLine()
    {
        Line clone = Instantiate(linePrefab, lineParent);
        // The line runs along x from the inner to the outer radius and is rotated into place by
        // the caller.
        clone.Start = new Vector3(innerRadius, 0, 0);
        clone.End = new Vector3(outerRadius, 0, 0);
        _lines.Add(clone);
        return clone;
    }

    /// <summary>
    /// Editor-time inspector edits reapply the radii and icon visibility to the live slices.
    /// </summary>
    void OnValidate()
    {
        foreach (CircularNavigationItem item in _activeItems)
        {
            item.SetRadius(innerRadius, outerRadius, this);
            item.ManualUpdate();
            item.ToggleIcon(showIcons);
        }

        mainButton.SetRadius(innerRadius - innerGap);
    }
}
