/*
 * Fills one row of a scrolling list of scouting results. SetData casts the generic scroll data to
 * ScoutResultData, picks the border sprite from the test outcome and the flag sprite from the
 * scout type, then writes five chance texts. Each text begins with an inline TextMeshPro sprite
 * tag from the "icon_collector" sprite asset, using Scouting.iconIndexes for that type: the first
 * index of the pair when the row's flag is true, otherwise the second, followed by the row's
 * number.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Vagrus
{
    public class ScoutResultRow : ScrollCellView
    {
        [SerializeField]
        Image flagImage;

        [SerializeField]
        Image borderImage;

        [SerializeField]
        [Header("Texts")]
        TextMeshProUGUI flagCount;

        [SerializeField]
        TextMeshProUGUI taskChance;

        [SerializeField]
        TextMeshProUGUI combatChance;

        [SerializeField]
        TextMeshProUGUI nothingChance;

        [SerializeField]
        TextMeshProUGUI huntingChance;

        [SerializeField]
        TextMeshProUGUI foragingChance;

        [SerializeField]
        [Header("Border sprites")]
        Sprite failBorder;

        [SerializeField]
        Sprite successBorder;

        [SerializeField]
        Sprite critFailBorder;

        [SerializeField]
        Sprite critSuccessBorder;

        [SerializeField]
        [Header("Border sprites")]
        Sprite taskFlag;

        [SerializeField]
        Sprite combatFlag;

        [SerializeField]
        Sprite nothingFlag;

        [SerializeField]
        Sprite huntingFlag;

        [SerializeField]
        Sprite forageFlag;

        public override void SetData(IScrollData data, int dataIndex, int cellIndex, string cellIdentifier)
        {
            // The cast throws for any other IScrollData type, so this cell view must only receive
            // ScoutResultData items.
            var rowData = (ScoutResultData)data;

            // An outcome outside the four listed cases assigns nothing, leaving whatever border
            // sprite the image already had.
            switch (rowData.testResult)
            {
                case CriticalTestResult.CritFail:
                    borderImage.sprite = critFailBorder;
                    break;
                case CriticalTestResult.Fail:
                    borderImage.sprite = failBorder;
                    break;
                case CriticalTestResult.Success:
                    borderImage.sprite = successBorder;
                    break;
                case CriticalTestResult.CritSuccess:
                    borderImage.sprite = critSuccessBorder;
                    break;
            }

            // As with the border, a type outside these five cases leaves the previous flag sprite
            // in place.
            switch (rowData.type)
            {
                case ScoutType.EventTask:
                    flagImage.sprite = taskFlag;
                    break;
                case ScoutType.Combat:
                    flagImage.sprite = combatFlag;
                    break;
                case ScoutType.Nothing:
                    flagImage.sprite = nothingFlag;
                    break;
                case ScoutType.Hunting:
                    flagImage.sprite = huntingFlag;
                    break;
                case ScoutType.Foraging:
                    flagImage.sprite = forageFlag;
                    break;
            }

            // Example: with task = (true, 25), the text becomes the sprite tag carrying the first
            // EventTask index followed by "25"; with (false, 25) it uses the second index instead.
            // Every ScoutType used below needs an entry in iconIndexes or the lookup throws.
            int taskIconIndex = rowData.task.Item1 ? Scouting.iconIndexes[ScoutType.EventTask].Item1 : Scouting.iconIndexes[ScoutType.EventTask].Item2;
            taskChance.text = $"<sprite=\"icon_collector\" index={taskIconIndex}>" + rowData.task.Item2;

            int combatIconIndex = rowData.combat.Item1 ? Scouting.iconIndexes[ScoutType.Combat].Item1 : Scouting.iconIndexes[ScoutType.Combat].Item2;
            combatChance.text = $"<sprite=\"icon_collector\" index={combatIconIndex}>" + rowData.combat.Item2;

            int nothingIconIndex = rowData.nothing.Item1 ? Scouting.iconIndexes[ScoutType.Nothing].Item1 : Scouting.iconIndexes[ScoutType.Nothing].Item2;
            nothingChance.text = $"<sprite=\"icon_collector\" index={nothingIconIndex}>" + rowData.nothing.Item2;

            int huntingIconIndex = rowData.hunting.Item1 ? Scouting.iconIndexes[ScoutType.Hunting].Item1 : Scouting.iconIndexes[ScoutType.Hunting].Item2;
            huntingChance.text = $"<sprite=\"icon_collector\" index={huntingIconIndex}>" + rowData.hunting.Item2;

            int foragingIconIndex = rowData.foraging.Item1 ? Scouting.iconIndexes[ScoutType.Foraging].Item1 : Scouting.iconIndexes[ScoutType.Foraging].Item2;
            foragingChance.text = $"<sprite=\"icon_collector\" index={foragingIconIndex}>" + rowData.foraging.Item2;
        }

    }

    /// <summary>
    /// Plain data for one row: type and testResult choose the flag and border, and each (bool, int)
    /// pair picks the icon variant and supplies the number shown after it.
    /// </summary>
    public class ScoutResultData : IScrollData
    {
        public ScoutType type;
        public CriticalTestResult testResult;
        public (bool, int) task;
        public (bool, int) combat;
        public (bool, int) nothing;
        public (bool, int) hunting;
        public (bool, int) foraging;

        public float RowSize { get; set; }
    }
}
