/*
 * Holds hand-tuned layout numbers for each creature type. GetFootOffsetY maps a type to an x/y/z
 * sprite offset. It defaults to (0, 2, 0) and throws for a human, zombie or bandit type that has
 * no case. GetSpawnBarOffset calls GetFootOffsetY first, so it throws for the same types. It then
 * picks a base height for the type and returns that base plus two, minus the foot y offset.
 * Neither method keeps state, so a new unit type needs a case in GetFootOffsetY and, unless a base
 * of 51 suits it, a case in GetSpawnBarOffset too.
 */
using System;

public static class CreaturesOffsets
{
    /// <summary>
    /// Equals the offsetY that GetFootOffsetY hard-codes for z_egg; the switch uses a literal, so
    /// changing this constant does not change that case.
    /// </summary>
    public const float EggOffsetY = 8f;
    /// <summary>
    /// Equals the offsetY hard-coded for z_preEgg in GetFootOffsetY; the two are not linked in code
    /// and have to be kept in step by hand.
    /// </summary>
    public const float PreEggOffsetY = 4f;

    /// <summary>
    /// Returns all three axes through out parameters in x, y, z order; GetSpawnBarOffset binds them
    /// by position, so its second out variable is the y value. A type with no case that is not a
    /// human, zombie or bandit, such as a battle item, gets (0, 2, 0).
    /// </summary>
    public static void GetFootOffsetY(CreatureTemplate.CreatureType creatureType, out float offsetX, out float offsetY, out float offsetZ)
    {
        // Defaults are assigned first so every out parameter is set on every path, including the
        // default branch and the cases that only change offsetY.
        offsetY = 2f;
        offsetZ = 0f;
        offsetX = 0f;

        // Cases set only the axes that differ from the defaults, and most set just offsetY to 0,
        // 1, 2 or 3. Several separate groups set the same value, so labels can be regrouped freely
        // as long as each type keeps its number.
        switch (creatureType)
        {
            // Each human type in this group yields (0, 1, 0); h_queen and h_agent002 also share
            // labels with other types in GetSpawnBarOffset.
            case CreatureTemplate.CreatureType.h_naked:
            case CreatureTemplate.CreatureType.h_farmer:
            case CreatureTemplate.CreatureType.h_charlotte:
            case CreatureTemplate.CreatureType.h_builder:
            case CreatureTemplate.CreatureType.h_carlos:
            case CreatureTemplate.CreatureType.h_chopper:
            case CreatureTemplate.CreatureType.h_agent:
            case CreatureTemplate.CreatureType.h_carol:
            case CreatureTemplate.CreatureType.h_queen:
            case CreatureTemplate.CreatureType.h_agent002:
            case CreatureTemplate.CreatureType.h_toadstool:
                offsetY = 1f;
                break;
            // h_cop is the one human case set to 3; with its spawn-bar base of 57,
            // GetSpawnBarOffset returns 57 + 2 - 3 = 56.
            case CreatureTemplate.CreatureType.h_cop:
                offsetY = 3f;
                break;
            case CreatureTemplate.CreatureType.h_welder:
            case CreatureTemplate.CreatureType.h_puke:
                offsetY = 1f;
                break;
            // Set explicitly to 2 even though that equals the default, because a human type that
            // falls through to the default branch throws.
            case CreatureTemplate.CreatureType.h_cheechmarin:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.h_glenn:
            case CreatureTemplate.CreatureType.h_glenn2:
            case CreatureTemplate.CreatureType.h_firefighter:
            case CreatureTemplate.CreatureType.h_flamethrower:
            case CreatureTemplate.CreatureType.h_jailer:
            case CreatureTemplate.CreatureType.h_jailerrifle:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_ballisticShielder:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.h_soldierCap:
            case CreatureTemplate.CreatureType.h_medic:
            case CreatureTemplate.CreatureType.h_judi:
            case CreatureTemplate.CreatureType.h_grenader:
            case CreatureTemplate.CreatureType.h_saw:
            case CreatureTemplate.CreatureType.h_guard:
            case CreatureTemplate.CreatureType.h_sonya:
            case CreatureTemplate.CreatureType.h_berserker:
            case CreatureTemplate.CreatureType.h_mechanic:
            case CreatureTemplate.CreatureType.h_sniper:
            case CreatureTemplate.CreatureType.h_lester:
            case CreatureTemplate.CreatureType.h_hero:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_heavyGuard:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.h_specops:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_austin:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_swat:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.h_lightSoldier:
                offsetY = 1f;
                break;
            // Zombie cases start here; z_naked and its variants have no entry in
            // GetSpawnBarOffset, so they use the base of 51 there, giving 51 + 2 - 2 = 51.
            case CreatureTemplate.CreatureType.z_naked:
            case CreatureTemplate.CreatureType.z_nakedRun:
            case CreatureTemplate.CreatureType.z_pumpkinNaked:
            case CreatureTemplate.CreatureType.z_pumpkinNakedRun:
                offsetY = 2f;
                break;
            // z_puke yields 1, unlike the group just above, and has no spawn-bar entry either, so
            // its spawn-bar result is 51 + 2 - 1 = 52.
            case CreatureTemplate.CreatureType.z_puke:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_cop:
            case CreatureTemplate.CreatureType.z_boomer:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_hunter:
            case CreatureTemplate.CreatureType.z_builder:
            case CreatureTemplate.CreatureType.z_witch:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_skeleton:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_smoker:
            case CreatureTemplate.CreatureType.z_yellow:
                offsetY = 1f;
                break;
            // z_boss is one of two cases that also move the z axis: it yields (0, 4, 3).
            case CreatureTemplate.CreatureType.z_boss:
                offsetY = 4f;
                offsetZ = 3f;
                break;
            case CreatureTemplate.CreatureType.z_soldierfat:
            case CreatureTemplate.CreatureType.z_bulletproof:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_cheechmarin:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_copsmall:
            case CreatureTemplate.CreatureType.z_megavolt:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_blackSkeleton:
                offsetY = 2f;
                break;
            // z_kamikaze yields y 3; with its spawn-bar base of 55 the result is 55 + 2 - 3 = 54.
            case CreatureTemplate.CreatureType.z_kamikaze:
                offsetY = 3f;
                break;
            case CreatureTemplate.CreatureType.z_yellowFat:
            case CreatureTemplate.CreatureType.z_shielder:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_demon:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_firefighter:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_skeletonMillitary:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_undead:
                offsetY = 1f;
                break;
            // z_necromancer and z_crank are the cases that set offsetY to 0, so GetSpawnBarOffset
            // returns their base plus 2 unchanged, e.g. 57 + 2 - 0 = 59 for z_necromancer.
            case CreatureTemplate.CreatureType.z_necromancer:
                offsetY = 0f;
                break;
            case CreatureTemplate.CreatureType.z_paramedic:
            case CreatureTemplate.CreatureType.z_freehugs:
            case CreatureTemplate.CreatureType.z_dog:
            case CreatureTemplate.CreatureType.z_chinese:
            case CreatureTemplate.CreatureType.z_girl:
            case CreatureTemplate.CreatureType.z_chineseExpl:
            case CreatureTemplate.CreatureType.z_monk:
            case CreatureTemplate.CreatureType.z_rotten:
            case CreatureTemplate.CreatureType.z_psy:
            case CreatureTemplate.CreatureType.z_preAlien:
            case CreatureTemplate.CreatureType.z_skeletonSapper:
            case CreatureTemplate.CreatureType.z_putrid:
                offsetY = 1f;
                break;
            // z_sphere yields y 5; with its spawn-bar base of 34 the result is 34 + 2 - 5 = 31.
            case CreatureTemplate.CreatureType.z_sphere:
                offsetY = 5f;
                break;
            case CreatureTemplate.CreatureType.z_offal:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_alienNaked:
            case CreatureTemplate.CreatureType.z_alienNakedRun:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_alienCop:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_insect:
                offsetY = 1f;
                break;
            // The two egg stages use the same numbers as EggOffsetY and PreEggOffsetY: z_egg gives
            // a spawn-bar offset of 41 + 2 - 8 = 35, and z_preEgg gives 58 + 2 - 4 = 56.
            case CreatureTemplate.CreatureType.z_egg:
                offsetY = 8f;
                break;
            case CreatureTemplate.CreatureType.z_preEgg:
                offsetY = 4f;
                break;
            case CreatureTemplate.CreatureType.z_chopper:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_swat:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_builderRun:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_soldier:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_xmasCop:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_xmasNaked:
            case CreatureTemplate.CreatureType.z_xmasNakedRun:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_xmasGirl:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_heavyGuard:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.z_prisoner:
                offsetY = 1f;
                break;
            case CreatureTemplate.CreatureType.z_prisonerLocusts:
                offsetY = 2f;
                break;
            // z_cephalopoda sets all three axes and is the only case with a non-zero offsetX;
            // GetSpawnBarOffset uses only its y, giving 164 + 2 - 16 = 150.
            case CreatureTemplate.CreatureType.z_cephalopoda:
                offsetX = -190f;
                offsetY = 16f;
                offsetZ = 20f;
                break;
            case CreatureTemplate.CreatureType.z_twins:
                offsetY = 3f;
                break;
            case CreatureTemplate.CreatureType.z_crank:
                offsetY = 0f;
                break;
            // Bandit cases: b_naked sets 2 explicitly and the rest set 1, so none of them reaches
            // the throwing default.
            case CreatureTemplate.CreatureType.b_naked:
                offsetY = 2f;
                break;
            case CreatureTemplate.CreatureType.b_farmer:
            case CreatureTemplate.CreatureType.b_builder:
            case CreatureTemplate.CreatureType.b_cap:
            case CreatureTemplate.CreatureType.b_crazy:
            case CreatureTemplate.CreatureType.b_biker:
                offsetY = 1f;
                break;
            // Reached by types with no case above. A type that UnitsManager classes as human,
            // zombie or bandit must have an entry, so a newly added unit fails loudly here instead
            // of drawing with the fallback (0, 2, 0). Any other type returns those defaults.
            default:
                if (UnitsManager.IsHumanPerson(creatureType) || UnitsManager.IsZombie(creatureType) || UnitsManager.IsBandit(creatureType))
                {
                    throw new Exception("sprite offset is not set for unit " + creatureType);
                }
                break;
        }
    }

