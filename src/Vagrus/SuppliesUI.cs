/*
 * Drives the hunting and foraging supplies panel, in one of two modes chosen by Standalone. Inside
 * the camp screen it loads the auto-supply triggers, logic toggles and vigor option from
 * game.camp.hfSave and binds them back to it. It also offers manual and auto tabs, and in
 * settlement camps it switches to odd jobs with a lock toggle. As a standalone popup it claims its
 * own canvas sorting order, restores the saved manual crew choice, and sends the party with the
 * Send button before closing itself. Both modes share the crew circles, chance meters and cost
 * text, which UpdateManualHF redraws when the caravan asks for a refresh; Initialize must follow
 * Awake, and SetupManual must run before any refresh because it creates those widgets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Vagrus
{

    public class SuppliesUI : MonoBehaviour
    {
        /// <summary>
        /// Cached Game.game singleton, read by every method below.
        /// </summary>
        Game game;
        /// <summary>
        /// Selects the mode for the whole lifetime of the panel and must already hold its final
        /// value when Awake runs, because Awake uses it to decide whether to claim a sorting order.
        /// </summary>
        public bool Standalone = false;
        [SerializeField, Header("Toggles")] Toggle toggleSilence;
        [SerializeField] Toggle toggleOddJobLock;
        [SerializeField] Toggle toggleAutoTab;
        [SerializeField] Toggle toggleManualTab;
        [SerializeField] Toggle toggleCost;        
        [SerializeField] Toggle toggleHuntAnd;
        [SerializeField] Toggle toggleHuntOr;
        [SerializeField] Toggle toggleForageAnd;
        [SerializeField] Toggle toggleForageOr;
        [SerializeField, Header("Buttons")] Button buttonClose;
        [SerializeField] Button buttonSend;
        [SerializeField, Header("Sliders")]
        VagrusSlider huntChanceSlider;
        [SerializeField] VagrusSlider huntSupplySlider;
        [SerializeField] VagrusSlider forageChanceSlider;
        [SerializeField] VagrusSlider forageSupplySlider;
        [SerializeField, Header("Text")] TextMeshProUGUI costText;
        [SerializeField, Header("Holders")] GameObject manualHolder;
        [SerializeField] GameObject autoHolder;
        [SerializeField] GameObject tabToggleHolder;
        [Header("Other")] public Tooltip tooltip;
        public Canvas canvas;
        /// <summary>
        /// Crew selection circles built in SetupManual; they are null until then, so UpdateManualHF
        /// and both cost text methods cannot run earlier.
        /// </summary>
        CrewCircleGeneral ccScout, ccWorker, ccSlave;
        /// <summary>
        /// This and the faction icon and title below are looked up only when not Standalone and
        /// stay null in the popup, which is why each use of them is guarded by !Standalone.
        /// </summary>
        private GameObject hfOddJobsDecor;
        Image factionIcon;
        TextMeshProUGUI factionTitle;
        ChanceMeter hfLeftChanceMeter;
        ChanceMeter hfRightChanceMeter;
        TextMeshProUGUI hfLeftBottom;
        TextMeshProUGUI hfRightBottom;
        /// <summary>
        /// Top state seen at the previous refresh, so the popup rewrites control interactability
        /// only when that state flips.
        /// </summary>
        bool prevTop = false;


        private void Awake()
        {
            game = Game.game;
            // Only the popup claims a sorting order; Kill returns it through BaseUI.DecreaseOrder
            // and IsTop compares against it.
            if (Standalone)
                canvas.sortingOrder = BaseUI.GetIncrementOrder(1);
        }

        public void Initialize()
        {
            // SetupManual runs first so the circles, meters and the first redraw exist before
            // saved values or listeners are applied.
            SetupManual();
            if (!Standalone)
            {
                // Saved values are pushed into the controls before any listener is added, so
                // setting isOn or a slider display here fires no handler and writes nothing back
                // into hfSave; with a null hfSave the controls keep their scene defaults.
                if (game.camp.hfSave != null)
                {
                    huntChanceSlider.SetDisplayValue(game.camp.hfSave.HuntChanceTrigger);
                    huntSupplySlider.SetDisplayValue(game.camp.hfSave.HuntSuppliesTrigger);
                    forageChanceSlider.SetDisplayValue(game.camp.hfSave.ForageChanceTrigger);
                    forageSupplySlider.SetDisplayValue(game.camp.hfSave.ForageSuppliesTrigger);
                    // Each logic pair gets at most one toggle on, taken from the saved enum; a
                    // value that is neither And nor Or leaves both off.
                    toggleHuntAnd.isOn = game.camp.hfSave.huntLogic == HFLogic.And ? true : false;
                    toggleHuntOr.isOn = game.camp.hfSave.huntLogic == HFLogic.Or ? true : false;
                    toggleForageAnd.isOn= game.camp.hfSave.forageLogic == HFLogic.And ? true : false;
                    toggleForageOr.isOn = game.camp.hfSave.forageLogic == HFLogic.Or ? true : false;
                    toggleCost.isOn = game.camp.hfSave.canUseVigor;
                    toggleSilence.isOn = game.camp.silentHF;
                    toggleOddJobLock.isOn = game.camp.oddJobsLock;
                }
                toggleSilence.onValueChanged.AddListener(ToggleSilentHF);

                // Outside settlement camps the tabs, trigger sliders, logic toggles and vigor
                // toggle write straight into hfSave on every change. In a settlement camp none of
                // them are bound and the tab row is hidden, leaving only the odd jobs lock.
                if (!game.camp.IsSettlementCamp())
                {
                    toggleAutoTab.onValueChanged.AddListener(OnAutoHFTab);
                    toggleManualTab.onValueChanged.AddListener(OnManualHFTab);
                    // Each slider handler ignores val and stores the CurrentValue read back from
                    // its slider.
                    huntChanceSlider.onValueChanged.AddListener((val) => game.camp.hfSave.HuntChanceTrigger = huntChanceSlider.CurrentValue);
                    huntSupplySlider.onValueChanged.AddListener((val) => game.camp.hfSave.HuntSuppliesTrigger = huntSupplySlider.CurrentValue);
                    forageChanceSlider.onValueChanged.AddListener((val) => game.camp.hfSave.ForageChanceTrigger = forageChanceSlider.CurrentValue);
                    forageSupplySlider.onValueChanged.AddListener((val) => game.camp.hfSave.ForageSuppliesTrigger = forageSupplySlider.CurrentValue);
                    // Each toggle passes its own HFLogic, and the handler ignores the event that
                    // turns a toggle off, so only the toggle being switched on sets the value.
                    toggleHuntAnd.onValueChanged.AddListener((val) => OnHuntLogicChanged(val,HFLogic.And));
                    toggleHuntOr.onValueChanged.AddListener((val) => OnHuntLogicChanged(val, HFLogic.Or));
                    toggleForageAnd.onValueChanged.AddListener((val) => OnForageLogicChanged(val, HFLogic.And));
                    toggleForageOr.onValueChanged.AddListener((val) => OnForageLogicChanged(val, HFLogic.Or));
                    toggleCost.onValueChanged.AddListener((val) => game.camp.hfSave.canUseVigor = val);
                }
                else
                {
                    tabToggleHolder.gameObject.SetActive(false);
                    toggleOddJobLock.onValueChanged.AddListener(ToggleOddJobsLock);
                }
                // The lock toggle is visible only in settlement camps, matching the only case
                // where its listener is attached.
                toggleOddJobLock.gameObject.SetActive(game.camp.IsSettlementCamp());

                // In the prologue tutorial the auto tab stays locked until
                // Tutorial.status.autoSupplyEnabled; outside it the tab is always clickable.
                toggleAutoTab.interactable = (!Game.IsPrologueTutorial() || (Tutorial.status.autoSupplyEnabled));

                tooltip.AddLink("camp", "manualHFToggle", Tooltip.GetDescription("CampManualHFButton"), canvas.gameObject, toggleManualTab.gameObject);
                // The tooltip is chosen from the interactable state set just above, so a locked
                // tab shows the disabled-button text.
                tooltip.AddLink("camp", "autoHFToggle", toggleAutoTab.interactable ? Tooltip.GetDescription("CampAutoHFButton"): Tooltip.GetDescription("MarketHistoryDisableButton"), canvas.gameObject, toggleAutoTab.gameObject);
                tooltip.AddLink("camp", "vigorToggle", Tooltip.GetDescription("CampAutoHFVigorButton"), canvas.gameObject, toggleCost.gameObject);
                tooltip.AddLink("camp", "silentHFToggle", Tooltip.GetDescription("SilentHFButton"), canvas.gameObject, toggleSilence.gameObject);
                if (game.camp.IsSettlementCamp())
                    tooltip.AddLink("camp", "silentHFToggle", Tooltip.GetDescription("HuntingLockButton"), canvas.gameObject, toggleOddJobLock.gameObject);



                // The panel always opens on the manual tab, whatever the tab toggles currently
                // show.
                OnManualHFTab(true);
            }
            else
            {
                // Popup mode: both buttons end in Kill, and Send first dispatches the party.
                buttonClose.onClick.AddListener(Kill);
                buttonSend.onClick.AddListener(OnButtonSend);

                // With less than 2 vigor, Send is disabled, its label dimmed to half alpha, and a
                // tooltip naming the vigor property explains why; this check runs once here and is
                // not repeated on refresh.
                if (game.caravan.GetProperty(Prop.Vigor) < 2)
                {
                    buttonSend.interactable = false;
                    buttonSend.GetComponentInChildren<TextMeshProUGUI>().color = new Color(0.498f, 0.294f, 0.012f, 0.5f);
                    tooltip.AddLink("manualhunt", "novigor", Tooltip.GetDescription("PropertyNotEnough").Replace("%prop%", game.caravan.FindProperty(Prop.Vigor).GetTitle(false)));
                }

                // Result holders are created on first use and otherwise reset, so outcomes from an
                // earlier send are cleared before this one; the healing result is reset only if it
                // exists and is never created here.
                if (game.camp.huntingResult == null)
                {
                    game.camp.huntingResult = new HFResult(HFType.Hunting);
                    game.camp.foragingResult = new HFResult(HFType.Foraging);
                }
                else
                {
                    game.camp.huntingResult.Reset();
                    game.camp.foragingResult.Reset();
                    if (game.camp.healingResult != null)
                        game.camp.healingResult.Reset();
                }

                // Turns on the popup's tooltip page; UpdateManualHF later switches it off and on
                // as the popup loses or regains the top.
                Tooltip.ActivatePage("manualhunt", true);
            }
        }

        void SetupManual()
        {
            // The popup's widgets sit under a Back child, while the camp panel finds them on its
            // own transform, so both modes can use the same Manual/... paths below.
            Transform canvasTrans = Standalone ? transform.Find("Back") : transform;
            if (!Standalone)
                canvasTrans.Find("Manual/Title").GetComponent<TextMeshProUGUI>().text = game.camp.IsSettlementCamp() ? HuntingTweak.OddJobsTitle : HuntingTweak.HuntingForagingTitle;
            else
            {
                // The popup copies the saved manual crew flags into the live camp fields and
                // recomputes both chance sets before the circles are built and preselected from
                // those fields.
                game.camp.huntingScouts = game.camp.hfSave.manualHuntingScouts;
                game.camp.foragingWorkers = game.camp.hfSave.manualForagingWorkers;
                game.camp.foragingSlaves = game.camp.hfSave.manualForagingSlaves;
                HFMethods.foragingChances = ForagingTweak.CalculateForagingChances();
                HFMethods.huntingChances = HuntingTweak.CalculateHuntingChances();
            }

            // Each circle binds one crew Prop to ClickHuntingCrew and preselects the current camp
            // flag; its tooltip page is manualhunt in the popup and camp otherwise.
            ccScout = new CrewCircleGeneral(canvasTrans.Find("Manual/Left/Scout").gameObject, Prop.Scout, ClickHuntingCrew);
            ccScout.TooltipInitialize(tooltip, Standalone ? "manualhunt" : "camp", gameObject, Standalone ? gameObject : null);
            ccScout.UpdateTooltip(Tooltip.GetDescription("HuntingScoutsIcon"));
            ccScout.Select(game.camp.huntingScouts);

            ccWorker = new CrewCircleGeneral(canvasTrans.Find("Manual/Right/Worker").gameObject, Prop.Worker, ClickHuntingCrew);
            ccWorker.TooltipInitialize(tooltip, Standalone ? "manualhunt" : "camp", gameObject, Standalone ? gameObject : null);
            // In settlement camps the worker and slave circles stand for odd jobs crew, so they
            // read oddJobsWorkers and oddJobsSlaves instead of the foraging flags.
            ccWorker.UpdateTooltip(Tooltip.GetDescription(game.camp.IsSettlementCamp() ? "OddJobbsWorkersIcon" : "ForagingWorkersIcon"));
            ccWorker.Select(game.camp.IsSettlementCamp() ? game.camp.oddJobsWorkers : game.camp.foragingWorkers);

            ccSlave = new CrewCircleGeneral(canvasTrans.Find("Manual/Right/Slave").gameObject, Prop.Slave, ClickHuntingCrew);
            ccSlave.TooltipInitialize(tooltip, Standalone ? "manualhunt" : "camp", gameObject, Standalone ? gameObject : null);
            ccSlave.UpdateTooltip(Tooltip.GetDescription(game.camp.IsSettlementCamp() ? "OddJobbsSlavesIcon" : "ForagingSlavesIcon"));
            ccSlave.Select(game.camp.IsSettlementCamp() ? game.camp.oddJobsSlaves : game.camp.foragingSlaves);

            if (!Standalone)
            {
                hfOddJobsDecor = transform.Find("Manual/Left/DecorOddJobs").gameObject;
                factionIcon = transform.Find("Manual/Left/FactionIcon").GetComponent<Image>();
                factionTitle = transform.Find("Manual/Left/FactionTitle").GetComponent<TextMeshProUGUI>();
            }

            hfLeftChanceMeter = new ChanceMeter(canvasTrans.Find("Manual/Left/ChanceMeter").gameObject);
            hfRightChanceMeter = new ChanceMeter(canvasTrans.Find("Manual/Right/ChanceMeter").gameObject);

            hfLeftBottom = canvasTrans.Find("Manual/Left/Bottom").GetComponent<TextMeshProUGUI>();
            hfRightBottom = canvasTrans.Find("Manual/Right/Bottom").GetComponent<TextMeshProUGUI>();

            // Flags the caravan UI and redraws once right away, so the panel is filled without
            // waiting for Update.
            game.caravan.InvalidateUI();
            UpdateManualHF();
        }
        /// <summary>
        /// Copies a circle click into the camp's crew flags and ignores it while another window is
        /// on top. In the popup, scout and foraging choices are also stored in hfSave so the next
        /// popup restores them, while odd jobs flags are set only on the camp. Both chance sets are
        /// then recomputed and the caravan UI is flagged.
        /// </summary>
        void ClickHuntingCrew(Prop prop)
        {
            if (!IsTop())
                return;
            switch (prop)
            {
                case Prop.Scout:
                    game.camp.huntingScouts = ccScout.IsSelected();
                    if (Standalone)
                        game.camp.hfSave.manualHuntingScouts= game.camp.huntingScouts;
                    break;
                case Prop.Worker:
                    if (!game.camp.IsSettlementCamp())
                    {
                        game.camp.foragingWorkers = ccWorker.IsSelected();
                        if (Standalone)
                            game.camp.hfSave.manualForagingWorkers = game.camp.foragingWorkers;
                    }
                    else
                        game.camp.oddJobsWorkers = ccWorker.IsSelected();
                    break;
                case Prop.Slave:
                    if (!game.camp.IsSettlementCamp())
                    {
                        game.camp.foragingSlaves = ccSlave.IsSelected();
                        if (Standalone)
                            game.camp.hfSave.manualForagingSlaves = game.camp.foragingSlaves;
                    }
                    else
                        game.camp.oddJobsSlaves = ccSlave.IsSelected();
                    break;
            }
            // Both sides are recomputed even when the click changed only one of them.
            HFMethods.foragingChances = ForagingTweak.CalculateForagingChances();
            HFMethods.huntingChances = HuntingTweak.CalculateHuntingChances();
            game.caravan.InvalidateUI();
        }
        
        /// <summary>
        /// Applies the lock only in settlement camps and ignores changes while another window is on
        /// top.
        /// </summary>
        void ToggleOddJobsLock(bool isOn)
        {
            if (!IsTop())
                return;
            if (game.camp.IsSettlementCamp())
                game.camp.oddJobsLock = isOn;
        }
        void ToggleSilentHF(bool isOn)
        {
            if (!IsTop())
                return;
            if (game.camp.silentHF != isOn)
                game.camp.silentHF = isOn;
        }

        /// <summary>
        /// isOn is not read: every call, including one for a toggle being switched off, shows the
        /// manual holder and hides the auto one.
        /// </summary>
        void OnManualHFTab(bool isOn)
        {
            autoHolder.SetActive(false);
            manualHolder.SetActive(true);
        }
        void OnAutoHFTab(bool isOn)
        {
            autoHolder.SetActive(true);
            manualHolder.SetActive(false);
            // In either tutorial, each opening of the auto tab requests the auto-supplies
            // tutorial; ShowTutorialAutoSupplies skips it once that tutorial is registered.
            if (Game.IsPrologueTutorial() || Game.IsVanillaTutorial())
                ShowTutorialAutoSupplies();
        }
        void OnHuntLogicChanged(bool isOn,HFLogic logic)
        {
            if (isOn)
                game.camp.hfSave.huntLogic = logic;
        }
        void OnForageLogicChanged(bool isOn,HFLogic logic)
        {
            if (isOn)
                game.camp.hfSave.forageLogic = logic;
        }

        /// <summary>
        /// Sends the party and closes the popup; the press is ignored while another window is on
        /// top.
        /// </summary>
        void OnButtonSend()
        {
            if (!IsTop())
                return;
            // The non-short-circuit | makes both Hunting() and Foraging() run even when the first
            // returns true, whereas || would skip foraging after a successful hunt; payment and
            // results follow only if at least one returned true.
            if (HFMethods.Hunting() | HFMethods.Foraging())
            {
                HFMethods.PayHF();
                game.caravan.OpenHFResultUI();
                // After the result window opens, each result that has an outcome is executed and
                // then reset, so it cannot be applied twice.
                if (game.camp.huntingResult != null && game.camp.huntingResult.HasResult())
                {
                    game.camp.huntingResult.Execute();
                    game.camp.huntingResult.Reset();
                }
                if (game.camp.foragingResult != null && game.camp.foragingResult.HasResult())
                {
                    game.camp.foragingResult.Execute();
                    game.camp.foragingResult.Reset();
                }
            }
            // The popup closes whether or not anything was sent.
            Kill();
        }

        private void ShowTutorialAutoSupplies()
        {
            Tutorial t = Tutorial.FindByName("AutoAcquireSupplies");
            // Returns early once the tutorial has been found and registered.
            if (t != null && t.IsRegistered())
                return;
            game.caravan.OpenTutorialUI(t);
        }


        /// <summary>
        /// In popup mode the panel counts as top only when its sorting order equals BaseUI.order
        /// minus one and neither the console nor the bug report is open. Inside the camp it follows
        /// campUI.IsTop() and is false when there is no camp UI. Every input handler above checks
        /// this first.
        /// </summary>
        public bool IsTop()
        {
            if (Standalone)
            {
                if (canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open)
                    return true;
                return false;
            }
            if (game.caravan.campUI == null)
                return false;
            return game.caravan.campUI.IsTop();
        }

        /// <summary>
        /// Redraws cost text, crew counts, meters and bottom lines from the current camp state; it
        /// is reached from SetupManual, Update and UpdateUI.
        /// </summary>
        void UpdateManualHF()
        {

            costText.text = Standalone? GetCostTextSingle() : GetCostText();

            // Each circle gets int.MaxValue as its quantity, and the value GetQty then returns
            // decides below whether that crew type can stay selected.
            ccScout.SetQty(int.MaxValue);
            ccWorker.SetQty(int.MaxValue);
            ccSlave.SetQty(int.MaxValue);
            // Interactability is rewritten only when the popup's top state differs from the
            // previous refresh, so a window opening over it switches the controls and tooltip page
            // off once rather than every frame.
            if (Standalone && prevTop != IsTop())
            {
                Tooltip.ActivatePage("manualhunt", IsTop());
                ccScout.Interactable = IsTop();
                ccWorker.Interactable = IsTop();
                ccSlave.Interactable = IsTop();
                buttonSend.interactable = IsTop();
                buttonClose.interactable = IsTop();
            }
            prevTop = IsTop();

            // A crew type whose circle reports zero is cleared in both the live camp flags and the
            // saved manual flags, so no stale selection remains for it.
            if (ccScout.GetQty() == 0)
            {
                game.camp.hfSave.manualHuntingScouts = false;
                game.camp.huntingScouts = false;
            }
            if (ccWorker.GetQty() == 0)
            {
                game.camp.foragingWorkers = false;
                game.camp.hfSave.manualForagingWorkers = false;
                game.camp.oddJobsWorkers = false;
            }
            if (ccSlave.GetQty() == 0)
            {
                game.camp.foragingSlaves = false;
                game.camp.hfSave.manualForagingSlaves = false;
                game.camp.oddJobsSlaves = false;
            }


            // Odd jobs layout: the scout circle and left meter are hidden, the left side shows the
            // faction offering odd jobs or a decoration if there is none, and the right meter and
            // both bottom lines appear only while odd jobs are available; otherwise it returns
            // before reading oddJobsChances.
            if (!Standalone && game.camp.IsSettlementCamp())
            {

                ccScout.Show(false);
                Faction odfaction = game.camp.GetOddJobsFaction();
                factionIcon.gameObject.SetActive(odfaction != null);
                factionTitle.gameObject.SetActive(odfaction != null);
                if (odfaction)
                {
                    Game.UpdateSprite(factionIcon, odfaction.GetIcon());
                    factionTitle.text = odfaction.GetName(false);
                }
                hfOddJobsDecor.SetActive(odfaction == null);
                hfLeftChanceMeter.Show(false);
                hfLeftBottom.gameObject.SetActive(game.camp.IsOddJobsAvailable());
                hfRightChanceMeter.Show(game.camp.IsOddJobsAvailable());
                hfRightBottom.gameObject.SetActive(game.camp.IsOddJobsAvailable());
                if (!game.camp.IsOddJobsAvailable())
                {
                    return;
                }
                hfRightChanceMeter.SetChances(game.camp.oddJobsChances.criticalTest);
                hfRightBottom.text = FormatRightBottom(game.camp.oddJobsChances);
                hfLeftBottom.text = FormatLeftBottom(game.camp.oddJobsChances);
            }
            else
            {
                // These odd jobs widgets exist only in the camp panel, so the popup skips hiding
                // them.
                if (!Standalone)
                {
                    hfOddJobsDecor.SetActive(false);
                    factionIcon.gameObject.SetActive(false);
                    factionTitle.gameObject.SetActive(false);
                }
                // The popup bases visibility on the saved manual flags, the camp panel on the
                // camp's availability checks; a meter and its bottom text are filled only while
                // shown.
                bool hasScout = Standalone ? game.camp.hfSave.manualHuntingScouts : game.camp.IsHuntingAvailable();
                hfLeftChanceMeter.Show(hasScout);
                hfLeftBottom.gameObject.SetActive(hasScout);
                if (hasScout)
                {
                    hfLeftChanceMeter.SetChances(HFMethods.huntingChances.criticalTest);
                    hfLeftBottom.text = FormatLeftBottom(HFMethods.huntingChances);
                }

                bool hasCrew = Standalone ? game.camp.hfSave.manualForagingWorkers || game.camp.hfSave.manualForagingSlaves : game.camp.IsForagingAvailable();
                hfRightChanceMeter.Show(hasCrew);
                hfRightBottom.gameObject.SetActive(hasCrew);
                if (hasCrew)
                {
                    hfRightChanceMeter.SetChances(HFMethods.foragingChances.criticalTest);
                    hfRightBottom.text = FormatRightBottom(HFMethods.foragingChances);
                }
            }
        }

        private void Update()
        {
            // Escape closes the popup only; the camp panel ignores it here.
            if (Standalone && Game.IsEscapeSafe(true))
            {
                Kill();
            }
            // Redraws only when the caravan reports that a refresh is needed, not on every frame.
            if (game.caravan.IsNeedRefresh())
                UpdateManualHF();
        }

        /// <summary>
        /// Builds the text under the left meter from the chance type. For Scout it shows an icon
        /// and "min - max", in red when the maximum is 0 and in black otherwise, so min 2 and max 5
        /// gives the icon, then 2 - 5 in black. For OddJobs it shows the caravan's OddJobsBase as a
        /// signed percent bonus when above zero. Any other type gives an empty string.
        /// </summary>
        string FormatLeftBottom(HFChance hfChance)
        {
            string text = "";
            if (hfChance.type == HFType.Scout)
            {
                string numberColor = hfChance.maxValue == 0 ? VisualTweak.Red : VisualTweak.Black;
                string qtyText = "<sprite=\"icon_collector\" index=11>" + $"<color={numberColor}>" + hfChance.minValue.ToString() + " - " + hfChance.maxValue.ToString() + "</color>";
                text += qtyText;
            }
            else if (hfChance.type == HFType.OddJobs)
            {
                int bare = game.caravan.GetProperty(Prop.OddJobsBase);
                string bonus = bare > 0 ? String.Sign(Mathf.RoundToInt(bare), true) + "% bonus" : "";
                text += bonus;
            }
            return text;
        }
        /// <summary>
        /// Foraging gets the same icon and range format as the left scout line, OddJobs gets the
        /// minimum and maximum formatted as money and joined by " to ", and any other type gives an
        /// empty string.
        /// </summary>
        string FormatRightBottom(HFChance hfChance)
        {
            string text = "";
            if (hfChance.type == HFType.Foraging)
            {
                string numberColor = hfChance.maxValue == 0 ? VisualTweak.Red : VisualTweak.Black;
                string qtyText = "<sprite=\"icon_collector\" index=11>" + $"<color={numberColor}>" + hfChance.minValue.ToString() + " - " + hfChance.maxValue.ToString() + "</color>";
                text += qtyText;
            }
            else if (hfChance.type == HFType.OddJobs)
            {
                string min = game.caravan.FormatMoney(hfChance.minValue,true, false, 3);
                string max = " to " + game.caravan.FormatMoney(hfChance.maxValue, true, false, 3);
                text += min;
                text += max;
            }
            return text;
        }

        /// <summary>
        /// Public entry point for redrawing the panel from outside.
        /// </summary>
        public void UpdateUI()
        {
            UpdateManualHF();
        }

        /// <summary>
        /// Always shows two icon-number pairs, the first carrying the move figure and the second
        /// the vigor figure. With no crew selected both are 0. Otherwise move is spent if the
        /// caravan has at least ForagingMoveCost; for example, with a move cost of 2 and GetMove()
        /// returning 1, it shows 0 and then ForagingVigorCost.
        /// </summary>
        public string GetCostText()
        {
            string text = "";
            if (!ccScout.IsSelected() && !ccSlave.IsSelected() && !ccWorker.IsSelected())
                text += "<sprite=\"icon_collector\" index=50>" + 0.ToString() + "<size=125%><sprite=\"icon_collector\" index=61></size>" + 0.ToString();
            else
            {
                if (game.caravan.GetMove() >= ForagingTweak.ForagingMoveCost)
                    text += "<sprite=\"icon_collector\" index=50>" + ForagingTweak.ForagingMoveCost.ToString() + "<size=125%><sprite=\"icon_collector\" index=61></size>" + 0.ToString();
                else
                    text += "<sprite=\"icon_collector\" index=50>" + 0.ToString() + "<size=125%><sprite=\"icon_collector\" index=61></size>" + ForagingTweak.ForagingVigorCost.ToString();
            }
            return text;
        }
        /// <summary>
        /// Popup version with a single pair: it shows only the cost that applies, move when
        /// GetMove() covers ForagingMoveCost and vigor otherwise, and the move icon with 0 when no
        /// crew is selected.
        /// </summary>
        public string GetCostTextSingle()
        {
            string text = "";
            if (!ccScout.IsSelected() && !ccSlave.IsSelected() && !ccWorker.IsSelected())
                text += "<sprite=\"icon_collector\" index=50>" + 0.ToString();
            else
            {

                if (game.caravan.GetMove() >= ForagingTweak.ForagingMoveCost)
                    text += "<sprite=\"icon_collector\" index=50>" + ForagingTweak.ForagingMoveCost.ToString();
                else
                    text += "<size=125%><sprite=\"icon_collector\" index=61></size>" + ForagingTweak.ForagingVigorCost.ToString();
            }
            return text;
        }
        /// <summary>
        /// Returns one sorting order step, clears the caravan's suppliesUI reference so it no
        /// longer points at this panel, and destroys the object.
        /// </summary>
        public void Kill()
        {
            BaseUI.DecreaseOrder(1);
            game.caravan.suppliesUI = null;
            Destroy(gameObject);
        }
    }
}
