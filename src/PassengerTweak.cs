/*
 * Static tuning for passengers: cooldown and randomize periods by rarity, plus formulas for fares
 * and tips. GetPayment computes the fare, and GetTip takes that fare to roll an optional tip.
 */
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Vagrus;

public class PassengerTweak
{
    public static int GenerateAfterDays = 1;

    //コモンのクールダウンは 30日
    public static int CommonCoolDownDays = 30;

    //レアのクールダウンは 90日
    public static int RareCoolDownDays = 90;

    //ベリーレアのクールダウンは 180日
    public static int VeryRareCoolDownDays = 180;

    //コモンのランダマイズは 10日
    public static int CommonRandomizeAfterDays = 10;

    //レアのランダマイズは 20日
    public static int RareRandomizeAfterDays = 20;

    //ベリーレアのランダマイズは 40日
    public static int VeryRareRandomizeAfterDays = 40;

    //マンションレベルの見直し0は不要に
    public static int MinimumMansioLevel = 1;


    public static int GetPayment(int passengers, int consumption, int distance)
    {
        // The fare grows linearly with passenger count, so doubling passengers doubles it before
        // rounding. Consumption gets a 0.25 offset and the exponent 1.2, and distance gets the
        // exponent 1.1 before the division by MarketTweak.MovementPointPerDays.
        var res = Mathf.RoundToInt(2.5f * passengers * Mathf.Pow(consumption + 0.25f, 1.2f) * (Mathf.Pow(distance, 1.1f) / MarketTweak.MovementPointPerDays));
        Game.build.IsDebug();
        return res;
    }

    private static int TipDefaultChance = 50;
    private static float TipMaxMin = 1.0f;
    private static float TipMaxMax = 1.5f;

    public static int GetTip(int payment, int consumption, int distance, out int tipMinRate, out int tipMaxRate)
    {
        // Consumption 0 pins the chance at 1. Otherwise distance/10 uses integer division. For
        // example, consumption 2 and distance 95 give 50 + 8 + 9 = 67, capped at 100.
        int defaultChance = consumption == 0 ? 1 : Mathf.RoundToInt(Mathf.Min(100, TipDefaultChance + Mathf.Pow(consumption, 3) + distance / 10));
        float min = Mathf.Min(TipMaxMin, Mathf.Pow(Mathf.Max(0f, consumption - 0.8f) / 100, 0.58f) + (distance / 1200f));
        float max = Mathf.Min(TipMaxMax, Mathf.Pow(Mathf.Max(0f, consumption - 0.8f) / 100, 0.28f) + (distance / 800f));
        // The out rates are set before the roll, so callers get them even when the tip is 0. With
        // consumption 2 and distance 0, min ≈ 0.077 and max ≈ 0.290, giving rates 7 and 29.
        tipMinRate = (int)Mathf.Floor(100.0f * min);
        tipMaxRate = (int)Mathf.Ceil(100.0f * max);
        if (!Game.Test(defaultChance))
            return 0;
        var tipRate = Game.GetFloatRandom(min, max);
        // The cast to int truncates, so a fractional tip rounds down.
        return (int)((float)payment * tipRate);
    }
}
