/*
 * Static rumor pricing knobs: a base price, multipliers by rarity and fixed status, and a
 * generation delay.
 */
using UnityEngine;

public class RumorTweak
{
    public static int BasePrice = 2;

    //コモンuimlのグ 1
    public static float CommonPriceFactor = 1.0f;

    //レアuimlのグ 2
    public static float RarePriceFactor = 2.0f;

    //ベリーレアuimlのグ 5
    public static float VeryRarePriceFactor = 5.0f;

    //定唾ouimlのグ 1.5
    public static float FixedPriceFactor = 1.5f;

    public static int GenerateAfterDays = 0;
}
