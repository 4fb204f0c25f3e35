/*
 * Rotates the hue of an Image by writing a hue matrix to the _HueMatrix property of a hue
 * material. On enable it remembers the Image's own material. It then puts either a private copy of
 * materialHue or materialHue itself on the Image and pushes the matrix for the current angle.
 * Changing the angle pushes the matrix again while the component is enabled. On disable the
 * original material goes back on the Image. The copy is destroyed on destroy, and also on disable
 * outside play mode.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shader, applies hue to texture.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class HueShader : MonoBehaviour
{
    /// <summary>
    /// Material to make copy of and apply hue.
    /// </summary>
    [SerializeField]
    private Material materialHue;

    /// <summary>
    /// Copy hue material before applying.
    /// </summary>
    [SerializeField]
    private bool copyHueMaterial = true;

    /// <summary>
    /// Hue degrees to apply.
    /// </summary>
    [SerializeField]
    [Range(-180, 180)]
    private float hueDegrees = 120f;

    /// <summary>
    /// Use RGB hue, other formula to make hue matrix.
    /// </summary>
    [SerializeField]
    private bool realistic = false;

    // "expensive" getters
    private int HueMatrixPropertyId
    {
        get
        {
            // Zero marks the id as not yet looked up, so the lookup runs once and the result is
            // cached.
            return (hueMatrixPropertyId != 0) ? hueMatrixPropertyId : (hueMatrixPropertyId = Shader.PropertyToID("_HueMatrix"));
        }
    }

    private Image Image
    {
        get
        {
            return image ?? (image = GetComponent<Image>());
        }
    }

    /// <summary>
    /// Get or set Hue degrees.
    /// </summary>
    public float HueDegrees
    {
        get
        {
            return this.hueDegrees;
        }
        set
        {
            this.hueDegrees = value;
            if (this.isActiveAndEnabled)
                ApplyHue();
        }
    }

    private Image image;
    private Material originalMaterial;
    private Material copiedHueMaterial;
    private int hueMatrixPropertyId;

    void OnEnable()
    {
        // Captured before UpdateMaterial replaces the Image's material, so OnDisable and
        // DestroyMaterial can put it back.
        this.originalMaterial = this.Image.material;
        UpdateMaterial();
        ApplyHue();
    }

    void OnDisable()
    {
        // In play mode the copy survives a disable and is reused on the next enable; outside play
        // mode it is destroyed at once.
        if (!Application.isPlaying)
        {
            DestroyMaterial();
        }

        // Uses the field that the Image getter filled during OnEnable.
        this.image.material = this.originalMaterial;
    }

    void OnDestroy()
    {
        DestroyMaterial();
    }

    public void ChangeHueDegrees(int value)
    {
        this.hueDegrees = value;
        if (this.isActiveAndEnabled)
            ApplyHue();
    }
    
    private void ApplyHue()
    {
        // With copying on, only the copy receives the matrix and materialHue itself is left as
        // set; with no material, nothing is applied.
        Material hueMaterial = this.copyHueMaterial ? this.copiedHueMaterial : this.materialHue;
        if (hueMaterial == null)
        {
            return;
        }

        // For example, the default 120 degrees becomes about 2.094 radians.
        float hue = this.hueDegrees * Mathf.Deg2Rad;

        Matrix4x4 hueMatrix = this.realistic ? CreateRealisticHueMatrix(hue) : CreateSimpleHueMatrix(hue);

        hueMaterial.SetMatrix(this.HueMatrixPropertyId, hueMatrix);
    }

    private Matrix4x4 CreateRealisticHueMatrix(float angleInRadians)
    {
        float cos = Mathf.Cos(angleInRadians);
        float sin = Mathf.Sin(angleInRadians);

        Matrix4x4 m1 = new Matrix4x4(), m2 = new Matrix4x4(), m3 = new Matrix4x4();
        // These are luminance weights for red, green and blue. The matrix is m1 + cos·m2 + sin·m3.
        // At angle 0 this is m1 + m2, whose upper 3x3 block is the identity, so colors are
        // unchanged.
        const float MultR = 0.213f, MultG = 0.715f, MultB = 0.072f;
        m1.SetRow(0, new Vector4(MultR, MultG, MultB));
        m1.SetRow(1, new Vector4(MultR, MultG, MultB));
        m1.SetRow(2, new Vector4(MultR, MultG, MultB));
        m2.SetRow(0, new Vector4(1 - MultR, -MultG, -MultB));
        m2.SetRow(1, new Vector4(-MultR, 1 - MultG, -MultB));
        m2.SetRow(2, new Vector4(-MultR, -MultG, 1 - MultB));
        m3.SetRow(0, new Vector4(-MultR, -MultG, 1 - MultB));
        m3.SetRow(1, new Vector4(0.143f, 0.140f, -0.283f));
        m3.SetRow(2, new Vector4(-(1 - MultR), MultG, MultB));
        
        Matrix4x4 hueMatrix = MatrixUtils.Sum(MatrixUtils.Sum(m1, MatrixUtils.Mul(cos, m2)), MatrixUtils.Mul(sin, m3));

        return hueMatrix;
    }

    private Matrix4x4 CreateSimpleHueMatrix(float angleInRadians)
    {
        float cos = Mathf.Cos(angleInRadians);
        float sin = Mathf.Sin(angleInRadians);

        // Rodrigues rotation about the gray axis (1,1,1)/√3: I + sin·K + (1−cos)·K², where r1 is
        // the cross-product matrix K of that axis. Grays lie on the axis and are left unchanged.
        Vector3 w = new Vector3(1, 1, 1).normalized;
        Matrix4x4 r1 = new Matrix4x4();
        r1.SetRow(0, new Vector4(0, -w.z, w.y));
        r1.SetRow(1, new Vector4(w.z, 0, -w.x));
        r1.SetRow(2, new Vector4(-w.y, w.x, 0));

        Matrix4x4 hueMatrix = MatrixUtils.Sum(Matrix4x4.identity, MatrixUtils.Mul(sin, r1));
        hueMatrix = MatrixUtils.Sum(hueMatrix, MatrixUtils.Mul(1 - cos, r1 * r1));

        return hueMatrix;
    }

    /// <summary>
    /// Update material if copyHueMaterial was changed in runtime.
    /// </summary>
    public void UpdateMaterial()
    {
        // Called from OnEnable and whenever copyHueMaterial changes. The copy is created only
        // once, and only when materialHue is set.
        if (!this.copyHueMaterial && this.copiedHueMaterial != null)
        {
            // Changed to modify original material, destroying copy if exist.
            DestroyMaterial();
        }
        else if (this.copyHueMaterial && this.copiedHueMaterial == null && this.materialHue != null)
        {
            // Changed to modify copy of the material, creating copy if can.
            this.copiedHueMaterial = new Material(this.materialHue)
            {
                name = this.materialHue.name + "(Copy)",
            };
            this.Image.material = this.copiedHueMaterial;
        }

        // With copying on but no materialHue, the copy is still null, so the Image is given a null
        // material.
        if (this.copyHueMaterial)
        {
            this.Image.material = this.copiedHueMaterial;
        }
        else
        {
            this.Image.material = this.materialHue;
        }
    }

    private void DestroyMaterial()
    {
        if (this.copiedHueMaterial != null)
        {
            // Destroy is deferred and meant for play mode; outside play mode the copy must be
            // removed with DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(this.copiedHueMaterial);
            }
            else
            {
                DestroyImmediate(this.copiedHueMaterial);
            }

            this.copiedHueMaterial = null;
            // The Image is restored only if it was fetched at some point.
            if (this.image != null)
            {
                this.image.material = this.originalMaterial;
            }
        }
    }
}
