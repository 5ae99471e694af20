/*
 * Drags this transform along one axis by mouse or touch and snaps it to evenly spaced item stops.
 * Update reads the pointer and, while it is held inside a screen band, Scroll turns each frame's
 * pointer movement into a world-space delta that is added to the target positionHelper. The
 * transform then eases toward that target. On release, EndScroll snaps the target to the nearest
 * stop, turns a fast flick into a one-item step, and raises OnItemSelected. Initialize must run
 * before Update, because it builds the stop table pozycje and the scroll band that every other
 * method reads.
 */
using UnityEngine;

public class Scroller : MonoBehaviour {

    public enum Type { horizontal, vertical }

    public System.Action OnScrollerMoved;

	public string           scrollerName;
    public Scroller.Type    scrollerType;

    [Tooltip("Must be ORTHOGRAPHIC")]
    public Camera scrollerCamera;

	public float            scrollSpeed = 0.02f;

    [Tooltip("Default is negative value")]
    public float itemsDeltaPosition = -7;
    public int          itemsCount;

    public float        scrollAreaEnd = 1f;
    [Tooltip("Items must be childs in valid order")]
    public bool         setItemsAtAwake;

    public float        zakladka;
    private bool        m_inited;

	public float        scrollAreaStart;
	private float       lerpFactor = 8;

	private Vector3     positionHelper;
	private Vector3     m_oldmousePosition;
	private float       m_targetDelta;

	private Transform   trans;

	private float       timeelapsed;
	private float       distance;

	private int         starscrollIndex;
	private bool        moved;

	private float       startscrollTime;
	private float       deltamousePosition;
	private Vector2     startscrollPosition;

	private Vector2     endscrollPosition;
	private float       endscrollTime;

	private Vector2     scrollAreaScreenDimensions;
    private Vector2     scrollAreaScreenStart;

    private float Target;
    private float Pos;

    private bool fDis;
    /// <summary>
    /// Stop positions filled by Initialize, with pozycje[i] = start + i * itemsDeltaPosition.
    /// </summary>
    [HideInInspector] public float[]  pozycje;
    private float tmp1;
    private float tmp2;

	bool                    isTaped;
    private int currentCarousselRotation;

    private float fromFirstToLastItemDistance;

    public Transform scrollbarIndicator;
    public float scrollbarIndicatorMaxLeft;
    public float scrollbarIndicatorMaxRight;
    private Vector3 scrollbarIndicatorMaxLeftPos;
    private Vector3 scrollbarIndicatorMaxRightPos;
    public GameObject scrollbarDotBgToInit;
    private bool updateScrollbarIndicator;

    private float minPosition;
    private float maxPosition;

    private float deltaMousePosition;
    private Vector3 oldMousePosition;

    public delegate void ScrollerEventHandler( int index);
    public event ScrollerEventHandler OnItemSelected;
    /// <summary>
    /// Raises OnItemSelected only when at least one handler is subscribed.
    /// </summary>
    void SelectItemIndex( int index)
    {
        if( OnItemSelected != null) OnItemSelected(index);
    }

    // for use from buttons
    public void ForceItemSelected()
    {
        SelectItemIndex( GetTargetIndex());
    }

    public void ScrollLeft()
    {
        MoveLeft();
    }

    public void ScrollRight()
    {
        MoveRight();
    }

	/// <summary>
	/// Shows the touch band in the scene as green lines every 30 pixels, plus a blue line where the
	/// band ends. It uses the same screen fractions as InitScrollArea.
	/// </summary>
	private void OnDrawGizmos()
	{
		if( !EDITOR_drawGismo || scrollerCamera == null) return;

		Vector3 start = Vector3.zero;
		Vector3 end = Vector3.zero;

		float deltaGizmo = 0;
		float gStart = 0;
		float gEnd = 0;

		switch( scrollerType)
		{
			case Type.horizontal:
			{
				start = new Vector3( 0, 0, 1);
				end = new Vector3( Screen.width, 0, 1);
				gStart = (scrollAreaStart * Screen.height);
				gEnd = (scrollAreaEnd * Screen.height);
				deltaGizmo = 30;
			}
			break;

			case Type.vertical:
			{
				start = new Vector3( 0, 0, 1);
				end = new Vector3( 0, Screen.height, 1);
				gStart = (scrollAreaStart * Screen.width);
				gEnd = (scrollAreaEnd * Screen.width);
				deltaGizmo = 30;
			}
			break;
		}

		// Caps the loop, so a band given with scrollAreaEnd below scrollAreaStart cannot keep
		// drawing for ever.
		int linesLeft = 5000;
		while( true)
		{
			switch( scrollerType)
			{
				case Type.horizontal:
				{
					start.y = gStart;
					end.y = gStart;
					gStart += deltaGizmo;
				}
				break;
				case Type.vertical:
				{
					start.x = gStart;
					end.x = gStart;
					gStart += deltaGizmo;
				}
				break;
			}
			Debug.DrawLine( scrollerCamera.ScreenToWorldPoint( start), scrollerCamera.ScreenToWorldPoint( end), Color.green);
			if( linesLeft-- < 0)
			{
				Debug.LogError( "GalmeLor: ed exp");
				break;
			}
			if( gStart >= gEnd) break;
		}

		//draw end point area line
		switch( scrollerType)
		{
			case Type.horizontal: start.y = gEnd; end.y = gEnd;break;
			case Type.vertical: start.x = gEnd; end.x = gEnd;break;
		}
		Debug.DrawLine( scrollerCamera.ScreenToWorldPoint( start), scrollerCamera.ScreenToWorldPoint( end), Color.blue);
	}

