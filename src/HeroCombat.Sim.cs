/*
 * Runs the combat AI's look-ahead as a resumable routine. SimulateCombat builds the routine at
 * state 0 and gives it the owning HeroCombat, the attacker and the callback. The routine keeps its
 * working data in its own fields, so that data survives between frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class HeroCombat : MonoBehaviour
{
    /// <summary>
    /// The combat AI's look-ahead for simAttacker: runs the simulated attacks (over several frames
    /// when BreakSimAttack asks for a pause), fills simResult, then calls callback.
    /// </summary>
    private IEnumerator SimulateCombat(CombatCharacter simAttacker, Action callback, bool verbose = false)
    {
        return new SimulateCombatRoutine(0) { owner = this, simAttacker = simAttacker, callback = callback };
    }

    private sealed partial class SimulateCombatRoutine
    {
        /// <summary>
        /// Tracks where the routine is. The constructor sets it, and SimulateCombat always starts
        /// it at 0.
        /// </summary>
        public int state;
        private object current;
        public HeroCombat owner;
        private SimAttack simAttack;
        private CombatPosition startPos;
        private List<CombatPosition> positionPool;
        private CombatPosition sidewaysPos;
        private List<CombatPosition> freeFrontPositions;
        private SwapResult bestSwap;
        private List<SimOverall> overalls;
        private SimOverall instantOverall;
        private bool reachedExpectedDamage;
        private int poolIndex;
        private CombatPosition poolPos;
        private bool isInstant;
        private SimOverall overall;
        private int iteration;
        public CombatCharacter simAttacker;
        public Action callback;

        public SimulateCombatRoutine(int initialState) => state = initialState;

        /// <summary>
        /// Nothing is released here, and disposing leaves every field unchanged.
        /// </summary>
        void IDisposable.Dispose() { }
    }
}
