// QuestReward.cs uses this namespace.
namespace ItemUpgrade
{
}
