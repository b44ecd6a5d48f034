/*
 * Lazily created cache of ball textures, loaded from Resources at Textures/Spheres/<id> on first
 * request and then kept by id.
 */
using System.Collections.Generic;
using UnityEngine;

public class SphereTexturesManager
{
    private static SphereTexturesManager instance;

    private Dictionary<int, Texture2D> textures = new Dictionary<int, Texture2D> ();

    public static SphereTexturesManager Instance {
        get {
            if (instance == null) {
                instance = new SphereTexturesManager ();
            }
            return instance;
        }
    }

    /// <summary>
    /// Numbers 1-49 use ids 0-48, signs 1-12 use ids 49-60 (see WatchDrawLiveScreen).
    /// </summary>
    public Texture2D GetTexture (int id)
    {
        Texture2D texture;
        // A cached texture that Unity reports as null, because it was destroyed or unloaded, is
        // loaded again.
        if (!textures.TryGetValue (id, out texture) || texture == null) {
            texture = Resources.Load<Texture2D> ("Textures/Spheres/" + id);
            // A missing texture is not cached, so every later request loads and warns again.
            if (texture == null) {
                Debug.LogWarning ("SphereTexturesManager - GetTexture() no texture for id=" + id);
                return null;
            }
            textures[id] = texture;
        }
        return texture;
    }
}
