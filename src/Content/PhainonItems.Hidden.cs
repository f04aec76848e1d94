using UnityEngine;
using RoR2;

namespace PhainonMod.Content
{
	internal static partial class PhainonItems
	{
		/// <summary>
		/// One hidden counter item: tierless, not removable, kept out of AI inventories, copies and
		/// printers. The tokens are the <paramref name="token"/> base plus _NAME/_PICKUP/_DESC, as
		/// Tokens.AddItem writes them. Added to All, in creation order.
		/// </summary>
		internal static ItemDef CreateHiddenItem(string name, string token, Sprite icon)
		{
			ItemDef item = ScriptableObject.CreateInstance<ItemDef>();
			item.name = name;
			item.nameToken = token + "_NAME";
			item.pickupToken = token + "_PICKUP";
			item.descriptionToken = token + "_DESC";
			item.loreToken = "";
			item.deprecatedTier = ItemTier.NoTier;
			item.hidden = true;
			item.canRemove = false;
			item.pickupIconSprite = icon;
			item.tags = new[]
			{
				ItemTag.AIBlacklist, ItemTag.BrotherBlacklist, ItemTag.CannotCopy,
				ItemTag.CannotDuplicate, ItemTag.CannotSteal, ItemTag.WorldUnique
			};
			All.Add(item);
			return item;
		}
	}
}