	public bool EDITOR_drawGismo = true;

    /// <summary>
    /// Turns the scrollAreaStart and scrollAreaEnd fractions into pixels across the axis opposite
    /// the scroll. For example, a horizontal scroller with fractions 0.2 and 0.8 on a
    /// 1000-pixel-high screen accepts pointers with 200 &lt; y &lt; 800.
    /// </summary>
    void InitScrollArea()
    {
        switch( scrollerType)
        {
            case Type.horizontal:
            {
                scrollAreaScreenStart = new Vector2( 0, scrollAreaStart * Screen.height);
                scrollAreaScreenDimensions = new Vector2( Screen.width, (scrollAreaEnd - scrollAreaStart) * Screen.height);
            }
            break;
            case Type.vertical:
            {
                scrollAreaScreenStart = new Vector2( (scrollAreaStart * Screen.width), 0);
                scrollAreaScreenDimensions = new Vector2( (scrollAreaEnd - scrollAreaStart) * Screen.width, Screen.height);
            }
            break;
        }
    }

    /// <summary>
    /// Guarded by m_inited, so it runs once even when another object calls it before Awake does.
    /// </summary>
    public void Initialize()
    {
        if( m_inited) return;
        m_inited = true;

		trans = transform;
        positionHelper = trans.localPosition;

        InitScrollArea();

        isTaped = false;

        tmp1 = zakladka;
        tmp2 = scrollSpeed/2;
        fDis = false;

        float start = 0;

        switch (scrollerType) {
            case Type.horizontal: start = trans.localPosition.x;break;
            case Type.vertical:   start = trans.localPosition.y;break;
        }

        // A ScrollerPopulator creates the children first, and itemsCount is then taken from the
        // child count, so the inspector value is ignored.
        var populate = GetComponent<ScrollerPopulator>();
        if (populate != null) {
            populate.Populate();
            itemsCount = transform.childCount;
            setItemsAtAwake = true;
        }

        // With start 0, itemsDeltaPosition -7 and three items, the table is [0, -7, -14].
        pozycje = new float[itemsCount];
        for( int i=0; i<itemsCount; i++) {
            pozycje[i] = start + i * itemsDeltaPosition;
		}

        if( setItemsAtAwake)
        {
            for( int i=0; i<trans.childCount; i++)
            {
                // Children are placed at the negated stop, for example 0, 7 and 14, so resting the
                // parent on pozycje[i] brings child i to the origin.
                trans.GetChild( i).localPosition = scrollerType == Type.vertical ? new Vector3( 0, -pozycje[i], 0) : new Vector3( -pozycje[i], 0, 0);
            }
        }

        fromFirstToLastItemDistance = Mathf.Abs( itemsCount * itemsDeltaPosition);

        // The first stop is the upper drag limit and the last stop is the lower one; with no items
        // both fall back to start.
        maxPosition = pozycje.Length > 0 ? pozycje[0] : start;
        minPosition = pozycje.Length > 0 ? pozycje[pozycje.Length - 1] : start;

        if( scrollbarIndicator)
        {
            updateScrollbarIndicator = true;
            scrollbarIndicatorMaxLeftPos = new Vector3( scrollbarIndicatorMaxLeft, scrollbarIndicator.localPosition.y, scrollbarIndicator.localPosition.z);
            scrollbarIndicatorMaxRightPos = new Vector3( scrollbarIndicatorMaxRight, scrollbarIndicator.localPosition.y, scrollbarIndicator.localPosition.z);
            scrollbarIndicator.localPosition = scrollbarIndicatorMaxLeftPos;

            //init scrollbar dot bg
            if( scrollbarDotBgToInit != null)
            {
                Transform parent = scrollbarDotBgToInit.transform.parent;
                scrollbarDotBgToInit.transform.localPosition = scrollbarIndicatorMaxLeftPos;

                // The template dot stays at the left end for item 0, and one clone per further
                // item is placed where UpdateScrollbarPos puts the indicator when it rests on that
                // stop.
                for( int i=1; i<pozycje.Length; i++)
                {
                    Transform dotBg = Object.Instantiate( scrollbarDotBgToInit).transform;
                    dotBg.parent = parent;
                    dotBg.localPosition = Vector3.Lerp( scrollbarIndicatorMaxRightPos, scrollbarIndicatorMaxLeftPos, (minPosition - pozycje[i]) / minPosition);
                }
            }
        }
    }

