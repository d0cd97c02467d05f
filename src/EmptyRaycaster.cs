/*
 * An invisible UI Graphic: it clears its mesh and ignores dirty marks, so it can take raycasts
 * without drawing.
 */
using UnityEngine.UI;

public class EmptyRaycaster : Graphic
{
	 public override void SetMaterialDirty()
    {
		return;
    }

    public override void SetVerticesDirty()
    {
		return;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
