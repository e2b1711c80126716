using System;
using System.Drawing;
using rpgcomp;
using Xunit;

namespace Tests
{
    public class GameTests
    {
        [Fact]
        public void StartShowsTheMenuAndZStartsTheFirstFloor()
        {
            Harness.Game(tick =>
            {
                if (tick == 1) Program.mRandom = new Random(1);
                if (tick == 5)
                {
                    // The title's box and the blue background, and no floor yet.
                    Assert.Equal(Color.FromArgb(0x20, 0x30, 0x60), Harness.Pixel(320, 40));
                    Assert.Equal(Color.FromArgb(102, 153, 230), Harness.Pixel(320, 200));
                    Harness.Down("z");
                }
                if (tick == 8)
                {
                    Harness.Up("z");
                    Assert.Single(Program.Instance.mLevels);
                    Assert.Equal(10, Program.Instance.mLevel.Grid.Layer(0).Width);
                    Assert.NotEmpty(Program.mEnemies);
                    Assert.Same(Program.Player, Program.Instance.mLevel.Grid.Layer(0).Entities.Find(e => e is Player));
                }
                return tick < 10;
            });
        }
    }
}
