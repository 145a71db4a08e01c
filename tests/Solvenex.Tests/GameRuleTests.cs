using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Hunter.Tool.DFA;
using MiniJSON;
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
        Assert.Equal(52, Damage(70, 35, true));
        Assert.Equal(4, Damage(14, 350, false));
    }

    [Fact]
    public void SensitiveWordFilter_MasksLexiconWordsIgnoringCase()
    {
        DFAHelper.Instance.InitHelper("DFA/sensitive_lexicon");

        Assert.Equal("oh **** it", DFAHelper.Instance.Filter("oh ShIt it"));
        Assert.Equal("你**", DFAHelper.Instance.Filter("你傻逼"));
        Assert.Equal("hello", DFAHelper.Instance.Filter("hello"));
    }

    [Fact]
    public void StagesList_ShipsEveryLevelList()
    {
        var stages = Json.Deserialize(SolvenexTextReader.readTxt("Stages_List")) as Dictionary<string, object>;

        Assert.NotNull(stages);
        Assert.Contains("boss_demon_lord", (List<object>)stages["level_5_boss"]);
        foreach (string level in new[] { "1", "2", "3", "4", "5", "iceCave", "ruin" })
        {
            Assert.NotEmpty((List<object>)stages["level_" + level + "_scenes_LEFT"]);
            Assert.NotEmpty((List<object>)stages["level_" + level + "_rooms_DOWN"]);
        }
    }

    [Fact]
    public void DifficultyMode_SetBeforeGameThenSwitchedInGame()
    {
        GameDifficultyMode mode = GameDifficultyMode.getSingleton();

        mode.SetModeBeforeGame(GameDifficultyMode.DifficultyMode.Nightmare, null);
        Assert.Equal(GameDifficultyMode.DifficultyMode.Nightmare, mode.Mode);

        mode.ChangeModeInGame(GameDifficultyMode.DifficultyMode.Normal, null);
        Assert.Equal(GameDifficultyMode.DifficultyMode.Normal, GameDifficultyMode.getSingleton().Mode);
    }
}
