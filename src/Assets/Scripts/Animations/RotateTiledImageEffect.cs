/*
 * Rotates the UVs of an Image mesh a quarter turn, clockwise or counterclockwise, so a tiled
 * sprite appears turned. The UVs are also scaled by the sprite's aspect ratio, which is read on
 * enable. Changing RotateClockwise marks the vertices dirty, so ModifyMesh runs again.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/RotateTiledImage", 18)]
public class RotateTiledImageEffect : BaseMeshEffect
{

	Image image;

	[SerializeField]
	bool rotateClockwise = true;

	float aspectRatio = 1.0f;

	public bool RotateClockwise
	{
		get { return rotateClockwise; }
		set
		{
			rotateClockwise = value;
			graphic.SetVerticesDirty();
		}
	}

	protected override void Awake()
	{
		base.Awake();

		image = GetComponent<Image>();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		if (image != null)
		{
			var rect = image.sprite.rect;
			aspectRatio = rect.width / rect.height;
		}
	}

	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive())
		{
			return;
		}

		var vertexCount = vh.currentVertCount;
		if (vertexCount == 0)
		{
			return;
		}

		// Scaling by the aspect ratio and its inverse accounts for the swapped axes, so a 2:1
		// sprite scales u by 2 and v by 0.5.
		var scale = new Vector3(aspectRatio, 1.0f / aspectRatio, 1.0f);
		var rotation = Quaternion.Euler(0.0f, 0.0f, rotateClockwise ? 90 : -90);

		var rotationMatrix = rotateClockwise ?
			Matrix4x4.TRS(new Vector3(0.0f, 0.0f, 0.0f), rotation, scale) :
			Matrix4x4.TRS(new Vector3(), rotation, scale);

		UIVertex vert = UIVertex.simpleVert;

		if (!rotateClockwise)
		{
			for (var i = 0; i < vertexCount; ++i)
			{
				vh.PopulateUIVertex(ref vert, i);
				vert.uv0 = rotationMatrix.MultiplyPoint3x4(vert.uv0);
				vh.SetUIVertex(vert, i);
			}
		}
		else
		{
			// In the clockwise case, the rotated u of vertex 1 sets an offset that shifts every
			// vertex, so vertex 1 lands on u = 0.
			vh.PopulateUIVertex(ref vert, 1);
			var pointNeedsToBeSetToZeroOnXAxis = rotationMatrix.MultiplyPoint3x4(vert.uv0);
			var offset = -pointNeedsToBeSetToZeroOnXAxis[0];

			for (var i = 0; i < vertexCount; i++)
			{
				vh.PopulateUIVertex(ref vert, i);
				var pos = rotationMatrix.MultiplyPoint3x4(vert.uv0);
				pos[0] += offset;
				vert.uv0 = pos;
				vh.SetUIVertex(vert, i);
			}
		}
	}
}
