/*
 * Runs one hunting or foraging attempt at camp. Each method returns false with no effect when the
 * camp doesn't offer the activity, its chance table is unset, the current node has no chance data,
 * or the node's max is 0 while huntingLock is set. Otherwise it rolls a critical test and adds
 * supplies or penalties to the camp's result, and for every outcome except a critical fail it
 * lowers the node's chance. It may then pass extra loot to the camp, check the supply total in the
 * result for an achievement, refresh the node's daily chance and return true. PayHF charges the
 * cost of an attempt in Move or Vigor.
 */
using UnityEngine;
namespace Vagrus{
    public class HFMethods{

        /// <summary>
        /// Hunting and Foraging return false while the matching table is null.
        /// </summary>
        public static HFChance huntingChances;
        public static HFChance foragingChances;

        
        public static bool Hunting(){
            if(!Game.game.camp.IsHuntingAvailable()){
                return false;
            }
            if(huntingChances == null){ 
                return false;
            }
            CriticalTestResult r = huntingChances.criticalTest.Test();
            int scout = Game.game.caravan.GetProperty(Prop.Scout, true);
            float skillExtraLoot = 0f;
            HFNodeChance value = Game.game.caravan.curNode.GetHuntingChance();
            if(value == null) { return false;}
            if(value.max == 0 && Game.game.camp.huntingLock) { return false;}
            // A node max of 0 makes chance 0, so every supply amount below rounds to 0; otherwise
            // chance is 1 plus the node's rnd and multiplies the roll.
            float chance = value.max == 0f? 0f : (1f + value.rnd);
            float max = huntingChances.maxValue;

            // scout raised to (1 - scout/1000), close to scout for small values; for example,
            // scout 10 gives 10^0.99, about 9.77.
            float skillSuccessFactor = Mathf.Pow(scout, 1f-scout/1000f);
            float tryMaxSupply = skillSuccessFactor * HuntingTweak.MaxSupplyFactor;

            switch (r){
                // A roll above 0.9 costs a Scout; otherwise the cost is a Vigor.
                case CriticalTestResult.CritFail:
                    if(Game.GetFloatRandom()>0.9f) Game.game.camp.huntingResult.Add(Prop.Scout, - 1);
                    else Game.game.camp.huntingResult.Add(Prop.Vigor, - 1);
                    break;
                case CriticalTestResult.Fail:
                    // Supplies come only on a roll above 0.9, ranging from tryMaxSupply/30 to /4
                    // times chance and capped at 999 and the table max; the node chance drops
                    // either way.
                    if(Game.GetFloatRandom()>0.9f) 
                        Game.game.camp.huntingResult.Add(Goods.GetSupply(), Mathf.RoundToInt(Mathf.Min(999f, max, chance * Game.GetFloatRandom(tryMaxSupply/30f,tryMaxSupply/4f))));
                    Game.game.caravan.curNode.DecreaseHuntingChance(HuntingTweak.ChanceDecreaseFail);                    
                    break;
                case CriticalTestResult.Success:
                    // The rare branch adds skill extra loot but draws supplies from a lower range
                    // (/6 to /3) than the common one (/4 to /1.5). With tryMaxSupply 60 and chance
                    // 1.2, the common branch gives 18 to 48.
                    if(Game.GetFloatRandom()>0.9f){
                        skillExtraLoot = Game.GetFloatRandom(skillSuccessFactor/5f,skillSuccessFactor/2f);
                        Game.game.camp.huntingResult.Add(Goods.GetSupply(), Mathf.RoundToInt(Mathf.Min(999f, max, chance * Game.GetFloatRandom(tryMaxSupply/6f,tryMaxSupply/3f))));
                    } else {Game.game.camp.huntingResult.Add(Goods.GetSupply(), Mathf.RoundToInt(Mathf.Min(999f, max, chance * Game.GetFloatRandom(tryMaxSupply/4f,tryMaxSupply/1.5f))));}
                    Game.game.caravan.curNode.DecreaseHuntingChance(HuntingTweak.ChanceDecreaseSuccess);                    
                    break;
                case CriticalTestResult.CritSuccess:
                    // Both branches grant extra loot; the rare one gives more extra loot (1 to 1.5
                    // times the factor) but draws supplies from tryMaxSupply/4 to /2 instead of /2
                    // to the full value.
                    if(Game.GetFloatRandom()>0.9f){
                        skillExtraLoot = Game.GetFloatRandom(skillSuccessFactor, skillSuccessFactor*1.5f);
                        Game.game.camp.huntingResult.Add(Goods.GetSupply(), Mathf.RoundToInt(Mathf.Min(999f, max, chance * Game.GetFloatRandom(tryMaxSupply/4f,tryMaxSupply/2f))));
                    } else {
                        skillExtraLoot = Game.GetFloatRandom(skillSuccessFactor/3f,skillSuccessFactor);
                        Game.game.camp.huntingResult.Add(Goods.GetSupply(), Mathf.RoundToInt(Mathf.Min(999f, max, chance * Game.GetFloatRandom(tryMaxSupply/2f,tryMaxSupply))));
                    }
                    // Morale can rise only when scout is above 4.
                    if(scout > 4 && Game.GetFloatRandom()>0.8f) Game.game.camp.huntingResult.Add(Prop.Morale, 1);
                    Game.game.caravan.curNode.DecreaseHuntingChance(HuntingTweak.ChanceDecreaseCriticalSuccess);
                    break;
            }
            if(skillExtraLoot>0){
                Game.game.camp.UpdateHFExtraLoot(skillExtraLoot, true);
            }
            // Adds every supply entry in the camp's hunting result as it stands after this
            // attempt, and the achievement unlocks once that total reaches 950.
            int tmpTotallyHunted = 0;
            foreach(GoodsQty gq in Game.game.camp.huntingResult.goodsList){
                if(gq.goods == Goods.GetSupply()) tmpTotallyHunted += gq.qty; 
            }
            if(tmpTotallyHunted >= 950) Achievement.Unlock("Vanilla_Hunter");
            Game.game.caravan.curNode.RefreshChanceGenerateDay();
            return true;
        }