    /// <summary>
    /// Returns base + 2 - footOffsetY. The base defaults to 51 and is overridden per type below.
    /// The foot y comes from GetFootOffsetY, which throws for an unlisted human, zombie or bandit
    /// type before this switch runs. Example: h_naked has base 52 and foot y 1, giving 52 + 2 - 1 =
    /// 53; h_carlos has no case here and gets 51 + 2 - 1 = 52.
    /// </summary>
    public static float GetSpawnBarOffset(CreatureTemplate.CreatureType creature)
    {
        // Base used by every type not named in the switch below, such as z_naked, z_hunter or
        // h_welder.
        int num = 51;
        // Fixed margin added to every result.
        int num2 = 2;
        float num3;
        float num4;
        float num5;
        // Only the second out value, the y offset, is used; the x and z values are ignored.
        GetFootOffsetY(creature, out num3, out num4, out num5);
        // Some labels pair types from different groups because they share a base, e.g. z_copsmall
        // with h_queen at 55, and b_cap with h_agent002 at 53.
        switch (creature)
        {
            case CreatureTemplate.CreatureType.z_cop:
                num = 58;
                break;
            // z_boomer has base 77 and foot y 2, giving 77 + 2 - 2 = 77.
            case CreatureTemplate.CreatureType.z_boomer:
                num = 77;
                break;
            case CreatureTemplate.CreatureType.z_builder:
                num = 56;
                break;
            case CreatureTemplate.CreatureType.z_skeleton:
                num = 53;
                break;
            case CreatureTemplate.CreatureType.z_smoker:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.z_yellow:
                num = 53;
                break;
            // z_boss gives 81 + 2 - 4 = 79; its z offset of 3 from GetFootOffsetY plays no part
            // here.
            case CreatureTemplate.CreatureType.z_boss:
                num = 81;
                break;
            case CreatureTemplate.CreatureType.z_soldierfat:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.z_bulletproof:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.z_copsmall:
            case CreatureTemplate.CreatureType.h_queen:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.z_megavolt:
                num = 63;
                break;
            case CreatureTemplate.CreatureType.z_blackSkeleton:
                num = 53;
                break;
            case CreatureTemplate.CreatureType.z_kamikaze:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.z_yellowFat:
                num = 62;
                break;
            case CreatureTemplate.CreatureType.z_shielder:
                num = 61;
                break;
            case CreatureTemplate.CreatureType.z_demon:
                num = 74;
                break;
            case CreatureTemplate.CreatureType.z_firefighter:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.z_skeletonMillitary:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.z_undead:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.z_necromancer:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.z_paramedic:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.z_freehugs:
                num = 50;
                break;
            // z_dog has the lowest base in the table: 33 + 2 - 1 = 34.
            case CreatureTemplate.CreatureType.z_dog:
                num = 33;
                break;
            case CreatureTemplate.CreatureType.z_chinese:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_girl:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_chineseExpl:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_monk:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_rotten:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_psy:
                num = 53;
                break;
            case CreatureTemplate.CreatureType.z_preAlien:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.z_skeletonSapper:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.z_putrid:
                num = 67;
                break;
            case CreatureTemplate.CreatureType.z_sphere:
                num = 34;
                break;
            case CreatureTemplate.CreatureType.z_offal:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.z_alienNaked:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_alienNakedRun:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_alienCop:
                num = 54;
                break;
            case CreatureTemplate.CreatureType.z_insect:
                num = 65;
                break;
            case CreatureTemplate.CreatureType.z_egg:
                num = 41;
                break;
            case CreatureTemplate.CreatureType.z_preEgg:
                num = 58;
                break;
            case CreatureTemplate.CreatureType.z_chopper:
                num = 75;
                break;
            case CreatureTemplate.CreatureType.z_swat:
                num = 59;
                break;
            case CreatureTemplate.CreatureType.z_builderRun:
                num = 56;
                break;
            case CreatureTemplate.CreatureType.z_soldier:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.z_xmasCop:
                num = 58;
                break;
            case CreatureTemplate.CreatureType.z_xmasNaked:
            case CreatureTemplate.CreatureType.z_xmasNakedRun:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_xmasGirl:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_heavyGuard:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.z_prisoner:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.z_prisonerLocusts:
                num = 46;
                break;
            // z_cephalopoda has by far the highest base; its foot y of 16 brings the result down
            // to 150.
            case CreatureTemplate.CreatureType.z_cephalopoda:
                num = 164;
                break;
            case CreatureTemplate.CreatureType.z_twins:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.z_crank:
                num = 50;
                break;
            case CreatureTemplate.CreatureType.b_naked:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.b_farmer:
                num = 53;
                break;
            case CreatureTemplate.CreatureType.b_builder:
                num = 56;
                break;
            case CreatureTemplate.CreatureType.b_cap:
            case CreatureTemplate.CreatureType.h_agent002:
                num = 53;
                break;
            case CreatureTemplate.CreatureType.b_crazy:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.b_biker:
                num = 56;
                break;
            case CreatureTemplate.CreatureType.h_naked:
            case CreatureTemplate.CreatureType.h_agent:
            case CreatureTemplate.CreatureType.h_carol:
            case CreatureTemplate.CreatureType.h_toadstool:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.h_farmer:
                num = 54;
                break;
            case CreatureTemplate.CreatureType.h_charlotte:
                num = 53;
                break;
            case CreatureTemplate.CreatureType.h_builder:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.h_chopper:
                num = 59;
                break;
            case CreatureTemplate.CreatureType.h_cop:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.h_specops:
                num = 58;
                break;
            case CreatureTemplate.CreatureType.h_cheechmarin:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.h_glenn:
            case CreatureTemplate.CreatureType.h_glenn2:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.h_firefighter:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.h_flamethrower:
                num = 58;
                break;
            case CreatureTemplate.CreatureType.h_jailer:
                num = 53;
                break;
            case CreatureTemplate.CreatureType.h_jailerrifle:
                num = 53;
                break;
            case CreatureTemplate.CreatureType.h_ballisticShielder:
                num = 66;
                break;
            case CreatureTemplate.CreatureType.h_soldierCap:
                num = 56;
                break;
            case CreatureTemplate.CreatureType.h_medic:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.h_judi:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.h_grenader:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.h_saw:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.h_guard:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.h_sonya:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.h_berserker:
                num = 59;
                break;
            case CreatureTemplate.CreatureType.h_mechanic:
                num = 51;
                break;
            case CreatureTemplate.CreatureType.h_sniper:
                num = 54;
                break;
            case CreatureTemplate.CreatureType.h_lester:
                num = 54;
                break;
            case CreatureTemplate.CreatureType.h_hero:
                num = 55;
                break;
            case CreatureTemplate.CreatureType.h_heavyGuard:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.h_austin:
                num = 52;
                break;
            case CreatureTemplate.CreatureType.h_swat:
                num = 57;
                break;
            case CreatureTemplate.CreatureType.h_lightSoldier:
                num = 54;
                break;
        }

        // The int base plus the int margin is promoted to float before the float foot offset is
        // subtracted; every offsetY set above is a whole number, so results are whole too.
        return num + num2 - num4;
    }
}