    void Awake()
    {
        Initialize();
    }

	void Update()
	{
		if( Input.GetMouseButton( 0))
		{
            switch( scrollerType)
            {
                case Type.horizontal:
                {
                    // Drags count only while the pointer is strictly inside the band.
                    if( Input.mousePosition.y > scrollAreaScreenStart.y)
                    {
					    if( Input.mousePosition.y < scrollAreaScreenStart.y + scrollAreaScreenDimensions.y)
					    {
						    Scroll();
					    }
                    }
                }
                break;

                case Type.vertical:
                {
                    if( Input.mousePosition.x > scrollAreaScreenStart.x)
                    {
					    if( Input.mousePosition.x < scrollAreaScreenStart.x + scrollAreaScreenDimensions.x)
					    {
						    Scroll();
					    }
                    }
                }
                break;
            }
		}
		else
		{
			// Once the button is up, EndScroll does work only on the first frame after a press,
			// because isTaped gates it.
			EndScroll();
		}

		if( isTaped)
        {
            switch( scrollerType)
            {
                case Type.horizontal:
                {
                    positionHelper.x += m_targetDelta;
                    // Keeps the horizontal target between the last and first stops, so a drag
                    // cannot carry it past the ends.
                    positionHelper.x = Mathf.Clamp( positionHelper.x, minPosition, maxPosition);
                }
                break;

                case Type.vertical:
                {
                    positionHelper.y += m_targetDelta;
                }
                break;
            }
		}

		// Do live follow at distance
		if( Vector3.Distance( trans.localPosition, positionHelper) > 0.01f)
		{
			trans.localPosition = Vector3.Lerp( trans.localPosition, positionHelper, Time.deltaTime * lerpFactor);
            UpdateScrollbarPos();
		}
	}

	/// <summary>
	/// Records the press state that EndScroll later compares: the index shown at the press, the
	/// press time, and the pointer's world coordinate on the scroll axis. Resetting lerpFactor to 8
	/// re-arms the snap in NajblizszaPozycja.
	/// </summary>
	private void StartScroll()
	{
		if( !isTaped)
		{
			isTaped = true;
			m_targetDelta = 0;
			lerpFactor = 8;
			m_oldmousePosition = Input.mousePosition;
			starscrollIndex = GetSelectedIndex();
			timeelapsed = Time.time;
			distance = scrollerType == Type.vertical ? scrollerCamera.ScreenToWorldPoint( Input.mousePosition).y : scrollerCamera.ScreenToWorldPoint( Input.mousePosition).x;
			moved = false;

			startscrollPosition = m_oldmousePosition;
			startscrollTime = Time.time;
		}
	}

