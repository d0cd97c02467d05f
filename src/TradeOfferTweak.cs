/*
 * Holds a single static cap on trade offers per settlement.
 */
using UnityEngine;

public class TradeOfferTweak
{
    //集落で同時に表示される依頼の上限は6
    public static int MaxFactOffersPerSettlement = 6;

}
