/*
 * Plays the game end to end: each fact builds a scene with Game.Build, feeds it lines through Run,
 * then checks positions, velocities, health, layers and UI state on the objects the game exposes.
 * Play is the shared entry point, and Bullets searches the scene for live bullets so tests can
 * count what still exists. The existing arithmetic treats a line's leading number as a count of
 * 0.02 s frames, with "player:Action" entries held during them. Several tests also change the
 * scene directly between runs, moving players or editing config lists, to reach cases input alone
 * cannot.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Each test builds a fresh scene through the start program and plays typed lines through it.
// The engine stand-in's state is global, so all tests stay in this one class and run in turn.
public class GameTests
{
    /// <summary>
    /// Every line goes to Run in order, including empty ones; most tests start with an empty line,
    /// and the start-up checks below only hold after one has run.
    /// </summary>
    private static Game Play(params string[] lines)
    {
        var game = Game.Build();
        foreach (var line in lines)
            game.Run(line);
        return game;
    }

    /// <summary>
    /// Searches the scene on each call, so the count reflects bullets removed since the previous
    /// call.
    /// </summary>
    private static BulletController[] Bullets() => UnityEngine.Object.FindObjectsOfType<BulletController>();

    [Fact]
    public void StartSetsSingletonsHeartsAndLayerLooks()
    {
        var game = Game.Build();
        // A second GameConfig added before the first run; once the scene has run, the test expects
        // it to compare equal to null.
        var duplicate = new GameObject("SecondConfig").AddComponent<GameConfig>();
        game.Run("");
        Assert.True(duplicate == null);
        Assert.Same(game.config, GameConfig.ConfigInst);
        Assert.Same(game.ui, UIManager.Instance);
        Assert.Equal(3, game.HeartsShown(0));
        Assert.Equal(3, game.HeartsShown(1));
        // The third layer tip is expected to carry the dark layer's colour.
        Assert.Equal(game.config.GetColorByLayer(GameConfig.LAYER_INDEX_DARK), game.ui.layerTips[2].layerImage.color);
        var sprite = game.players[1].spriteRenderers[0];
        Assert.Equal(game.config.GetColorByLayer(GameConfig.LAYER_INDEX_LIGHT), sprite.material.GetColor("_Color"));
        Assert.Equal("Light", sprite.sortingLayerName);
        // The sign of localScale.x follows the last move direction (see the movement test): player
        // 0 starts positive, player 1 negative.
        Assert.True(game.players[0].transform.localScale.x > 0f);
        Assert.True(game.players[1].transform.localScale.x < 0f);
    }

    [Fact]
    public void MoveSpeedsUpSmoothlySlowsDownAndTurns()
    {
        // Two frames of full right input must leave the target speed between 0.1 and 4, so speed
        // ramps up instead of jumping straight to playerMoveSpeed.
        var game = Play("2 1:Move_Horizontal=1");
        Assert.InRange(game.movement.targetVelocity_1.x, 0.1f, 4f);
        Assert.True(game.players[1].transform.localScale.x > 0f);
        // Forty more frames reach playerMoveSpeed to two decimals; two frames without input must
        // then drop below 4.9 but not to zero.
        game.Run("40 1:Move_Horizontal=1");
        Assert.Equal(game.movement.playerMoveSpeed, game.movement.targetVelocity_1.x, 2);
        game.Run("2");
        Assert.InRange(game.movement.targetVelocity_1.x, 0.1f, 4.9f);
        game.Run("30 1:Move_Horizontal=-1");
        Assert.True(game.players[1].transform.localScale.x < 0f);
        // Turning left for 30 frames must also bring the player back below x = 5.
        Assert.True(game.players[1].transform.position.x < 5f);
    }

    [Fact]
    public void ChargedJumpTakesItsSpeedFromTheChargeAndSwapsMaterials()
    {
        var game = Play("", "14 0:Jump");
        var capsule = game.players[0].GetComponent<CapsuleCollider2D>();
        // While Jump is held on the ground the capsule uses groundedPM; after release it is
        // expected to switch to unGroundedPM.
        Assert.Same(game.movement.groundedPM, capsule.sharedMaterial);
        // The two empty frames release Jump, and the launch speed is read after them.
        game.Run("2");
        // 14 frames of 0.02 s: (0.28 - 0.05) / 0.45 of the way from 6 to 10.
        Assert.Equal(6f + 4f * 0.23f / 0.45f, game.movement.targetVelocity_0.y, 3);
        Assert.Same(game.movement.unGroundedPM, capsule.sharedMaterial);
        // The start height is 0.5 (see the tap test), so above 0.6 means the player left the
        // ground.
        Assert.True(game.players[0].transform.position.y > 0.6f);
    }

    [Fact]
    public void TapShorterThanMinChargeTimeDoesNotJump()
    {
        // Two frames are 0.04 s, below the 0.05 s the charge formula subtracts, so no jump fires
        // and the height stays 0.5.
        var game = Play("", "2 0:Jump", "10");
        Assert.Equal(0.5f, game.players[0].transform.position.y, 2);
    }

    [Fact]
    public void HoldingPastMaxChargeTimeJumpsAtMaxForceWithoutRelease()
    {
        var game = Play("");
        float peak = 0f;
        // Thirty one-frame runs hold Jump for 0.6 s, past the 0.5 s where the charge fraction (t -
        // 0.05) / 0.45 reaches 1, so the jump must fire at maxJumpForce while still held.
        for (int i = 0; i < 30; i++)
        {
            game.Run("0:Jump");
            peak = Math.Max(peak, game.movement.targetVelocity_0.y);
        }
        Assert.Equal(game.movement.maxJumpForce, peak, 3);
    }

    [Fact]
    public void NoChargeStartsInTheAir()
    {
        // Four frames (0.08 s) is enough to launch on release; five frames later a second charge
        // starts in the air, and the y speed stays well below minJumpForce, so no second launch
        // happened.
        var game = Play("", "4 0:Jump", "5", "4 0:Jump", "2");
        Assert.True(game.movement.targetVelocity_0.y < game.movement.minJumpForce - 1f);
    }

    [Fact]
    public void ShotLeavesTheFirePointOnTheShootersLayerAndHitsTheOtherPlayer()
    {
        var game = Play("", "0:Shoot");
        // Exactly one bullet after one Shoot frame.
        var bullet = Assert.Single(Bullets());
        Assert.Equal(game.movement.firePoint_0.position.x, bullet.transform.position.x, 3);
        Assert.Equal(GameConfig.LAYER_INDEX_LIGHT, bullet.gameObject.layer);
        Assert.Same(game.players[0].gameObject, bullet.owner);
        // The fire point's first child is hidden while the shot is out and shown again once the
        // bullet is gone.
        Assert.False(game.movement.firePoint_0.GetChild(0).gameObject.activeSelf);
        game.Run("");
        // The layer colour is only expected after one more run, not at spawn.
        Assert.Equal(game.config.GetColorByLayer(GameConfig.LAYER_INDEX_LIGHT), bullet.sprite.material.GetColor("_Color"));
        Assert.True(bullet.transform.position.x > game.movement.firePoint_0.position.x);
        game.Run("60");
        Assert.Empty(Bullets());
        // The hit costs player 1 one heart, and the hit player is expected to end beyond x = 3.05.
        Assert.Equal(2, game.players[1].Health);
        Assert.Equal(2, game.HeartsShown(1));
        Assert.True(game.players[1].transform.position.x > 3.05f);
        Assert.True(game.movement.firePoint_0.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void FireRateHoldsTheSecondShotBack()
    {
        // The first bullet outlives 30 frames (see the lifetime test), so Single shows only one
        // shot was fired while Shoot was held.
        Play("", "30 1:Shoot");
        Assert.Single(Bullets());
    }

    [Fact]
    public void BulletPassesOtherLayersAndTheShooterAndIsGoneAfterLifeTime()
    {
        // Player 1 switches layer first, so player 0's bullet on the light layer passes it.
        var game = Play("", "1:Switch_Add", "", "0:Shoot", "5");
        // The shooter is moved into its own bullet's path to show the owner is not hit.
        game.players[0].transform.position = Bullets()[0].transform.position + new Vector3(0.3f, -0.2f);
        game.Run("80");
        Assert.Equal(3, game.players[0].Health);
        Assert.Equal(3, game.players[1].Health);
        // Still alive about 86 frames after firing but gone by about 106, which brackets the
        // bullet lifetime.
        Assert.Single(Bullets());
        game.Run("20");
        Assert.Empty(Bullets());
    }

    [Fact]
    public void ThirdHitShowsTheResultAndOnlyTheFirstLoserCounts()
    {
        // Holding Shoot for 150 frames lands three hits on player 1.
        var game = Play("", "150 0:Shoot");
        Assert.Equal(0, game.players[1].Health);
        Assert.Equal(0, game.HeartsShown(1));
        Assert.True(game.ui.pauseInterface.gameObject.activeSelf);
        Assert.Equal("Player2 Lose!", game.ui.resultText.text);
        // Player 0 is then damaged to zero; its hearts empty but the first result text must stay.
        for (int i = 0; i < 3; i++)
            game.players[0].TakeDamage();
        Assert.Equal(0, game.HeartsShown(0));
        Assert.Equal("Player2 Lose!", game.ui.resultText.text);
    }

    [Fact]
    public void SwitchingMovesThePlayerAndPushesNearbyObstructsOut()
    {
        var game = Play("");
        var player = game.players[0];
        // The obstruct is placed 0.8 right of the player so the switch into the middle layer has
        // to push it, here onto the dark layer.
        game.obstruct.transform.position = player.transform.position + new Vector3(0.8f, 0f);
        game.Run("0:Switch_Add");
        Assert.Equal(GameConfig.LAYER_INDEX_MIDDLE, player.gameObject.layer);
        Assert.Equal("Middle", player.spriteRenderers[0].sortingLayerName);
        Assert.Equal(game.config.GetColorByLayer(GameConfig.LAYER_INDEX_MIDDLE), player.spriteRenderers[0].material.GetColor("_Color"));
        // The same-layer collider excludes both other playable layers.
        Assert.Equal((1 << GameConfig.LAYER_INDEX_DARK) | (1 << GameConfig.LAYER_INDEX_LIGHT), (int)player.sameLayerCollider.excludeLayers);
        Assert.Equal(GameConfig.LAYER_INDEX_DARK, game.obstruct.gameObject.layer);
        Assert.Equal((1 << GameConfig.LAYER_INDEX_MIDDLE) | (1 << GameConfig.LAYER_INDEX_LIGHT), (int)game.obstruct.m_colliderOnSameLayer.excludeLayers);
        game.Run("");
        // A second switch is expected to leave no obstruct behind.
        game.Run("0:Switch_Add");
        Assert.True(game.obstruct == null);
        game.Run("");
        game.Run("0:Switch_Add");
        Assert.Equal(GameConfig.LAYER_INDEX_DARK, player.gameObject.layer);
        game.Run("");
        // Switch_Minus from player 1's starting layer is expected to land on light.
        game.Run("1:Switch_Minus");
        Assert.Equal(GameConfig.LAYER_INDEX_LIGHT, game.players[1].gameObject.layer);
    }

    [Fact]
    public void LayerColourComesFromTheFirstMatchingMaskElseWhite()
    {
        var game = Play("");
        Color light = game.config.GetColorByLayer(GameConfig.LAYER_INDEX_LIGHT);
        // A catch-all mask of ~0 appended last does not override light, since the first matching
        // entry wins, but it supplies red for ground, which no earlier entry covers.
        game.config.mapLayerColors.Add(new MapLayerColor { layer = ~0, color = new Color(1f, 0f, 0f) });
        Assert.Equal(light, game.config.GetColorByLayer(GameConfig.LAYER_INDEX_LIGHT));
        Assert.Equal(new Color(1f, 0f, 0f), game.config.GetColorByLayer(GameConfig.LAYER_INDEX_GROUND));
        // Index 3 is the red entry just added; without it ground matches nothing and falls back to
        // white.
        game.config.mapLayerColors.RemoveAt(3);
        Assert.Equal(Color.white, game.config.GetColorByLayer(GameConfig.LAYER_INDEX_GROUND));
    }

    [Fact]
    public void ObstructTurnsAtTheWallAndAtTheLedge()
    {
        var game = Play("");
        float min = float.MaxValue, max = float.MinValue;
        // Nine seconds of patrol; the extremes must sit near 8.5 and 4, the two turning points.
        for (int i = 0; i < 450; i++)
        {
            game.Run("");
            min = Math.Min(min, game.obstruct.transform.position.x);
            max = Math.Max(max, game.obstruct.transform.position.x);
        }
        Assert.InRange(max, 8.4f, 8.6f);
        Assert.InRange(min, 3.9f, 4.1f);
    }

    [Fact]
    public void TeleporterMovesTheFirstAfterItsDelayAndIgnoresOthersInItsCooldown()
    {
        var game = Play("");
        Assert.True(game.teleporter.idleAnimation.IsPlaying("Idle"));
        game.players[0].transform.position = game.teleporter.transform.position;
        // Three frames on the teleporter leave player 0 still at its x of -7, so teleporting waits
        // for its delay.
        game.Run("3");
        Assert.Equal(-7f, game.players[0].transform.position.x, 3);
        game.players[1].transform.position = game.teleporter.transform.position;
        game.Run("5");
        Assert.Equal(game.teleporter.targetPosition.position.x, game.players[0].transform.position.x, 3);
        // Player 1 arrived during the cooldown and is still at -7 after 50 frames.
        game.Run("50");
        Assert.Equal(-7f, game.players[1].transform.position.x, 3);
    }

    [Fact]
    public void PauseStopsTimeAndExitQuits()
    {
        // Player 1 pauses, and player 0's ten frames of movement input leave it at its start x of
        // -3.
        var game = Play("", "1:Pause", "10 0:Move_Horizontal=1");
        Assert.True(game.ui.isPaused);
        Assert.True(game.ui.pauseInterface.gameObject.activeSelf);
        Assert.Equal(-3f, game.players[0].transform.position.x, 3);
        game.Run("1:Pause");
        Assert.False(game.ui.isPaused);
        // Player 0 pauses this time, and the Exit click sets quit.
        game.Run("0:Pause");
        game.Run("click:Exit");
        Assert.True(game.quit);
    }

    [Fact]
    public void EscapeResumesWhatThePauseActionPaused()
    {
        // Escape after a pause from the Pause action must also restore timeScale to 1.
        var game = Play("", "0:Pause", "", "Escape");
        Assert.False(game.ui.isPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(game.ui.pauseInterface.gameObject.activeSelf);
    }

    [Fact]
    public void HenshinIsLogged()
    {
        var log = new StringWriter();
        var console = Console.Out;
        // Console output is captured and restored in finally so later tests keep the real console.
        Console.SetOut(log);
        try
        {
            Play("", "1:Henshin");
        }
        finally
        {
            Console.SetOut(console);
        }
        // The log uses the player index (Player_1 for players[1]), unlike the result text, which
        // says Player2.
        Assert.Contains("Player_1 Henshin", log.ToString());
    }

    [Fact]
    public void DamageStartsAFlashingInvincibilityWindowAndHealStopsAtMax()
    {
        var game = Play("");
        var health = game.players[0].GetComponent<PlayerHealth>();
        int changes = 0;
        health.onHealthChanged.AddListener((current, max, change) => changes++);
        // The first damage takes health from 3 to 2, starts invincibility and sets the sprite
        // alpha to 0.3; the second falls inside the window and changes nothing.
        game.Run("menu:Player0:测试：造成1点伤害");
        Assert.Equal(2, health.GetCurrentHealth());
        Assert.True(health.IsInvincible());
        Assert.Equal(0.3f, game.players[0].spriteRenderers[0].color.a, 3);
        game.Run("menu:Player0:测试：造成1点伤害");
        Assert.Equal(2, health.GetCurrentHealth());
        // Sixty frames (1.2 s) end the window and restore white.
        game.Run("60");
        Assert.False(health.IsInvincible());
        Assert.Equal(Color.white, game.players[0].spriteRenderers[0].color);
        // Two heals from 2 stop at 3; changes is 2, one event for the damage and one for the first
        // heal, none for the blocked hit or the capped heal.
        game.Run("menu:Player0:测试：恢复1点血量");
        game.Run("menu:Player0:测试：恢复1点血量");
        Assert.Equal(3, health.GetCurrentHealth());
        Assert.Equal(2, changes);
    }

    [Fact]
    public void DamageToZeroRaisesDeathOnceAndRespawnRestores()
    {
        var game = Play("");
        var health = game.players[1].GetComponent<PlayerHealth>();
        int deaths = 0;
        health.onDeath.AddListener(() => deaths++);
        // Five damage exceeds the 3 hearts; the later damage and SetHealth(0) must not raise
        // onDeath again.
        health.TakeDamage(5);
        health.TakeDamage(1);
        health.SetHealth(0);
        Assert.True(health.isDead);
        Assert.Equal(1, deaths);
        health.Respawn();
        Assert.False(health.isDead);
        Assert.Equal(3, health.GetCurrentHealth());
    }
}
