/*
 * Drives the whole game through Harness.Game, which calls a callback on each tick with the tick
 * count and keeps running while the callback returns true. Tests press and release keys in the
 * game window on chosen ticks, read and change the game's fields through Program and
 * Program.Instance, and check framebuffer pixels. Play handles the shared start: it seeds the
 * game's random source, starts a game from the menu and switches off the floor's enemies, then
 * hands later ticks to a script, counted from 0. NewEnemy adds an enemy of a given type to the
 * current floor's first layer.
 */
using System;
using System.Drawing;
using System.Reflection;
using Jalromex.Entities;
using Jalromex.World;
using rpgcomp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays the game through its Main, with keys sent to its window.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Pure white as read back from the window, used to tell drawn text from the background.
        /// </summary>
        static readonly Color White = Color.FromArgb(255, 255, 255);

        /// <summary>
        /// The running game. Its instance fields are reached through this property, and its static
        /// fields through Program directly.
        /// </summary>
        static Program Game { get { return Program.Instance; } }

        /// <summary>
        /// Starts a game from the menu with Z on ticks 2-4, takes the floor's own enemies out, and
        /// then runs script from tick 5 on, counting from 0, until it returns false.
        /// </summary>
        static void Play(Func<int, bool> script)
        {
            Harness.Game(tick =>
            {
                // Seeded on tick 1, before Z starts the game on tick 2, so the game's random
                // choices repeat from run to run.
                if (tick == 1) Program.mRandom = new Random(1);
                if (tick == 2) Harness.Down("z");
                if (tick == 4)
                {
                    Harness.Up("z");
                    // The enemies the floor made are switched off, so only enemies a test adds can
                    // act.
                    foreach (Enemy enemy in Program.mEnemies) enemy.Active = false;
                }
                // Ticks 0 to 4 belong to the start. From tick 5 on, the script sees tick - 5, so
                // its tick 0 is the game's tick 5.
                return tick < 5 || script(tick - 5);
            });
        }

        static Enemy NewEnemy(int type, int x, int y)
        {
            // Made through the game's entity factory on layer 0 of the current floor. The cast
            // throws InvalidCastException if the type given does not make an Enemy.
            return (Enemy)Game.mEntityFactory.CreateEntity(type, x, y, true, Game.mLevel.Grid.Layer(0));
        }

        [Fact]
        public void StartShowsTheMenu()
        {
            Harness.Game(tick =>
            {
                if (tick == 5)
                {
                    // The title's box, the blue background and the credits line.
                    Assert.Equal(Color.FromArgb(0x20, 0x30, 0x60), Harness.Pixel(320, 40));
                    Assert.Equal(Color.FromArgb(102, 153, 230), Harness.Pixel(320, 200));
                    Assert.Equal(White, Harness.Pixel(3, 473));
                }
                return tick < 5;
            });
        }

        [Fact]
        public void STogglesSoundsAndTheMenuLineFollows()
        {
            // "[S]ounds are OFF." is one character longer than "...ON.", to the right.
            Harness.Game(tick =>
            {
                // Before S is pressed, (415, 308) lies past the end of the ON line.
                if (tick == 3) Assert.NotEqual(White, Harness.Pixel(415, 308));
                if (tick == 3) Harness.Down("s");
                if (tick == 5) Harness.Up("s");
                // After one press and release the pixel is white, because the OFF line reaches
                // that far; a second press brings the blank back.
                if (tick == 7) Assert.Equal(White, Harness.Pixel(415, 308));
                if (tick == 7) Harness.Down("s");
                if (tick == 9) Harness.Up("s");
                if (tick == 11) Assert.NotEqual(White, Harness.Pixel(415, 308));
                return tick < 11;
            });
        }

        [Fact]
        public void ZStartsTheFirstFloor()
        {
            Play(tick =>
            {
                // Only the first floor exists, at depth 0, 10 tiles wide, with tile (4, 0) solid
                // on all edges.
                Assert.Single(Game.mLevels);
                Assert.Equal(0, Game.mDungeonLevel);
                Assert.Equal(10, Game.mLevel.Grid.Layer(0).Width);
                Assert.Equal(LevelTile.SolidEdges.All, Game.mLevel.Grid.Layer(0).GetTile(4, 0).mSolid);
                Assert.Contains(Program.mEnemies, e => e is Blob);
                // Program.Player must be the very object placed on the layer.
                Assert.Same(Program.Player, Game.mLevel.Grid.Layer(0).Entities.Find(e => e is Player));
                Assert.Equal(new Point(48, 72), new Point(Program.Player.X, Program.Player.Y));
                // Returning false on the script's first tick ends the run after these checks.
                return false;
            });
        }

        [Fact]
        public void ArrowsMoveThePlayerAndWallsStopHim()
        {
            Play(tick =>
            {
                if (tick == 0) Harness.Down("Right");
                if (tick == 20)
                {
                    // After 20 ticks holding Right, the player has passed x = 60 from his start at
                    // 48.
                    Assert.True(Program.Player.X > 60);
                    Harness.Up("Right");
                    Harness.Down("Up");
                }
                if (tick == 80)
                {
                    // The blocks of row 1 hold him below them.
                    Assert.InRange(Program.Player.Y, 56, 60);
                    Harness.Up("Up");
                }
                return tick < 80;
            });
        }

        [Fact]
        public void ZStrikesAnEnemyInReachWhichDropsGoldAndGivesExperience()
        {
            Enemy blob = null;
            Play(tick =>
            {
                if (tick == 0)
                {
                    // Placed 18 pixels right of the player's start at (48, 72), within reach. With
                    // experience at 4, the kill's experience is expected to raise the player to
                    // level 2.
                    blob = NewEnemy(1, 66, 72);
                    Program.Player.mExperience = 4;
                }
                // Z goes down on script ticks 1 and 31 and up on 3 and 33: two strikes, one per
                // 30-tick cycle.
                if (tick % 30 == 1) Harness.Down("z");
                if (tick % 30 == 3) Harness.Up("z");
                if (tick == 29) Assert.True(blob.mHealth < 10);
                // After the first strike has hurt it, its health is cut to 1 so the second strike
                // kills it whatever its damage.
                if (tick == 29) blob.mHealth = 1;
                return tick < 59;
            });
            Assert.True(blob.Dead);
            Assert.Contains(Program.mGold, gold => gold.Active);
            Assert.Equal(2, Program.Player.mLevel);
        }

        [Fact]
        public void AGoblinApproachesStrikesAndHurtsThePlayer()
        {
            Play(tick =>
            {
                // Placed 22 pixels right of the player. With the floor's own enemies off, the run
                // ends on the first tick his health falls below 10, or after 300 ticks.
                if (tick == 0) NewEnemy(2, 70, 72);
                return Program.Player.mHealth == 10 && tick < 300;
            });
            Assert.True(Program.Player.mHealth < 10);
        }

        [Fact]
        public void AGoblinFacingRightStrikesThePlayerOnItsRight()
        {
            // FacingRight is private to Goblin, so it is set through reflection.
            FieldInfo facingRight = typeof(Goblin).GetField("FacingRight", BindingFlags.NonPublic | BindingFlags.Instance);
            Enemy goblin = null;
            Play(tick =>
            {
                // Placed 20 pixels left of the player, so facing right points at him.
                if (tick == 0) goblin = NewEnemy(2, 28, 72);
                // Set on every tick, so the goblin faces right whatever its own update sets.
                facingRight.SetValue(goblin, true);
                return Program.Player.mHealth == 10 && tick < 300;
            });
            Assert.True(Program.Player.mHealth < 10);
        }

        [Fact]
        public void WalkingOverGoldAddsItToRiches()
        {
            Play(tick =>
            {
                // Coins worth 5 in all are dropped where the player stands.
                if (tick == 0) Game.NewCollectibles(5, new Point(Program.Player.X, Program.Player.Y));
                // Ends on the first tick his gold changes, or after 200 ticks.
                return Program.Player.mGold == 0 && tick < 200;
            });
            Assert.Equal(5, Program.Player.mGold);
        }

        [Fact]
        public void StandingOnTheShrineHealsForGold()
        {
            Play(tick =>
            {
                if (tick == 0)
                {
                    GridLayer layer = Game.mLevel.Grid.Layer(0);
                    for (int x = 0; x < layer.Width; x++)
                        if (layer.GetTile(x, 2).mIndex == 8) { Program.Player.X = x * 24 + 12; Program.Player.Y = 60; }
                    Program.Player.mHealth = 5;
                    Program.Player.mGold = 10;
                }
                return tick < 60;
            });
            // One health for one coin every 0.6 s on the first floor.
            Assert.True(Program.Player.mHealth > 5);
            // Health plus gold stays at the starting 5 + 10 = 15, because each coin buys exactly
            // one health.
            Assert.Equal(15, Program.Player.mHealth + Program.Player.mGold);
        }

        [Fact]
        public void StairsGoDownToANewFloorAndBackUp()
        {
            Play(tick =>
            {
                // From (204, 60) the player is on the stairs down; by script tick 5 the game is at
                // depth 1 and keeps two floors.
                if (tick == 0) { Program.Player.X = 204; Program.Player.Y = 60; }
                if (tick == 5)
                {
                    Assert.Equal(1, Game.mDungeonLevel);
                    Assert.Equal(2, Game.mLevels.Count);
                    // Moving to x = 36 on the new floor takes him back up to depth 0.
                    Program.Player.X = 36;
                }
                if (tick == 10)
                {
                    Assert.Equal(0, Game.mDungeonLevel);
                    Program.Player.X = 204;
                }
                if (tick == 15)
                {
                    Assert.Equal(1, Game.mDungeonLevel);
                    // Going down again reuses the stored floor, so the floor count stays at 2.
                    Assert.Equal(2, Game.mLevels.Count);
                }
                return tick < 15;
            });
        }

        [Fact]
        public void TheHudShowsRichesAsTheyChange()
        {
            // Riches is the tenth line; its second digit shows once there are ten coins.
            Play(tick =>
            {
                // With no gold, the pixel where a second digit would be is blank; ten coins make
                // it white two ticks later.
                if (tick == 2) Assert.NotEqual(White, Harness.Pixel(528, 205));
                if (tick == 2) Program.Player.mGold = 10;
                if (tick == 4) Assert.Equal(White, Harness.Pixel(528, 205));
                return tick < 4;
            });
        }

        [Fact]
        public void DeathShowsItsTextThenZReturnsToTheMenu()
        {
            Play(tick =>
            {
                if (tick == 0)
                {
                    Program.Player.mHealth = 0;
                    // Health is 0 before Hurt, so this hit kills the player. The enemy at (100,
                    // 150) only serves as the source passed to Hurt.
                    Program.Player.Hurt(NewEnemy(1, 100, 150));
                    Assert.True(Program.Player.Dead);
                }
                if (tick == 250)
                {
                    // The death text's box is up, and Z skips it after its first 3 seconds.
                    Assert.Equal(Color.FromArgb(0x20, 0x30, 0x60), Harness.Pixel(240, 222));
                    Harness.Down("z");
                }
                if (tick == 253) Harness.Up("z");
                // The menu's title box is back.
                if (tick == 256) Assert.Equal(Color.FromArgb(0x20, 0x30, 0x60), Harness.Pixel(320, 40));
                return tick < 256;
            });
        }

        [Fact]
        public void EscapeQuits()
        {
            int ticks = 0;
            Harness.Game(tick =>
            {
                ticks = tick;
                // Escape is held on ticks 2 to 4 and the callback always returns true, so only the
                // game quitting ends the run; the last tick seen must be between 3 and 6.
                if (tick == 2) Harness.Down("Escape");
                if (tick == 4) Harness.Up("Escape");
                return true;
            });
            Assert.InRange(ticks, 3, 6);
        }
    }
}
