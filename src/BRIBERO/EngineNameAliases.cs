// The framework declares BRIBERO.Time, BRIBERO.Input and BRIBERO.Debug, which callers always
// write out in full. Many scripts import both UnityEngine and BRIBERO and use the engine's Time,
// Input and Debug by their short names; these aliases keep those short names on the engine's
// types. Code inside namespace BRIBERO still sees the framework's own types first.
global using Time = UnityEngine.Time;
global using Input = UnityEngine.Input;
global using Debug = UnityEngine.Debug;
