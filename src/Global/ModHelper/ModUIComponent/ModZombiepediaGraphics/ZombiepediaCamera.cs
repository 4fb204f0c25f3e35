/*
 * Renders a canvas once into a given RenderTexture at the end of the frame. CallDelayedRender
 * activates the object, sets WaitRender and starts a coroutine that turns off the camera's
 * automatic rendering, targets the texture and renders by hand; OnPostRender then clears the
 * flags. Calling again before that throws, and Clean resets the flag, detaches the texture and
 * deactivates the object.
 */
using System.Collections;
using UnityEngine;

public class ZombiepediaCamera : MonoBehaviour {
	[SerializeField]
	private Camera cameraComponent;
	[SerializeField]
	private Canvas contentHolder;

	private bool renderCalled;
	private IEnumerator renderProcess;

	public bool WaitRender {
		get;
		private set;
	}

	public Camera Camera {
		get {
			return cameraComponent;
		}
	}

	public Canvas ContentHolder {
		get {
			return contentHolder;
		}
	}

	public void CallDelayedRender(RenderTexture texture) {
		if(WaitRender) throw new System.InvalidOperationException("Zombiepedia camera can't render while waiting for last render end");
		gameObject.SetActive(true);
		WaitRender = true;
		renderCalled = false;
		renderProcess = DelayRender(texture);
		StartCoroutine(renderProcess);
	}

	private IEnumerator DelayRender(RenderTexture texture) {
		yield return new WaitForEndOfFrame();
		if(Camera.enabled) {
			Camera.enabled = false;
		}
		Camera.targetTexture = texture;
		// Set before Render so that only the post-render of this manual render clears WaitRender.
		renderCalled = true;
		Camera.Render();
	}

	private void OnPostRender() {
		if(!renderCalled) return;
		if(!WaitRender) return;
		WaitRender = false;
		renderCalled = false;
		renderProcess = null;
	}

	public void Clean() {
		WaitRender = false;
		Camera.targetTexture =null;
		gameObject.SetActive(false);
	}
}
