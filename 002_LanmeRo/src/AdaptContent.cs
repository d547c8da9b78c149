using UnityEngine;


/// <summary>
/// Utility class that affects the anchorMin of the content to fit inside the tool bar
/// </summary>
public class AdaptContent : MonoBehaviour
{
    /// <summary>
    /// Anchor used when the toolbar is hidden. It is set in the inspector.
    /// </summary>
    public Vector2 AnchorMin;


    /// <summary>
    /// Initial values of the RectTransform
    /// 
    /// The height of the Tool Bar is determined by calculating 
    /// the percentage of the tool bar compared to the screen height
    /// </summary>
    private Vector2 AnchorMinBase = new Vector2(
        0,
        0.08f);


    /// <summary>
    /// A reference to the RectTransform component
    /// </summary>
    private RectTransform _rectTransform;

    /// <summary>
    /// Enables or disables changing the anchorMin of RectTransform
    /// Shouldn't be changed more than once every update to be safe
    /// </summary>
    private State _state;

    /// <summary>
    /// The different states the class can have.
    /// Since it may take time for the manager to respond, make sure to not change the AnchorMin many times
    /// </summary>
    private enum State
    {
        // Not set yet
        state_none = 0,
        // Hide the bottom bar
        state_fitScreen,
        // Add a marin at the bottom
        state_bottomMargin
    }

	// Use this for initialization
	void Awake ()
	{
        _rectTransform = GetComponent<RectTransform>();
        _state = State.state_none;

        // The subscriptions are removed in OnDestroy.
        ActivityToolBarScreen.OnEnableToolBarHandler += ScaleToFitScreen;
        ActivityToolBarScreen.OnDisableToolBarHandler += ScaleWithBottomMargin;
    }

    void OnDestroy()
    {
        ActivityToolBarScreen.OnEnableToolBarHandler -= ScaleToFitScreen;
        ActivityToolBarScreen.OnDisableToolBarHandler -= ScaleWithBottomMargin;
    }

    /// <summary>
    /// Called when the Tool Bar is visible, it fits the content to go under the Tool Bar
    /// </summary>
    void ScaleToFitScreen()
    {
        // The state guard applies each layout only once per transition, even when the handler
        // fires repeatedly.
        if (_state != State.state_fitScreen)
        {
            SetAnchor(AnchorMinBase);
            _state = State.state_fitScreen;
        }
    }

    /// <summary>
    /// Called when the Tool Bar is hidden. It creates a bottom margin
    /// </summary>
    void ScaleWithBottomMargin()
    {
        if (_state != State.state_bottomMargin)
        {
            SetAnchor(AnchorMin);
            _state = State.state_bottomMargin;
        }
    }


    /// <summary>
    /// Change the RectTransform values
    /// The current settings might change depending on the requirements of the content of the ScrollView
    /// </summary>
    /// <param name="anchor"></param>
    private void SetAnchor(Vector2 anchor)
    {
        _rectTransform.anchorMin = anchor;
        // Offsets are zeroed so the edges sit exactly on the anchors and the new anchorMin alone
        // sets the bottom edge.
        _rectTransform.offsetMin = new Vector2(_rectTransform.offsetMin.x, 0);
        _rectTransform.offsetMax = new Vector2(_rectTransform.offsetMax.x, 0);
    }
}
