/*
 * Stage tests on the heroine's transformation, the titan and the energy point (driven by direct
 * method calls), the camera shake, and the calls animations and timelines make into the heroine.
 * ChartFileTests check that control and enemy charts read from and write back to the temp chart
 * folder that Stage sets up.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class TransformationAndEnemyTests : GameTest
{
    [Fact]
    public void SheLosesHerHatThenBecomesNaclAndHitsInFever()
    {
        var k = Stage();
        // Losing the hat plays the transformation particles and hides the hatted sprite. Strikes
        // in the HMYJ KO phase then play on the hatless animator.
        string henshin = Until("shown KianaNoHatSpriteMesh");
        Assert.Contains("particles KianaHenShin played", henshin);
        Assert.False(k.kianaWithHatSpriteMesh.activeSelf);
        Until("timeline KOFlyHMYJStart played");
        Assert.Contains("KianaNoHat plays", Run("touch 100"));

        Until("timeline FinalSceneChange played");
        // The final scene change slows the hatless animator to 0.3 and sets it jumping. Once the
        // Nacl mesh is shown, hits score PerfectFever, and in the final fight the combo uses the
        // fever root.
        Assert.Equal(0.3f, k.kianaNoHat.speed);
        Assert.True(k.kianaNoHat.GetBool("isJumping"));
        Until("shown KianaNaclSpriteMesh");
        Assert.False(k.kianaNoHatSpriteMesh.activeSelf);
        Assert.Contains("made PerfectFever(Clone)", Run("wait 1.5", "touch 900", "wait 0.02"));
        Until("timeline FinalBossFight played");
        Assert.Contains("Combo plays FeverCounterBoom", Run("touch 100"));
        Assert.True(k.comboCounter.feverRoot.activeSelf && !k.comboCounter.normalRoot.activeSelf);
    }

    [Fact]
    public void ATitanFliesLeftOrAlongItsCurveAndOnThePlayerScoresWithBurstAndStars()
    {
        var k = Stage();
        // A titan on the low cannon spot, struck at 900 after 1.96 s, scores like a cannon and
        // also plays the star burst.
        k.SpawnTitan(k.cannonLowSpawnPos.transform, 0);
        string hit = Run("wait 1.96", "touch 900", "wait 0.02");
        Assert.Contains("made PerfectNormal(Clone)", hit);
        Assert.Contains("particles Burst(Clone) played", hit);
        Assert.Contains("particles StarBurst(Clone) played", hit);
        Assert.Contains("destroyed Titan(Clone)", hit);
        Assert.Equal("1", k.comboCounter.conterText.text);

        k.SpawnTitan(k.flyBBLMovement.controlPoint1, 0);
        Transform titan = GameObject.Find("Titan(Clone)").transform;
        var f = k.flyBBLMovement;
        // This titan is given the boss's four control points. It climbs above 0.5 within 0.3 s,
        // and even after passing x -1 it keeps rising by over a unit in 0.2 s.
        titan.GetComponent<NormalTitanMovement>().SetControlPoints(f.controlPoint1, f.controlPoint2, f.controlPoint3, f.controlPoint4);
        Run("wait 0.3");
        Assert.True(titan.position.y > 0.5f);
        while (titan.position.x > -1f) Engine.Step();
        float y = titan.position.y;
        Run("wait 0.2");
        Assert.True(titan.position.y > y + 1f);
    }

    [Fact]
    public void TheEnergyPointFiresOnEitherCurveFlashesAndRunsAGatling()
    {
        var k = Stage();
        FlyTitanMovement energy = k.energyPointMovement;
        Material flash = energy.GetComponent<SpriteRenderer>().sharedMaterial;
        int mark = Mark;
        energy.FireMissile(0, 0);
        Transform low = GameObject.Find("EnergyMissile(Clone)").transform;
        // Renaming the first missile makes the next Find return the second missile, since both
        // would otherwise share the same clone name.
        low.gameObject.name = "Low";
        energy.FireMissile(0, 1);
        Transform high = GameObject.Find("EnergyMissile(Clone)").transform;
        Assert.Contains("EnergyPoint plays TitanFireMissile", Since(mark));
        Run("wait 1");
        // After a second each missile is within 0.2 of its lane: the type 0 missile at -2 and the
        // type 1 missile at 2.
        Assert.InRange(low.position.y, -2.2f, -1.8f);
        Assert.InRange(high.position.y, 1.8f, 2.2f);

        energy.FlashAndShakeSprite();
        Assert.Equal(1f, flash.GetFloat("_FlashAmount"));
        Run("wait 0.3");
        Assert.Equal(0f, flash.GetFloat("_FlashAmount"));

        mark = Mark;
        energy.SetEnableCartling(true);
        // With the gatling on, the energy point rises to y 2 and stays there even when flashed and
        // shaken.
        Assert.Equal(2f, energy.transform.position.y);
        energy.FlashAndShakeSprite();
        Run("wait 0.3");
        Assert.Equal(2f, energy.transform.position.y);
        // Of the three spawn calls during the gatling, the one at 12 comes only two after 10. The
        // call at 30 comes after the gatling is switched off. In all, two bullets and two stars
        // must appear.
        energy.SpawnCarlingBullet(10);
        energy.SpawnCarlingBullet(12);
        energy.SpawnCarlingBullet(15);
        energy.SetEnableCartling(false);
        energy.SpawnCarlingBullet(30);
        Assert.Equal(0f, energy.transform.position.y);
        Assert.Equal(2, Lines(Since(mark), "made EnergyBullet(Clone)").Length);
        Assert.Equal(2, Lines(Since(mark), "made Star(Clone)").Length);
    }

    [Fact]
    public void TheCameraShakesForItsDurationThenRestsWhereItWas()
    {
        var k = Stage();
        Transform camera = k.cameraShake.transform;
        Vector3 rest = camera.localPosition;
        Run("touch 100", "wait 0.1");
        Assert.NotEqual(rest, camera.localPosition);
        Run("wait 0.3");
        // The camera leaves its rest position while shaking and returns to exactly that position
        // within 0.4 s.
        Assert.Equal(rest, camera.localPosition);
    }

    [Fact]
    public void AnimationEventsAndTimelineCallsReachTheHeroine()
    {
        var k = Stage();
        var helper = k.kianaWithHat.GetComponent<KianaChildHelper>();
        // These are the animation event calls: 1 enables a box and 0 disables it. The lower box
        // also switches itself off within 0.2 s.
        helper.SetUpBoxActive(1);
        helper.SetDownBoxActive(1);
        Assert.True(k.upBox.enabled && k.downBox.enabled);
        helper.SetUpBoxActive(0);
        Assert.False(k.upBox.enabled);
        Run("wait 0.2");
        Assert.False(k.downBox.enabled);

        k.IncreaseComboCount();
        k.IncreaseComboCount();
        Assert.True(k.comboCounter.wordRoot.activeSelf);
        // Two hits show the combo word, and breaking the combo hides it again.
        k.InterruptCombo();
        Assert.False(k.comboCounter.wordRoot.activeSelf);

        k.SetNewAnimator(k.kianaNacl);
        k.SetIsJumping(true);
        k.SetIsRolling(true);
        Assert.True(k.kianaNacl.GetBool("isJumping") && k.kianaNacl.GetBool("isRolling"));
        Run("touch 100", "wait 0.4");
        // With gravity off, her y holds still after the strike. ResumeFromAttackingBoss lets her
        // fall back to the ground.
        k.SetEnableGravity(false);
        float y = k.transform.position.y;
        Run("wait 0.5");
        Assert.Equal(y, k.transform.position.y);
        k.ResumeFromAttackingBoss();
        Run("wait 1");
        Assert.True(k.transform.position.y <= -2f);
    }
}

public class ChartFileTests : GameTest
{
    [Fact]
    public void ControlFilesReadAndWriteBackAndAMissingOneLogsNoAsset()
    {
        // The enemy chart "0" has no entries. Because the temp folder has no Stage.txt, reading
        // the control file logs "No Asset".
        var k = Stage("0");
        int mark = Mark;
        k.ReadFileToControlDict();
        Assert.Contains("error: No Asset", Since(mark));

        string path = Path.Combine(chartFolder, "MusicDash", "Stage.txt");
        File.WriteAllText(path, "2\n30:1\n60:RollStart\n");
        k.ReadFileToControlDict();
        k.WriteControlDictToFile();
        // A control named RollStart reads in and is written back as the number 4, while a numeric
        // control such as 1 is kept as it was.
        Assert.Equal(new[] { "2", "30:1", "60:4" }, File.ReadAllLines(path));
    }

    [Fact]
    public void ASavedChartReadsBackAsTheSameEntries()
    {
        // This is read before Stage runs, so it is the shipped chart in the StreamingAssets folder
        // set by the constructor.
        string shipped = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "MusicDash", "StageEnermy.txt"));
        var k = Stage(shipped);
        k.ReadFileToEnermyDict();
        string entries = Entries(k);
        k.WriteEnermyDictToFile();

        // Stage without a chart leaves the assets path on the temp folder, so this reads the file
        // the first stage just wrote.
        var reread = Stage();
        reread.ReadFileToEnermyDict();
        // The entries are joined with commas and each ends with a parenthesis, so the 22 "),"
        // separators give 23 pieces.
        Assert.Equal(23, entries.Split("),").Length);
        Assert.Equal(entries, Entries(reread));
    }
}