    public static bool Foraging(){
        if(!Game.game.camp.IsForagingAvailable())return false;
        if(foragingChances == null) return false;        
        CriticalTestResult r = foragingChances.criticalTest.Test(); 
        // foragingCrew scales the supply ranges directly, while skillSuccessFactor is capped at 15
        // and feeds only critical-success extra loot.
        int foragingCrew = Game.game.camp.GetForagingCrew(false);
        HFNodeChance value = Game.game.caravan.curNode.GetForagingChance();
        if(value == null) return false;
        if(value.max == 0 && Game.game.camp.huntingLock) { return false;}
        float chance = value.max == 0f? 0f : (1f + value.rnd);
        float skillSuccessFactor = Mathf.Min(15f, Mathf.Pow(foragingCrew, 1f-foragingCrew/1000f));
        float skillExtraLoot = 0f;
                             
        switch (r){
            case CriticalTestResult.CritFail:
                // Half the time only Vigor is lost. Otherwise the workers and slaves flags are
                // checked separately: each set flag loses one of that crew on a roll above 0.75,
                // or else one Morale or Obedience. With neither flag set, nothing is lost.
                if(Game.GetFloatRandom() > 0.5f){
                    if(Game.game.camp.foragingWorkers) if(Game.GetFloatRandom() > 0.75f) Game.game.camp.foragingResult.Add(Prop.Worker, -1); else Game.game.camp.foragingResult.Add(Prop.Morale, -1);
                    if(Game.game.camp.foragingSlaves) if(Game.GetFloatRandom() > 0.75f) Game.game.camp.foragingResult.Add(Prop.Slave, -1); else Game.game.camp.foragingResult.Add(Prop.Obedience, -1);                    

                } else Game.game.camp.foragingResult.Add(Prop.Vigor, -1);
                
                break;
            case CriticalTestResult.Fail:
                // The cap is the lower of 999 and 750 times chance, so chance 1.2 caps at 900. The
                // fail range starts at 0, so the amount can round to nothing.
                Game.game.camp.foragingResult.Add(Goods.GetSupply(), Mathf.RoundToInt(Mathf.Min(999f, 750f * chance, chance*Game.GetFloatRandom(0f,foragingCrew*ForagingTweak.MaxSupplyFactor/4f))));
                Game.game.caravan.curNode.DecreaseForagingChance(ForagingTweak.ChanceDecreaseFail);
                break;
            case CriticalTestResult.Success:
                Game.game.camp.foragingResult.Add(Goods.GetSupply(), Mathf.RoundToInt(Mathf.Min(999f, 750f * chance, chance*Game.GetFloatRandom(foragingCrew*ForagingTweak.MaxSupplyFactor/3f,foragingCrew*ForagingTweak.MaxSupplyFactor/2f))));
                Game.game.caravan.curNode.DecreaseForagingChance(ForagingTweak.ChanceDecreaseSuccess);                
                break;
            case CriticalTestResult.CritSuccess:
                Game.game.camp.foragingResult.Add(Goods.GetSupply(), Mathf.RoundToInt(Mathf.Min(999f, 750f * chance, chance*Game.GetFloatRandom(foragingCrew*ForagingTweak.MaxSupplyFactor/1.5f,foragingCrew*ForagingTweak.MaxSupplyFactor))));
                skillExtraLoot = Game.GetFloatRandom(skillSuccessFactor/4f,skillSuccessFactor);
                if(foragingCrew > 5 && Game.GetFloatRandom() > 0.95f) Game.game.camp.foragingResult.Add(Prop.Morale, 1);
                
                Game.game.caravan.curNode.DecreaseForagingChance(ForagingTweak.ChanceDecreaseCriticalSuccess);
                break;
            }
            if(skillExtraLoot>0){
                Game.game.camp.UpdateHFExtraLoot(skillExtraLoot, false);
            }
            int tmpTotalForaged = 0;
            foreach(GoodsQty gq in Game.game.camp.foragingResult.goodsList){
                if(gq.goods == Goods.GetSupply()) tmpTotalForaged += gq.qty; 
            }
            if(tmpTotalForaged >= 500) Achievement.Unlock("Vanilla_Forager");
            Game.game.caravan.curNode.RefreshChanceGenerateDay();
            return true;
        }

        //----------------------------------------------------------------------------------

        public static void PayHF(){
            // Spends Move only when enough remains to cover the whole cost, and otherwise spends
            // Vigor instead, never both.
            if(Game.game.caravan.GetMove() >= ForagingTweak.ForagingMoveCost){
                Game.game.caravan.AddProperty(Prop.Move, -ForagingTweak.ForagingMoveCost);
                return;
            }
            else Game.game.caravan.AddProperty(Prop.Vigor, -ForagingTweak.ForagingVigorCost);

         }
    }
}
