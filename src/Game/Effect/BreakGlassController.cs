/*
 * Shatter effect. Activate captures a cube map from 20 units above the object into a cube render
 * texture. It then resets every child collider piece to the local pose recorded in Awake and
 * blasts each piece with a rigidbody explosion from the object's position. Update hides the object
 * once it has been active for over 3 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class BreakGlassController : MonoBehaviour
{
    public float POWER = 21f;
    public ForceMode Mode;
    public Camera CubemapCamera;
    protected float _elapsedTime;
    protected Collider[] _colliders;
    protected int _cubemapSize = 256;
    protected List<Vector3> _oriPosArray;
    protected List<Quaternion> _oriRotArray;
    RenderTexture _rtex;

	/// <summary>
	/// Assigns the texture to the first collider's shared material, so every renderer using that
	/// material shows the new cube map.
	/// </summary>
	public void CaptureCubeMap()
	{
		CubemapCamera.gameObject.SetActive (true);
		_colliders[0].gameObject.GetComponent<MeshRenderer>().sharedMaterial.SetTexture ("_Cube", _rtex);
		CubemapCamera.transform.position = transform.position + Vector3.up * 20f;
		CubemapCamera.RenderToCubemap (_rtex);
		CubemapCamera.targetTexture = null;
		CubemapCamera.gameObject.SetActive (false);
	}

    void Awake()
    {
        _rtex = new RenderTexture(_cubemapSize, _cubemapSize, 16);
        _rtex.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        _rtex.hideFlags = HideFlags.HideAndDontSave;
        _colliders = transform.GetComponentsInChildren<Collider>();
        _oriPosArray = new List<Vector3>();
        _oriRotArray = new List<Quaternion>();
        foreach (Collider col in _colliders)
        {
            _oriPosArray.Add(col.transform.localPosition);
            _oriRotArray.Add(col.transform.localRotation);
        }
    }

    void OnDestroy()
    {
        Destroy(_rtex);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void Activate()
    {
        // Activating first runs Awake on an object that has never been active, so the texture and
        // recorded poses exist before they are used.
        gameObject.SetActive(true);
        CaptureCubeMap();
        _elapsedTime = 0f;
        var pos = transform.position;
        for (int i = 0; i < _colliders.Length; i++)
        {
            Collider col = _colliders[i];
            Rigidbody rgd = col.GetComponent<Rigidbody>();
            col.transform.localPosition = _oriPosArray[i];
            col.transform.localRotation = _oriRotArray[i];
            if (rgd != null)
            {
                rgd.velocity = Vector3.zero;
                rgd.angularVelocity = Vector3.zero;
                // The 9999 radius puts every piece inside the blast, and the upward modifier is
                // zero.
                rgd.AddExplosionForce(POWER, pos, 9999f, 0f, Mode);
            }
        }
    }

    void Update()
    {
        _elapsedTime += Time.deltaTime;
        if (_elapsedTime > 3f)
            gameObject.SetActive(false);
    }
}
