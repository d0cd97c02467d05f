using UnityEngine;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
    /// <summary>
    /// This data class is used in the controller, and is passed into
    /// the CellView from the Scroller. 
    /// </summary>
    public class RowData : Data
    {
        // we add three more fields: the username, avatar, and high score
        public string userName;
        /// <summary>
        /// Path relative to a Resources folder, without extension, as Resources.Load expects.
        /// </summary>
        public string userAvatarSpritePath;
        /// <summary>
        /// Unsigned, so a score can never be negative.
        /// </summary>
        public ulong userHighScore;
    }
}
