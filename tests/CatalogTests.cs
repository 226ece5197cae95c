/*
 * Checks that Catalog.TryKey takes a drop only while its chance, doubled per level above 1 when
 * the level multiplier is set, stays at or under 0.3, giving that chance and a key of the prefab
 * name's stable hash plus the chance times 1000.
 */
using UnityEngine;
using Xunit;

namespace DropCounter.Tests;

public class CatalogTests
{
    [Fact]
    public void TryKeyKeepsDropsAtOrUnderThirtyPercentAfterLevelScaling()
    {
        var prefab = new GameObject("Pearl");
        var hash = "Pearl".GetStableHashCode();
        bool Try(float chance, bool multiplier, int level, out int key, out float scaled) =>
            Catalog.TryKey(new CharacterDrop.Drop { m_prefab = prefab, m_chance = chance, m_levelMultiplier = multiplier }, level, out key, out scaled);

        Assert.True(Try(0.3f, true, 1, out var key, out _));
        Assert.Equal(hash + 300, key);
        Assert.False(Try(0.31f, true, 1, out _, out _));
        // Level 0 is expected to leave 0.05 as given rather than halve it.
        Assert.True(Try(0.05f, true, 0, out _, out var chance));
        Assert.Equal(0.05f, chance);
        Assert.True(Try(0.05f, true, 2, out key, out chance));
        Assert.Equal((0.1f, hash + 100), (chance, key));
        Assert.True(Try(0.05f, true, 3, out _, out chance));
        Assert.Equal(0.2f, chance);
        // 0.1 doubled twice at level 3 is 0.4, over the limit; the next call turns the multiplier
        // off and keeps 0.1.
        Assert.False(Try(0.1f, true, 3, out _, out _));
        Assert.True(Try(0.1f, false, 3, out _, out chance));
        Assert.Equal(0.1f, chance);
        Assert.False(Catalog.TryKey(new CharacterDrop.Drop { m_prefab = null, m_chance = 0.1f }, 1, out _, out _));
    }
}
