/*
 * Tests that drive the host program through its text commands ("click", "wait", "touch") and
 * single frame steps, then check component state and the log the screen printed.
 * MenuAndDialogueTests cover the character carousel and the typed dialogue; StageTests cover chart
 * timing, touch lanes, scoring, the combo counter, boss missiles and the gatling. Each test starts
 * from a fresh program on its menu, because the GameTest constructor starts it again. Order checks
 * use positions in the log, and timing checks use the time stamp that TimeOf reads from the start
 * of each printed line.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuAndDialogueTests : GameTest
{
    [Fact]
    public void MenuNextWrapsToTheFirstCharacterAndGoOpensTheDialogue()
    {
        // The menu opens on character 0, so a single Next shows character 1's info, with only its
        // image active.
        var menu = Find<MenuManager>("Menu");
        Run("click Next");
        Assert.Equal(menu.cha[1].chaInfo, menu.text.text);
        Assert.Equal(new[] { false, true, false }, menu.cha.Select(c => c.chaImage.activeSelf));
        // From character 1, two more presses go to 2 and then wrap back to 0 out of the three
        // characters.
        Run("click Next", "click Next");
        Assert.Equal(menu.cha[0].chaInfo, menu.text.text);
        Assert.Equal(new[] { true, false, false }, menu.cha.Select(c => c.chaImage.activeSelf));
        Run("click Go");
        Assert.Equal("Dialogue", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void DialogueTypesEachEntryIgnoresPressesMeanwhileAndStartOpensTheStage()
    {
        Run("click Go");
        var d = Find<DiaManager>("Dialogue");
        Assert.Equal((d.dia[0].wenAn, d.dia[0].color), (d.textUI.text, d.textUI.color));
        Assert.Equal(Lihui.BaiMi, d.dia[0].liHui);
        Assert.True(d.liHuiBai.activeSelf && !d.liHuiHei.activeSelf && d.nextB.activeSelf && !d.StartB.activeSelf);

        // The first Next starts typing entry 1. The second comes while that entry is still typing
        // and is ignored, so textNumber ends at 1 and not 2.
        string typed = Run("click Next", "click Next", "wait 1");
        Assert.Equal(1, d.textNumber);
        Assert.Equal((d.dia[1].wenAn, d.dia[1].color), (d.textUI.text, d.textUI.color));
        Assert.True(d.liHuiHei.activeSelf && !d.liHuiBai.activeSelf);
        // Once the first matching line is dropped, one line is left per typed character, and each
        // one carries the time that character appeared.
        float[] times = Lines(typed, "text DiaText: ").Skip(1).Select(TimeOf).ToArray();
        Assert.Equal(d.dia[1].wenAn.Length, times.Length);
        // Characters are typed at least 0.05 s apart. The Word sound plays once per typed
        // character.
        Assert.All(times.Zip(times.Skip(1)), pair => Assert.True(pair.Second - pair.First >= 0.05f));
        Assert.Equal(times.Length, Lines(typed, "sound Word played").Length);

        // Start is pressed while its button is still hidden, so the scene must stay on Dialogue.
        Run("click Next", "wait 1", "click Next", "wait 1", "click Start");
        Assert.Equal("Dialogue", SceneManager.GetActiveScene().name);
        // On this entry Next is hidden and Start is shown, and only then does Start open the Stage
        // scene.
        Run("click Next");
        Assert.True(!d.nextB.activeSelf && d.StartB.activeSelf);
        Run("click Start");
        Assert.Equal("Stage", SceneManager.GetActiveScene().name);
    }
}

public class StageTests : GameTest
{
    [Fact]
    public void TheChartStartsThreeSecondsInAndEveryEntryRunsInTurn()
    {
        Stage();
        // Nothing from the chart may play in the first 2.9 s; the Director timeline comes later.
        string printed = Run("wait 2.9");
        Assert.DoesNotContain("timeline Director played", printed);
        printed += Run("wait 45");
        string[] entries =
        {
            "timeline Director played", "made LowCannon(Clone) at (10.00, -2.00)", "made HighCannon(Clone) at (10.00, 2.00)",
            "made LowCannon(Clone) at (10.00, -2.50)", "timeline FlyBBLEnter played", "made BBLLowMissile(Clone)",
            "made BBLHighMissile(Clone)", "BBL inGatling = True", "BBL inGatling = False", "timeline KOFlyBBLStart played",
            "timeline KOFlyBBLEnd played", "shown KianaNoHatSpriteMesh", "timeline FlyHMYJEnter played", "made HMYJLowMissile(Clone)",
            "made HMYJHighMissile(Clone)", "made LowCannon(Clone) at (10.00, -2.50)", "timeline KOFlyHMYJStart played",
            "timeline KOFlyHMYJEnd played", "timeline FinalSceneChange played", "timeline FinalBossFight played", "timeline Finish played",
        };
        // Each search starts where the last match was found, so the entries must appear in this
        // order. The LowCannon at -2.50 appears twice, and its second match has to come after the
        // HMYJ missiles.
        int at = 0;
        foreach (string entry in entries)
        {
            at = printed.IndexOf(entry, at);
            Assert.True(at >= 0, entry);
        }
        // The first cannon follows the Director timeline by between 0.99 and 1.05 s.
        float start = TimeOf(Lines(printed, "timeline Director played")[0]);
        Assert.InRange(TimeOf(Lines(printed, "made LowCannon")[0]) - start, 0.99f, 1.05f);
    }

    [Fact]
    public void AnEntryMoreThanFourFramesLateIsDropped()
    {
        // The chart is a leading entry count followed by comma-separated number:name entries. Here
        // all four entries share the same number, so they fall due together, yet only three
        // cannons are made.
        Stage("4,0:LowCannon,0:LowCannon,0:LowCannon,0:LowCannon");
        Assert.Equal(3, Lines(Run("wait 4"), "made LowCannon(Clone)").Length);
    }

    [Fact]
    public void TouchesStrikeLowHighOrNothingAndSheFallsBackUnlessShielded()
    {
        var k = Stage();
        // A touch at 540 strikes nothing. She stays on the ground at y -2 with both hit boxes off.
        Run("touch 540");
        Assert.Equal(-2f, k.transform.position.y);
        Assert.False(k.upBox.enabled || k.downBox.enabled);

        // A touch at 900 is a ground strike. It lifts her only to -1.9, enables only the lower box
        // and starts the camera shake.
        Assert.Contains("KianaWithHat plays KianaGround", Run("touch 900"));
        Assert.Equal(-1.9f, k.transform.position.y, 3);
        Assert.True(k.downBox.enabled && !k.upBox.enabled && k.cameraShake.shakeDuration > 0);
        Run("wait 1");
        Assert.True(k.transform.position.y <= -2f);

        // A touch at 100 is an air strike to y 2 with both boxes on. The boxes switch off within
        // 0.2 s while she still hangs at 2, and she is back on the ground within a second.
        Assert.Contains("KianaWithHat plays KianaAirAttackUp", Run("touch 100"));
        Assert.Equal(2f, k.transform.position.y);
        Assert.True(k.upBox.enabled && k.downBox.enabled);
        Run("wait 0.2");
        Assert.False(k.upBox.enabled || k.downBox.enabled);
        Assert.Equal(2f, k.transform.position.y);
        Run("wait 1");
        Assert.True(k.transform.position.y <= -2f);

        // With the shield on she stays at y 2 after a second. A touch at 900 from there plays the
        // downward air strike with both boxes enabled.
        k.SetIsShield(true);
        Run("touch 100", "wait 1");
        Assert.Equal(2f, k.transform.position.y);
        Assert.Contains("KianaWithHat plays KianaAirAttackDown", Run("touch 900"));
        Assert.True(k.upBox.enabled && k.downBox.enabled);
    }

    [Fact]
    public void AStruckCannonScoresAndOneThatGetsPastBreaksTheComboAndExpires()
    {
        var k = Stage();
        Until("made LowCannon(Clone)");
        // The strike at 900 comes 1.5 s after the cannon is made. It scores PerfectNormal, bursts
        // the particles, destroys the cannon and sets the combo to 1.
        string printed = Run("wait 1.5", "touch 900", "wait 0.02");
        Assert.Contains("made PerfectNormal(Clone)", printed);
        Assert.Contains("particles Burst(Clone) played", printed);
        Assert.Contains("destroyed LowCannon(Clone)", printed);
        Assert.Equal("1", k.comboCounter.conterText.text);

        // The HighCannon in the shipped chart falls between the two low cannons and is never
        // struck. The combo is therefore broken, and the second hit restarts it at 1 instead of 2.
        printed += Until("made LowCannon(Clone)") + Run("wait 1.5", "touch 900", "wait 0.02");
        Assert.Equal("1", k.comboCounter.conterText.text);
        printed += Until("destroyed HighCannon(Clone)");
        float lived = TimeOf(Lines(printed, "destroyed HighCannon")[0]) - TimeOf(Lines(printed, "made HighCannon")[0]);
        // The unstruck HighCannon is destroyed by itself about 5 s (4.99 to 5.03) after it was
        // made.
        Assert.InRange(lived, 4.99f, 5.03f);
    }

    [Fact]
    public void TheComboCountsEachHitShowsFromTheSecondAndHidesAfterItsTimeout()
    {
        var k = Stage("2,60:LowCannon,300:HighCannon");
        CounterController counter = k.comboCounter;
        Until("made LowCannon(Clone)");
        Run("wait 1.5", "touch 900", "wait 0.02");
        Assert.Equal("1", counter.conterText.text);
        // After the first hit the count reads 1, but the combo word stays hidden.
        Assert.False(counter.wordRoot.activeSelf);
        Until("made HighCannon(Clone)");
        // The second hit, on the high cannon by a touch at 100, plays the normal counter animation
        // and shows the word with the normal root and not the fever root.
        Assert.Contains("Combo plays NormalCounterBoom", Run("wait 1.5", "touch 100", "wait 0.02"));
        Assert.Equal("2", counter.conterText.text);
        Assert.True(counter.wordRoot.activeSelf && counter.normalRoot.activeSelf && !counter.feverRoot.activeSelf);
        // The word is still shown at 4.9 s and gone by 5.1 s, so it hides between those two times.
        Run("wait 4.9");
        Assert.True(counter.wordRoot.activeSelf);
        Run("wait 0.2");
        Assert.False(counter.wordRoot.activeSelf);
    }

    [Fact]
    public void BossMissilesFollowTheirCurveToTheFourthPointThenFlyLevel()
    {
        var k = Stage();
        foreach (var (type, name, lane) in new[] { (0, "BBLLowMissile(Clone)", -2f), (1, "BBLHighMissile(Clone)", 2f) })
        {
            int mark = Mark;
            // Type 0 fires the low missile and type 1 the high one. Their lanes are -2 and 2.
            k.flyBBLMovement.FireMissile(0, type);
            Assert.Contains("BBL plays BBL_Attack", Since(mark));
            Transform missile = GameObject.Find(name).transform;
            float high = missile.position.y, low = high;
            // While the missile flies to x -1, its highest and lowest y are tracked. A spread of
            // over 2.5 shows that it followed a curve rather than a straight line.
            while (missile.position.x > -1f)
            {
                Engine.Step();
                (high, low) = (Math.Max(high, missile.position.y), Math.Min(low, missile.position.y));
            }
            Assert.True(high - low > 2.5f);
            // It ends within 0.2 of its lane, and its y doesn't change over the next 0.3 s, so
            // from there it flies level.
            Assert.InRange(missile.position.y, lane - 0.2f, lane + 0.2f);
            float level = missile.position.y;
            Run("wait 0.3");
            Assert.Equal(level, missile.position.y);
        }
    }

    [Fact]
    public void InTheKOPhaseStrikesHitTheBossUntilItsExitTimelineResumesPlay()
    {
        var k = Stage();
        // This is a shared material, so the flash amount it reports is the one the boss sprite
        // uses.
        Material flash = Find<SpriteRenderer>("BBLSprite").sharedMaterial;
        Until("timeline KOFlyBBLStart played");
        float y = k.transform.position.y;
        // In the KO phase a touch at 100 leaves her y unchanged. Instead the boss takes the hit,
        // and the score mark is placed near x 6 at the boss.
        string strike = Run("touch 100", "wait 0.1");
        Assert.Equal(y, k.transform.position.y);
        Assert.Contains("BBL plays BeAttacked", strike);
        Assert.Contains("made PerfectNormal(Clone) at (6", strike);
        // The flash goes to full on the hit and is back to 0 after 0.3 s. The boss is shaken away
        // from (6, 0, 0), and the hit counts toward the combo.
        Assert.Equal(1f, flash.GetFloat("_FlashAmount"));
        Assert.NotEqual(new Vector3(6, 0, 0), k.flyBBLMovement.transform.position);
        Assert.Equal("1", k.comboCounter.conterText.text);
        Run("wait 0.3");
        Assert.Equal(0f, flash.GetFloat("_FlashAmount"));

        Until("timeline KOFlyBBLEnd played");
        // A little over a second after the exit timeline, a touch at 100 jumps her to y 2 again,
        // so normal play has resumed.
        Run("wait 1.1", "touch 100");
        Assert.Equal(2f, k.transform.position.y);
    }

    [Fact]
    public void ABossStruckWhileItsGatlingHoldsItUpShakesWhereItIs()
    {
        // The gatling starts before the KO phase. Its raised height at y 2 must hold, within 0.05,
        // even while the struck boss shakes.
        var k = Stage("3,60:FlyBBLEnter,90:CartlingStart,120:KOFlyBBLEnter");
        Until("timeline KOFlyBBLStart played");
        Assert.Contains("BBL plays BeAttacked", Run("touch 100", "wait 0.1"));
        Assert.InRange(k.flyBBLMovement.transform.position.y, 1.95f, 2.05f);
    }

    [Fact]
    public void GatlingBulletsComeWhileItLastsAtLeastFiveFramesApartAndItsStarScores()
    {
        var k = Stage();
        // No gatling bullet is made before the gatling starts, and the boss rises to y 2 for it.
        Assert.DoesNotContain("BBLBullet", Until("BBL inGatling = True"));
        Assert.Equal(2f, k.flyBBLMovement.transform.position.y);
        Transform star = GameObject.Find("Star(Clone)").transform;
        Run("wait 0.5");
        // Within half a second the star has moved left and turned. Once it is past x -2.5, an air
        // strike destroys it.
        Assert.True(star.position.x < 4.88f - 2f && star.rotation.z != 0);
        while (star.position.x > -2.5f) Engine.Step();
        Assert.Contains("destroyed Star(Clone)", Run("touch 100", "wait 0.02"));

        string gatling = Until("BBL inGatling = False");
        // The gatling ends by making a star and drops the boss back to y 0.
        Assert.Contains("made Star(Clone)", Lines(gatling, "made ").Last());
        Assert.Equal(0f, k.flyBBLMovement.transform.position.y);
        float[] bullets = Lines(gatling, "made BBLBullet(Clone)").Select(TimeOf).ToArray();
        Assert.True(bullets.Length > 20);
        // Multiplying by 60 gives the gap in frames at 60 per second. For example, a gap of 0.0833
        // s gives 5.0, which passes, while two frames (0.0333 s) gives 2.0, which fails.
        Assert.All(bullets.Zip(bullets.Skip(1)), pair => Assert.True((pair.Second - pair.First) * 60f > 4f));
        Assert.DoesNotContain("BBLBullet(Clone) at", Run("wait 2"));
    }
}
