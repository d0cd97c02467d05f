/*
 * Serializable hunting and foraging options: a logic value each for hunting and foraging, chance
 * and supplies trigger thresholds, manual switches for scouts, workers and slaves, and a vigor
 * flag.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Vagrus;

namespace Vagrus
{
    /// <summary>
    /// Settings for the HuntingForaging AI
    /// </summary>
    [System.Serializable]
    public class HFSave
    {
        public HFLogic huntLogic;
        public HFLogic forageLogic;

        public int HuntChanceTrigger = 30; //the numbers are the defaults
        public int HuntSuppliesTrigger = 150;
        public int ForageChanceTrigger = 30;
        public int ForageSuppliesTrigger = 150;
        public bool manualHuntingScouts = true;
        public bool manualForagingWorkers = true;
        public bool manualForagingSlaves = true;
        public bool canUseVigor;
    }
}
