/*
 * Keeps a panel of caravan stats (movement, march, supplies, cargo, attack, defense, money) and
 * their tooltips current. Update polls every frame but rewrites texts and tooltips only when the
 * game exists and its caravan reports it needs a refresh. The march, attack and defense labels are
 * optional and checked for null; the other texts and all six icons must be assigned or the refresh
 * throws.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus;
using Vagrus.UI.Components;

namespace Vagrus.UI
{
    public class StickyUIValueDisplay : MonoBehaviour
    {
        [SerializeField]
        [Header("Texts")]
        TextMeshProUGUI movement;

        [SerializeField]
        TextMeshProUGUI march;

        [SerializeField]
        TextMeshProUGUI supplies;

        [SerializeField]
        TextMeshProUGUI cargo;

        [SerializeField]
        TextMeshProUGUI attack;

        [SerializeField]
        TextMeshProUGUI defense;

        [SerializeField]
        TextMeshProUGUI money;

        [SerializeField]
        [Header("Icons")]
        GameObject iconMovement;

        [SerializeField]
        GameObject iconMarch;

        [SerializeField]
        GameObject iconSupplies;

        [SerializeField]
        GameObject iconCargo;

        [SerializeField]
        GameObject iconAttack;

        [SerializeField]
        GameObject iconDefense;

        [SerializeField]
        string tooltipPage = "sticky";

        string cargoMaxDescription;

        void Start()
        {
            cargoMaxDescription = Tooltip.GetDescription("CargoMax");
        }

        void Update()
        {
            if (Game.game != null && Game.game.caravan.IsNeedRefresh())
            {
                movement.text = Game.game.caravan.FormatMoveMarch();
                supplies.text = Game.game.caravan.FormatSupplyDays() + " days";
                // Used cargo over capacity, where the Cargo property is clamped between 0 and the
                // hold's total; e.g. a property of 120 with a total of 100 shows "used / 100", and
                // a negative property shows "used / 0".
                cargo.text = Game.game.caravan.cargo.GetUsedQty() + " / " + Mathf.Clamp(Game.game.caravan.GetProperty(Prop.Cargo, true) , 0, Game.game.caravan.cargo.GetTotalCargo());

                // With a march label present, movement and march each show as current/max;
                // otherwise movement uses the combined move-and-march format.
                if (march != null)
                {
                    movement.text = Game.game.caravan.GetMove() + "/" + Game.game.caravan.GetMaxMove();
                    march.text = Game.game.caravan.GetMarch() + "/" + Game.game.caravan.GetMaxMarch();
                } else
                    movement.text = Game.game.caravan.FormatMoveMarch();

                

                money.text = Game.game.caravan.FormatMoney();

                if (attack != null)
                    attack.text = Game.game.caravan.GetProperty(Prop.CombatStrength, true).ToString();
                if(defense != null)
                    defense.text = Game.game.caravan.GetProperty(Prop.Defense, true).ToString();

                // Tooltips are reattached on each refresh so their text follows the current
                // caravan values.
                movement.gameObject.AddTooltip(Game.game.caravan.GetAllMovementTooltip(), tooltipPage);
                if (march != null)
                    march.gameObject.AddTooltip(Game.game.caravan.GetMarchTooltip(), tooltipPage);

                supplies.gameObject.AddTooltip(Game.game.caravan.GetPropertyTooltip(Prop.Supplies), tooltipPage);
                cargo.gameObject.AddTooltip(Game.game.caravan.GetPropertyTooltip(Prop.Cargo), tooltipPage);

                if (attack != null)
                    attack.gameObject.AddTooltip(Game.game.caravan.GetPropertyTooltip(Prop.CombatStrength), tooltipPage);
                if (defense != null)
                    defense.gameObject.AddTooltip(Game.game.caravan.GetPropertyTooltip(Prop.Defense), tooltipPage);

                

                money.gameObject.AddTooltip(Property.FindByProp(Prop.Money).GetDescription(), tooltipPage);

                // The Supply property's description has its %supply% placeholder replaced by the
                // caravan's current Supply value, and the result goes on the supplies icon.
                var supplyTooltipString = Property.FindByProp(Prop.Supply).GetDescription().Replace("%supply%", Game.game.caravan.GetProperty(Prop.Supply, true).ToString());

                // Icon tooltips use the plain property descriptions, unlike the value texts, which
                // use the caravan's property tooltips.
                iconMovement.AddTooltip(Property.FindByProp(Prop.Move).GetDescription(), tooltipPage);
                iconMarch.AddTooltip(Property.FindByProp(Prop.March).GetDescription(), tooltipPage);
                iconSupplies.AddTooltip(supplyTooltipString, tooltipPage);
                iconCargo.AddTooltip(Property.FindByProp(Prop.Cargo).GetDescription(), tooltipPage);
                iconAttack.AddTooltip(Property.FindByProp(Prop.CombatStrength).GetDescription(), tooltipPage);
                iconDefense.AddTooltip(Property.FindByProp(Prop.Defense).GetDescription(), tooltipPage);

                money.gameObject.ForceEnablePage(tooltipPage);
                
            }
        }
    }
}
