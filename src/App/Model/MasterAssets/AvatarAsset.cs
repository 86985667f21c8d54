/*
 * Avatar master asset holding parts, colors, npc and set arrays, with AvatarJson repeating the
 * same four fields; the Master attribute links the asset to that JSON type and a path. Every array
 * starts empty.
 */
using App.Model.Master;

namespace App.Model.MasterAssets
{
    [Master("/master/avatar", typeof(AvatarJson))]
    class AvatarAsset : MasterAssetBase
    {
        public AvatarParts[] avatar_parts = new AvatarParts[] { };
        public AvatarColor[] avatar_colors = new AvatarColor[] { };
        public AvatarNpc[] avatar_npcs = new AvatarNpc[] { };
        public AvatarSet[] avatar_sets = new AvatarSet[] { };
    }

    class AvatarJson
    {
        public AvatarParts[] avatar_parts = new AvatarParts[] { };
        public AvatarColor[] avatar_colors = new AvatarColor[] { };
        public AvatarNpc[] avatar_npcs = new AvatarNpc[] { };
        public AvatarSet[] avatar_sets = new AvatarSet[] { };
    }
}
