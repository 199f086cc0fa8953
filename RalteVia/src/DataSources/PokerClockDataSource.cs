using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;

namespace RalteVia.DataSources
{
    /// <summary>
    /// A tournament clock. Parameter1\Parameter2 is the levels file: a CSV file whose first line is a
    /// header and whose lines are Description,Minutes,SmallBlind,BigBlind,Ante,Straddle,IsBreak.
    /// Parameter3 is the master station's IP address and Parameter4 the client stations' addresses,
    /// separated by ';'. While the clock runs it counts down once a second and moves on to the next
    /// level when the time is up. Levels are numbered from 1.
    /// </summary>
    public class PokerClockDataSource : INotifyPropertyChanged
    {
        public class Client
        {
            public string IP { get; set; }
            public bool isAlive { get; set; }
        }

        private class Level
        {
            public string Description = "";
            public double Minutes;
            public double SmallBlind, BigBlind, Ante, Straddle;
            public bool IsBreak;
        }

        private readonly List<Level> _levels = new List<Level>();
        private readonly SynchronizationContext _context;
        private readonly Timer _timer;
        private int _level = 1;
        private double _secondsLeft;
        private int _secondsElapsed;

        public string Name { get; set; }
        public string DataSourceFileName { get; set; }
        public string MasterStationIP { get; private set; }
        public List<Client> Clients { get; private set; }

        public bool ClockIsRunning { get; private set; }
        public int CurrentLevel { get { return _level; } }
        public int NextLevel { get { return _level < _levels.Count ? _level + 1 : _level; } }
        public string CurrentLevelDescription { get { return LevelAt(CurrentLevel).Description; } }
        public string NextLevelDescription { get { return LevelAt(NextLevel).Description; } }
        public bool OnBreak { get { return LevelAt(CurrentLevel).IsBreak; } }

        // The current blinds start as the level's and can be overridden by SyncClock.
        public double SmallBlind { get; private set; }
        public double BigBlind { get; private set; }
        public double Ante { get; private set; }
        public double Straddle { get; private set; }
        public double NextSmallBlind { get { return LevelAt(NextLevel).SmallBlind; } }
        public double NextBigBlind { get { return LevelAt(NextLevel).BigBlind; } }
        public double NextAnte { get { return LevelAt(NextLevel).Ante; } }

        // The remaining time of the level, split into hours, minutes and seconds.
        public int HoursRemaining { get { return (int)Math.Ceiling(_secondsLeft) / 3600; } }
        public int MinutesRemaining { get { return (int)Math.Ceiling(_secondsLeft) % 3600 / 60; } }
        public int SecondsRemaining { get { return (int)Math.Ceiling(_secondsLeft) % 60; } }
        public int MinutesElapsed { get { return _secondsElapsed / 60; } }

        public event PropertyChangedEventHandler PropertyChanged;

        public PokerClockDataSource(string LevelsFolder, string LevelsFile, string MasterStationIP, string ClientIPs)
        {
            string levelsFile = Path.Combine(LevelsFolder ?? "", LevelsFile ?? "");
            if (File.Exists(levelsFile))
            {
                string[] lines = File.ReadAllLines(levelsFile);
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] f = lines[i].Split(',');
                    if (f.Length < 2)
                        continue;
                    _levels.Add(new Level
                    {
                        Description = f[0].Trim(),
                        Minutes = Number(f, 1),
                        SmallBlind = Number(f, 2),
                        BigBlind = Number(f, 3),
                        Ante = Number(f, 4),
                        Straddle = Number(f, 5),
                        IsBreak = f.Length > 6 && (f[6].Trim().ToUpper() == "TRUE" || f[6].Trim() == "1")
                    });
                }
            }
            this.MasterStationIP = MasterStationIP ?? "";
            Clients = new List<Client>();
            foreach (string ip in (ClientIPs ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                Clients.Add(new Client { IP = ip.Trim() });

            // Ticks are handed to the creating (UI) thread when it has a synchronisation context.
            _context = SynchronizationContext.Current;
            _timer = new Timer(state =>
            {
                if (_context != null) _context.Post(s => Tick(), null);
                else Tick();
            });
            SetLevel(1);
        }

        public void StartClock()
        {
            ClockIsRunning = true;
            _timer.Change(1000, 1000);
            Changed();
        }

        /// <summary>Stops the clock and puts the level's full time back.</summary>
        public void StopClock()
        {
            Halt();
            SetLevel(_level);
        }

        /// <summary>Stops the clock, keeping the remaining time.</summary>
        public void PauseClock()
        {
            Halt();
            Changed();
        }

        public void SetNextLevel()
        {
            SetLevel(_level + 1);
        }

        public void SetPreviousLevel()
        {
            SetLevel(_level - 1);
        }

        public void RestartLevel()
        {
            SetLevel(_level);
        }

        /// <summary>Back to level 1 with its full time, stopped, nothing elapsed.</summary>
        public void ResetClock()
        {
            Halt();
            _secondsElapsed = 0;
            SetLevel(1);
        }

        /// <summary>
        /// Takes over the master station's clock: level, remaining time in seconds, running state and
        /// the blinds, ante and straddle in play.
        /// </summary>
        public void SyncClock(int Level, double TimeLeft, bool isClockRunning, double SmallBlind, double BigBlind, double Ante, double Straddle)
        {
            SetLevel(Level);
            _secondsLeft = TimeLeft;
            this.SmallBlind = SmallBlind;
            this.BigBlind = BigBlind;
            this.Ante = Ante;
            this.Straddle = Straddle;
            if (isClockRunning)
                StartClock();
            else
                PauseClock();
        }

        private void Tick()
        {
            if (!ClockIsRunning)
                return;
            _secondsElapsed++;
            _secondsLeft--;
            if (_secondsLeft <= 0)
            {
                if (_level < _levels.Count)
                    SetLevel(_level + 1);
                else
                {
                    _secondsLeft = 0;
                    Halt();
                }
            }
            Changed();
        }

        private void Halt()
        {
            ClockIsRunning = false;
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>Goes to a level (kept within the levels there are) with its full time and blinds.</summary>
        private void SetLevel(int level)
        {
            _level = Math.Max(1, Math.Min(level, _levels.Count));
            Level l = LevelAt(_level);
            _secondsLeft = l.Minutes * 60;
            SmallBlind = l.SmallBlind;
            BigBlind = l.BigBlind;
            Ante = l.Ante;
            Straddle = l.Straddle;
            Changed();
        }

        private Level LevelAt(int level)
        {
            return level >= 1 && level <= _levels.Count ? _levels[level - 1] : new Level();
        }

        private static double Number(string[] fields, int index)
        {
            double d = 0;
            if (index < fields.Length)
                double.TryParse(fields[index].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return d;
        }

        private void Changed()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
