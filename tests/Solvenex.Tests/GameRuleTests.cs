/*
 * Checks the creature damage rule by calling its private method through reflection on an instance
 * built without running any constructor, and compares three defence and critical cases.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Solvenex;
using Xunit;

public class GameRuleTests
{
    // Creature's damage rule: damage / (1 + defence / 35), x1.5 on a critical hit, never below
    // damage / 7 + 2.
    [Fact]
    public void CreatureDamageRule_DefenceCriticalAndFloor()
    {
        var creature = (Creature)RuntimeHelpers.GetUninitializedObject(typeof(Creature));
        MethodInfo rule = typeof(Creature).GetMethod("calPureDamange", BindingFlags.NonPublic | BindingFlags.Instance);
        int Damage(int damage, int defence, bool crit) => (int)rule.Invoke(creature, new object[] { damage, defence, 1f, crit, 1.5f });

        Assert.Equal(35, Damage(70, 35, false));
        // 35 × 1.5 = 52.5, truncated to 52.
        Assert.Equal(52, Damage(70, 35, true));
        // 14 / (1 + 350/35) is about 1.27, below the floor 14/7 + 2 = 4.
        Assert.Equal(4, Damage(14, 350, false));
    }
}
