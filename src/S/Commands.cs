using MessagePack;
using DraviBex.ServerShared;
using DraviBex.SharedLogicBase;
using UnityEngine;
// auto generated
namespace S
{
//input for command - ChestSlotsModule_ResetPrice
[MessagePackObject(false)]
public class ChestSlotsModule_ResetPrice
{
}
//input for command - ChestSlotsModule_RollForChest
[MessagePackObject(false)]
public class ChestSlotsModule_RollForChest
{
}
//input for command - ChestSlotsModule_StartOpeningChest
[MessagePackObject(false)]
public class ChestSlotsModule_StartOpeningChest
{
	/// <summary>
	/// Command argument classes use integer MessagePack keys. Property names mirror the command
	/// method's parameter names, and the keys must match on both sides of the wire.
	/// </summary>
	[Key(1)]
	public int slotIndex { get; set; }
}
//input for command - ChestSlotsModule_TryOpenChest
[MessagePackObject(false)]
public class ChestSlotsModule_TryOpenChest
{
	/// <summary>
	/// Arguments are keyed from 1 in parameter order. Renumbering or reordering keys changes the
	/// wire format.
	/// </summary>
	[Key(1)]
	public int slotIndex { get; set; }

	[Key(2)]
	public bool isPremium { get; set; }
}
//input for command - ChestSlotsModule_TryInstantOpenAndGiveRewardsFromChest
[MessagePackObject(false)]
public class ChestSlotsModule_TryInstantOpenAndGiveRewardsFromChest
{
	[Key(1)]
	public int slotIndex { get; set; }

	[Key(2)]
	public bool isPremium { get; set; }
}
//input for command - ChestSlotsModule_ReduceTimeByAd
[MessagePackObject(false)]
public class ChestSlotsModule_ReduceTimeByAd
{
	[Key(1)]
	public int slotIndex { get; set; }
}
//input for command - ChestSlotsModule_GiveAdsChest
[MessagePackObject(false)]
public class ChestSlotsModule_GiveAdsChest
{
}
//input for command - ChestSlotsModule_DebugAddChest
[MessagePackObject(false)]
public class ChestSlotsModule_DebugAddChest
{
}
//input for command - ChestSlotsModule_DebugOpenChestByTag
[MessagePackObject(false)]
public class ChestSlotsModule_DebugOpenChestByTag
{
	[Key(1)]
	public string tag { get; set; }
}
//input for command - ChestSlotsModule_DebugResetSoon
[MessagePackObject(false)]
public class ChestSlotsModule_DebugResetSoon
{
}
//input for command - DesertWarsChestModule_BuyChestByTag
[MessagePackObject(false)]
public class DesertWarsChestModule_BuyChestByTag
{
	/// <summary>
	/// Carries the chestTag passed to DesertWarsChestModule.BuyChestByTag.
	/// </summary>
	[Key(1)]
	public string chestTag { get; set; }
}
//input for command - DesertWarsChestModule_DebugGiveReward
[MessagePackObject(false)]
public class DesertWarsChestModule_DebugGiveReward
{
	[Key(1)]
	public string rewardId { get; set; }
}
//input for command - FreeStuffModule_GiveDailyChestToPlayer
[MessagePackObject(false)]
public class FreeStuffModule_GiveDailyChestToPlayer
{
	[Key(1)]
	public string chestTag { get; set; }
}
//input for command - FreeStuffModule_GiveAdsChestToPlayer
[MessagePackObject(false)]
public class FreeStuffModule_GiveAdsChestToPlayer
{
	[Key(1)]
	public string chestTag { get; set; }
}
//input for command - FreeStuffModule_GiveDailyHardToPlayer
[MessagePackObject(false)]
public class FreeStuffModule_GiveDailyHardToPlayer
{
	/// <summary>
	/// The id is looked up in the bank card defs. An unknown id makes the command throw.
	/// </summary>
	[Key(1)]
	public string id { get; set; }
}
//input for command - FreeStuffModule_GiveAdsHardToPlayer
[MessagePackObject(false)]
public class FreeStuffModule_GiveAdsHardToPlayer
{
	[Key(1)]
	public string id { get; set; }
}
//input for command - FreeStuffModule_GiveDailySoftToPlayer
[MessagePackObject(false)]
public class FreeStuffModule_GiveDailySoftToPlayer
{
	/// <summary>
	/// The id is looked up in the soft money shop defs. An unknown id makes the command throw.
	/// </summary>
	[Key(1)]
	public string id { get; set; }
}
//input for command - FreeStuffModule_GiveAdsSoftToPlayer
[MessagePackObject(false)]
public class FreeStuffModule_GiveAdsSoftToPlayer
{
	[Key(1)]
	public string id { get; set; }
}
//input for command - FreeStuffModule_DebugResetCooldown
[MessagePackObject(false)]
public class FreeStuffModule_DebugResetCooldown
{
}
//input for command - KingChestModule_TryOpenChest
[MessagePackObject(false)]
public class KingChestModule_TryOpenChest
{
}
//input for command - KingChestModule_DebugGetAllStars
[MessagePackObject(false)]
public class KingChestModule_DebugGetAllStars
{
}
}
