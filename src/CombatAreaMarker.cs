/*
 * Positions and tints one of six sprite shapes over a two-row combat grid to show the area a skill
 * covers. UpdateMarker finds the lowest-numbered selected position and turns it into a row and
 * column. It picks a shape and offset from the skill's target kind, shows only that shape, and
 * places extra 1x1-sized markers for double-position characters. It then colors the shape and its
 * first child by marker type, and copies the material and colors onto every extra marker. Disable
 * hides everything. Each shape and extra marker needs a SpriteRenderer and at least one child,
 * because both are used without checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatAreaMarker : MonoBehaviour
{
    /// <summary>
    /// Selects the fill and border colors in UpdateMarker; WrongSide also forces the 1x1 shape and,
    /// like None, uses the empty colors.
    /// </summary>
    public enum MarkerType
    {
        None = 0,
        WrongSide = 1,
        Friendly = 2,
        Hostile = 3,
        Resourcefulness = 4
    }
    
    [SerializeField][Header("Placement")]
    float rowWidth;
    [SerializeField]
    float columnHeight;
    [SerializeField]
    float rowOffset;
    [SerializeField][Header("Components")]
    Transform tr1x1;
    [SerializeField]
    List<Transform> tr1x1_Extras_For_Double_Char;
    [SerializeField]
    Transform tr1x2;
    [SerializeField]
    List<Transform> tr1x2_Extras_For_Double_Char;
    [SerializeField]
    Transform tr1x3;
    [SerializeField]
    List<Transform> tr1x3_Extras_For_Double_Char;
    [SerializeField]
    Transform tr2x1;
    [SerializeField]
    Transform tr2x2;
    [SerializeField]
    Transform tr2x3;
    [SerializeField][Header("Additional Offsets")]
    Vector2 offset1x1;
    [SerializeField]
    Vector2 offset1x2;
    [SerializeField]
    Vector2 offset1x3;
    [SerializeField]
    Vector2 offset2x1;
    [SerializeField]
    Vector2 offset2x2;
    [SerializeField]
    Vector2 offset2x3;
    [SerializeField][Header("Colors")]
    Color friendlyColor;
    [SerializeField]
    Color friendlyBorderColor;
    [SerializeField]
    Color hostileColor;
    [SerializeField]
    Color hostileBorderColor;
    [SerializeField]
    Color emptyColor;
    [SerializeField]
    Color emptyBorderColor;
    [SerializeField]
    Color rfColor;
    [SerializeField]
    Color rfBorderColor;
    [SerializeField][Header("Materials")]
    Material baseMaterial;
    [SerializeField]
    Material hoverMaterial;

    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Selection positions are 1-based, and each odd/even pair shares a column. With an empty
    /// selection minpos stays 1000, which gives index 999, row 1 and column 499.
    /// </summary>
    public void UpdateMarker(Skill skill, List<CombatPosition> selection,bool hover,bool prePost, MarkerType type, CombatPosition lastClickedPosition,HeroCombat heroCombat)
    {
        // Takes the player flag of the lowest-position entry; true means that position is not on
        // the player side, and the row is mirrored below.
        bool wrongside = false;
        //get minimal position
        int minpos = 1000;
        // Only a strictly smaller position replaces the minimum, so among equal positions the
        // first entry decides the side.
        foreach(CombatPosition pos in selection)
        {
            if (pos.position < minpos)
            {
                minpos = pos.position;
                wrongside = !pos.player;
            }
        }
        //calc xy
        minpos -= 1;
        int row = (minpos) % 2;
        int column = (minpos) / 2;

        Transform transform = null;
        Vector2 offset = Vector2.zero;

        // Mirrors the row for the non-player side, so position 4 there lands in row 0.
        if (wrongside) row = 1-row;
        // With no skill, a WrongSide type or prePost, the 1x1 shape is used and offset stays zero
        // rather than offset1x1.
        if (skill == null || type == MarkerType.WrongSide || prePost)
            transform = tr1x1;
        else
        {
            switch (skill.target)
            {
                case SkillTarget.Single:
                    transform = tr1x1;
                    offset = offset1x1;
                    break;
                case SkillTarget.TwoInOneRow:
                    // Keeps the 1x2 shape at column 0 or 1; position 5 gives column 2, which is
                    // drawn at 1.
                    column = Mathf.Min(column, 1);
                    transform = tr1x2;
                    offset = offset1x2;
                    break;
                case SkillTarget.Square:
                    // The square always starts at row 0, column 0 or 1.
                    row = 0;
                    column = Mathf.Min(column, 1);
                    transform = tr2x2;
                    offset = offset2x2;
                    break;
                case SkillTarget.RowAny:
                case SkillTarget.RowFront:
                case SkillTarget.RowBack:
                    // Row targets keep the computed row and always start at column 0.
                    column = 0;
                    transform = tr1x3;
                    offset = offset1x3;
                    break;
                case SkillTarget.Line:
                case SkillTarget.LineFarthest:
                case SkillTarget.LineForemost:
                    // Line targets keep the computed column and always start at row 0.
                    row = 0;
                    transform = tr2x1;
                    offset = offset2x1;
                    break;
                // OneSide and BothSides use the same 2x3 shape anchored at row 0, column 0.
                case SkillTarget.OneSide:
                    row = 0;
                    column = 0;
                    transform = tr2x3;
                    offset = offset2x3;
                    break;
                case SkillTarget.BothSides:
                    row = 0;
                    column = 0;
                    transform = tr2x3;
                    offset = offset2x3;
                    break;
                default:
                    // An unknown target leaves transform null, so every shape and extra is
                    // deactivated below and nothing is placed or colored.
                    transform = null;
                    break;
            }
        }

        tr1x1.gameObject.SetActive(transform == tr1x1);
        int count = 0;
        
        // Collects selected positions that hold a double-position character; only the block for
        // the chosen shape adds to it, so it serves one shape per call.
        List<CombatPosition> extraPos = new List<CombatPosition>();

        if (transform == tr1x1)
        {

            for (int i = 0; i < selection.Count; i++)
            {
                // Counts an entry when a character is there, the position is odd (the first cell
                // of a pair), and the character's layout is DoublePos.
                if ((heroCombat.GetCharacterAtPosition(selection[i]) != null) && 
                    ((selection[i].position % 2) != 0) &&
                    heroCombat.GetCharacterAtPosition(selection[i]).character.layout == CharacterLayout.DoublePos)
                {
                    count++;
                    extraPos.Add(selection[i]);
                }
            }
            
            // Only extras 0 to count-1 are switched on here; entries from count upward keep their
            // previous active state.
            if (count != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    tr1x1_Extras_For_Double_Char[i].gameObject.SetActive(true);
                }                       
            }
            else
            {
                for (int i = 0; i < tr1x1_Extras_For_Double_Char.Count; i++)
                {
                    tr1x1_Extras_For_Double_Char[i].gameObject.SetActive(false);
                }
            }
        }                                  
        else
        {
            for (int i = 0; i < tr1x1_Extras_For_Double_Char.Count; i++)
            {
                tr1x1_Extras_For_Double_Char[i].gameObject.SetActive(false);
            }
        }
        


        // Same counting and activation as for the 1x1 shape, using the 1x2 extras list.
        tr1x2.gameObject.SetActive(transform == tr1x2);
        count = 0;
        if (transform == tr1x2)
        {

            for (int i = 0; i < selection.Count; i++)
            {
                if ((heroCombat.GetCharacterAtPosition(selection[i]) != null) && ((selection[i].position % 2) != 0) && heroCombat.GetCharacterAtPosition(selection[i]).character.layout == CharacterLayout.DoublePos)
                {
                    count++;
                    extraPos.Add(selection[i]);
                }
            }
            if (count != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    tr1x2_Extras_For_Double_Char[i].gameObject.SetActive(true);
                }              
            }
            else
            {
                for (int i = 0; i < tr1x2_Extras_For_Double_Char.Count; i++)
                {
                    tr1x2_Extras_For_Double_Char[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            for (int i = 0; i < tr1x2_Extras_For_Double_Char.Count; i++)
            {
                tr1x2_Extras_For_Double_Char[i].gameObject.SetActive(false);
            }
        }



        // Same counting and activation again, using the 1x3 extras list.
        tr1x3.gameObject.SetActive(transform == tr1x3);
        count = 0;
        if (transform == tr1x3)
        {

            for (int i = 0; i < selection.Count; i++)
            {
                if ((heroCombat.GetCharacterAtPosition(selection[i]) != null) && ((selection[i].position % 2) != 0) && heroCombat.GetCharacterAtPosition(selection[i]).character.layout == CharacterLayout.DoublePos)
                {
                    count++;
                    extraPos.Add(selection[i]);
                }
            }
            if (count != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    tr1x3_Extras_For_Double_Char[i].gameObject.SetActive(true);
                }
            }
            else
            {
                for (int i = 0; i < tr1x3_Extras_For_Double_Char.Count; i++)
                {
                    tr1x3_Extras_For_Double_Char[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            for (int i = 0; i < tr1x3_Extras_For_Double_Char.Count; i++)
            {
                tr1x3_Extras_For_Double_Char[i].gameObject.SetActive(false);
            }
        }




        // These shapes have no extras and are only toggled.
        tr2x2.gameObject.SetActive(transform == tr2x2);
        tr2x3.gameObject.SetActive(transform == tr2x3);
        tr2x1.gameObject.SetActive(transform == tr2x1);
        if (transform != null)
        {
            // With rowWidth 2, columnHeight 1.5, rowOffset 0.5, row 1, column 2 and a zero offset,
            // the local position is (3, 3, 0).
            transform.transform.localPosition = new Vector3(row * rowWidth + rowOffset * column + offset.x, column * columnHeight + offset.y, 0);
            if (transform == tr1x1)
            {
                for(int i = 0; i < extraPos.Count; i ++)
                {
                    // Each extra goes in row 1 of its own column, or row 0 on the mirrored side:
                    // the second cell of the pair. Position 3 gives index 2 and column 1.
                    int val = extraPos[i].position - 1;
                    int row2 = 1;
                    int column2 = val / 2;

                    if (wrongside) row2 = 1 - row2;

                    tr1x1_Extras_For_Double_Char[i].localPosition = new Vector3(row2 * rowWidth + rowOffset * column2 + offset1x1.x, column2 * columnHeight + offset1x1.y, 0);

                }
            }
            if (transform == tr1x2)
            {
                for (int i = 0; i < extraPos.Count; i++)
                {
                    int val = extraPos[i].position - 1;
                    int row2 = 1;
                    int column2 = val / 2;

                    if (wrongside) row2 = 1 - row2;

                    tr1x2_Extras_For_Double_Char[i].localPosition = new Vector3(row2 * rowWidth + rowOffset * column2 + offset1x1.x, column2 * columnHeight + offset1x1.y, 0);

                }
            }
            if (transform == tr1x3)
            {
                for (int i = 0; i < extraPos.Count; i++)
                {
                    int val = extraPos[i].position - 1;
                    int row2 = 1;
                    int column2 = val / 2;

                    if (wrongside) row2 = 1 - row2;

                    tr1x3_Extras_For_Double_Char[i].localPosition = new Vector3(row2 * rowWidth + rowOffset * column2 + offset1x1.x, column2 * columnHeight + offset1x1.y, 0);

                }
            }

            SpriteRenderer sprite = transform.GetComponent<SpriteRenderer>();
            sprite.material = hover?hoverMaterial:baseMaterial;

            // prePost is checked first and always gives the friendly colors, whatever the type.
            if (prePost || type == MarkerType.Friendly)
            {
                sprite.color = friendlyColor;
                // The first child is treated as the border sprite.
                Transform friendlyBorder = transform.GetChild(0);
                if (friendlyBorder != null) friendlyBorder.GetComponent<SpriteRenderer>().color = friendlyBorderColor;
            }
            else if (type == MarkerType.None || type == MarkerType.WrongSide)
            {
                sprite.color = emptyColor;
                Transform emptyBorder = transform.GetChild(0);
                if (emptyBorder != null) emptyBorder.GetComponent<SpriteRenderer>().color = emptyBorderColor;
            }
            else if (type == MarkerType.Hostile)
            {
                sprite.color = hostileColor;
                Transform hostileBorder = transform.GetChild(0);
                if (hostileBorder != null) hostileBorder.GetComponent<SpriteRenderer>().color = hostileBorderColor;
            }
            else if (type == MarkerType.Resourcefulness)
            {
                // Resourcefulness uses its own fill and border pair.
                sprite.color = rfColor;
                Transform rfBorder = transform.GetChild(0);
                if (rfBorder != null) rfBorder.GetComponent<SpriteRenderer>().color = rfBorderColor;
            }
            // Every extra in all three lists copies the shape's material, fill and border color,
            // whether it is active or not.
            for (int i = 0; i < tr1x1_Extras_For_Double_Char.Count; i++)
            {
                SpriteRenderer extraMarker = tr1x1_Extras_For_Double_Char[i].GetComponent<SpriteRenderer>();
                extraMarker.material = sprite.material;
                Transform extraMarkerBorder = extraMarker.transform.GetChild(0);
                extraMarker.color = sprite.color;
                if (extraMarkerBorder != null) extraMarkerBorder.GetComponent<SpriteRenderer>().color = transform.GetChild(0).GetComponent<SpriteRenderer>().color;
            }
            for (int i = 0; i < tr1x2_Extras_For_Double_Char.Count; i++)
            {
                SpriteRenderer extraMarker = tr1x2_Extras_For_Double_Char[i].GetComponent<SpriteRenderer>();
                extraMarker.material = sprite.material;
                Transform extraMarkerBorder = extraMarker.transform.GetChild(0);
                extraMarker.color = sprite.color;
                if (extraMarkerBorder != null) extraMarkerBorder.GetComponent<SpriteRenderer>().color = transform.GetChild(0).GetComponent<SpriteRenderer>().color;
            }
            for (int i = 0; i < tr1x3_Extras_For_Double_Char.Count; i++)
            {
                SpriteRenderer extraMarker = tr1x3_Extras_For_Double_Char[i].GetComponent<SpriteRenderer>();
                extraMarker.material = sprite.material;
                Transform extraMarkerBorder = extraMarker.transform.GetChild(0);
                extraMarker.color = sprite.color;
                if (extraMarkerBorder != null) extraMarkerBorder.GetComponent<SpriteRenderer>().color = transform.GetChild(0).GetComponent<SpriteRenderer>().color;
            }
        }
    }
    /// <summary>
    /// Hides every shape and every extra marker; nothing but the active flags changes.
    /// </summary>
    public void Disable()
    {
        for (int i = 0; i < tr1x1_Extras_For_Double_Char.Count; i++)
        {
            tr1x1_Extras_For_Double_Char[i].gameObject.SetActive(false);
        }
        tr1x1.gameObject.SetActive(false);
        for (int i = 0; i < tr1x2_Extras_For_Double_Char.Count; i++)
        {
            tr1x2_Extras_For_Double_Char[i].gameObject.SetActive(false);
        }
        tr1x2.gameObject.SetActive(false);
        for (int i = 0; i < tr1x3_Extras_For_Double_Char.Count; i++)
        {
            tr1x3_Extras_For_Double_Char[i].gameObject.SetActive(false);
        }
        tr1x3.gameObject.SetActive(false);
        tr2x1.gameObject.SetActive(false);
        tr2x2.gameObject.SetActive(false);
        tr2x3.gameObject.SetActive(false);
    }
}