	private void EndScroll()
	{
		if( isTaped)
		{
			deltaMousePosition = 0;
			oldMousePosition = Input.mousePosition;
			isTaped = false;

            switch( scrollerType)
            {
                // Snaps the target to a stop before the flick test, so GetSelectedIndex and
                // GetTargetIndex compare stops rather than raw drag positions.
                case Type.horizontal: positionHelper.x = NajblizszaPozycja( positionHelper.x);break;
                case Type.vertical: positionHelper.y = NajblizszaPozycja( positionHelper.y);break;
            }

			// A flick is checked only when the displayed item has not changed since the press.
			if( starscrollIndex == GetSelectedIndex())
			{
				timeelapsed = Time.time - timeelapsed;
				distance = (scrollerType == Type.vertical ? scrollerCamera.ScreenToWorldPoint( Input.mousePosition).y : scrollerCamera.ScreenToWorldPoint( Input.mousePosition).x) - distance;

				// Speed is in world units per second; for example, 2 units in 0.1 s gives 20,
				// which steps to the previous item, and -20 steps to the next.
				float speed = distance / timeelapsed;
				if( speed > 10)
				{
					if( starscrollIndex > 0)
					{
						SetSliderPos( starscrollIndex - 1);
					}
				}
				else if( speed < -10)
				{
					if( starscrollIndex < itemsCount - 1)
					{
						SetSliderPos( starscrollIndex + 1);
					}
				}
			}

            int targetIndex = GetTargetIndex();
            if(  targetIndex < itemsCount)
            {
                SelectItemIndex( targetIndex);
            }

			endscrollPosition = m_oldmousePosition;
			endscrollTime = Time.time;
		}
	}

	/// <summary>
	/// Starts a drag on its first call, then sets this frame's delta from the world-space pointer
	/// movement since the previous frame, scaled by scrollSpeed.
	/// </summary>
	private void Scroll()
	{
		if( !isTaped)
		{
			StartScroll();
		}

        switch( scrollerType)
        {
            case Type.horizontal:
            {
			    m_targetDelta = (scrollerCamera.ScreenToWorldPoint( Input.mousePosition).x - scrollerCamera.ScreenToWorldPoint( m_oldmousePosition).x) * scrollSpeed;
            }
            break;
            case Type.vertical:
            {
			    m_targetDelta = (scrollerCamera.ScreenToWorldPoint( Input.mousePosition).y - scrollerCamera.ScreenToWorldPoint( m_oldmousePosition).y) * scrollSpeed;
            }
            break;
        }

        // OnScrollerMoved fires at most once per press, on the first frame whose delta exceeds
        // 0.1.
        if( !moved && Mathf.Abs( m_targetDelta) > 0.1f)
        {
            moved = true;
            if( OnScrollerMoved != null) OnScrollerMoved();
        }

		// Updating the last pointer position makes each delta cover one frame only, not the whole
		// drag.
		m_oldmousePosition = Input.mousePosition;
    }

    /// <summary>
    /// Steps one stop from the current target, clamped to the first and last items; it does nothing
    /// when there are no items.
    /// </summary>
    private void MoveLeft()
    {
		if( itemsCount > 0)
		{
			SetSliderPos( Mathf.Clamp( GetTargetIndex() - 1, 0, itemsCount - 1));
		}
    }

    private void MoveRight()
    {
		if( itemsCount > 0)
		{
			SetSliderPos( Mathf.Clamp( GetTargetIndex() + 1, 0, itemsCount - 1));
		}
    }

	private void MoveLeftImmediately()
	{
		if( itemsCount > 0)
		{
			SetSliderPosImmediately( Mathf.Clamp( GetTargetIndex() - 1, 0, itemsCount - 1));
		}
	}

	private void MoveRightImmediately()
	{
		if( itemsCount > 0)
		{
			SetSliderPosImmediately( Mathf.Clamp( GetTargetIndex() + 1, 0, itemsCount - 1));
		}
	}

    /// <summary>
    /// Sets only the target, so the transform eases there through Update. The index is not
    /// range-checked here.
    /// </summary>
    public void SetSliderPos( int i)
    {
        switch( scrollerType)
        {
            case Type.horizontal: positionHelper.x = (pozycje[i] + currentCarousselRotation * fromFirstToLastItemDistance);break;
            case Type.vertical: positionHelper.y = (pozycje[i] + currentCarousselRotation * fromFirstToLastItemDistance);break;
        }

        SelectItemIndex( GetTargetIndex());
    }

	/// <summary>
	/// Clamps the index, then moves both the target and the transform at once with no easing, and
	/// refreshes the scrollbar at once too.
	/// </summary>
	public void SetSliderPosImmediately( int i)
	{
		i = Mathf.Clamp( i, 0, pozycje.Length - 1);
		switch( scrollerType)
		{
			case Type.horizontal: positionHelper.x = pozycje[i];break;
			case Type.vertical: positionHelper.y = pozycje[i];break;
		}

		int targetIndex = GetTargetIndex();
		trans.localPosition = positionHelper;
		SelectItemIndex( targetIndex);
        UpdateScrollbarPos();
	}

