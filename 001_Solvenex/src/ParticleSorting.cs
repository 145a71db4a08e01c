/*
 * Applies a sorting layer, sorting order and optional material to a particle system's renderer at
 * start. Lets the renderer swap between its normal material and an invisible one. Saves and
 * restores the system's playback time for save states. Start copies invisibleMaterial, so the
 * texture assigned to it later does not change the shared asset. Hiding remembers the renderer's
 * material the first time and copies its texture onto the invisible copy. Showing puts the
 * remembered material back, so showing does nothing until one hide has happened.
 */
using UnityEngine;
using DrareRix;
using ND;

namespace Solvenex
{
public class ParticleSorting : MonoBehaviour, IStateSaveable
{

	public string sorting_layer;
	public int sorting_order;
	Material _material;
    public Material invisibleMaterial;
    public Material m_material;
    ParticleSystem _particleSystem;
    // Use this for initialization
    void Start()
    {
		_particleSystem = GetComponent<ParticleSystem>();
		Renderer ps_render = _particleSystem.GetComponent<Renderer>();
		ps_render.sortingLayerName = sorting_layer;
		ps_render.sortingOrder = sorting_order;
        if (m_material != null) 
        {
            ps_render.material = m_material;
        }
        if (invisibleMaterial != null)
        {
            invisibleMaterial = Instantiate(invisibleMaterial);
        }
	}

    public void SetInvisibleMaterial(bool isVisible)
    {
        if (isVisible)
        {
            if (_material != null)
            {
                Renderer ps_render = GetComponent<ParticleSystem>().GetComponent<Renderer>();
                ps_render.sortingLayerName = sorting_layer;
                ps_render.sortingOrder = sorting_order;
                ps_render.material = _material;
            }
        }
        else
        {
            if(invisibleMaterial != null)
            {
                Renderer ps_render = GetComponent<ParticleSystem>().GetComponent<Renderer>();
                ps_render.sortingLayerName = sorting_layer;
                ps_render.sortingOrder = sorting_order;
                // The original is captured only once; capturing again on a second hide would store
                // the invisible material as the original.
                if (_material == null)
                {
                    _material = ps_render.material;
                    invisibleMaterial.mainTexture = _material.mainTexture;
                }
                ps_render.material = invisibleMaterial;
            }
        }
    }

    /// <summary>
    /// 设置存读档数据
    /// </summary>
    /// <param name="saveDict"></param>
    public void SetSaveState(TorritroStateObject saveDict)
    {
        saveDict.SetAttribute("_particleSystem.time", _particleSystem.time);
        saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
        saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
    }

    /// <summary>
    /// 存读档 读取数据 前
    /// </summary>
    /// <param name="saveDict"></param>
    public void PreRestoreState(TorritroStateObjectRestore saveDict)
    {

    }

    /// <summary>
    /// 存读档 读取数据 后
    /// </summary>
    /// <param name="saveDict"></param>
    public void RestoreState(TorritroStateObjectRestore saveDict)
    {
        // Unity's implicit bool test skips the restore when the system was never cached or has
        // been destroyed.
        if (_particleSystem)
        {
            int _time = 0;
            saveDict.TryGetAttribute("_particleSystem.time", out _time);

            // Simulate advances the system by the stored time before Play resumes it, so a
            // restored effect continues partway through rather than from its start.
            _particleSystem.Simulate(_time);
            _particleSystem.Play();
        }
    }

    public GameObject GetRootObject()
    {
        return gameObject;
    }

    public string GetKey()
    {
        return Utility.GetGameObjectPath(gameObject, true, true);
    }
}
}
