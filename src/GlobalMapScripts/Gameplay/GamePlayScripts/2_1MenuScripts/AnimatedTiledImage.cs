using UnityEngine;
using UnityEngine.UI;

// A tiled border whose pattern runs along it: the texture's uv rectangle moves at a constant speed.
[RequireComponent(typeof(RawImage))]
public class AnimatedTiledImage : MonoBehaviour
{
    [SerializeField] private Vector2 speed = new Vector2(0.5f, 0f);

    private RawImage image;

    private void Awake()
    {
        image = GetComponent<RawImage>();
    }

    private void Update()
    {
        var uvRect = image.uvRect;
        uvRect.position = new Vector2(Mathf.Repeat(uvRect.x + speed.x * Time.deltaTime, 1f), Mathf.Repeat(uvRect.y + speed.y * Time.deltaTime, 1f));
        image.uvRect = uvRect;
    }
}
