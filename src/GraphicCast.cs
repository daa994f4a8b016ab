/*
 * Builds an empty mesh, so it draws nothing yet remains a Graphic.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicCast : Graphic
{
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		base.OnPopulateMesh(vh);
		vh.Clear();
	}
}
