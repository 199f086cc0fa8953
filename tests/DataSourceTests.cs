/*
 * Tests the calculation, poker clock and scale-out data sources. xUnit builds a new instance for
 * each test, so each test gets its own empty temp folder from the constructor, and Dispose deletes
 * it with everything in it. The poker clock tests share one level file written by Clock, and the
 * calculation tests resolve variables through Builder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalteVia.DataSources;
using Xunit;

namespace VelviTecPro.Tests
{
    public class DataSourceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ds-" + Guid.NewGuid().ToString("N"));

        public DataSourceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Maps each variable name to a value by looking up its source expression. Only "=[Price]"
        /// and "=[Qty]" are known, so any other expression is left out and its variable stays
        /// unresolved. For example, {P: "=[Price]"} gives {P: "2.5"}.
        /// </summary>
        private static Dictionary<string, string> Builder(Dictionary<string, string> sources)
        {
            var values = new Dictionary<string, string> { { "=[Price]", "2.5" }, { "=[Qty]", "4" } };
            var result = new Dictionary<string, string>();
            foreach (var s in sources)
                if (values.ContainsKey(s.Value)) result.Add(s.Key, values[s.Value]);
            return result;
        }

        [Fact]
        public void CalculationEvaluatesItsFormulaWithResolvedVariables()
        {
            // With P and Q resolved to 2.5 and 4, "[P] * [Q] + 1" gives 2.5 * 4 + 1 = 11.
            var calc = new CalculationDataSource(Builder, "[P] * [Q] + 1", "P==[Price];Q==[Qty]", null, null, null);
            Assert.Equal(11d, Convert.ToDouble(calc.Result));
            // CalculationWithVariables holds the formula with the values put in, and Calculation
            // keeps the formula as written. The expected text uses (2.5).ToString() so that it
            // matches the current culture's decimal mark.
            Assert.Equal((2.5).ToString() + " * 4 + 1", calc.CalculationWithVariables);
            Assert.Equal("[P] * [Q] + 1", calc.Calculation);
        }

        [Fact]
        public void CalculationUsesTheLineItemFirstAndGivesZeroOnABadFormula()
        {
            var item = new KSDataPortLineItem { Quantity = 3, Price = 2 };
            // With single '=' the names point at line-item properties. Quantity 3 times Price 2
            // gives 6, taken from the item and not from Builder.
            Assert.Equal(6d, Convert.ToDouble(new CalculationDataSource(Builder, "[Q] * [P]", "Q=Quantity;P=Price", null, item, null).Result));
            // An unbalanced formula and a variable that nothing resolves both give 0 instead of
            // throwing.
            Assert.Equal(0d, new CalculationDataSource(Builder, "[P] * (", "P==[Price]", null, null, null).Result);
            Assert.Equal(0d, new CalculationDataSource(Builder, "[Unknown] * 2", "", null, null, null).Result);
        }

        /// <summary>
        /// Writes three levels, the second a ten-minute break, and builds the clock on them. The
        /// fourth argument is split on ';' into the two Clients checked below.
        /// </summary>
        private PokerClockDataSource Clock()
        {
            File.WriteAllLines(Path.Combine(_folder, "levels.csv"), new[]
            {
                "Description,Minutes,SmallBlind,BigBlind,Ante,Straddle,IsBreak",
                "Level 1,20,25,50,0,0,FALSE",
                "Break,10,0,0,0,0,TRUE",
                "Level 2,15,50,100,10,0,FALSE"
            });
            return new PokerClockDataSource(_folder, "levels.csv", "10.0.0.1", "10.0.0.2;10.0.0.3");
        }

        [Fact]
        public void PokerClockLevelsMoveClampAndResetWithFullTime()
        {
            var clock = Clock();
            // Levels go 1, then 2 (the break, so OnBreak), then 3, and a further step stays at 3
            // because no fourth row exists. NextLevel also stops at 3. The 15 minutes and big
            // blind 100 come from the third row.
            clock.SetNextLevel();
            Assert.True(clock.OnBreak);
            clock.SetNextLevel();
            clock.SetNextLevel();
            Assert.Equal(3, clock.CurrentLevel);
            Assert.Equal(15, clock.MinutesRemaining);
            Assert.Equal(100d, clock.BigBlind);
            Assert.Equal(3, clock.NextLevel);

            clock.StartClock();
            // Resetting a running clock stops it and returns to level 1 with its full 20 minutes
            // and nothing elapsed. SetPreviousLevel cannot go below level 1, and the next level
            // after level 1 is the break.
            clock.ResetClock();
            Assert.Equal(1, clock.CurrentLevel);
            Assert.False(clock.ClockIsRunning);
            Assert.Equal(20, clock.MinutesRemaining);
            Assert.Equal(0, clock.MinutesElapsed);
            clock.SetPreviousLevel();
            Assert.Equal(1, clock.CurrentLevel);
            Assert.Equal("Break", clock.NextLevelDescription);
            Assert.Equal(2, clock.Clients.Count);
        }

        [Fact]
        public void PokerClockSyncSetsLevelTimeAndBlinds()
        {
            var clock = Clock();
            // Level 3 with 3725 seconds left: 3725 = 1*3600 + 2*60 + 5, so 1 h 2 m 5 s. The later
            // arguments replace the row's blinds, ante and straddle (big blind 120 instead of
            // 100), and false leaves the clock stopped.
            clock.SyncClock(3, 3725, false, 60, 120, 15, 240);
            Assert.Equal(3, clock.CurrentLevel);
            Assert.Equal(1, clock.HoursRemaining);
            Assert.Equal(2, clock.MinutesRemaining);
            Assert.Equal(5, clock.SecondsRemaining);
            Assert.Equal(120d, clock.BigBlind);
            Assert.Equal(15d, clock.Ante);
            Assert.Equal(240d, clock.Straddle);
            Assert.False(clock.ClockIsRunning);
            // RestartLevel restores the level's own CSV values, 15 minutes and big blind 100, and
            // drops the synced ones.
            clock.RestartLevel();
            Assert.Equal(15, clock.MinutesRemaining);
            Assert.Equal(100d, clock.BigBlind);
        }

        [Fact]
        public void ScaleOutWaitsWhileTheRequestFileExists()
        {
            // WaitingOnScale is checked against the request file each time it is read. It follows
            // the file being created and deleted without any other call.
            var scaleOut = new KeystrokeScaleOut(_folder, "SCALE.REQ");
            Assert.False(scaleOut.WaitingOnScale);
            File.WriteAllText(Path.Combine(_folder, "SCALE.REQ"), "");
            Assert.True(scaleOut.WaitingOnScale);
            File.Delete(Path.Combine(_folder, "SCALE.REQ"));
            Assert.False(scaleOut.WaitingOnScale);
        }
    }
}
