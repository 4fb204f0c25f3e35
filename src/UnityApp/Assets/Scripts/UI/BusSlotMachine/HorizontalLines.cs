/*
 * Gives its ImageWithoutTexture its own copy of a line material. The copy holds the spacing, two
 * line colors and an _OriginY value: the object's height above the outermost parent Canvas, in
 * canvas units. UpdateMaterial runs on enable and start and builds the copy once. GetParentCanvas
 * supplies the canvas both for that and for SetOriginY, which moves the origin to any world y
 * after the copy exists. DestroyMaterial frees the copy and restores the base material, both on
 * destroy and, in edit mode, on disable.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;

[ExecuteInEditMode()]
[RequireComponent(typeof(ImageWithoutTexture))]
public class HorizontalLines : MonoBehaviour
{
    [SerializeField] private bool copyMaterial = true;
    [SerializeField] private Material baseMaterial;

    [SerializeField] private int spacing;
    [SerializeField] private Color lineColor1;
    [SerializeField] private Color lineColor2;

    private ImageWithoutTexture image;
    private Material copiedMaterial;

    private void OnEnable()
    {
        UpdateMaterial();
    }

    private void OnDisable()
    {
        if (Application.isPlaying == false)
        {
            DestroyMaterial();
        }
    }

    private void Start ()
    {
	    UpdateMaterial();
    }

    private void OnDestroy ()
    {       
	    DestroyMaterial();
    }

    private ImageWithoutTexture GetImage()
    {
        if (image == null)
        {
            image = GetComponent<ImageWithoutTexture>();
        }

        return image;
    }

    public void UpdateMaterial()
    {
        // With copying off, a call drops any existing copy; with copying on and a copy already
        // present, a call changes nothing.
        if (copyMaterial == false && copiedMaterial != null)
        {
            DestroyMaterial();
        }
        else
        if (copyMaterial == true && copiedMaterial == null && baseMaterial != null)
        {
            Canvas parentCanvas = GetParentCanvas();
            // Without a usable canvas no copy is made, and the image keeps its material.
            if (parentCanvas == null)
            {
                return;
            }             

            copiedMaterial = new Material(baseMaterial);
            copiedMaterial.name += "(Copy)";
            GetImage().material = copiedMaterial;
            copiedMaterial.SetFloat("_Spacing", spacing);
            copiedMaterial.SetColor("_LineColor1", lineColor1);
            copiedMaterial.SetColor("_LineColor2", lineColor2);

            // Example: object at y 120, canvas at y 100, canvas y scale 2 gives (120 - 100) / 2 =
            // 10.
            float originY = (transform.position.y - parentCanvas.transform.position.y) / parentCanvas.transform.lossyScale.y;
            copiedMaterial.SetFloat("_OriginY", originY);
        }

    }

    public void DestroyMaterial()
    {        
        if (copiedMaterial != null)
        {
            if (Application.isPlaying)
            {
                // Destroy is deferred and meant for play mode, so edit mode needs
                // DestroyImmediate.
                Destroy(copiedMaterial);
            }
            else
            {
                DestroyImmediate(copiedMaterial);
            }
            // Clearing the field lets UpdateMaterial create a new copy later.
            copiedMaterial = null;
            if (image != null)
            {
                // The image is cached only after a copy was assigned, so this restores the shared
                // base material.
                image.material = baseMaterial;
            }
        }
    }

    private Canvas GetParentCanvas()
    {
        // Basically check if the line is on the canvas. 
        // If not, we don't need a difference material+shader to cull the offscreen slanted lines.
        // This saves on fillrate and battery life.

        Canvas[] parentCanvases = GetComponentsInParent<Canvas>(); //This also searches itself.
        if (parentCanvases.Length == 0)
        {
            return null;
        }            

        // The array runs from this object upward, so the last entry is the highest Canvas.
        Canvas parentCanvas = parentCanvases[parentCanvases.Length - 1]; //The last Canvas should be a "Root" canvas.
        // Returning null for a zero y scale spares callers a division by zero.
        if (parentCanvas.transform.lossyScale.y == 0f)
        {
            return null;
        }
        return parentCanvas;
    }

    public void SetOriginY(float originWorldY)
    {   
        // Nothing happens before UpdateMaterial has made a copy; an origin passed earlier is not
        // stored.
        if (copyMaterial == true && copiedMaterial != null)
        {
            Canvas parentCanvas = GetParentCanvas();
            if (parentCanvas == null)
            {
                return;
            }

            // Same conversion as in UpdateMaterial, but from the caller's world y instead of this
            // object's position.
            var originY = (originWorldY - parentCanvas.transform.position.y) / parentCanvas.transform.lossyScale.y;
            copiedMaterial.SetFloat("_OriginY", originY);
        }
    }
}
