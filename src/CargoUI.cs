/*
 * Runs the caravan's cargo screen as a Unity panel: a grid of goods boxes built from the caravan
 * cargo, two-column scroll lists of owned equipment and items, and a set of mount boxes for
 * equipped gear. Each frame, Update calls Refresh, which samples mouse and shift state once and
 * then runs UpdateCargo, UpdateCargoDrag, UpdateEquipmentDrag and UpdateMounts; the per-box
 * handlers DragCargo, DragEquipment and DragMount start or drop a drag. All three share one
 * goodsDrag record and one floating goodsBoxDrag, so only one drag exists at a time. On release,
 * GoodsDragFinish picks the nearest target by distance and moves, swaps, mounts, unmounts or sells
 * into an open market; otherwise the box springs back. Throw-out mode adds extra cargo rows and
 * swaps which panels are visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CargoUI : BaseUI
{
    /// <summary>
    /// Spacing in UI units between cargo cells: 130 per column and 138 per row. CreateGoodsBox and
    /// UpdateStashFrame both use it, so slot (2,1) sits at local (260, -138).
    /// </summary>
    public static Vector2 goodsGrid = new Vector2(130, 138);
    private float equipmentHeight = 145; // 144 (height) + 1/2 VerticalLayoutGroup Spacing (2)
    private float equipmentWidth = 384;
    /// <summary>
    /// Largest distance, multiplied by canvas.scaleFactor, between the dragged box and the nearest
    /// target box for a drop to land there. Beyond it the drop fails and the box jumps back.
    /// </summary>
    public static float dragNearDistance = 100;
    /// <summary>
    /// Mouse travel, multiplied by canvas.scaleFactor, before a press counts as a drag. Until then
    /// the floating box stays hidden and no sell region is checked; at scale 2 this is 30 pixels.
    /// </summary>
    public static float dragMinMoveDistance = 15;

    private GameObject equipmentsRoot;
    private GameObject cargoRoot;
    private GameObject cargoThrowRoot;
    private GameObject itemsRoot;

    private GameObject ownedEquipmentsRoot;


    private TextMeshProUGUI suppliesText;

    private TextMeshProUGUI daysLeft;

    private GameObject cargoHolder;
    private GameObject cargoThrowHolder;

    private GameObject equipmentHolder;
    private GameObject goodsPrefab;

    private GameObject equipmentPrefab;

    private GameObject stashMask;
    private GameObject stashContainer;

    private Image backimage;
    private static Sprite normalBackground;
    private static Sprite throwBackground;

    private GameObject backMammal;
    private GameObject backReptile;
    private GameObject backYrg;

    private ButtonUI btnThrow;
    private ButtonUI btnMerge;

    private Vector3 equipmentHolderPosition;

    /// <summary>
    /// One box per cargo cell, created row by row in BuildCargo. GoodsDragFinish searches this list
    /// for the nearest drop cell.
    /// </summary>
    public List<GoodsBox> goodsBoxes = new List<GoodsBox>();
    /// <summary>
    /// Floating box that follows the mouse during any drag. CreateGoodsBoxDrag creates it and
    /// DeactiveGoodsDrag destroys its instance.
    /// </summary>
    public GoodsBox goodsBoxDrag;
    /// <summary>
    /// The single drag in progress, or null when there is none. While it is set, new drags are
    /// refused and tooltip texts are not rewritten.
    /// </summary>
    public GoodsDrag goodsDrag;


    public List<EquipmentBox> equipmentBoxes = new List<EquipmentBox>();
    public EquipmentBox equipmentBoxDrag;

    /// <summary>
    /// One entry per mount slot. FindComponents fills it: one slot-0 box per category except
    /// Unknown, plus the extra sub-slots.
    /// </summary>
    public List<MountBox> mountBoxes = new List<MountBox>();

    /// <summary>
    /// Equipment waiting to be sold. It is kept in a field so ContinueSellEquipment can still reach
    /// it when it runs later as a message box callback.
    /// </summary>
    private Equipment sellEquipment;

    private string equipmentSlotHash = "";

    /// <summary>
    /// While true, changing the category filter does not rebuild the equipment list or reset its
    /// scroll position. It is set at the start of an equipment drag when
    /// CargoTweak.DragFromEquipmentsUpdateCategory is on, and cleared on mouse-up.
    /// </summary>
    private bool waitEquipmentRebuild;

    /// <summary>
    /// When true, Refresh runs its update block once regardless of lastupdateFrame and then clears
    /// the flag.
    /// </summary>
    private bool forceUpdate = false;

    /// <summary>
    /// Last frame on which Refresh runs its heavy update block. It is pushed to the current frame +
    /// 2, so work continues two frames past the last trigger.
    /// </summary>
    private int lastupdateFrame = 0;

    /// <summary>
    /// Mouse and shift state, read once per update pass so every drag handler in that pass sees the
    /// same input.
    /// </summary>
    private bool mButtonDown;
    private bool mButtonUp;
    private bool shiftKey;

    /// <summary>
    /// Categories the owned-equipment list is filtered to; null means no filter.
    /// dragEquipmentCategory holds the categories of the equipment being dragged and, while set,
    /// takes precedence over the filter when mount boxes are highlighted.
    /// </summary>
    List<EquipmentCategory> activeEquipmentCategory;
    List<EquipmentCategory> dragEquipmentCategory;

    /// <summary>
    /// White at 25% alpha, used for the empty icon of a locked mount slot.
    /// </summary>
    private static Color DisabledSlotColor = new Color(1f, 1f, 1f, 0.25f);

    private UnityEngine.UI.Toggle btnEquipmentDefense;
    private UnityEngine.UI.Toggle btnEquipmentNavigation;

    private UnityEngine.UI.Toggle btnEquipmentHarnesses;

    private UnityEngine.UI.Toggle btnEquipmentCargo;

    private UnityEngine.UI.Toggle btnEquipmentSorcery;

    private UnityEngine.UI.Toggle btnEquipmentMisc;

    private UnityEngine.UI.Toggle btnEquipmentArms;

    private UnityEngine.UI.Toggle btnEquipmentTools;

    private UnityEngine.UI.Toggle btnEquipmentAnimals;

    private UnityEngine.UI.Toggle btnEquipmentOffense;

    private UnityEngine.UI.Toggle btnEquipmentAll;

    [SerializeField]
    private EnhancedScrollController itemScroller;
    /// <summary>
    /// Item rows for the item scroller; each CargoItemData holds two items, left and right.
    /// </summary>
    private List<IScrollData> itemScrollData;

    [SerializeField]
    private EnhancedScrollController equipmentScroller;
    /// <summary>
    /// Equipment rows for the equipment scroller; each CargoEquipmentData holds two slots, and its
    /// index matches the scroller's data index.
    /// </summary>
    private List<IScrollData> equipmentScrollData;


    /// <summary>
    /// Scale for the holder of a big goods box. The quantity label is scaled by 0.7692308, which is
    /// 1/1.30, so the label keeps its normal size inside the enlarged holder.
    /// </summary>
    private const float bixBoxScale = 1.30f;
    public bool throwOutMode = false;

    /// <summary>
    /// Holds the base UI order stored by PrepareThrowOut.
    /// </summary>
    private static int baseUIOrderBeforeTO;

    /// <summary>
    /// The canvas starts fully transparent; Update sets alpha back to 1 every frame, so the panel
    /// first shows on its first Update.
    /// </summary>
    private void Awake()
    {
        LoadResources();

        instance = gameObject;
        instance.GetComponent<CanvasGroup>().alpha = 0f;
        canvas = instance.GetComponent<Canvas>();

        tooltip = gameObject.AddComponent<Tooltip>();
        tooltip.InstanceTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Looks up the base components and then this panel's hierarchy. StartThrowOut and EndThrowOut
    /// call it again, so the lookups run again on every mode switch.
    /// </summary>
    private void Start()
    {
        FindBaseComponents(-1);
        FindComponents();
    }

    /// <summary>
    /// BuildCargo must run before Refresh so that goodsBoxes matches the current grid height. Each
    /// scroller's cell size is set before its data list is pushed.
    /// </summary>
    public override void SelectTab()
    {
        base.SelectTab();
        BuildCargo();

        {
            equipmentScroller.SetCellSize(140);
            UpdateEquipmentScrollData();

            itemScroller.SetCellSize(65);
            UpdateItemScrollData();
        }

        Refresh();
        // Resets the filter to All and scrolls the equipment list to the top, unless an equipment
        // drag has waitEquipmentRebuild set.
        UpdateActiveEquipmentCategoriesAll();

        // In throw-out mode, the throw button, equipment, item and owned-equipment panels are
        // hidden and the throw area is shown. The cargo grid stays visible in both modes.
        btnThrow.gameObject.SetActive(!throwOutMode);

        cargoRoot.SetActive(true);
        cargoThrowRoot.SetActive(throwOutMode);

        equipmentsRoot.SetActive(!throwOutMode);

        itemsRoot.SetActive(!throwOutMode);
        ownedEquipmentsRoot.SetActive(!throwOutMode);
    }

    public static void PrepareThrowOut()
    {
        baseUIOrderBeforeTO = order;
    }
    /// <summary>
    /// The sticky close button is disabled while throw-out mode is on and re-enabled in
    /// EndThrowOut. Start is re-run so that component lookups happen again before BaseUIEx switches
    /// mode.
    /// </summary>
    public void StartThrowOut()
    {
        throwOutMode = true;
        game.caravan.stickyUI.buttonClose.Enable(false);

        Start();
        BaseUIEx.Instance.SetThrowOutMode(true, game);
    }

    public void EndThrowOut()
    {
        throwOutMode = false;
        game.caravan.stickyUI.buttonClose.Enable(true);

        Start();
        BaseUIEx.Instance.SetThrowOutMode(false, game);
    }

    /// <summary>
    /// The two background sprites are static and loaded only while they are unset, so every
    /// instance shares one copy.
    /// </summary>
    private void LoadResources()
    {
        prefab = Resources.Load("Caravan/Prefab/CargoUI") as GameObject;
        goodsPrefab = Resources.Load("UI/Prefab/Goods") as GameObject;
        equipmentPrefab = Resources.Load("UI/Prefab/Equipment") as GameObject;
        if (!normalBackground) normalBackground = Game.LoadSprite("Caravan/Back/", "caravan-ui-4K-cargo");
        if (!throwBackground) throwBackground = Game.LoadSprite("Caravan/Back/", "caravan-ui-4K-cargoV2");
    }

    /// <summary>
    /// Builds one goods cell from goodsPrefab. A null slot makes a drag box: it is parented to
    /// holder at the origin, sorts above the other boxes via GetDragOrder, and gets no tooltip
    /// link. Extra (throw-out) slots go under cargoThrowHolder, using (Cargo.height - y) so that
    /// row Cargo.height sits at local y 0 and the next row at -138. Normal slots go under
    /// cargoHolder at (x*130, -y*138). The tooltip link reads "goods__x,y", or "goods_offer_x,y"
    /// for offer slots.
    /// </summary>
    public static GoodsBox CreateGoodsBox(string ui, GameObject goodsPrefab, GameObject holder, GameObject cargoHolder, GameObject cargoThrowHolder, Tooltip tooltip, CargoSlot slot, bool bigbox = false)
    {
        bool dragbox = slot == null;
        int x = -1;
        int y = -1;
        if (slot != null)
        {
            x = slot.x;
            y = slot.y;
        }

        GameObject prefab = Instantiate(goodsPrefab);
        GameObject holder2 = prefab.transform.Find("Holder").gameObject;
        if (dragbox)
        {
            prefab.transform.SetParent(holder.transform);
            prefab.transform.position = Vector3.zero;
            prefab.transform.localPosition = Vector3.zero;
        }
        else if (slot.extra)
        {
            prefab.transform.SetParent(cargoThrowHolder.transform);
            prefab.transform.localPosition = new Vector3(x * goodsGrid.x, (Cargo.height - y) * goodsGrid.y, 0);
        }
        else
        {
            prefab.transform.SetParent(cargoHolder.transform);
            prefab.transform.localPosition = new Vector3(x * goodsGrid.x, -y * goodsGrid.y, 0);
        }
        prefab.transform.localScale = Vector3.one;

        GoodsBox box = new GoodsBox();
        box.canvas = prefab.GetComponent<Canvas>();
        box.instance = prefab;
        box.holder = holder2;
        box.icon = holder2.transform.Find("Icon").gameObject;
        box.empty = holder2.transform.Find("Empty").gameObject;
        box.stash = holder2.transform.Find("Stash").gameObject;
        box.filled = holder2.transform.Find("Filled").gameObject;
        box.filleddrag = holder2.transform.Find("FilledDrag").gameObject;
        box.notavail = holder2.transform.Find("NotAvail").gameObject;
        box.qty = holder2.transform.Find("Qty").gameObject;
        box.text = holder2.transform.Find("Qty/Text").gameObject.GetComponent<TextMeshProUGUI>();

        box.tooltiplink = "goods_" + ((slot != null && slot.offer) ? "offer" : "") + "_" + x + "," + y;
        if (bigbox)
        {
            box.holder.transform.localScale = bixBoxScale * Vector3.one;
            box.qty.transform.localScale = 0.7692308f * Vector3.one;
        }

        if (dragbox)
        {
            box.canvas.overrideSorting = true;
            box.canvas.sortingOrder = GetDragOrder();
        }
        else
        {
            box.canvas.overrideSorting = false;
            box.slot = slot;
        }

        if (!dragbox) tooltip.AddLink(ui, box.tooltiplink, "", box.instance, box.icon, true);

        return box;
    }

    /// <summary>
    /// Scans the equipment rows for the given equipment and returns the left or right icon of that
    /// row's cell view. Returns null when no row holds it.
    /// </summary>
    public GameObject FindEquipmentBox(Equipment equipment)
        {
            for (int e = 0; e < equipmentScrollData.Count; e++)
            {
                CargoEquipmentData data = (CargoEquipmentData)equipmentScrollData[e];

                if (data.leftSlot.equipment == equipment)
                    return ((CargoEquipmentCellView)equipmentScroller.scroller.GetCellViewAtDataIndex(e)).leftIcon.gameObject;

                if (data.rightSlot.equipment == equipment)
                    return ((CargoEquipmentCellView)equipmentScroller.scroller.GetCellViewAtDataIndex(e)).rightIcon.gameObject; //data.rightIcon would be too large
            }

            return null;
        }

        /// <summary>
        /// Finds only the slot-0 mount box, because extra sub-slots are named with a numeric suffix
        /// (see FindMountSlot).
        /// </summary>
        public GameObject FindEquipmentMountBox(EquipmentCategory category)
        {
            return equipmentsRoot.transform.Find(category + "/Icon").gameObject;
        }

        /// <summary>
        /// Destroys every goods box instance and empties the list, so a rebuild never leaves stale
        /// cells behind.
        /// </summary>
        private void DestroyCargo()
        {
            foreach (var box in goodsBoxes) if (box.instance) Destroy(box.instance);
            goodsBoxes.Clear();
        }

        // kills the prior weapon box instantiations
        public void KillUI()
        {
            // Clears both scroll views, destroys the goods boxes and drops all registered tooltip
            // texts.
            itemScroller.ClearView();
            equipmentScroller.ClearView();
            DestroyCargo();
            if (tooltip) tooltip.ClearSourceTextList();
        }

        /// <summary>
        /// The grid gains Cargo.extraHeight rows in throw-out mode. Boxes are added row-major, so
        /// index y * Cargo.width + x holds cell (x, y).
        /// </summary>
        private void BuildCargo()
        {
            // Looks the holders up on demand in case SelectTab runs before Start.
            if (cargoHolder == null || cargoThrowHolder == null) FindComponents();

            DestroyCargo();

            int width = Cargo.width;
            int height = throwOutMode ? Cargo.height + Cargo.extraHeight : Cargo.height;

            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        goodsBoxes.Add(CreateGoodsBox("cargo", goodsPrefab, holder, cargoHolder, cargoThrowHolder, tooltip, game.caravan.cargo.GetSlot(x, y)));
                    }
                }
            }
        }

        /// <summary>
        /// With CargoTweak.ShowOnlyOwnedEquipments, only filled slots are listed, narrowed by the
        /// active filter; otherwise every equipment slot is listed.
        /// </summary>
        private List<EquipmentSlot> GetEquipmentSlots()
        {
            if (CargoTweak.ShowOnlyOwnedEquipments)
                return game.caravan.equipmentHolder.GetFilledSlots(GetEquipmentFilterCategory());

            return game.caravan.equipmentHolder.GetSlots();
        }

        /// <summary>
        /// Returns null, meaning no category filter, when category filtering is turned off by
        /// CargoTweak or when the All filter left activeEquipmentCategory null.
        /// </summary>
        private List<EquipmentCategory> GetEquipmentFilterCategory()
        {
            if (!CargoTweak.FilterEquipmentsByCategory)
                return null;

            return activeEquipmentCategory;
        }

        /// <summary>
        /// Packs equipment slots two per row: an even index starts a new CargoEquipmentData as its
        /// left half, and an odd index fills the right half of that row. With 5 slots this gives 3
        /// rows, and the last row has no right slot. Data is pushed to the scroller at the end.
        /// </summary>
        private void UpdateEquipmentScrollData()
        {
            if (btnEquipmentDefense == null) FindComponents();   // force find components if we were called before awake -- dirty..?

            List<EquipmentSlot> slots = GetEquipmentSlots();

            // The first slot showing a mounted piece of equipment records it here, so a later slot
            // with the same object is not marked Equipped again.
            HashSet<Equipment> countedEquipments = new HashSet<Equipment>();   // prevents same gear multiple times equipped icon

            if (equipmentScrollData == null) equipmentScrollData = new List<IScrollData>();
            equipmentScrollData.Clear();

            CargoEquipmentData equipmentData = null;

            for (int e = 0; e < slots.Count; e++)
            {
                bool slotFilled = game.caravan.equipmentHolder.IsSlotFilled(slots[e]);

                if (e % 2 == 0)
                {
                    equipmentData = new CargoEquipmentData();
                    equipmentData.leftEmpty = true;
                    equipmentData.leftEmptyDrag = false;
                    equipmentData.leftSlot = slots[e];

                    if (slotFilled)
                    {
                        equipmentData.leftIcon = slots[e].equipment.GetIcon();
                        equipmentData.isLeftEquippable = game.caravan.equipmentHolder.CheckMountRequirements(slots[e].equipment, true);

                        // if tooltip is locked, no need to refresh tooltip texts (but still need to rebuild scroller above)
                        if (goodsDrag == null)
                        {
                            equipmentData.tooltip = tooltip;
                            equipmentData.canvas = canvas;
                            equipmentData.tooltipText1 = slots[e].equipment.GetTooltip(true, true);
                        }
                    }

                    bool mounted = false;
                    if (!countedEquipments.Contains(slots[e].equipment))
                    {
                        mounted = game.caravan.equipmentHolder.GetMountSlot(slots[e].equipment) != null;
                        if (mounted) countedEquipments.Add(slots[e].equipment);
                    }

                    if (mounted)
                        equipmentData.leftTitle = "<b>" + slots[e].equipment.GetName() + "</b> <i>(Equipped)</i>";
                    else
                        equipmentData.leftTitle = "<b>" + slots[e].equipment.GetName() + "</b>";

                    equipmentData.isLeftMounted = mounted;
                    equipmentScrollData.Add(equipmentData);
                }
                else
                {
                    equipmentData.rightEmpty = true;
                    equipmentData.rightEmptyDrag = false;
                    equipmentData.rightSlot = slots[e];

                    if (slotFilled)
                    {
                        equipmentData.rightIcon = slots[e].equipment.GetIcon();
                        equipmentData.isRightEquippable = game.caravan.equipmentHolder.CheckMountRequirements(slots[e].equipment, true);

                        if (goodsDrag == null)
                        {
                            equipmentData.tooltip = tooltip;
                            equipmentData.canvas = canvas;
                            equipmentData.tooltipText2 = slots[e].equipment.GetTooltip(true, true);
                        }
                    }

                    bool mounted = false;
                    if (!countedEquipments.Contains(slots[e].equipment))
                    {
                        mounted = game.caravan.equipmentHolder.GetMountSlot(slots[e].equipment) != null;
                        if (mounted) countedEquipments.Add(slots[e].equipment);
                    }

                    if (mounted)
                        equipmentData.rightTitle = "<b>" + slots[e].equipment.GetName() + "</b> <i>(Equipped)</i>";
                    else
                        equipmentData.rightTitle = "<b>" + slots[e].equipment.GetName() + "</b>";

                    equipmentData.isRightMounted = mounted;

                }

                // Every row is tagged with the "cargo" tooltip page, so its tooltips follow that
                // page's activation in Update.
                equipmentData.tooltipPage = "cargo";
            }

            equipmentScroller.SetDataList(equipmentScrollData);
            equipmentScroller.UpdateView(false);
        }

        /// <summary>
        /// Copies the item slots before sorting, so the holder's own list keeps its order. Items
        /// are sorted by display name with string.CompareTo and paired two per row, like the
        /// equipment list.
        /// </summary>
        private void UpdateItemScrollData()
        {
            if (itemScrollData == null) itemScrollData = new List<IScrollData>();

            List<ItemSlot> itemSlots = new List<ItemSlot>(game.caravan.itemHolder.GetSlots());
            itemSlots.Sort((a, b) => { return a.item.GetName().CompareTo(b.item.GetName()); });

            itemScrollData.Clear();

            CargoItemData itemData = null;

            for (int e = 0; e < itemSlots.Count; e++)
            {
                if (e % 2 == 0)
                {
                    itemData = new CargoItemData();
                    // The title starts with a TextMeshPro sprite tag that draws the item's icon
                    // from the "item_collector" sprite asset at the item's iconIndex.
                    itemData.leftTitle = "<sprite=\"item_collector\" index=" + itemSlots[e].item.iconIndex + ">" + itemSlots[e].item.GetName();
                    itemData.leftQty = itemSlots[e].qty;
                    itemData.tooltip = tooltip;
                    itemData.canvas = canvas;
                    itemData.tooltipPage = "cargo";
                    itemData.tooltipText1 = itemSlots[e].item.GetTooltip();
                    itemScrollData.Add(itemData);
                }
                else
                {
                    itemData.rightTitle = "<sprite=\"item_collector\" index=" + itemSlots[e].item.iconIndex + ">" + itemSlots[e].item.GetName();
                    itemData.rightQty = itemSlots[e].qty;
                    itemData.tooltipText2 = itemSlots[e].item.GetTooltip();
                }
            }

            itemScroller.SetDataList(itemScrollData);
            itemScroller.UpdateView(false);
        }

        /// <summary>
        /// Creates the floating drag box. Its holder starts hidden, and UpdateCargoDrag shows it
        /// only once the mouse has moved past dragMinMoveDistance.
        /// </summary>
        public void CreateGoodsBoxDrag(bool bigbox = false)
        {
            goodsBoxDrag = CreateGoodsBox("cargo", goodsPrefab, holder, cargoHolder, cargoThrowHolder, tooltip, null, bigbox);

            goodsBoxDrag.empty.SetActive(false);
            goodsBoxDrag.notavail.SetActive(false);
            goodsBoxDrag.holder.SetActive(false);
        }

        /// <summary>
        /// Hides the stash frame when there are no stash slots. Otherwise it shifts the container
        /// left by slots*130 - 390: 4 slots move it to x -130, and 3 slots leave it at 0.
        /// </summary>
        public static void UpdateStashFrame(GameObject mask, GameObject container)
        {
            int slots = Game.game.caravan.cargo.GetStashSlots();
            if (slots == 0)
            {
                mask.SetActive(false);
                return;
            }
            mask.SetActive(true);
            float moveX = (slots * goodsGrid.x - 390);
            container.transform.localPosition = new Vector3(-moveX, 0);
        }

        // filter out some gear from view, eg. treasure or specific to slot category 0-obj, 1/2-animal
        // "All" can be pressed to undo filter
        public void UpdateActiveEquipmentCategoriesAll()
        {
            // Null means no filter; see GetEquipmentFilterCategory.
            activeEquipmentCategory = null;

            if (!waitEquipmentRebuild)
            {
                UpdateEquipmentScrollData();
                equipmentScroller.SetScrollPosition(0);
                // Invalidating the caravan UI makes IsNeedRefresh trigger a full Refresh pass, so
                // the mount highlights follow the new filter.
                game.caravan.InvalidateUI();
            }
        }

        /// <summary>
        /// Restricts the filter to one category and rebuilds the list from the top, unless an
        /// equipment drag is holding the rebuild.
        /// </summary>
        public void UpdateActiveEquipmentCategoriesSingle(EquipmentCategory category)
        {
            activeEquipmentCategory = new List<EquipmentCategory> { category };

            if (!waitEquipmentRebuild)
            {
                UpdateEquipmentScrollData();
                equipmentScroller.SetScrollPosition(0);
                game.caravan.InvalidateUI();
            }
        }

        /// <summary>
        /// Resolves the panel hierarchy below Holder/Back and wires up the buttons. Because Start
        /// can run more than once, the confirm button drops its old listeners before adding a new
        /// one.
        /// </summary>
        protected override void FindComponents()
        {
            GameObject back = instance.transform.Find("Holder").gameObject.transform.Find("Back").gameObject;
            backimage = back.GetComponent<Image>();
            backMammal = back.transform.Find("BackMammal").gameObject;
            backReptile = back.transform.Find("BackReptile").gameObject;
            backYrg = back.transform.Find("BackYrg").gameObject;
            equipmentsRoot = back.transform.Find("Equipments").gameObject;
            cargoRoot = back.transform.Find("Cargo").gameObject;
            cargoThrowRoot = back.transform.Find("CargoThrow").gameObject;

            itemsRoot = back.transform.Find("Items").gameObject;
            ownedEquipmentsRoot = back.transform.Find("OwnedEquipments").gameObject;

            suppliesText = back.transform.Find("Supplies").GetComponent<TextMeshProUGUI>();

            cargoHolder = cargoRoot.transform.Find("Holder").gameObject;
            cargoThrowHolder = cargoThrowRoot.transform.Find("Holder").gameObject;

            cargoThrowRoot.transform.Find("ButtonReset").GetComponent<Button>().onClick.AddListener(() => ResetThrow());
            Button buttonTC = cargoThrowRoot.transform.Find("ButtonConfirm").GetComponent<Button>();
            buttonTC.onClick.RemoveAllListeners();
            buttonTC.onClick.AddListener(() => ConfirmThrow());

            stashMask = cargoRoot.transform.Find("StashFrame/Mask").gameObject;
            stashContainer = stashMask.transform.Find("Container").gameObject;

            equipmentHolderPosition = equipmentScroller.transform.position;

            btnMerge = cargoRoot.transform.Find("ButtonMerge").GetComponent<ButtonUI>();
            btnMerge.SetClickMethod(MergeCargo);
            btnMerge.InitializeTooltip("cargo", true);
            btnMerge.UpdateTooltip(Tooltip.GetDescription("CargoMerge"));

            btnThrow = cargoRoot.transform.Find("ButtonThrow").GetComponent<ButtonUI>();
            btnThrow.SetClickMethod(ThrowCargo);
            btnThrow.InitializeTooltip("cargo", true);
            btnThrow.UpdateTooltip(Tooltip.GetDescription("CargoThrow"));

            // mount buttons
            equipmentsRoot.transform.Find("ClearSlotButton").GetComponent<Button>().onClick.AddListener(() => ClearSlotButton());

            // Cleared first so repeated calls do not duplicate mount boxes. Each category except
            // Unknown gets its slot-0 box, and then the extra sub-slots are added.
            mountBoxes.Clear();
            foreach (EquipmentCategory category in Enum.GetValues(typeof(EquipmentCategory)))
            {
                if (category == EquipmentCategory.Unknown) continue;
                FindMountSlot(category);
            }

            // Extra sub-slots: Miscellaneous 1 and 2, plus slot 1 of Sorcery, Animals and
            // Navigation.
            FindMountSlot(EquipmentCategory.Miscellaneous, 1);
            FindMountSlot(EquipmentCategory.Miscellaneous, 2);
            FindMountSlot(EquipmentCategory.Sorcery, 1);
            FindMountSlot(EquipmentCategory.Animals, 1);
            FindMountSlot(EquipmentCategory.Navigation, 1);

            // equipment owned buttons
            Transform t = ownedEquipmentsRoot.transform.Find("Filter");

            // One filter toggle per category. The All toggle is registered with
            // EquipmentCategory.Unknown under the name "All".
            btnEquipmentDefense = SetupFilterButton(t, EquipmentCategory.Defense);
            btnEquipmentNavigation = SetupFilterButton(t, EquipmentCategory.Navigation);
            btnEquipmentHarnesses = SetupFilterButton(t, EquipmentCategory.Harnesses);
            btnEquipmentCargo = SetupFilterButton(t, EquipmentCategory.Cargo);
            btnEquipmentSorcery = SetupFilterButton(t, EquipmentCategory.Sorcery);
            btnEquipmentMisc = SetupFilterButton(t, EquipmentCategory.Miscellaneous);
            btnEquipmentArms = SetupFilterButton(t, EquipmentCategory.Arms);
            btnEquipmentTools = SetupFilterButton(t, EquipmentCategory.Tools);
            btnEquipmentAnimals = SetupFilterButton(t, EquipmentCategory.Animals);
            btnEquipmentOffense = SetupFilterButton(t, EquipmentCategory.Offense);
            btnEquipmentAll = SetupFilterButton(t, EquipmentCategory.Unknown, "All");
        }

        /// <summary>
        /// The listener reacts only when the toggle turns on, so switching a toggle off does
        /// nothing. For the All toggle, category is Unknown, so turning it on sets
        /// activeEquipmentCategory to a one-element list holding Unknown rather than to null.
        /// </summary>
        private UnityEngine.UI.Toggle SetupFilterButton(Transform parent, EquipmentCategory category, string buttonName = "")
        {
            if (string.IsNullOrEmpty(buttonName)) buttonName = category.ToString();
            Transform tr = parent.Find(buttonName);
            UnityEngine.UI.Toggle toggle = tr.GetComponent<UnityEngine.UI.Toggle>();

            toggle.onValueChanged.AddListener(
                delegate (bool isOn)
                {
                    if (isOn) UpdateActiveEquipmentCategoriesSingle(category);
                }
            );

            tooltip.AddLink("cargo", "EquipmentFilter" + category, buttonName, tooltip.gameObject, tr.gameObject);

            return toggle;
        }

        /// <summary>
        /// Builds a MountBox from the child objects of the slot's node under equipmentsRoot.
        /// Sub-slots get a 1-based suffix: Miscellaneous slotIndex 1 is found as "Miscellaneous2".
        /// The icon starts fully clear until UpdateMounts fills it.
        /// </summary>
        private void FindMountSlot(EquipmentCategory category, int slotIndex = 0)
        {
            string name = category.ToString();
            if (slotIndex > 0) name += (slotIndex + 1);

            bool unlocked = game.caravan.equipmentHolder.IsMountSlotUnlocked(category, slotIndex);

            MountBox box = new MountBox();
            box.category = category;
            box.shadow = equipmentsRoot.transform.Find(name + "/ActiveShadow").GetComponent<Image>();
            box.active = equipmentsRoot.transform.Find(name + "/Active").gameObject;
            box.inactive = equipmentsRoot.transform.Find(name + "/Inactive").gameObject;
            box.hover = equipmentsRoot.transform.Find(name + "/Hover").gameObject;
            box.hoverRed = equipmentsRoot.transform.Find(name + "/HoverRed").gameObject;
            box.icon = equipmentsRoot.transform.Find(name + "/Icon").GetComponent<Image>();
            box.emptyIcon = equipmentsRoot.transform.Find(name + "/EmptyIcon").GetComponent<Image>();
            box.slotIndex = slotIndex;

            box.emptyIcon.color = unlocked ? Color.white : DisabledSlotColor;

            box.unlocked = unlocked;
            box.icon.color = Color.clear;

            // The link id joins category and index, e.g. "mboxSorcery1". A locked slot gets the
            // locked description right away.
            box.tooltiplink = "mbox" + box.category + box.slotIndex;
            tooltip.AddLink("cargo", box.tooltiplink, "", instance, box.icon.gameObject);

            if (!box.unlocked) tooltip.UpdateLink(box.tooltiplink, Tooltip.GetDescription("MountSlotLocked"));

            mountBoxes.Add(box);
        }

        /// <summary>
        /// Restores every cargo slot from the snapshot in throwOut.initialSlots and sets supply
        /// back to its initial value. Invalidating first makes the next Refresh redraw the grid.
        /// </summary>
        private void ResetThrow()
        {
            Console.ClickLog("cargo.ResetThrow");
            game.caravan.InvalidateUI();

            foreach (CargoSlot b in game.caravan.throwOut.initialSlots)
            {
                CargoSlot tar = game.caravan.cargo.GetSlot(b.x, b.y);
                tar.goods = b.goods;
                tar.qty = b.qty;
            }
            game.caravan.SetProperty(Prop.Supply, game.caravan.throwOut.initialSupply);

        }

        /// <summary>
        /// Drops whatever is still in the extra throw-out rows, then lets the caravan close
        /// throw-out mode.
        /// </summary>
        private void ConfirmThrow()
        {
            Console.ClickLog("cargo.ConfirmThrow");
            game.caravan.cargo.RemoveExtraCargo();
            game.caravan.CloseThrowOut();
        }

        /// <summary>
        /// Does nothing unless the cargo UI is open. Otherwise it only resets the equipment filter
        /// to All.
        /// </summary>
        private void ClearSlotButton()
        {
            if (!OnTop()) return;

            Console.ClickLog("cargo.EquipmentClearSlot");
            game.sound.ClickSfx();
            UpdateActiveEquipmentCategoriesAll();
        }

        /// <summary>
        /// Passes false for both flags of cargo.Merge.
        /// </summary>
        private void MergeCargo()
        {
            if (!OnTop()) return;

            Console.ClickLog("cargo.MergeCargo");
            game.sound.ClickSfx();
            game.caravan.cargo.Merge(false, false);
        }

        /// <summary>
        /// Set to true when the player opens throw-out from the throw button.
        /// </summary>
        public static bool ThrowOutWasUserInitiated = false;
        private void ThrowCargo()
        {
            if (!OnTop()) return;

            Console.ClickLog("cargo.ThrowCargo");
            ThrowOutWasUserInitiated = true;

            game.sound.ClickSfx();
            game.caravan.OpenThrowOut();
        }

        // ignoring marketbox and marketqtybox block of cargo UI
        public bool IsTop()
        {
            // Also false while the console or the bug report is open, so drags and tooltips pause
            // behind them.
            return BaseUIEx.IsTop() && !Console.open && !BugReport.open;
        }

        /// <summary>
        /// Only checks that the cargo UI is open, unlike IsTop.
        /// </summary>
        public bool OnTop()
        {
            return BaseUIEx.IsOpenCargoUI;
        }

        /// <summary>
        /// Restores the alpha hidden in Awake. The "cargo" tooltip page is enabled only while this
        /// panel is on top, and then the per-frame refresh runs.
        /// </summary>
        private void Update()
        {
            instance.GetComponent<CanvasGroup>().alpha = 1;

            UpdateTab();
            Tooltip.ActivatePage("cargo", IsTop());

            Refresh();
        }

        /// <summary>
        /// Called for every goods box on each update pass. It starts a drag from the box under the
        /// mouse, or finishes the drag that began on this box.
        /// </summary>
        private void DragCargo(GoodsBox goodsBox)
        {
            if (!IsTop()) return;

            // Start drag
            if (mButtonDown)
            {
                // A drag starts only from a visible icon under the mouse, in a slot with goods,
                // when no other drag is active.
                if (!goodsBox.icon || !game.IsMouseOverUI(goodsBox.instance, goodsBox.icon) || !goodsBox.slot.goods || goodsDrag != null) return;
                MarketProduct product = game.caravan.curNode.FindProduct(goodsBox.slot.goods);

                // Shift takes half the stack, rounded down but at least 1: 5 gives 2 and 1 gives
                // 1. A plain drag takes the whole stack.
                int qty = shiftKey ? goodsBox.slot.qty / 2 : goodsBox.slot.qty;
                if (shiftKey && qty < 1) qty = 1;
                if (qty <= 0) return;

                Console.ClickLog("cargo.DragCargo " + qty + " " + goodsBox.slot.goods.GetName() + (shiftKey ? " (shift)" : ""));

                goodsDrag = new GoodsDrag();
                goodsDrag.goodsBox = goodsBox;
                goodsDrag.startmousepos = Input.mousePosition;
                goodsDrag.startholderpos = goodsBox.holder.gameObject.transform.position;
                goodsDrag.qty = qty;
                goodsDrag.shift = shiftKey;

                // Shift-dragging while a market that buys this product is open skips the drag and
                // asks for a sell quantity; QtySellCallBack does the sale, and goodsDrag is
                // cleared so no drag box appears.
                if (shiftKey && BaseUIEx.IsOpenMarketUI && MarketUI.IsSellEnabled(product))
                {
                    game.caravan.OpenMarketQtyUI(goodsDrag, QtySellCallBack, CargoAction.DragSell);
                    goodsDrag = null;
                    return;
                }

                CreateGoodsBoxDrag();
                goodsBoxDrag.holder.gameObject.transform.position = goodsDrag.startholderpos;
            }

            // goods drag in progress, should we drop this goods?
            else if (mButtonUp &&
                       goodsDrag != null &&
                       goodsDrag.marketBox == null &&
                       goodsDrag.goodsBox == goodsBox && // this particular good is being dragged
                       (!goodsDrag.finish) &&
                       GoodsDragFinish())
            {
                // Reached only on mouse-up for the drag begun on this box. GoodsDragFinish has
                // already set finish, so later handlers in the same pass skip it. A failed drop
                // leaves the drag in place with jumpback set.
                game.sound.DragDropSfx();
                DeactiveGoodsDrag();
            }
        }

        /// <summary>
        /// Starts dragging equipment out of a filled mount box, or finishes that drag. While it
        /// runs, dragEquipmentCategory holds the equipment's categories so matching mount boxes
        /// highlight.
        /// </summary>
        private void DragMount(MountBox mountBox)
        {
            if (!IsTop()) return;

            // Start drag
            if (mButtonDown)
            {
                if (!mountBox.icon || !game.IsMouseOverUI(instance, mountBox.icon.gameObject) || goodsDrag != null || !mountBox.filled) return;

                dragEquipmentCategory = game.caravan.equipmentHolder.GetMountSlot(mountBox.category, mountBox.slotIndex).equipment.categories;

                Console.ClickLog("cargo.DragMount " + mountBox.category);

                goodsDrag = new GoodsDrag();
                goodsDrag.mountBox = mountBox;
                goodsDrag.startmousepos = Input.mousePosition;
                goodsDrag.startholderpos = mountBox.icon.transform.position;
                goodsDrag.qty = 1;
                CreateGoodsBoxDrag();
                goodsBoxDrag.holder.gameObject.transform.position = goodsDrag.startholderpos;
            }
            // goods drag in progress, should we drop this goods?
            else if (mButtonUp)
            {
                // Cleared on any mouse-up, for every mount box.
                dragEquipmentCategory = null;

                if (goodsDrag != null &&
                    goodsDrag.marketBox == null &&
                    goodsDrag.mountBox == mountBox && // this particular good is being dragged
                    (!goodsDrag.finish) &&
                    GoodsDragFinish())
                {
                    game.sound.MountSfx();

                    DeactiveGoodsDrag();
                }
            }
        }

        /// <summary>
        /// Starts a drag from the left or right icon of a visible equipment row, or finishes it.
        /// The drag is blocked in the prologue tutorial until mounting is enabled.
        /// </summary>
        private void DragEquipment(CargoEquipmentData data, CargoEquipmentCellView cell)
        {
            if (!IsTop()) return;
            if (Game.IsPrologueTutorial() && !Tutorial.status.equipmentMountEnabled) return;

            // Start drag
            if (mButtonDown)
            {
                bool overLeft = data.leftIcon && game.IsMouseOverUI(canvas.gameObject, cell.leftIcon.gameObject) && data.leftSlot.equipment;
                bool overRight = data.rightIcon && game.IsMouseOverUI(canvas.gameObject, cell.rightIcon.gameObject) && data.rightSlot.equipment;
                // The left icon is checked first; an empty slot has no icon and cannot be picked.
                EquipmentSlot slot = overLeft ? data.leftSlot : overRight ? data.rightSlot : null;
                if (slot == null || goodsDrag != null) return;

                // The scroll rect stays disabled until the next mouse-up, so the list does not
                // scroll under the drag.
                equipmentScroller.scroller.ScrollRect.enabled = false; // disable scroll rect while dragging

                int qty = slot.filled ? 1 : 0;
                if (qty <= 0) return;

                dragEquipmentCategory = slot.equipment.categories;

                Console.ClickLog("cargo.DragEquipment " + slot.equipment.GetName() + " (" + dragEquipmentCategory + ")");

                goodsDrag = new GoodsDrag();
                goodsDrag.equipmentData = data;
                goodsDrag.startmousepos = Input.mousePosition;
                goodsDrag.startholderpos = overLeft ? cell.leftIcon.transform.position : cell.rightIcon.transform.position;
                goodsDrag.isLeftEquipment = overLeft;
                goodsDrag.qty = qty;
                CreateGoodsBoxDrag();
                goodsBoxDrag.holder.gameObject.transform.position = goodsDrag.startholderpos;

                if (!CargoTweak.DragFromEquipmentsUpdateCategory) return;

                // This flag makes category filter changes skip rebuilding the list. It is
                // cleared again at the next mouse-up.
                waitEquipmentRebuild = true;
            }
            // goods drag in progress, should we drop this goods?
            else if (mButtonUp)
            {
                // Any mouse-up re-enables scrolling and releases the held list rebuild, even if
                // this row did not start the drag.
                equipmentScroller.scroller.ScrollRect.enabled = true;
                waitEquipmentRebuild = false;

                if (goodsDrag != null &&
                    goodsDrag.marketBox == null &&
                    goodsDrag.equipmentData == data && // this particular good is being dragged
                    (!goodsDrag.finish))
                {
                    dragEquipmentCategory = null;

                    if (GoodsDragFinish())
                    {
                        game.sound.MountSfx();
                        DeactiveGoodsDrag();
                    }
                }
            }
        }
        

        /// <summary>
        /// Ends the drag and destroys the floating box; it does nothing when no drag is active.
        /// </summary>
        public void DeactiveGoodsDrag()
        {
            if (goodsDrag != null)
            {
                goodsDrag = null;
                if (goodsBoxDrag.instance) Destroy(goodsBoxDrag.instance);
            }
        }

        /// <summary>
        /// Resolves a release for the current drag, whatever its source, and returns whether it
        /// succeeded. The drop tries the nearest target first and falls back to selling when the
        /// box is over the market. On failure jumpback is set, and UpdateCargoDrag animates the box
        /// home and then ends the drag.
        /// </summary>
        private bool GoodsDragFinish()
        {
            // Set first, so the mouse-up checks in the drag handlers never resolve the same drag
            // twice.
            goodsDrag.finish = true;
            bool ok = false;
            bool sellable = false;

            // Check sell region. Do a check if mouse released over the sell market region.
            if (BaseUIEx.IsOpenMarketUI && game.caravan.marketUI.category != MarketCategory.Faction) // we cannot sell anything to faction
            {
                // The box counts as over the sell region when it has moved and its offset from the
                // market product holder has x above -50 and y below 200; for example, an offset of
                // (300, 100) qualifies.
                Vector3 v = goodsBoxDrag.holder.gameObject.transform.position - game.caravan.marketUI.productHolder.transform.position;
                if (goodsDrag.moved && v.x > -50 && v.y < 200) sellable = true;
            }


            // cargo drop
            if (goodsDrag.goodsBox != null)
            {
                // Nearest-cell search over world positions; starting from 65536, any real distance
                // replaces it, and dragNearDistance decides below whether the cell is close
                // enough.
                float shortestDistance = 65536;
                CargoSlot tarslot = null;
                foreach (var box in goodsBoxes)
                {
                    CargoSlot slot = box.slot;
                    float distance = Vector3.Distance(box.holder.gameObject.transform.position, goodsBoxDrag.holder.gameObject.transform.position);
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        tarslot = slot;
                    }
                }
                goodsDrag.targetslot = tarslot;

                if (tarslot != null &&
                    Cargo.IsSlotAvailable(tarslot) &&
                    shortestDistance < dragNearDistance * canvas.scaleFactor &&
                    goodsDrag.goodsBox.slot != tarslot)
                {
                    if (goodsDrag.shift)
                    {
                        // The shift-drag move asks for a quantity first; QtyMoveCallBack performs
                        // it. Returning true keeps the box from jumping back meanwhile.
                        game.caravan.OpenMarketQtyUI(goodsDrag, QtyMoveCallBack, CargoAction.Move);
                        ok = true;
                    }
                    else
                    {
                        // AddToSlot returns how many fit, and only that many leave the source:
                        // dragging 10 onto a slot that takes 4 moves 4 and leaves 6. When nothing
                        // fits, the two slots are swapped instead.
                        int qty = game.caravan.cargo.AddToSlot(goodsDrag.goodsBox.slot.goods, goodsDrag.qty, tarslot);
                        game.caravan.cargo.RemoveFromSlot(goodsDrag.goodsBox.slot.goods, qty, goodsDrag.goodsBox.slot);

                        if (qty == 0) game.caravan.cargo.SwapSlots(goodsDrag.goodsBox.slot, tarslot);

                        ok = true;
                    }
                }
                if (!ok & sellable)
                {
                    MarketProduct product = game.caravan.curNode.FindProduct(goodsDrag.goodsBox.slot.goods);
                    if (product != null && MarketUI.IsSellEnabled(product))
                    {
                        // The price is set for this quantity before the sale and then reset with
                        // int.MaxValue afterwards. Units sold go back into the market's stock.
                        game.caravan.marketUI.UpdateGoodsPrice(product, goodsDrag.qty, false, true);
                        int sold = game.caravan.cargo.Sell(goodsDrag.goodsBox.slot.goods, goodsDrag.qty, product.sellPrice, goodsDrag.goodsBox.slot);
                        product.qty += sold;
                        if (sold > 0) ok = true;
                        game.caravan.marketUI.UpdateGoodsPrice(product, int.MaxValue, false, false);
                    }
                }
            }
            // equipment drop
            else if (goodsDrag.equipmentData != null)
            {
                // Nearest mount box to the dropped equipment. Mounting needs a matching category,
                // an unlocked slot and a distance within dragNearDistance.
                float shortestDistance = 65536;
                MountBox tarbox = null;
                foreach (var box in mountBoxes)
                {
                    float distance = Vector3.Distance(box.icon.gameObject.transform.position, goodsBoxDrag.holder.gameObject.transform.position);
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        tarbox = box;
                    }
                }

                EquipmentSlot sourceslot = goodsDrag.isLeftEquipment ? goodsDrag.equipmentData.leftSlot : goodsDrag.equipmentData.rightSlot;
                if (tarbox != null && sourceslot.equipment.categories.Contains(tarbox.category) && tarbox.unlocked && shortestDistance < dragNearDistance * canvas.scaleFactor)
                {
                    // check if an equipped gear has a same dependency
                    // if true, unequip the other gear

                    // test each same category, cycle 0-1-2, to check if occupied with any blocking brothers while in different sub slot
                    EquipmentCategory tarCategory = !sourceslot.equipment.categories.Contains(tarbox.category) ? EquipmentCategory.Unknown : tarbox.category;
                    // Makes room first by unmounting any other piece that shares a one-only
                    // dependency, then mounts into the chosen sub-slot.
                    FindAndUnmountSingleDependent(sourceslot.equipment, tarbox.slotIndex, tarCategory);

                    ok = game.caravan.equipmentHolder.Mount(sourceslot.equipment, tarbox.slotIndex, true, tarCategory);
                }
                if (!ok & sellable)
                {
                    MarketProduct product = game.caravan.curNode.FindProduct(sourceslot.equipment);
                    if (product != null && MarketUI.IsSellEnabled(product))
                    {
                        sellEquipment = sourceslot.equipment;
                        // If selling would overflow cargo, a warning box is opened with
                        // ContinueSellEquipment as its callback. ok stays false, so the box jumps
                        // back while the warning is shown.
                        if (game.caravan.IsCargoOverflowIfEquipmentSell(sourceslot.equipment)) game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning"), ContinueSellEquipment);
                        else
                        {
                            ContinueSellEquipment();
                            ok = true;
                        }
                    }
                }
            }
            // unequip drag
            else if (goodsDrag.mountBox != null)
            {
                // Dragging from a mount box: first try to rearrange into another compatible
                // unlocked slot nearby.
                Equipment equipment = game.caravan.equipmentHolder.GetMountEquipment(goodsDrag.mountBox.category, goodsDrag.mountBox.slotIndex);

                float shortestDistance = 65536;
                MountBox tarbox = null;
                foreach (var box in mountBoxes)
                {
                    float distance = Vector3.Distance(box.icon.gameObject.transform.position, goodsBoxDrag.holder.gameObject.transform.position);
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        tarbox = box;
                    }
                }

                // if dragging from unlocked slot to unlocked slot on any category (eg. from Misc 3 to Misc 2), equip it without equipment bringback (aka rearranging gear)
                if (tarbox != null && shortestDistance < dragNearDistance * canvas.scaleFactor && tarbox.unlocked && equipment.categories.Contains(tarbox.category))
                {
                    FindAndUnmountSingleDependent(equipment, tarbox.slotIndex, tarbox.category);  // unequips if target slot is blocked by others

                    ok = game.caravan.equipmentHolder.Mount(equipment, tarbox.slotIndex, true, tarbox.category);
                }

                if (!ok)
                {
                    // Dropping over the owned-equipment list unmounts the gear. Anywhere else, it
                    // falls through to the sell check.
                    bool isListLoaded = RectTransformUtility.RectangleContainsScreenPoint(equipmentScroller.transform as RectTransform, Input.mousePosition);
                    if (isListLoaded) ok = game.caravan.equipmentHolder.Unmount(equipment, true, false);
                    else if (!ok & sellable)
                    {
                        MarketProduct product = game.caravan.curNode.FindProduct(equipment);
                        if (product != null && MarketUI.IsSellEnabled(product))
                        {
                            sellEquipment = equipment;
                            if (game.caravan.IsCargoOverflowIfEquipmentSell(equipment)) game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning"), ContinueSellEquipment);
                            else
                            {
                                ContinueSellEquipment();
                                ok = true;
                            }
                        }
                    }
                }
            }

            // ContinueSellEquipment may already have ended the drag, hence the null check.
            if (goodsDrag != null) goodsDrag.jumpback = !ok;

            return ok;
        }

        /// <summary>
        /// Some dependencies may be held by only one mounted piece at a time. If the incoming
        /// equipment has one, the first other mounted piece sharing it is unmounted, and at most
        /// one piece is removed. A piece already in the target category and sub-slot is left alone,
        /// since mounting there replaces it.
        /// </summary>
        private void FindAndUnmountSingleDependent(Equipment equipment, int slotIndex, EquipmentCategory category)
        {
            List<Equipment> list = game.caravan.equipmentHolder.GetMountedEquipments(); // currently equipped gear
                                                                                        // 0 - I See You, 1 - Master of Disguise
            HashSet<string> onlyOneDependencies = new HashSet<string> { "recrpj6P2cRMSJjPN", "recXkO3Ec95kbfeTm" };

            // check for single only dependency
            foreach (var dependency in equipment.dependencies)
            {
                // dependency blocker found
                if (onlyOneDependencies.Contains(dependency.airtableUID))
                {
                    // Pieces with the same airtableUID as the incoming equipment are skipped, so
                    // moving gear between slots does not unmount itself.
                    foreach (var mountedEquipment in list)
                    {
                        // skip check on the same equipment
                        foreach (var mountedDependency in mountedEquipment.dependencies)
                        {
                            if (dependency.airtableUID == mountedDependency.airtableUID && equipment.airtableUID != mountedEquipment.airtableUID)
                            {
                                // if mounted slot is the same, do not unmount, its just a re-arrange
                                if (category != game.caravan.equipmentHolder.GetMountSlot(mountedEquipment).category || slotIndex != game.caravan.equipmentHolder.GetMountSlot(mountedEquipment).slotIndex)
                                {
                                    game.caravan.equipmentHolder.Unmount(mountedEquipment, false, true);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sells sellEquipment at the product's sell price. Only on success does it add one unit to
        /// market stock, play the drop sound and end the drag.
        /// </summary>
        private void ContinueSellEquipment()
        {
            MarketProduct product = game.caravan.curNode.FindProduct(sellEquipment);
            if (game.caravan.equipmentHolder.Sell(sellEquipment, product.sellPrice))
            {
                product.qty++;

                game.sound.DragDropSfx();
                DeactiveGoodsDrag();
            }
        }

        /// <summary>
        /// Reads the drag from the quantity dialog rather than the field, because the field may
        /// have changed by then. Only the amount that fit in the target is removed from the source.
        /// </summary>
        private void QtyMoveCallBack()
        {
            GoodsDrag gd = game.caravan.marketQtyUI.goodsDrag;

            if (game.caravan.marketQtyUI.IsConfirmed())
            {
                int qty = game.caravan.marketQtyUI.GetQty();
                int added = game.caravan.cargo.AddToSlot(gd.goodsBox.slot.goods, qty, gd.targetslot);
                game.caravan.cargo.RemoveFromSlot(gd.goodsBox.slot.goods, added, gd.goodsBox.slot);
            }
        }

        /// <summary>
        /// Same pattern as QtyMoveCallBack, for selling: the price is set for the chosen quantity,
        /// the sale happens, market stock grows by what sold, and the price is reset.
        /// </summary>
        private void QtySellCallBack()
        {
            GoodsDrag gd = game.caravan.marketQtyUI.goodsDrag;
            MarketProduct product = game.caravan.curNode.FindProduct(gd.goodsBox.slot.goods);

            if (game.caravan.marketQtyUI.IsConfirmed())
            {
                int qty = game.caravan.marketQtyUI.GetQty();
                game.caravan.marketUI.UpdateGoodsPrice(product, qty, false, true);
                int sold = game.caravan.cargo.Sell(gd.goodsBox.slot.goods, qty, product.sellPrice, gd.goodsBox.slot, true); // raise sale price of that particular item
                product.qty += sold;
                game.caravan.marketUI.UpdateGoodsPrice(product, int.MaxValue, false, false);
            }
        }

        /// <summary>
        /// Redraws every goods box after first letting it handle drag input, so the visuals match
        /// this pass's drag state.
        /// </summary>
        private void UpdateCargo()
        {
            Cargo cargo = game.caravan.cargo;

            foreach (var box in goodsBoxes)
            {
                CargoSlot slot = box.slot;
                DragCargo(box);

                bool avail = Cargo.IsSlotAvailable(slot);
                bool noitem = Cargo.IsSlotEmpty(slot);
                bool filled = avail && !noitem;
                // While this box's stack is being dragged, it shows what remains: dragging 3 of 7
                // displays 4, and dragging all 7 shows an empty or stash frame.
                bool qtydrag = goodsDrag != null && goodsDrag.goodsBox != null && goodsDrag.moved && goodsDrag.goodsBox.slot == slot;

                int qty = qtydrag ? slot.qty - goodsDrag.qty : slot.qty;
                // The quantity label appears only for stacks above 1, matching GetQtyString, which
                // returns an empty string for 1 or less.
                bool qtyopen = filled && qty > 1;

                if (qtydrag && qty == 0)
                {
                    box.empty.SetActive(!slot.stash);
                    box.stash.SetActive(slot.stash);
                    box.filled.SetActive(false);
                    box.filleddrag.SetActive(false);
                    box.notavail.SetActive(!avail);
                    box.qty.SetActive(false);
                }
                else
                {
                    box.empty.SetActive(avail & noitem && !slot.stash);
                    box.stash.SetActive(avail & noitem && slot.stash);
                    box.filled.SetActive(filled);
                    box.filleddrag.SetActive(false);
                    box.notavail.SetActive(!avail);
                    box.qty.SetActive(qtyopen);
                }

                // Tooltips are rewritten only when no drag is active.
                if (filled && qty > 0)
                {
                    box.icon.SetActive(true);
                    box.icon.GetComponent<Image>().sprite = slot.goods.GetIcon();
                    if (goodsDrag == null)
                    {
                        string text = slot.goods.GetTooltip(true);
                        tooltip.UpdateLink(box.tooltiplink, text);
                    }
                }
                else
                {
                    box.icon.SetActive(false);
                    if (goodsDrag == null) tooltip.UpdateLink(box.tooltiplink, "");
                }

                ((TMP_Text)box.text).text = GetQtyString(qty);
            }

            UpdateStashFrame(stashMask, stashContainer);
        }

        /// <summary>
        /// Only rows with a live cell view can start or finish a drag; rows with no cell view are
        /// skipped.
        /// </summary>
        private void UpdateEquipmentDrag()
        {
            for (int e = 0; e < equipmentScrollData.Count; e++)
            {
                CargoEquipmentCellView cell = (CargoEquipmentCellView)equipmentScroller.scroller.GetCellViewAtDataIndex(e);

                if (cell != null)
                    DragEquipment((CargoEquipmentData)equipmentScrollData[e], cell);
            }
        }

        // rotates between blue and slightly transparent to indicate gear slot is empty and usable
        private void UpdateMountsEffect()
        {
            // The pulse runs between alpha 0.2 and 1.0 (0.6 ± 0.4) and cycles about every 1.57
            // seconds. Boxes pulse red instead of blue when the dragged owned equipment fails its
            // mount requirements.
            foreach (var box in mountBoxes)
            {
                List<EquipmentCategory> dragCategory = dragEquipmentCategory != null ? dragEquipmentCategory : activeEquipmentCategory;
                if (box.unlocked && dragCategory != null && dragCategory.Contains(box.category))
                {
                    float brightness = 0.6f + 0.4f * Mathf.Sin(Time.time * 4f);
                    box.active.GetComponent<Image>().color = new Color(1, 1, 1, brightness);
                    bool doable = true;

                    // red hover flag
                    if (goodsDrag != null && goodsDrag.equipmentData != null)
                    {
                        var selected = goodsDrag.isLeftEquipment ? goodsDrag.equipmentData.leftSlot : goodsDrag.equipmentData.rightSlot;
                        doable = game.caravan.equipmentHolder.CheckMountRequirements(selected.equipment, true);
                    }
                    if (doable)
                    {
                        box.hover.SetActive(true);
                        box.hoverRed.SetActive(false);
                        box.hover.GetComponent<Image>().color = new Color(1, 1, 1, brightness);
                    }
                    else
                    {
                        box.hover.SetActive(false);
                        box.hoverRed.SetActive(true);
                        box.hoverRed.GetComponent<Image>().color = new Color(1, 1, 1, brightness);
                    }

                    box.shadow.color = doable ? new Color(0.180f, 0.368f, 0.5f, brightness) : new Color(0.5647059f, 0, 0, brightness);
                }
            }
        }

        /// <summary>
        /// Handles mount drags, then redraws each box from the equipment holder and refreshes
        /// filled and unlocked every pass. This pass turns both hover and hoverRed on for
        /// highlighted boxes; UpdateMountsEffect then keeps one of them, but only while the panel
        /// is on top.
        /// </summary>
        private void UpdateMounts()
        {
            foreach (var box in mountBoxes)
            {
                DragMount(box);

                Equipment equipment = game.caravan.equipmentHolder.GetMountEquipment(box.category, box.slotIndex);
                Sprite icon = equipment ? equipment.GetIcon() : null;
                box.filled = equipment ? true : false;
                box.unlocked = game.caravan.equipmentHolder.IsMountSlotUnlocked(box.category, box.slotIndex);

                Game.UpdateSprite(box.icon, icon);

                List<EquipmentCategory> dragCategory = dragEquipmentCategory != null ? dragEquipmentCategory : activeEquipmentCategory;
                // The active frame is shown for unlocked boxes when no category set applies, or
                // when the box's category is in it.
                bool activeMount = box.unlocked && (dragCategory == null || dragCategory.Contains(box.category));

                // highlight/hover/shadow effect comes later (in UpdateMountsEffect)
                // they all rely on unlock script before them
                box.active.SetActive(activeMount);
                box.hover.SetActive(box.unlocked && dragCategory != null && dragCategory.Contains(box.category));
                box.hoverRed.SetActive(box.unlocked && dragCategory != null && dragCategory.Contains(box.category));
                box.shadow.gameObject.SetActive(box.unlocked && dragCategory != null && dragCategory.Contains(box.category));

                box.emptyIcon.gameObject.SetActive(!box.filled); // show empty icon when no gear
                box.emptyIcon.color = box.unlocked ? Color.white : DisabledSlotColor; // make empty icon transparent when locked slot
                box.icon.color = box.filled ? Color.white : Color.clear;

                if (!box.unlocked) tooltip.UpdateLink(box.tooltiplink, Tooltip.GetDescription("MountSlotLocked"));
                else if (goodsDrag == null)
                {
                    string s = equipment ? equipment.GetTooltip(true, true) : box.category.ToString();
                    tooltip.UpdateLink(box.tooltiplink, s);
                }
            }

            // lock Misc 2 when Misc 1 is locked, because it is nonsensical having 2 while 1 is missing (player experience)
            foreach (var box in mountBoxes)
            {
                // Only locked sub-slots are affected: the whole slot node is hidden when the
                // previous sub-slot is locked too. With Miscellaneous 1 locked, a locked
                // Miscellaneous 2 is hidden; with Miscellaneous 1 unlocked, it is shown.
                if (!box.unlocked && box.slotIndex > 0)
                {
                    MountBox prevbox = GetMountBox(box.category, box.slotIndex - 1);
                    if (prevbox != null) box.active.transform.parent.gameObject.SetActive(prevbox.unlocked);
                    else box.active.transform.parent.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Linear search by category and sub-slot; returns null if none matches.
        /// </summary>
        private MountBox GetMountBox(EquipmentCategory category, int slotIndex)
        {
            foreach (var box in mountBoxes)
            {
                if (box.category == category && box.slotIndex == slotIndex) return box;
            }
            return null;
        }

        /// <summary>
        /// The item list is not rebuilt during a drag.
        /// </summary>
        private void UpdateItems()
        {
            if (goodsDrag != null) return;
            UpdateItemScrollData();
        }

        /// <summary>
        /// Builds a rich-text quantity label. It returns an empty string at or below minimum and
        /// caps the shown value at 999. Values from 100 up are drawn at 75%: 250 gives
        /// "&lt;size=75%&gt;&lt;color=#000&gt;250&lt;/color&gt;&lt;/size&gt;", and 1500 is shown as
        /// 999.
        /// </summary>
        public static string GetQtyString(int _qty, int minimum = 1, string color = "#000", string prefix = "")
        {
            int qty = _qty;
            if (qty <= minimum) return "";
            if (qty > 999) qty = 999;
            int s = qty < 100 ? 100 : 75;
            return "<size=" + s + "%><color=" + color + ">" + prefix + qty + "</color></size>";
        }

        // very similar to above but with 0.01 float instead, semi hack in Caravan comparing trader cargo
        public static string GetQtyString(float _qty, float minimum = 0.01f, string color = "#000", string prefix = "", string postfix = "")
        {
            // Whole numbers, and values below 100, are drawn at 100%; fractional values of 100 or
            // more at 90%. So 150 stays at 100% and 150.5 drops to 90%.
            float qty = _qty;
            if (qty <= minimum) return "";
            if (qty > 999) qty = 999;
            int s = (int)qty == qty || qty < 100 ? 100 : 90;
            return "<size=" + s + "%><color=" + color + ">" + prefix + qty + postfix + "</color></size>";
        }

        /// <summary>
        /// Moves the floating box each pass. A failed drop eases it back to its start and ends the
        /// drag within 1 unit of it; otherwise it follows the mouse offset once the press has moved
        /// far enough.
        /// </summary>
        private void UpdateCargoDrag()
        {
            if (goodsDrag == null || goodsDrag.marketBox != null) return;

            if (goodsDrag.jumpback)
            {
                goodsBoxDrag.holder.gameObject.transform.position = Game.SmoothVector(goodsBoxDrag.holder.gameObject.transform.position, goodsDrag.startholderpos, Game.jumpSmoothTime);
                if (Vector3.Distance(goodsBoxDrag.holder.gameObject.transform.position, goodsDrag.startholderpos) < 1)
                {
                    DeactiveGoodsDrag();
                }
                return;
            }

            Vector3 useroffset = (Input.mousePosition - goodsDrag.startmousepos);

            // Once set, moved stays true, so the box keeps following even if the mouse returns
            // near its start.
            if (Vector3.Distance(Input.mousePosition, goodsDrag.startmousepos) > dragMinMoveDistance * canvas.scaleFactor) goodsDrag.moved = true;
            if (!goodsDrag.moved) return;

            goodsBoxDrag.holder.SetActive(true);
            goodsBoxDrag.holder.gameObject.transform.position = goodsDrag.startholderpos + useroffset;
            goodsBoxDrag.qty.SetActive(goodsDrag.qty > 1);
            ((TMP_Text)goodsBoxDrag.text).text = GetQtyString(goodsDrag.qty);

            // The icon comes from the drag source: cargo goods, an owned equipment slot, or the
            // mount box's current equipment.
            Image icon = goodsBoxDrag.icon.GetComponent<Image>();
            Sprite sprite = null;
            if (goodsDrag.goodsBox != null) sprite = goodsDrag.goodsBox.slot.goods.GetIcon();
            else if (goodsDrag.equipmentData != null) sprite = (goodsDrag.isLeftEquipment ? goodsDrag.equipmentData.leftSlot : goodsDrag.equipmentData.rightSlot).equipment.GetIcon();
            else if (goodsDrag.mountBox != null) sprite = game.caravan.equipmentHolder.GetMountEquipment(goodsDrag.mountBox.category, goodsDrag.mountBox.slotIndex).GetIcon();
            icon.sprite = sprite;
        }

        /// <summary>
        /// Per-frame driver. When the cargo UI is open and a refresh is needed or a drag is active,
        /// lastupdateFrame moves to frame+2; a trigger on frame 100 runs the block on frames 100,
        /// 101 and 102. Input is sampled only inside that block, so the drag handlers see the mouse
        /// only on those frames.
        /// </summary>
        private void Refresh()
        {
            if (OnTop())
                if (game.caravan.IsNeedRefresh() || Game.IsDrag() || goodsDrag != null)
                    lastupdateFrame = Time.frameCount + 2;

            // The item and equipment lists are rebuilt on frames where the caravan reports a
            // needed refresh.
            if (game.caravan.IsNeedRefresh())
                UpdateItems();

            if (game.caravan.IsNeedRefresh())
                UpdateEquipmentScrollData();

            if (forceUpdate || Time.frameCount <= lastupdateFrame)
            {
                forceUpdate = false;

                if (goodsDrag == null)
                    suppliesText.text = "You have Supplies for: " + game.caravan.FormatSupplyDays(int.MaxValue) + " " + String.S("Day", game.caravan.GetSupplyDays(int.MaxValue), "s");

                mButtonDown = Input.GetMouseButtonDown(0);
                mButtonUp = Input.GetMouseButtonUp(0);
                shiftKey = Game.IsShiftKey();

                // Order matters: goods boxes handle input and redraw, the drag box then moves,
                // equipment rows and mount boxes handle their drags, and mount visuals come last.
                UpdateCargo();
                UpdateCargoDrag();

                UpdateEquipmentDrag();

                UpdateMounts();
                UpdateEquipmentBackground();
            }

            if (IsTop())
            {
                // Filter toggles and the mount pulse run whenever the panel is on top, even
                // outside the update block.
                UpdateEquipmentFilterButtons();

                UpdateMountsEffect();
            }
        }

        /// <summary>
        /// Turns on the toggle for the first active category. Null, or a category without a toggle,
        /// turns on All. Setting isOn on a Unity Toggle fires onValueChanged when the value
        /// changes, so this can run the SetupFilterButton listener.
        /// </summary>
        private void UpdateEquipmentFilterButtons()
        {
            if (activeEquipmentCategory == null)
            {
                btnEquipmentAll.isOn = true;
                return;
            }

            switch (activeEquipmentCategory[0])
            {
                case EquipmentCategory.Navigation:
                    btnEquipmentNavigation.isOn = true;
                    break;
                case EquipmentCategory.Harnesses:
                    btnEquipmentHarnesses.isOn = true;
                    break;
                case EquipmentCategory.Cargo:
                    btnEquipmentCargo.isOn = true;
                    break;
                case EquipmentCategory.Sorcery:
                    btnEquipmentSorcery.isOn = true;
                    break;
                case EquipmentCategory.Defense:
                    btnEquipmentDefense.isOn = true;
                    break;
                case EquipmentCategory.Miscellaneous:
                    btnEquipmentMisc.isOn = true;
                    break;
                case EquipmentCategory.Tools:
                    btnEquipmentTools.isOn = true;
                    break;
                case EquipmentCategory.Animals:
                    btnEquipmentAnimals.isOn = true;
                    break;
                case EquipmentCategory.Offense:
                    btnEquipmentOffense.isOn = true;
                    break;
                case EquipmentCategory.Arms:
                    btnEquipmentArms.isOn = true;
                    break;
                default:
                    btnEquipmentAll.isOn = true;
                    break;
            }
        }

        /// <summary>
        /// Shows the background layer for the caravan's beast type, with Insectoid using the Yrg
        /// layer. Any other type hides all three.
        /// </summary>
        private void UpdateEquipmentBackground()
        {
            switch (game.caravan.beastType)
            {
                case BeastType.Mammal:
                    backMammal.SetActive(true);
                    backReptile.SetActive(false);
                    backYrg.SetActive(false);
                    break;
                case BeastType.Insectoid:
                    backMammal.SetActive(false);
                    backReptile.SetActive(false);
                    backYrg.SetActive(true);
                    break;
                case BeastType.Reptile:
                    backMammal.SetActive(false);
                    backReptile.SetActive(true);
                    backYrg.SetActive(false);
                    break;
                default:
                    backMammal.SetActive(false);
                    backReptile.SetActive(false);
                    backYrg.SetActive(false);
                    break;
            }
        }
    }
