/*
 * Pages content horizontally between two containers: Bottom holds the item on screen, and Top
 * carries the item sliding in or out. On drag begin, OnStartSwipe decides through a ref flag
 * whether the swipe may start. While dragging, Top follows the finger. On release, ScrollContent
 * animates Top to a recorded position over 0.15 s, reparents items, and reports the departed item
 * through OnEndedSwipe. Finally, both containers return to their resting positions. ChangeContent
 * runs the same sequence from code, and InteractionStopper is shown for the duration.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class SwipeHandler : MonoBehaviour,  IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public delegate void InitContent (Transform Parent);
    /// <summary>
    /// The handler sets CanMove to true to accept the swipe; Parent is the container meant to
    /// receive the new item (Bottom for a forward swipe, Top otherwise).
    /// </summary>
    public delegate void StartSwipe(SwipeType Swipe, ref bool CanMove, Transform Parent);
    /// <summary>
    /// objectToDispose is the item that left the screen, or null if its container was empty.
    /// </summary>
    public delegate void SwipeEnded(SwipeType Swipe, Transform objectToDispose);


    public enum SwipeType
    {
        SwipeBack,
        SwipeForward,
        SwipeNone
    }

    public bool IsContentScrolling
    {
        get;
        private set;
    }

    public InitContent OnInitContent;
    public StartSwipe OnStartSwipe;
    public SwipeEnded OnEndedSwipe;

    public GameObject BottomContainer;
    public GameObject TopContainer;
    public GameObject InteractionStopper;

    SwipeType swipeOrientation;
    Vector3 defaultTopPosition;
    Vector3 defaultBottomPosition;

    bool isSwiping;
    bool isInvalidInput;

    static float SCROLL_DURATION = 0.15f;
    public const int BOTTOMID = 0;
    public const int TOPID = 1;

    void Start()
    {
        Init();

    }

    void Init()
    {
        swipeOrientation = SwipeType.SwipeNone;
        // Parks the top container one ScreenModel.width to the left; InitSwipe later records this
        // as its resting position.
        TopContainer.GetComponent<RectTransform>().anchoredPosition = new Vector2(-ScreenModel.width, 0);

        if (OnInitContent != null)
            OnInitContent(BottomContainer.transform);
    }

    /// <summary>
    /// Compares press and current x: a press at 300 and a current x of 200 (finger moved left) give
    /// SwipeForward; equal x gives SwipeNone.
    /// </summary>
    public SwipeType GetDragDirection(float pressX, float posX)
    {
        if (pressX > posX)      return SwipeType.SwipeForward;
        else if (pressX < posX) return SwipeType.SwipeBack;

        return SwipeType.SwipeNone;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // A drag that starts while a swipe is running is marked invalid, so its end is not treated
        // as a new swipe.
        if (isSwiping == true)
        {
            isInvalidInput = true;
            return;
        }

        if (OnStartSwipe == null)
            return;

        swipeOrientation = GetDragDirection(eventData.pressPosition.x, eventData.position.x);

        OnStartSwipe(swipeOrientation, ref isSwiping, (swipeOrientation == SwipeType.SwipeForward ? BottomContainer : TopContainer).transform);
        if (isSwiping)
            InitSwipe();

    }

    /// <summary>
    /// Records resting positions before anything moves, because ScrollContent targets and restores
    /// them. For a forward swipe, the current item moves from Bottom into Top and Top is placed
    /// over Bottom, so dragging Top away reveals the new item in Bottom.
    /// </summary>
    void InitSwipe()
    {
        defaultBottomPosition = BottomContainer.transform.position;
        defaultTopPosition = TopContainer.transform.position;

        if (swipeOrientation == SwipeType.SwipeForward)
        {
            if (isSwiping == true)
            {
                BottomContainer.transform.GetChild(0).SetParent(TopContainer.transform, false);
                TopContainer.transform.position = defaultBottomPosition;
            }
        }

        if (InteractionStopper != null)
            InteractionStopper.SetActive(true);
    }



    public void OnDrag(PointerEventData eventData)
    {
        if (!isSwiping)
            return;

        // Top follows the finger by each frame's x delta whenever the pointer is away from its
        // press x.
        if (eventData.pressPosition.x > eventData.position.x)
            MoveContent(eventData.delta.x);

        else if (eventData.pressPosition.x < eventData.position.x)
            MoveContent(eventData.delta.x);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // An invalid drag that happens during a running swipe only clears its flag; a new scroll
        // starts only when isSwiping is still set and no scroll is running yet.
        if(isSwiping == false || isInvalidInput == true )
        {
            if(isSwiping && !IsContentScrolling)
        
            StartCoroutine(ScrollContent());
            isInvalidInput = false;
            return;
        }

        if (swipeOrientation != SwipeType.SwipeNone && !IsContentScrolling)
        {
            StartCoroutine(ScrollContent());
        }
    }

    void MoveContent(float deltaX)
    {
        TopContainer.transform.position += new Vector3(deltaX, 0, 0);
    }

    public IEnumerator ScrollContent()
    {
        IsContentScrolling = true;

        Vector3 scrollStartPoint = TopContainer.transform.position;
        // A back swipe slides Top from the left onto Bottom's place; a forward swipe slides it
        // back to its resting place.
        Vector3 scrollEndPoint = swipeOrientation == SwipeType.SwipeBack ? defaultBottomPosition : defaultTopPosition;

        float scrollStartTime = Time.time;
        float progress = 0;
        while (progress < 1)
        {
            // Progress is elapsed time over 0.15 s, so after 0.075 s it is 0.5. The last pass has
            // progress at or above 1, which Vector3.Lerp clamps to the end point.
            progress = ((Time.time - scrollStartTime) / SCROLL_DURATION);
            TopContainer.transform.position = Vector3.Lerp(scrollStartPoint, scrollEndPoint, progress);

            yield return null;
        }

        IsContentScrolling = false;

        Transform objectToDispose = null;

        // Forward: the old item now sits in Top and is disposed. Back: the old item in Bottom is
        // disposed, and the incoming item moves from Top into Bottom.
        if (swipeOrientation == SwipeType.SwipeForward)
        {

            if (TopContainer.transform.childCount > 0)
            {
                objectToDispose = TopContainer.transform.GetChild(0);
            }
        }
        else if (swipeOrientation == SwipeType.SwipeBack)
        {
            if (BottomContainer.transform.childCount > 0)
            {
                objectToDispose = BottomContainer.transform.GetChild(0);
            }

            if (TopContainer.transform.childCount > 0)
            {
                TopContainer.transform.GetChild(0).SetParent(BottomContainer.transform, false);
            }
        }

        if (InteractionStopper != null)
            InteractionStopper.SetActive(false);

        if (OnEndedSwipe != null)
            OnEndedSwipe(swipeOrientation, objectToDispose);


        // Containers return to their resting positions after the callback, and isSwiping is
        // cleared last, so no new swipe begins before cleanup.
        BottomContainer.transform.position = defaultBottomPosition;
        TopContainer.transform.position = defaultTopPosition;
        isSwiping = false;

    }

    /// <summary>
    /// Runs a swipe from code without a drag. InitSwipe runs before the content is parented, so a
    /// forward swipe first moves the current item into Top. SwipeNone places the content in Bottom
    /// with no animation.
    /// </summary>
    public void ChangeContent(SwipeType swipeType, Transform content)
    {
        swipeOrientation = swipeType;
        if (swipeOrientation == SwipeType.SwipeForward || swipeOrientation == SwipeType.SwipeBack)
        {
            isSwiping = true;
            InitSwipe();
            content.SetParent((swipeOrientation == SwipeType.SwipeForward ? BottomContainer : TopContainer).transform, false);
            StartCoroutine(ScrollContent());
        }
        else content.SetParent(BottomContainer.transform, false);
    }

    public bool IsSwiping()
    {
        return isSwiping;
    }
}
