// Stand-in for UnityEngine.LayerMask (headless; Unity's builtin layers only).
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>
        /// Only the built-in names are known, so a user-defined layer name gives -1 here, unlike
        /// Unity.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < builtin.Length; i++)
                if (builtin[i] != null && builtin[i] == layerName) return i;
            return -1;
        }
    }
}
