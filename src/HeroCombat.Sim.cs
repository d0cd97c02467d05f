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
        return new bd(0) { rc = this, simAttacker = simAttacker, callback = callback };
    }

    private sealed partial class bd
    {
        public int ra;
        private object rb;
        public HeroCombat rc;
        private SimAttack rd;
        private CombatPosition re;
        private List<CombatPosition> rf;
        private CombatPosition rg;
        private List<CombatPosition> rh;
        private SwapResult ri;
        private List<SimOverall> rj;
        private SimOverall rk;
        private bool rl;
        private int rm;
        private CombatPosition rn;
        private bool ro;
        private SimOverall rp;
        private int rq;
        public CombatCharacter simAttacker;
        public Action callback;

        public bd(int initialState) => ra = initialState;

        void IDisposable.Dispose() { }
    }
}