    /// <summary>
    /// Maps the axis position into the indicator range: with stops 0 to -14, a position of 0 gives
    /// fraction 1, which is the left end; -14 gives 0, the right end; and -7 gives the midpoint.
    /// </summary>
    private void UpdateScrollbarPos()
    {
        if( updateScrollbarIndicator)
        {
            scrollbarIndicator.localPosition = Vector3.Lerp( scrollbarIndicatorMaxRightPos, scrollbarIndicatorMaxLeftPos, (minPosition - (scrollerType == Type.vertical ? trans.localPosition.y : trans.localPosition.x)) / minPosition);
        }
    }

	/// <summary>
	/// Finds the stop nearest the target position, comparing absolute values. A target beyond the
	/// first stop returns 0. For example, a target of -9 against [0, -7, -14] gives distances 9, 2
	/// and 5, so the result is 1.
	/// </summary>
	public int GetTargetIndex()
	{
		int elem = 0;
		float minDis = float.MaxValue;

        float val = 0;
        switch( scrollerType)
        {
            case Type.horizontal: val = positionHelper.x + currentCarousselRotation * fromFirstToLastItemDistance;break;
            case Type.vertical: val = positionHelper.y + currentCarousselRotation * fromFirstToLastItemDistance;break;
        }
    
        if( pozycje.Length == 0 || val > pozycje[0])
		{
			return 0;
		}

        for( int i = 0; i < itemsCount; i ++)
        {
            if ( minDis > Mathf.Abs(Mathf.Abs(val) - Mathf.Abs(pozycje[i])))
            {
                minDis = Mathf.Abs(Mathf.Abs(val) - Mathf.Abs(pozycje[i]));

                elem = i;

            }

        }

        return elem;
	}

    /// <summary>
    /// Same search as GetTargetIndex, but the result is shifted by currentCarousselRotation whole
    /// item counts.
    /// </summary>
    public int GetSceneTargetIndex()
    {
        int elem = 0;
        float minDis = float.MaxValue;

        float val = 0;
        switch( scrollerType)
        {
            case Type.horizontal: val = positionHelper.x + currentCarousselRotation * fromFirstToLastItemDistance;break;
            case Type.vertical: val = positionHelper.y + currentCarousselRotation * fromFirstToLastItemDistance;break;
        }

        if( pozycje.Length == 0 || val > pozycje[0])
        {
            return 0;
        }

        for( int i = 0; i < itemsCount; i ++)
        {
            if( minDis > Mathf.Abs( Mathf.Abs( val) - Mathf.Abs( pozycje[i])))
            {
                minDis = Mathf.Abs( Mathf.Abs( val) - Mathf.Abs( pozycje[i]));
                elem = i;
            }
        }

        return elem + currentCarousselRotation * itemsCount;
    }

	/// <summary>
	/// Like GetTargetIndex but reads the transform's actual position, so mid-ease it reports the
	/// item currently shown rather than the one being approached. It returns 0 before Initialize
	/// has set trans.
	/// </summary>
	public int GetSelectedIndex()
	{
		if( trans == null) return 0;

		int elem = 0;
		float minDis = float.MaxValue;

        float val = 0;
        switch( scrollerType)
        {
            case Type.horizontal: val = trans.localPosition.x;break;
            case Type.vertical: val = trans.localPosition.y;break;
        }
    
        if( pozycje.Length == 0 || val > pozycje[0])
		{
			return 0;
		}

        for( int i = 0; i < itemsCount; i ++)
        {
            if( minDis > Mathf.Abs(Mathf.Abs(val) -Mathf.Abs(pozycje[i])))
            {
                minDis = Mathf.Abs(Mathf.Abs(val) -Mathf.Abs(pozycje[i]));
                elem = i;
            }
        }

        return elem;
	}

    /// <summary>
    /// Snaps only when lerpFactor is still 8. It then drops the factor to 4 for a slower settle,
    /// and later calls return the position unchanged until StartScroll re-arms the snap.
    /// </summary>
    float NajblizszaPozycja( float position)
	{
		if( lerpFactor == 8) lerpFactor = 4; else return position;

		int elem = 0;
		float minDis = float.MaxValue;

        for( int i = 0; i < itemsCount; i ++)
        {
            if( minDis > Mathf.Abs( Mathf.Abs(position) - Mathf.Abs( pozycje[i])))
            {
                minDis = Mathf.Abs( Mathf.Abs( position) - Mathf.Abs( pozycje[i]));

                elem = i;
            }
        }

        // With no items the loop never runs, so the position is returned as it is.
        return pozycje.Length > 0 ? pozycje[elem] : position;
	}
}
