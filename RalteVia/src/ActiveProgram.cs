namespace RalteVia
{
    /// <summary>
    /// The program a "set active program" macro names: five "key;value" parameters, a value, three
    /// flags and a value, kept as given.
    /// </summary>
    public class ActiveProgram
    {
        public ActiveProgram(string program, bool flag1, bool flag2, bool flag3, string value)
        {
            Program = program;
            Flag1 = flag1;
            Flag2 = flag2;
            Flag3 = flag3;
            Value = value;
        }

        public string Program { get; private set; }
        public bool Flag1 { get; private set; }
        public bool Flag2 { get; private set; }
        public bool Flag3 { get; private set; }
        public string Value { get; private set; }
    }
}
