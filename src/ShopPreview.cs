/*
 * Drives the shop's 3D preview. A perspective camera frames either the lottery object or the item
 * preview, and an orthographic camera slides along a horizontal strip of item slots spaced 2 units
 * apart, with one strip for balls and one for hats. SetState moves between the lottery, ball, hat
 * and new-item views by chaining an outgoing tween into an incoming one; it locks shop input in
 * between and commits lastState only when the incoming step runs. Update turns mouse drags on a
 * strip into camera motion with inertia, then snaps to the nearest slot and selects it, which
 * raises OnSelectedItemChanged. Initialize must run before any selection or state change, since it
 * builds the slot lists those read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopPreview :MonoBehaviour, IShowable
    {
        //object fields
        [Header("Object fields")]
        [SerializeField] private GameObject shopScrollerSlotPrefab;
        [SerializeField] private Transform ballsTransform;
        [SerializeField] private Transform hatsTransform;
        [SerializeField] private Transform previewTransform;
        [SerializeField] private Transform lotteryTransform;
        [SerializeField] private Transform newItemTransform;
        [SerializeField] private Camera perspectiveCamera;
        [SerializeField] private Camera orthoCamera;
        [SerializeField] private ShopPreviewCanvas ballsCanvas;
        [SerializeField] private ShopPreviewCanvas hatsCanvas;

        /// <summary>
        /// Raised by SelectSlot while a strip is visible, by SelectItem when asked to, and by
        /// SetState each time it brings up a ball or hat strip.
        /// </summary>
        public event Action OnSelectedItemChanged;

        //private fields
        [Space]
        private Shop.ShopState lastState;
        private List<ShopScrollerSlot> ballSlots;
        private List<ShopScrollerSlot> hatSlots;
        /// <summary>
        /// Filler slots, two per strip; they are kept only so Reinitialize can destroy them.
        /// </summary>
        private List<ShopScrollerSlot> dummySlots;
        private bool initialized;
        private const float OrthoCameraTravelDistance = 5.0f; // the distance that the camera will move on the y axis when switching to the slider
        /// <summary>
        /// How far a camera sits back from the object it frames, along local z; it is also passed
        /// to the filler slots.
        /// </summary>
        private const float CameraDistanceToObject = 10.0f;
        private const float AllowedBandDistance = 4.0f; //distance the scroller can transcend the left and right bounds

        /// <summary>
        /// Null until SelectSlot or SelectItem runs. ShowSlider reads its Index, so a slot must be
        /// selected before SetState shows a strip.
        /// </summary>
        private ShopScrollerSlot selectedSlot;
        public CosmeticItem SelectedItem => selectedSlot == null ? null : selectedSlot.Item;
        
        //scroller props

        [Header("Scroller properties")]
        [SerializeField] private float speedMultiplier = 1;
        /// <summary>
        /// Fraction of velocity lost per frame while coasting, multiplied by Time.deltaTime: with 1
        /// and a 0.02 s frame, velocity drops 2% that frame.
        /// </summary>
        [SerializeField] private float dampeningVectorScale = 1;
        /// <summary>
        /// Coasting speed below which the strip stops moving freely and snaps to a slot. Half of it
        /// is also the speed above which a snap leans toward the direction of travel.
        /// </summary>
        [SerializeField] private float magnetThreshold = 0.5f;
        /// <summary>
        /// The snap distance is divided by this to get the snap tween's duration in seconds, so 0.6
        /// units at strength 1 takes 0.6 s.
        /// </summary>
        [SerializeField] private float magnetStrength = 1.0f;
        /// <summary>
        /// Extra dampening factor applied while coasting past either end of the strip.
        /// </summary>
        [SerializeField] private float boundDampeningScale = 3.0f;

        /// <summary>
        /// The running camera tween. It is cancelled before a new drag, snap or selection starts,
        /// so the old tween does not keep moving the camera.
        /// </summary>
        private LTDescr ltWorker;
        private bool mouseDown;
        /// <summary>
        /// Cleared on press and set once a snap or tap-move starts; it keeps Update from starting a
        /// new snap on every frame while velocity stays below the threshold.
        /// </summary>
        private bool snapped;
        /// <summary>
        /// Sum of the absolute horizontal mouse movement since the press, in the same scaled units
        /// as lastMousePos; it decides whether a release is a tap.
        /// </summary>
        private float totalMoveDistance;
        /// <summary>
        /// Mouse x scaled as x / Screen.width * orthographicSize; for example, x 500 on a
        /// 1000-pixel screen with size 5 gives 2.5.
        /// </summary>
        private float lastMousePos;
        /// <summary>
        /// Camera shift per frame in scaled mouse units; positive values move the camera toward
        /// lower x.
        /// </summary>
        private float currentVelocity;

        /// <summary>
        /// -1 means the layer has not been looked up yet; the property caches the mask on first
        /// use.
        /// </summary>
        private int orthoLayerMask = -1;
        private LayerMask OrthoLayerMask
        {
            get
            {
                if (orthoLayerMask == -1)
                {
                    orthoLayerMask = LayerMask.GetMask("ShopOrtho");
                }

                return orthoLayerMask;
            }
        }

        /// <summary>
        /// A release after more than 0.1 scaled units of total movement counts as a drag; anything
        /// less counts as a tap.
        /// </summary>
        private bool MouseMoved => totalMoveDistance > 0.1f;
        /// <summary>
        /// Camera local x at which slot 0 is centered: the shown strip root's local x, or 0 when no
        /// strip is shown.
        /// </summary>
        private float LeftSliderBound
        {
            get
            {
                switch (lastState)
                {
                    case Shop.ShopState.Balls:
                        return ballsTransform.localPosition.x;
                    case Shop.ShopState.Hats:
                        return hatsTransform.localPosition.x;
                    default:
                        return 0;
                }
            }
        }
        
        /// <summary>
        /// Camera local x of the last slot, since slots are 2 units apart: a left bound of 0 with
        /// 10 items gives 18. An empty strip gives the left bound minus 2.
        /// </summary>
        private float RightSliderBound => LeftSliderBound + (SliderItemCount - 1)*2;

        private int SliderItemCount
        {
            get
            {
                switch (lastState)
                {
                    case Shop.ShopState.Balls:
                        return ballSlots.Count;
                    case Shop.ShopState.Hats:
                        return hatSlots.Count;
                    default:
                        return 0;
                }
            }
        }

        private bool IsScrollerVisible => lastState == Shop.ShopState.Balls || lastState == Shop.ShopState.Hats;

        /// <summary>
        /// Cancels any camera tween, then picks the slot from the ball list when the ball strip is
        /// the committed view and from the hat list in every other view, lottery included. The
        /// event fires only while a strip is visible.
        /// </summary>
        public void SelectSlot(int index)
        {
            if (ltWorker != null)
            {
                LeanTween.cancel(ltWorker.id);
            }
            
            selectedSlot = lastState == Shop.ShopState.Balls ? ballSlots[index] : hatSlots[index];

            if (!IsScrollerVisible)
                return;
            
            OnSelectedItemChanged?.Invoke();
        }

        /// <summary>
        /// Finds the slot from the item's type and the shop's id-to-index lookup, so the result
        /// does not depend on which strip is shown. The event fires only when triggerEvent is set
        /// and a strip is visible.
        /// </summary>
        public void SelectItem(CosmeticItem item, bool triggerEvent = false)
        {
            if (ltWorker != null)
            {
                LeanTween.cancel(ltWorker.id);
            }
            
            selectedSlot = item.itemType == CosmeticItem.ItemType.Ball ? ballSlots[Shop.Instance.GetBallIndexFromId(item.id)] : hatSlots[Shop.Instance.GetHatIndexFromId(item.id)];

            if (!IsScrollerVisible)
                return;
            
            if (triggerEvent)
                OnSelectedItemChanged?.Invoke();
        }
        
        /// <summary>
        /// Refreshes the icons of the slot that holds this item, found by type and id the same way
        /// as in SelectItem.
        /// </summary>
        public void UpdateItemPreview(CosmeticItem item)
        {
            if (item.itemType == CosmeticItem.ItemType.Ball)
            {
                ballSlots[Shop.Instance.GetBallIndexFromId(item.id)].UpdatePartIcons();
            }
            else
            {
                hatSlots[Shop.Instance.GetHatIndexFromId(item.id)].UpdatePartIcons();
            }
        }

        /// <summary>
        /// Handles strip input each frame. A press on the ShopOrtho layer starts a drag, and a held
        /// drag moves the camera against the mouse. A release with little movement taps a slot;
        /// otherwise the strip coasts, slows down and snaps.
        /// </summary>
        private void Update()
        {
            // The press frame takes only this branch, so coasting and release handling skip that
            // frame.
            if (Input.GetMouseButtonDown(0))
            {
                var ray = orthoCamera.ScreenPointToRay(Input.mousePosition);
                // Only presses that hit a collider on the ShopOrtho layer start a drag; presses
                // elsewhere leave the strip coasting.
                if (Physics.Raycast(ray, out var hit, Mathf.Infinity, OrthoLayerMask))
                {
                    mouseDown = true;
                    snapped = false;
                    lastMousePos = Input.mousePosition.x / Screen.width * orthoCamera.orthographicSize;
                    totalMoveDistance = 0;
                    currentVelocity = 0;
                    
                    // Grabbing the strip stops any snap or tap-move in progress.
                    if (ltWorker != null)
                    {
                        LeanTween.cancel(ltWorker.id);
                    }
                }
            }
            else
            {
                if (mouseDown)
                {
                    var mousePos = Input.mousePosition.x / Screen.width * orthoCamera.orthographicSize;
                    var mouseDelta = mousePos - lastMousePos;
                
                    totalMoveDistance += Mathf.Abs(mouseDelta);
                
                    // Velocity is the last frame's delta, so on release the strip coasts at the
                    // speed of the drag's final frame.
                    currentVelocity = mouseDelta * speedMultiplier;
                
                    // The camera moves opposite to the mouse so the slots follow the pointer.
                    MoveOrthoCameraX(-mouseDelta);
                    lastMousePos = mousePos;
                }
                else
                {
                    float currentPos = orthoCamera.transform.localPosition.x;

                    // Each frame velocity shrinks by scale * deltaTime of itself; for example, 2
                    // units at scale 1 and 0.02 s lose 0.04.
                    float dampeningVector = -currentVelocity * dampeningVectorScale * Time.deltaTime;
                    
                    //check bounds

                    float leftSliderBound = LeftSliderBound;
                    float rightSliderBound = RightSliderBound;

                    // Past an end of the strip but within 3.8 units, coasting slows
                    // boundDampeningScale times faster. Beyond 3.8 units it stops at once and the
                    // snap below pulls the camera back; MoveOrthoCameraX caps the overshoot at 4
                    // units.
                    if (currentPos < leftSliderBound || currentPos > rightSliderBound)
                    {
                        if (currentPos < leftSliderBound - 3.8f ||currentPos > rightSliderBound + 3.8f)
                        {
                            currentVelocity = 0;
                        }
                        else
                        {
                            dampeningVector *= boundDampeningScale;
                        }
                    }
                    
                     //apply dampening

                     currentVelocity += dampeningVector;

                     float absCurrentVelocity = Mathf.Abs(currentVelocity);
                     
                    //check if the scroller is moving, otherwise lock it to the nearest element
                    
                    if (absCurrentVelocity > magnetThreshold)
                    {
                        MoveOrthoCameraX(-currentVelocity);
                    }
                    else
                    {
                        // snapped limits this to one snap per release; after that, the snap tween
                        // moves the camera while velocity stays 0.
                        if (snapped == false)
                        {
                            MoveScrollerToNearestPosition();
                        }
                    }
                }
                
                // The release is handled after this frame's coasting step. A release without a
                // drag that started on the strip is ignored.
                if (Input.GetMouseButtonUp(0))
                {
                    if (!mouseDown)
                        return;
                    
                    mouseDown = false;

                    // A tap casts again at the release point and moves to the slot under it; a
                    // drag instead leaves the velocity to coast from the next frame.
                    if (!MouseMoved)
                    {
                        var ray = orthoCamera.ScreenPointToRay(Input.mousePosition);
                        if (Physics.Raycast(ray, out var hit, Mathf.Infinity, OrthoLayerMask))
                        {
                            // The hit collider may sit on a child of the slot, hence the parent
                            // lookup; hits with no slot above them are ignored.
                            var slot = hit.transform.GetComponentInParent<ShopScrollerSlot>();
                            if (slot)
                            {
                                MoveScrollerToSlot(slot.Index);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Halts all strip motion and marks the strip snapped so Update does not start a new snap
        /// on its own.
        /// </summary>
        private void StopScroller()
        {
            if (ltWorker != null)
            {
                LeanTween.cancel(ltWorker.id);
            }
            
            mouseDown = false;
            snapped = true;
            currentVelocity = 0;
        }

        /// <summary>
        /// Shifts the camera by value, keeping it within AllowedBandDistance past either end; a
        /// left bound of 0 and right bound of 18 limit x to -4..22. Does nothing while no strip is
        /// shown.
        /// </summary>
        private void MoveOrthoCameraX(float value)
        {
            if(!IsScrollerVisible)
                return;
            
            var pos = orthoCamera.transform.localPosition;
            
            pos.x = Mathf.Clamp(orthoCamera.transform.localPosition.x + value, LeftSliderBound - AllowedBandDistance, RightSliderBound + AllowedBandDistance);

            orthoCamera.transform.localPosition = pos;
            
        }

        /// <summary>
        /// Ignores -1. Otherwise it selects the slot, which also cancels the previous tween, then
        /// eases the camera to left bound + 2 * index over 0.5 s.
        /// </summary>
        private void MoveScrollerToSlot(int index)
        {
            if (!IsScrollerVisible || index == -1)
                return;

            snapped = true;
            var pos = LeftSliderBound + index*2;

            SelectSlot(index);
            
            ltWorker = LeanTween.moveLocalX(orthoCamera.gameObject, pos, 0.5f).setEaseOutCubic();
        }

        /// <summary>
        /// Picks the slot nearest the camera, leaning toward the direction of any remaining motion,
        /// selects it and eases there in a time proportional to the distance.
        /// </summary>
        private void MoveScrollerToNearestPosition()
        {
            if (!IsScrollerVisible)
                return;

            snapped = true;
            
            if (ltWorker != null)
            {
                LeanTween.cancel(ltWorker.id);
            }
            
            var currentPos = orthoCamera.transform.localPosition.x;
            var initialPos = currentPos - LeftSliderBound;
            // Splits the offset from the left bound into whole slots and a fraction: an offset of
            // 5.4 gives flatPos 2 and remainder 0.7, so destIndex is 3. The cast truncates toward
            // zero, so an offset of -1.4 starts from index 0.
            var flatPos = (int) (initialPos / 2);
            var flatRemainder = (initialPos - flatPos * 2) / 2;
            
            int destIndex = flatRemainder > 0.5f ? flatPos + 1 : flatPos;

            // Positive velocity moves the camera toward lower x, so past the midpoint the snap
            // goes back to the lower slot: 5.4 with velocity above half the threshold ends at 2.
            // The next check does the same for the other direction.
            if (currentVelocity > 0.5f * magnetThreshold && flatRemainder > 0.5f)
                destIndex--;

            if (currentVelocity < -0.5f * magnetThreshold && flatRemainder < 0.5f)
                destIndex++;

            // Overshoot past either end lands on the first or last slot.
            destIndex = Math.Max(0, Math.Min(destIndex, SliderItemCount - 1));
            
            var destPos = LeftSliderBound + 2 * destIndex;
            // This equals |currentPos - destPos|, the camera's distance from the target.
            var distance = Mathf.Abs(initialPos - destPos + LeftSliderBound);
            
            SelectSlot(destIndex);
            
            currentVelocity = 0;

            // A camera already on the target slot gets a zero-length tween.
            ltWorker = LeanTween.moveLocalX(orthoCamera.gameObject, destPos, distance / magnetStrength).setEaseOutCubic();
        }
        
        /// <summary>
        /// Builds both strips once from the shop's ball and hat collections; later calls do nothing
        /// until Reinitialize clears the flag.
        /// </summary>
        public void Initialize()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            
            lastState = Shop.ShopState.Lottery;

            ballSlots = new List<ShopScrollerSlot>();
            hatSlots = new List<ShopScrollerSlot>();
            dummySlots = new List<ShopScrollerSlot>();

            var i = 0;
            
            CosmeticItem.Rarity? lastRarity = null;
            
            // The canvas width allows 2 units per item, matching the slot spacing.
            ballsCanvas.SetWidth(Shop.Instance.Balls.Count * 2);
            hatsCanvas.SetWidth(Shop.Instance.Hats.Count * 2);

            foreach(var itemPair in Shop.Instance.Balls)
            {
                var item = itemPair.Value;
                
                // Slots are parented to the strip root's first child, which must exist.
                var newSlot = Instantiate(shopScrollerSlotPrefab, ballsTransform.GetChild(0)).GetComponent<ShopScrollerSlot>();

                float xPos = i++ * 2;
                CosmeticItem.Rarity rarity = item.rarity;
                newSlot.transform.localPosition = new Vector3(xPos, 0f, 0f);
                newSlot.Initialize(item);
                
                ballSlots.Add(newSlot);

                // Puts a rarity label at the first slot of each run of equal rarity. lastRarity
                // starts as null, so the first item gets its label.
                if (rarity != lastRarity)
                {
                    ballsCanvas.SetLabel(rarity, xPos);
                    lastRarity = rarity;
                }
            }

            // Reset so the hat strip counts positions and labels from its own start.
            i = 0;
            lastRarity = null;
            
            foreach (var itemPair in Shop.Instance.Hats)
            {
                var item = itemPair.Value;

                var newSlot = Instantiate(shopScrollerSlotPrefab, hatsTransform.GetChild(0)).GetComponent<ShopScrollerSlot>();

                float xPos = i++ * 2;
                CosmeticItem.Rarity rarity = item.rarity;
                newSlot.transform.localPosition = new Vector3(xPos, 0f, 0f);
                newSlot.Initialize(item);
                
                hatSlots.Add(newSlot);

                if (rarity != lastRarity)
                {
                    hatsCanvas.SetLabel(rarity, xPos);
                    lastRarity = rarity;
                }
            }

            //dummy slots

            var dummy = Instantiate(shopScrollerSlotPrefab, ballsTransform.GetChild(0)).GetComponent<ShopScrollerSlot>();
            
            // Filler slots sit 6 units beyond each end, farther out than the 4-unit overshoot the
            // camera can reach. With 10 balls at 0..18, the second ball filler is at 24.
            dummy.transform.localPosition = new Vector3(-6, 0f, 0f);
            dummy.InitializeAsDummy(CosmeticItem.Rarity.Default, CameraDistanceToObject);
            dummySlots.Add(dummy);
            
            dummy = Instantiate(shopScrollerSlotPrefab, ballsTransform.GetChild(0)).GetComponent<ShopScrollerSlot>();
            
            dummy.transform.localPosition = new Vector3((ballSlots.Count - 1) * 2f + 5f + 1, 0f, 0f);
            dummy.InitializeAsDummy(CosmeticItem.Rarity.Legendary, CameraDistanceToObject);
            dummySlots.Add(dummy);
            
            dummy = Instantiate(shopScrollerSlotPrefab, hatsTransform.GetChild(0)).GetComponent<ShopScrollerSlot>();
            
            dummy.transform.localPosition = new Vector3(-6, 0f, 0f);
            dummy.InitializeAsDummy(CosmeticItem.Rarity.Default, CameraDistanceToObject);
            dummySlots.Add(dummy);
            
            dummy = Instantiate(shopScrollerSlotPrefab, hatsTransform.GetChild(0)).GetComponent<ShopScrollerSlot>();
            
            dummy.transform.localPosition = new Vector3((hatSlots.Count - 1) * 2f + 5f + 1, 0f, 0f);
            dummy.InitializeAsDummy(CosmeticItem.Rarity.Legendary, CameraDistanceToObject);
            dummySlots.Add(dummy);
        }

        /// <summary>
        /// Destroys every built slot, rebuilds the slot meshes, then builds the strips again;
        /// Initialize replaces all three lists.
        /// </summary>
        public void Reinitialize()
        {
            foreach (var shopScrollerSlot in ballSlots)
            {
                Destroy(shopScrollerSlot.gameObject);
            }
            
            foreach (var shopScrollerSlot in hatSlots)
            {
                Destroy(shopScrollerSlot.gameObject);
            }
            
            foreach (var shopScrollerSlot in dummySlots)
            {
                Destroy(shopScrollerSlot.gameObject);
            }
            
            ShopSlotMeshBuilder.RebuildMeshes();
            
            initialized = false;
            Initialize();
        }

        /// <summary>
        /// Both cameras start off until Show, ShowImmediately or SetState turns them on.
        /// </summary>
        private void Awake()
        {
            SetCamerasActive(false, false);
        }

        /// <summary>
        /// Opens on the lottery view with only the perspective camera on. The lottery object grows
        /// from zero over 0.8 s, and onComplete runs when that growth ends.
        /// </summary>
        public void Show(Action onComplete = null)
        {
            gameObject.SetActive(true);
            SetCamerasActive(true, false);
            
            previewTransform.gameObject.SetActive(false);
            
            lotteryTransform.gameObject.SetActive(true);
            // The world position is set first and the local z offset added after, so the camera
            // backs away in its parent's space.
            perspectiveCamera.transform.position = lotteryTransform.transform.position;
            perspectiveCamera.transform.localPosition += new Vector3(0f,0f,-CameraDistanceToObject);
            lotteryTransform.localScale = Vector3.zero;
            
            var lt = LeanTween.scale(lotteryTransform.gameObject, Vector3.one, 0.8f).setEaseOutCubic();
            if (onComplete != null)
            {
                lt.setOnComplete(onComplete);
            }
            
            lastState = Shop.ShopState.Lottery;
        }

        /// <summary>
        /// Lifts the strip out of view if one is shown and shrinks the current main object over 0.5
        /// s. It then runs onComplete, restores the object's scale for the next show and
        /// deactivates the whole preview.
        /// </summary>
        public void Hide(Action onComplete = null)
        {
            HideSlider(lastState);

            Transform trans = lastState == Shop.ShopState.Lottery ? lotteryTransform : previewTransform;
            LeanTween.scale(trans.gameObject, Vector3.zero, 0.5f).setEaseInCubic().setOnComplete(() =>
            {
                onComplete?.Invoke();
                trans.localScale = Vector3.one;
                gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Same setup as Show, but the lottery object starts at full size with no tween or
        /// callback.
        /// </summary>
        public void ShowImmediately()
        {
            gameObject.SetActive(true);
            SetCamerasActive(true, false);
            
            previewTransform.gameObject.SetActive(false);
            
            lotteryTransform.gameObject.SetActive(true);
            perspectiveCamera.transform.position = lotteryTransform.transform.position;
            perspectiveCamera.transform.localPosition += new Vector3(0f,0f,-CameraDistanceToObject);
            lotteryTransform.localScale = Vector3.one;
            
            lastState = Shop.ShopState.Lottery;
        }

        public void HideImmediately()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Switches views in two steps: an outgoing tween chosen from lastState, then, when it
        /// completes, the setup for the new state. Shop input stays locked from the start until
        /// that completion, and asking for the current view does nothing.
        /// </summary>
        public void SetState(Shop.ShopState state)
        {
            if (lastState == state)
                return;

            // Stops drag and coasting so Update cannot move or snap the camera during the
            // transition.
            StopScroller();
            
            Shop.Instance.LockInput(true);
            
            LTDescr lt;

            // An inactive preview has nothing to animate out, so a 0.05 s delayed call serves as
            // the tween to chain onto.
            if (gameObject.activeInHierarchy)
            {
                switch(lastState)
                {
                    case Shop.ShopState.Balls:
                    case Shop.ShopState.Hats:
                        lt = LeanTween.scale(previewTransform.gameObject, Vector3.zero, 0.5f).setEaseInCubic();
                        HideSlider(lastState);
                        break;
                    case Shop.ShopState.Lottery:
                        if (state != Shop.ShopState.NewItemPanel) //new item panel uses the lottery background
                            lt = LeanTween.scale(lotteryTransform.gameObject, Vector3.zero, 0.5f).setEaseInCubic();
                        else
                            lt = LeanTween.delayedCall(0.05f, () => { });
                        break;
                    case Shop.ShopState.NewItemPanel:
                        lt = LeanTween.delayedCall(0.5f, () => { });
                        break;
                    
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                lt = LeanTween.delayedCall(0.05f, () => { });
            }
            

            switch (state)
            {
                case Shop.ShopState.Balls:
                case Shop.ShopState.Hats:
                    // The strip is shown and the event raised before lastState is set, so handlers
                    // still see the previous view as committed.
                    lt.setOnComplete(() =>
                    {
                        SetCamerasActive(true, true);
                        
                        ShowSlider(state);
                        OnSelectedItemChanged?.Invoke();
                        
                        lotteryTransform.gameObject.SetActive(false);
                        previewTransform.gameObject.SetActive(true);
                        
                        perspectiveCamera.transform.position = previewTransform.transform.position;
                        perspectiveCamera.transform.localPosition += new Vector3(0f,0f,-CameraDistanceToObject);
                        previewTransform.localScale = Vector3.zero;
                        LeanTween.scale(previewTransform.gameObject, Vector3.one, 0.5f).setEaseOutCubic();
                        
                        lastState = state;
                        Shop.Instance.LockInput(false);
                    });
                    break;
                case Shop.ShopState.Lottery:
                    lt.setOnComplete(() =>
                    {
                        SetCamerasActive(true, false);
                        
                        perspectiveCamera.transform.position = lotteryTransform.transform.position;
                        perspectiveCamera.transform.localPosition += new Vector3(0f,0f,-CameraDistanceToObject);
                        lotteryTransform.localScale = Vector3.zero;
                        lotteryTransform.gameObject.SetActive(true);
                        
                        previewTransform.gameObject.SetActive(false);
                        
                        LeanTween.scale(lotteryTransform.gameObject, Vector3.one, 0.5f).setEaseOutCubic();
                        
                        lastState = state;
                        Shop.Instance.LockInput(false);
                    });
                    break;
                case Shop.ShopState.NewItemPanel:
                    // only activate ortho camera if it's not already active
                    lt.setOnComplete(() =>
                    {
                        // The ortho camera moves to frame the new item while both strips are
                        // hidden; the perspective camera stays on for 0.5 s more, then turns off.
                        SetCamerasActive(true, true);
                        
                        hatsTransform.gameObject.SetActive(false);
                        ballsTransform.gameObject.SetActive(false);

                        if (!orthoCamera.gameObject.activeSelf)
                        {
                            orthoCamera.gameObject.SetActive(true);
                        }
                        
                        orthoCamera.transform.position = newItemTransform.position;
                        orthoCamera.transform.localPosition += new Vector3(0f, 0f, -CameraDistanceToObject);
                        
                        LeanTween.delayedCall(perspectiveCamera.gameObject, 0.5f, () =>
                        {
                            perspectiveCamera.gameObject.SetActive(false); 
                        });
                        
                        lastState = state;
                        Shop.Instance.LockInput(false);
                    });
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        private void SetCamerasActive(bool perspectiveCameraState, bool orthoCameraState)
        {
            perspectiveCamera.gameObject.SetActive(perspectiveCameraState);
            orthoCamera.gameObject.SetActive(orthoCameraState);
        }

        /// <summary>
        /// The lottery view has no strip, so it returns at once. Otherwise it lifts the ortho
        /// camera 5 units over 0.3 s, then deactivates both strip roots and runs onComplete.
        /// </summary>
        private void HideSlider(Shop.ShopState state, Action onComplete = null)
        {
            if (state == Shop.ShopState.Lottery)
                return;

            var destY = orthoCamera.transform.localPosition.y + OrthoCameraTravelDistance;
            
            LeanTween.moveLocalY(orthoCamera.gameObject, destY, 0.3f).setEaseInCubic().setOnComplete(() =>
            {
                //hide items

                ballsTransform.gameObject.SetActive(false);
                hatsTransform.gameObject.SetActive(false);
                
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Activates the strip for the given state and starts the camera above it, centered on the
        /// selected slot. It then lowers the camera over 0.3 s to the strip root's local y;
        /// selectedSlot must not be null.
        /// </summary>
        private void ShowSlider(Shop.ShopState state, Action onComplete = null)
        {
            if (!orthoCamera.gameObject.activeSelf)
            {
                orthoCamera.gameObject.SetActive(true);
            }
            
            var cameraDestY = 0f;
            switch (state)
            {
                case Shop.ShopState.Balls:
                    ballsTransform.gameObject.SetActive(true);
                    orthoCamera.transform.position = ballsTransform.transform.position;
                    cameraDestY = ballsTransform.transform.localPosition.y;
                    break;
                case Shop.ShopState.Hats:
                    hatsTransform.gameObject.SetActive(true);
                    orthoCamera.transform.position = hatsTransform.transform.position;
                    cameraDestY = hatsTransform.transform.localPosition.y;
                    break;
            }
            
            // Offsets from the strip root: x moves to the selected slot at 2 units each, y rises
            // by the travel distance so the camera drops in, and z moves back by the viewing
            // distance.
            orthoCamera.transform.localPosition += new Vector3(selectedSlot.Index * 2, OrthoCameraTravelDistance, -CameraDistanceToObject);
            orthoCamera.gameObject.SetActive(true);

            // Marks the strip as settled so Update does not start a snap while the camera drops
            // in.
            snapped = true;

            var lt = LeanTween.moveLocalY(orthoCamera.gameObject, cameraDestY, 0.3f).setEaseOutCubic();
            
            if (onComplete != null)
            {
                lt.setOnComplete(onComplete);
            }
        }
    }
