using UnityEngine;
using UnityEngine.UI;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
    /// <summary>
    /// This CellView displays an individual data row.
    /// </summary>
    public class CellViewRow : CellView
    {
        private RowData _rowData;
        
        public Text userNameText;
        public Image userAvatarImage;
        public Text userHighScoreText;

        /// <summary>
        /// Expects a RowData. Any other Data type makes the as-cast yield null, and the first field
        /// read throws.
        /// </summary>
        public override void SetData(Data data)
        {
            // first call the base SetData method passing in the data
            base.SetData(data);
            
            // then cast the data to RowData so we can get to the fields that we need
            _rowData = (data as RowData);
            
            // finally, set the texts
            userNameText.text = _rowData.userName;
            // Resources.Load returns null when no sprite exists at the path, so the image is left
            // without a sprite.
            userAvatarImage.sprite = Resources.Load<Sprite>(_rowData.userAvatarSpritePath);
            // n0 adds group separators with no decimals, e.g. 1234567 shows as 1,234,567 under
            // en-US culture.
            userHighScoreText.text = string.Format("{0:n0}", _rowData.userHighScore);
        }
    }
}
