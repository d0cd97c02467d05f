using UnityEngine;

[System.Serializable]
public class CharacterAction
{
    public Character       character;
    public int             value;       //value for race or age ex 7
    public ValueType       type;

    public int             minchange;   //stat change range for character
    public int             maxchange;   //stat change range for character
    
    public CharacterStat   stat;        //modify character stat or add trauma
    public Health          health;      //health change
    public int             afterdays;   //0, event occurs immediately. Negative - remove character. 
                                        //Positive - character appears after some time. Character appearance is a bit rare.
    public bool            remove;      //event removes character
    public bool            reset;       //event revives character
    public bool            hide;        //event removes from unread action if player already manually read text
    public bool            random;      //action occurs by random chance

    /// <summary>
    /// The character chosen at run time, kept apart from the authored character and saved on its
    /// own.
    /// </summary>
    private Character      selectCharacter;

    public CharacterAction()
    {
    }

    /// <summary>
    /// Both characters are looked up by UID; either one can end up null if it can't be found.
    /// </summary>
    public CharacterAction(CharacterActionSave save)
    {
        character = Character.FindByUID(save.character);
        selectCharacter = Character.FindByUID(save.selectCharacter);
        value = save.value;
        type = save.type;
        minchange = save.minchange;
        maxchange = save.maxchange;
        stat = save.stat;
        health = save.health;
        afterdays = save.afterdays;
        remove = save.remove;
        reset = save.reset;
        hide = save.hide;
        random = save.random;
    }

    public string Format()
    {
        if (!character) return "null character";
        return "character=" + character.GetName() + " stat=" + stat.ToString() + " health=" + health.ToString();
    }

    public void SetCharacter(Character _character)
    {
        selectCharacter = _character;
    }

    /// <summary>
    /// Returns the selected character, not the field named character.
    /// </summary>
    public Character GetCharacter()
    {
        return selectCharacter;
    }
}
