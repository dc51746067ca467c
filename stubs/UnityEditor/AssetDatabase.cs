// Stand-in for the Unity editor's asset database (not the real editor): a sprite's asset is its
// texture, and the assets stored at that path are the texture and the sprites sliced from it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        public static string GetAssetPath(Object asset)
        {
            var texture = (asset as Sprite)?.texture ?? asset as Texture2D;
            if (texture == null) return "";
            var path = "Assets/" + texture.name + "." + texture.GetInstanceID() + ".png";
            textures[path] = texture;
            return path;
        }

        public static Object[] LoadAllAssetsAtPath(string path) =>
            textures.TryGetValue(path, out var texture) ? new Object[] { texture }.Concat(texture.slices).ToArray() : new Object[0];
    }
}
