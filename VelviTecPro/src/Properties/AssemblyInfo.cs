using System.Runtime.CompilerServices;

// The tests reach the internal Settings class (the folder settings the path rules read).
[assembly: InternalsVisibleTo("VelviTecPro.Tests")]
