using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in engine is one world: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test boots the Battle scene as the program does, with its own saved-data file.
/// </summary>
public abstract class GameTest : System.IDisposable
{
    protected readonly string _prefs = Path.Combine(Path.GetTempPath(), "battle-" + System.Guid.NewGuid().ToString("N") + ".prefs");

    protected void Boot(SystemLanguage language = SystemLanguage.Korean)
    {
        Random.InitState(7);
        Host.Boot(language, _prefs);
    }

    protected static string Text(string name) => Host.Find<Text>().Find(t => t.name == name)?.text;

    protected static bool Shown(string button) => Host.Find<Button>().Exists(b => b.name == button);

    protected static List<string> Buttons(string prefix) =>
        Host.Find<Button>().ConvertAll(b => b.name).FindAll(n => n.StartsWith(prefix));

    /// <summary>Plays frames until done holds or the seconds run out; whether it holds.</summary>
    protected static bool Until(System.Func<bool> done, float seconds = 5f)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++) { Host.Wait(1f / 60f); }
        return done();
    }

    protected static void Click(string button) => Assert.True(Host.Click(button), "no active button " + button);

    /// <summary>From the lobby to stage 1 without a skill: start, then the ads popup's cancel.</summary>
    protected static void StartStageOne()
    {
        Click("_btnStart");
        Host.Wait(1.2f);
        Click("OnClickCancel");
    }

    public void Dispose()
    {
        MGPurchaser.instance._answerPaid = false;
        File.Delete(_prefs);
    }
}
