/// <summary>
/// Tracks one side's progress in a crew combat. Begin records the side and its starting counts of
/// living units, characters and outriders, taken from the shared crew combat. The alive-rate
/// methods divide the current count by the starting count, so 8 alive of 10 gives 0.8; a zero
/// starting count gives 0. RegisterTest awards 2 victory points through the crew combat for a
/// critical success and 1 for a plain success, labelled with the current round, and counts both as
/// successes. Reset clears the points, the success count and the starting crew, but not the
/// starting characters or outriders.
/// </summary>
public class CombatProp{
    public CrewSide side;
    public int victorypoints;
    public int successcount;
    public int initialcrew;
    public int initialcharacters;
    public int initialoutriders;

    public void Reset(){
        victorypoints = 0;
        successcount = 0;
        initialcrew = 0;
    }

    public void Begin(CrewSide side){
        this.side = side;
        this.initialcrew = Game.game.crewCombat.CountAlive(side);
        this.initialcharacters = Game.game.crewCombat.CountAliveCharacters(side);
        this.initialoutriders = Game.game.crewCombat.CountAliveCrew(side, Prop.Outrider);
    }

    public float GetCrewAliveRate(){
        if(this.initialcrew > 0){
            return (float)Game.game.crewCombat.CountAlive(side) / (float)this.initialcrew;
        }
        return 0f;
    }

    
    public float GetCharactersAliveRate(){
        if(this.initialcharacters > 0){
            return (float)Game.game.crewCombat.CountAliveCharacters(side) / (float)this.initialcharacters;
        }
        return 0f;
    }

     public int GetOutriders(){
       return Game.game.crewCombat.CountAliveCrew(side, Prop.Outrider);
    }    

    public void RegisterTest(CriticalTestResult result){
        if(result == CriticalTestResult.CritSuccess){
            Game.game.crewCombat.AddVictoryPoints(side, "Round " + Game.game.crewCombat.GetRound().ToString() + " - Critical Success", 2);
            Game.game.crewCombat.CombatLogDebug("+2 " + side.ToString() + " victorypoints");
            successcount ++;
        } else if(result == CriticalTestResult.Success){
            Game.game.crewCombat.AddVictoryPoints(side, "Round " + Game.game.crewCombat.GetRound().ToString() + " -  Success", 1);
            Game.game.crewCombat.CombatLogDebug("+1 " + side.ToString() + " victorypoints");
            successcount ++;
        }
    }
}
